using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Panel of the framework.
    /// </summary>
    public class LORREVEXPanel : Panel
    {
    }
}
