using System;
using System.Drawing;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// What the shape controls share: the area inside the border stroke and the fill brush.
    /// </summary>
    internal static class ShapePainter
    {
        /// <summary>
        /// The client area less half the border width on each side, so the stroke stays visible.
        /// </summary>
        public static RectangleF GetBounds(FilledFrame frame)
        {
            float offset = frame.BorderWidth / 2f;
            return new RectangleF(offset, offset, Math.Max(1, frame.ClientSize.Width - frame.BorderWidth - 1), Math.Max(1, frame.ClientSize.Height - frame.BorderWidth - 1));
        }

        /// <summary>
        /// The fill color with FillTransparency (percent) as alpha; null when the shape is not filled.
        /// </summary>
        public static SolidBrush GetFillBrush(FilledFrame frame)
        {
            int alpha = (int)Math.Min(255d, Math.Max(0d, 255d - frame.FillTransparency * 255d / 100d));
            return frame.Fill ? new SolidBrush(Color.FromArgb(alpha, frame.FillColor)) : null;
        }
    }
}
