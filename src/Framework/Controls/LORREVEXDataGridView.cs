using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Data grid view of the framework.
    /// </summary>
    public class LORREVEXDataGridView : DataGridView
    {
    }
}
