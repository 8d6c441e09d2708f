/*
 * Win32 constants: window-long indexes for the style and extended style, and scroll bar selectors.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace LORREVEX.Framework.WinFormsUI.Docking.Win32
{
  internal enum GetWindowLongIndex : int
  {
    GWL_STYLE = -16,
    GWL_EXSTYLE = -20
  }

  internal enum ScrollBars : uint
  {
    SB_HORZ = 0,
    SB_VERT = 1,
    SB_CTL = 2,
    SB_BOTH = 3
  }
}
