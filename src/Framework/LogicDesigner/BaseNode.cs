using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Base of the logic blocks and their connectors: a self-painted control with a transparent
    /// background, so connectors show the block beneath them.
    /// </summary>
    public class BaseNode : Control
    {
        public BaseNode()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }
    }
}
