using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// An arc of the ellipse that fills the control, drawn in the border pen. Angles in degrees,
    /// clockwise from the x axis.
    /// </summary>
    public class Arc : FilledFrame
    {
        private float startAngle;
        private float sweepAngle = 90;

        public float StartAngle
        {
            get { return startAngle; }
            set { startAngle = value; Invalidate(); }
        }

        public float SweepAngle
        {
            get { return sweepAngle; }
            set { sweepAngle = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawShape(e.Graphics, ShapePainter.GetBounds(this));
        }

        protected virtual void DrawShape(Graphics graphics, RectangleF bounds)
        {
            using (Pen pen = GetBorderPen()) graphics.DrawArc(pen, bounds, startAngle, sweepAngle);
        }
    }
}
