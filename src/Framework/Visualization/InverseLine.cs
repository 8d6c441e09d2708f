using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A line from the lower left to the upper right corner, drawn in the border pen.
    /// </summary>
    public class InverseLine : FilledFrame
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF bounds = ShapePainter.GetBounds(this);
            using (Pen pen = GetBorderPen()) e.Graphics.DrawLine(pen, bounds.Left, bounds.Bottom, bounds.Right, bounds.Top);
        }
    }
}
