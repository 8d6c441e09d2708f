using System.Drawing;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// Shows an analog value as a number with its unit, right-aligned in a frame.
    /// </summary>
    public class AnalogValueDisplay : AnalogDisplay
    {
        public AnalogValueDisplay()
        {
            Size = new Size(100, 24);
        }

        protected override void PaintDisplay(Graphics graphics)
        {
            var bounds = new System.Drawing.Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            graphics.DrawRectangle(Pens.DimGray, bounds);
            var stringFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
            using (var brush = new SolidBrush(ForeColor)) graphics.DrawString(ValueText, Font, brush, bounds, stringFormat);
        }
    }
}
