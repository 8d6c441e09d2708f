/*
 * Holds one constant, the splitter size of 4.
 */
using System.Drawing.Drawing2D;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  internal static class Measures
  {
    #region constants

    public const int SplitterSize = 4;

    #endregion

  }
}
