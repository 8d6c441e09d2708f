using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Table layout panel of the framework.
    /// </summary>
    public class LORREVEXTablePanel : TableLayoutPanel
    {
    }
}
