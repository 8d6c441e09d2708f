using System.Drawing;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Shows a measured analog input as a bar between Minimum and Maximum with the value and its
    /// unit on it.
    /// </summary>
    public class AnalogInputControl : AnalogDisplay
    {
        public AnalogInputControl()
        {
            Size = new Size(150, 24);
        }

        protected override void PaintDisplay(Graphics graphics)
        {
            var bounds = new System.Drawing.Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            graphics.FillRectangle(Brushes.LimeGreen, 0, 0, (int)(bounds.Width * Fraction), bounds.Height);
            graphics.DrawRectangle(Pens.DimGray, bounds);
            var stringFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            using (var brush = new SolidBrush(ForeColor)) graphics.DrawString(ValueText, Font, brush, bounds, stringFormat);
        }
    }
}
