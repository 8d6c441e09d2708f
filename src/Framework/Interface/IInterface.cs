/*
 * Declares parameterless delegate types that return a tool form, a string, nothing, an unsigned
 * short array, a uint or a ulong.
 */
namespace LORREVEX.Framework.Interface
{
    // Declare the delegate type.
    public delegate LORREVEX.Framework.Forms.Tool ToolDelegate();

    public delegate string StringDelegate();

    public delegate void VoidDelegate();

    public delegate ushort[] UShortArrayDelegate();

    public delegate uint UintDelegate();

    public delegate ulong UlongDelegate();
}
