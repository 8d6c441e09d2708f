using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Both diagonals of the control, drawn in the border pen.
    /// </summary>
    public class Cross : FilledFrame
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF bounds = ShapePainter.GetBounds(this);
            using (Pen pen = GetBorderPen())
            {
                e.Graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
                e.Graphics.DrawLine(pen, bounds.Left, bounds.Bottom, bounds.Right, bounds.Top);
            }
        }
    }
}
