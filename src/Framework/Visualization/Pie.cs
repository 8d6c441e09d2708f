using System.Drawing;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A filled pie segment of the ellipse that fills the control (angles as for Arc).
    /// </summary>
    public class Pie : Arc
    {
        protected override void DrawShape(Graphics graphics, RectangleF bounds)
        {
            using (SolidBrush brush = ShapePainter.GetFillBrush(this))
            {
                if (brush != null) graphics.FillPie(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height, StartAngle, SweepAngle);
            }
            if (DrawBorder)
            {
                using (Pen pen = GetBorderPen()) graphics.DrawPie(pen, bounds, StartAngle, SweepAngle);
            }
        }
    }
}
