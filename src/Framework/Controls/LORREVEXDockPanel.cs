using LORREVEX.Framework.WinFormsUI.Docking;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Dock panel of the framework: a docking area on a user screen for dock windows.
    /// </summary>
    public class LORREVEXDockPanel : DockPanel
    {
    }
}
