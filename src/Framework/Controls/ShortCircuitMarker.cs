using System.Drawing;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// A marker of LORREVEXShortCircuitPanel. Position and size are in the panel's range units; the
    /// marker is centred on X, Y.
    /// </summary>
    public class ShortCircuitMarker
    {
        public ShortCircuitMarker()
        {
            Enabled = true;
            Width = 5;
            Height = 5;
            BorderSize = 1;
            BorderColor = Color.Black;
            FillColor = Color.Red;
            CaptionColor = Color.Black;
            Font = SystemFonts.DefaultFont;
        }

        public bool Enabled { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public ShortCircuitMarkerType MarkerType { get; set; }
        public double CornerRadius { get; set; }
        public Color FillColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderSize { get; set; }
        public ShortCircuitMarkerFlashingMode FlashMode { get; set; }
        public string Caption { get; set; }
        public Color CaptionColor { get; set; }
        public Font Font { get; set; }
        public double CaptionDistanceX { get; set; }
        public double CaptionDistanceY { get; set; }
        public StringAlignment CaptionAlignment { get; set; }
        public StringAlignment CaptionLineAlignment { get; set; }
    }
}
