/*
 * Splitter drag source with begin and end calls, an orientation flag, limit bounds and an
 * offset-based move.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  internal interface ISplitterDragSource : IDragSource
  {
    #region ISplitterDragSource
    void BeginDrag(Rectangle rectSplitter);
    void EndDrag();
    bool IsVertical { get; }
    Rectangle DragLimitBounds { get; }
    void MoveSplitter(int offset);
    #endregion
  }
}
