/*
 * Declares an event handler delegate that takes a sender and event arguments. It also declares two
 * enumerations of LED looks. One names a colour, an on or off state and a size number. The other
 * names only the colour and the state.
 */
using System;
using LORREVEX.Framework.Tools;
namespace LORREVEX.Framework.Visualization
{
  /// <summary>
  /// Ereignisbehandlung der Anzeigeelemente
  /// </summary>
  public delegate void EventHandler(object sender, System.EventArgs e);

  /// <summary>
  /// Enthält den Typ des Ampeldisplays
  /// </summary>
  public enum LedType
  {
    /// <summary>
    /// Members are grouped by colour and state, but the sizes within a group are sorted as text
    /// (128, 16, 256, 32, 48, 64). Because of this, the numeric values do not rise with size.
    /// </summary>
    AmberOff128,
    AmberOff16,
    AmberOff256,
    AmberOff32,
    AmberOff48,
    AmberOff64,
    AmberOn128,
    AmberOn16,
    AmberOn256,
    AmberOn32,
    AmberOn48,
    AmberOn64,
    BlueOff128,
    BlueOff16,
    BlueOff256,
    BlueOff32,
    BlueOff48,
    BlueOff64,
    BlueOn128,
    BlueOn16,
    BlueOn256,
    BlueOn32,
    BlueOn48,
    BlueOn64,
    GreenOff128,
    GreenOff16,
    GreenOff256,
    GreenOff32,
    GreenOff48,
    GreenOff64,
    GreenOn128,
    GreenOn16,
    GreenOn256,
    GreenOn32,
    GreenOn48,
    GreenOn64,
    RedOff128,
    RedOff16,
    /// <summary>
    /// Only the red off group has a 24 entry, and its 48 entry comes before 256.
    /// </summary>
    RedOff24,
    RedOff48,
    RedOff256,
    RedOff32,
    RedOff64,
    RedOn128,
    RedOn16,
    RedOn256,
    RedOn32,
    RedOn48,
    RedOn64,
    UvOff128,
    UvOff16,
    UvOff256,
    UvOff32,
    UvOff48,
    UvOff64,
    UvOn128,
    UvOn16,
    UvOn256,
    UvOn32,
    UvOn48,
    UvOn64,
    WhiteOff128,
    WhiteOff16,
    WhiteOff256,
    WhiteOff32,
    WhiteOff48,
    WhiteOff64,
    WhiteOn128,
    WhiteOn16,
    WhiteOn256,
    WhiteOn32,
    WhiteOn48,
    WhiteOn64,
    YellowOff128,
    YellowOff16,
    YellowOff256,
    YellowOff32,
    YellowOff48,
    YellowOff64,
    YellowOn128,
    YellowOn16,
    YellowOn256,
    YellowOn32,
    YellowOn48,
    YellowOn64
  }
  /// <summary>
  /// Enthält den Typ des Ampeldisplays
  /// </summary>
  public enum AutoSizeLedType
  {
    /// <summary>
    /// Same colours and states as LedType, without a size.
    /// </summary>
    AmberOff,
    AmberOn,
    BlueOff,
    BlueOn,
    GreenOff,
    GreenOn,
    RedOff,
    RedOn,
    UvOff,
    UvOn,
    WhiteOff,
    WhiteOn,
    YellowOff,
    YellowOn
  }
}
