using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A filled ellipse with a border, filling the control.
    /// </summary>
    public class Ellipse : FilledFrame
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF bounds = ShapePainter.GetBounds(this);
            using (SolidBrush brush = ShapePainter.GetFillBrush(this))
            {
                // A null brush means no fill; the using statement skips Dispose on null.
                if (brush != null) e.Graphics.FillEllipse(brush, bounds);
            }
            if (DrawBorder)
            {
                // The border is drawn after the fill, so it stays on top of it.
                using (Pen pen = GetBorderPen()) e.Graphics.DrawEllipse(pen, bounds);
            }
        }
    }
}
