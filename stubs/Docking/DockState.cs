// Plain stand-in for the outside docking library's DockState enum. MainForm casts the ints 1 to 10
// to it, so the order of the members must stay as it is.
namespace LORREVEX.Framework.WinFormsUI.Docking
{
    public enum DockState
    {
        Unknown = 0,
        Float,
        DockTopAutoHide,
        DockLeftAutoHide,
        DockBottomAutoHide,
        DockRightAutoHide,
        Document,
        DockTop,
        DockLeft,
        DockBottom,
        DockRight,
        Hidden
    }
}
