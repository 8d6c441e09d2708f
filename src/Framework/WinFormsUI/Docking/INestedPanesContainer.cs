/*
 * Exposes a pane container's dock state, its display rectangle, all nested panes and the visible
 * subset, and whether it floats.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  public interface INestedPanesContainer
  {
    #region INestedPanesContainer
    DockState DockState { get; }
    Rectangle DisplayingRectangle { get; }
    NestedPaneCollection NestedPanes { get; }
    VisibleNestedPaneCollection VisibleNestedPanes { get; }
    bool IsFloat { get; }
    #endregion
  }
}
