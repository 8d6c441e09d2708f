/*
 * Draws a half-circle dial whose needle angle follows where Value lies between Minimum and
 * Maximum, with the formatted value and unit centered below it. Each property setter stores its
 * field and calls Invalidate, so OnPaint redraws through the virtual PaintDisplay, which derived
 * displays override to draw a bar or a plain number from the same Fraction and ValueText.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// A dial with a needle that shows Value between Minimum and Maximum, with the value and its
    /// unit below.
    /// </summary>
    public class AnalogDisplay : Control
    {
        private double value;
        private double minimum;
        private double maximum = 100;
        private string unit = string.Empty;
        private string format = "0.00";

        public AnalogDisplay()
        {
            // ResizeRedraw repaints the whole dial on a resize, since its radius depends on the
            // size.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
            Size = new Size(120, 90);
        }

        public double Value
        {
            get { return value; }
            set { this.value = value; Invalidate(); }
        }

        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; Invalidate(); }
        }

        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; Invalidate(); }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value ?? string.Empty; Invalidate(); }
        }

        /// <summary>
        /// Number format of the value, e.g. "0.00".
        /// </summary>
        public string Format
        {
            get { return format; }
            set { format = value; Invalidate(); }
        }

        /// <summary>
        /// Where Value lies between Minimum (0) and Maximum (1), clamped.
        /// </summary>
        protected double Fraction
        {
            // Returns 0 when the range is empty, so there is no division by zero. Example: Minimum
            // 0, Maximum 100 and Value 25 give 0.25, while 150 gives 1 and -10 gives 0, so the
            // needle never leaves the dial.
            get { return maximum == minimum ? 0 : Math.Max(0, Math.Min(1, (value - minimum) / (maximum - minimum))); }
        }

        protected string ValueText
        {
            // Trim drops the trailing space when Unit is empty: 12.5 with "0.00" and no unit gives
            // "12.50".
            get { return (value.ToString(format) + " " + unit).Trim(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintDisplay(e.Graphics);
        }

        protected virtual void PaintDisplay(Graphics graphics)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            int textHeight = Font.Height;
            // The radius fits half the width and the height left above the text, less a 4 px
            // margin, and is at least 1. Example: 120 x 90 with a 13 px font height gives min(60,
            // 75) - 4 = 56.
            float radius = Math.Max(1, Math.Min(ClientSize.Width / 2f, ClientSize.Height - textHeight - 2) - 4);
            var center = new PointF(ClientSize.Width / 2f, radius + 4);
            using (var pen = new Pen(ForeColor))
            using (var brush = new SolidBrush(ForeColor))
            {
                // GDI+ angles run clockwise with y pointing down, so a start of 180 and a sweep of
                // 180 draw the upper half.
                graphics.DrawArc(pen, center.X - radius, center.Y - radius, 2 * radius, 2 * radius, 180, 180);
                for (int i = 0; i <= 4; i++)
                {
                    // Ticks at 180, 225, 270, 315 and 360 degrees mark 0, 25, 50, 75 and 100 % of
                    // the range.
                    double angle = Math.PI * (1 + i / 4.0);
                    graphics.DrawLine(pen, center.X + (float)Math.Cos(angle) * radius * 0.85f, center.Y + (float)Math.Sin(angle) * radius * 0.85f,
                        center.X + (float)Math.Cos(angle) * radius, center.Y + (float)Math.Sin(angle) * radius);
                }
                // Fraction 0 points left, 0.5 straight up (1.5 pi: cos 0, sin -1) and 1 right.
                double needle = Math.PI * (1 + Fraction);
                using (var needlePen = new Pen(Color.Red, 2))
                {
                    graphics.DrawLine(needlePen, center, new PointF(center.X + (float)Math.Cos(needle) * radius * 0.9f, center.Y + (float)Math.Sin(needle) * radius * 0.9f));
                }
                var stringFormat = new StringFormat { Alignment = StringAlignment.Center };
                graphics.DrawString(ValueText, Font, brush, new RectangleF(0, center.Y + 2, ClientSize.Width, textHeight + 2), stringFormat);
            }
        }
    }
}
