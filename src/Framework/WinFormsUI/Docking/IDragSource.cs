/*
 * Base interface for draggable items, exposing the control being dragged.
 */
using System.Windows.Forms;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  #region Interfaces for Panes and Contents

  internal interface IDragSource
  {
    Control DragControl { get; }
  }

  #endregion
}
