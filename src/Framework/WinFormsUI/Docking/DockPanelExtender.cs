using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Design;

namespace LORREVEX.Framework.WinFormsUI.Docking
{
  using System.Resources;

  public enum DocumentStyle
  {
    DockingMdi,
    DockingWindow,
    DockingSdi,
    SystemMdi
  }
  public enum DockAlignment
  {
    Left,
    Right,
    Top,
    Bottom
  }

  /// <summary>
  /// Flags enum: each area is its own bit, so combine them with |, for example Float|Document = 33.
  /// NotSet = 0 must never be tested with HasFlag, because HasFlag(NotSet) is always true.
  /// </summary>
  [global::System.ComponentModel.EditorAttribute(typeof(global::LORREVEX.Framework.WinFormsUI.Docking.DockAreasEditor),
  typeof(global::System.Drawing.Design.UITypeEditor))]
  [Flags, Serializable]
  public enum DockAreas
  {
    /// <summary>
    /// No docking area is set.
    /// </summary>
    NotSet = 0,
    /// <summary>
    /// The <see cref="DockPanel"/> can be a floating window.
    /// </summary>
    Float = 1,
    /// <summary>
    /// The <see cref="DockPanel"/> can be dock at left of the <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockPanel"/>.
    /// </summary>
    DockLeft = 2,
    /// <summary>
    /// The <see cref="DockPanel"/> can be dock at right of the <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockPanel"/>.
    /// </summary>
    DockRight = 4,
    /// <summary>
    /// The <see cref="DockPanel"/> can be dock at top of the <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockPanel"/>.
    /// </summary>
    DockTop = 8,
    /// <summary>
    /// The <see cref="DockPanel"/> can be dock at bottom of the <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockPanel"/>.
    /// </summary>
    DockBottom = 16,
    /// <summary>
    /// The <see cref="DockPanel"/> can be dock in the fill area of the <see cref="LORREVEX.Framework.WinFormsUI.Docking.DockPanel"/>.
    /// </summary>
    Document = 32
  }
}
