using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Forms
{
    /// <summary>
    /// Shows the gain over the frequency (0 to half the sample rate) of the FIR filter that the
    /// script curve display uses, one line per filtered curve.
    /// </summary>
    public class FilterDisplay : DockForm
    {
        private static readonly Color[] Colors = { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Brown, Color.Magenta, Color.DarkCyan };
        private double[,] coefficients;
        private double samplesPerSecond;

        public FilterDisplay(Logger.Logger logger, string name)
        {
            Text = name;
            TabText = name;
            DoubleBuffered = true;
        }

        /// <summary>
        /// coefficients are the filter taps [curve, tap]; null when no frequency filter is active.
        /// </summary>
        public void SetFilter(double[,] coefficients, double samplesPerSecond)
        {
            this.coefficients = coefficients;
            this.samplesPerSecond = samplesPerSecond;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            var r = new Rectangle(40, 10, Math.Max(1, ClientSize.Width - 60), Math.Max(1, ClientSize.Height - 20 - 2 * Font.Height));
            g.DrawRectangle(Pens.Gray, r);
            if (coefficients == null)
            {
                g.DrawString("No frequency filter active", Font, Brushes.Black, r.Left + 5, r.Top + 5);
                return;
            }
            const int points = 200;
            const double maxGain = 1.2;
            int taps = coefficients.GetLength(1), legend = 0;
            for (int ch = 0; ch < coefficients.GetLength(0); ch++)
            {
                if (Enumerable.Range(0, taps).All(k => coefficients[ch, k] == 0))
                {
                    continue;
                }
                var line = new PointF[points + 1];
                for (int i = 0; i <= points; i++)
                {
                    // Gain at the frequency i / points * half the sample rate.
                    double w = Math.PI * i / points, re = 0, im = 0;
                    for (int k = 0; k < taps; k++)
                    {
                        re += coefficients[ch, k] * Math.Cos(w * k);
                        im -= coefficients[ch, k] * Math.Sin(w * k);
                    }
                    double gain = Math.Min(maxGain, Math.Sqrt(re * re + im * im));
                    line[i] = new PointF(r.Left + (float)i * r.Width / points, (float)(r.Bottom - gain / maxGain * r.Height));
                }
                using (var brush = new SolidBrush(Colors[ch % Colors.Length]))
                using (var pen = new Pen(brush))
                {
                    g.DrawLines(pen, line);
                    g.DrawString("Curve " + (ch + 1), Font, brush, r.Right - 70, r.Top + 2 + legend++ * Font.Height);
                }
            }
            float one = (float)(r.Bottom - r.Height / maxGain);
            g.DrawLine(Pens.LightGray, r.Left, one, r.Right, one);
            g.DrawString("1", Font, Brushes.Black, 5, one - Font.Height / 2);
            g.DrawString("0 Hz", Font, Brushes.Black, r.Left, r.Bottom + 2);
            string end = (samplesPerSecond / 2).ToString("G4") + " Hz";
            g.DrawString(end, Font, Brushes.Black, r.Right - g.MeasureString(end, Font).Width, r.Bottom + 2);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }
    }
}
