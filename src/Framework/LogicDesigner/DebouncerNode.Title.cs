/*
 * Holds the constant used as the initial title text of this node.
 */
namespace LORREVEX.Framework.LogicDesigner
{
    public partial class DebouncerNode
    {
        private const string initTitle = "Debounce";
    }
}
