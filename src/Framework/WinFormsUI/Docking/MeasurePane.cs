/*
 * Holds one constant, the minimum pane size of 24.
 */
using System.Drawing.Drawing2D;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  internal static class MeasurePane
  {
    #region constants

    public const int MinSize = 24;

    #endregion
  }
}
