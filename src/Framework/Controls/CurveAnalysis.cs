/*
 * Draws Values as a polyline and rescales the whole array on every paint. The lowest value sits at
 * the bottom edge and the highest at the top. The first value sits at the left edge and the last
 * at the right.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Draws a curve of values over their index, scaled to fit, with its minimum, maximum and mean.
    /// </summary>
    public class CurveAnalysis : Control
    {
        private double[] values = new double[0];

        public CurveAnalysis()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Size = new Size(300, 150);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double[] Values
        {
            get { return values; }
            // null becomes an empty array, and the attributes keep the array out of the property
            // grid and the designer code.
            set { values = value ?? new double[0]; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(Pens.DimGray, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            if (values.Length == 0) return;
            double min = values.Min(), max = values.Max();
            // A flat curve gets a range of 1, which puts every point on the top edge instead of
            // dividing by zero.
            double range = max > min ? max - min : 1;
            // Three values over 301 px land at x 0, 150 and 300, and a single value sits at 0.
            PointF[] points = values.Select((value, i) => new PointF(
                values.Length > 1 ? i * (ClientSize.Width - 1f) / (values.Length - 1) : 0,
                (float)((max - value) / range * (ClientSize.Height - 1)))).ToArray();
            // DrawLines needs at least two points, so a single value shows only the text.
            if (points.Length > 1) e.Graphics.DrawLines(Pens.Blue, points);
            string text = string.Format("min {0:G5}  max {1:G5}  mean {2:G5}", min, max, values.Average());
            using (var brush = new SolidBrush(ForeColor)) e.Graphics.DrawString(text, Font, brush, 2, 2);
        }
    }
}
