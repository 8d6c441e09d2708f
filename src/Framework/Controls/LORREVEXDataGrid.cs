using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Data grid of the framework.
    /// </summary>
    public class LORREVEXDataGrid : DataGrid
    {
    }
}
