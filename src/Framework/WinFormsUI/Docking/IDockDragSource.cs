using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  internal interface IDockDragSource : IDragSource
  {
    #region IDockDragSource

    /// <summary>
    /// Begins the drag operation.
    /// </summary>
    /// <param name="ptMouse">The mouse position in screen coordinates.</param>
    /// <returns>The dragging rectangle in screen coordinates.</returns>
    System.Drawing.Rectangle BeginDrag(System.Drawing.Point ptMouse);

    /// <summary>
    /// Determines whether the drag source is allowed to be docked at the specified <see cref="DockState"/>.
    /// </summary>
    /// <param name="dockState">The specified <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockState"/>.</param>
    /// <returns>true if the drag source is allowed to be docked at the specified <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockState"/>;
    /// otherwise, false.</returns>
    bool IsDockStateValid(DockState dockState);

    /// <summary>
    /// CanDockTo checks a specific pane, while IsDockStateValid checks only the target state.
    /// </summary>
    bool CanDockTo(DockPane pane);
    /// <summary>
    /// Bounds are in screen coordinates, like the rectangle that BeginDrag returns.
    /// </summary>
    void FloatAt(System.Drawing.Rectangle floatWindowBounds);
    /// <summary>
    /// contentIndex is the position within the target pane's content list.
    /// </summary>
    void DockTo(DockPane pane, DockStyle dockStyle, int contentIndex);
    void DockTo(DockPanel panel, DockStyle dockStyle);

    #endregion
  }
}
