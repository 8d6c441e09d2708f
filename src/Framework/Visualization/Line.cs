using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A line from the upper left to the lower right corner, drawn in the border pen.
    /// </summary>
    public class Line : FilledFrame
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF bounds = ShapePainter.GetBounds(this);
            using (Pen pen = GetBorderPen()) e.Graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
        }
    }
}
