using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Base of the shape controls: a transparent control with a fill and a border that the
    /// subclasses draw in OnPaint.
    /// </summary>
    public class FilledFrame : Control
    {
        private bool fill = true;
        private Color fillColor = Color.White;
        private int fillTransparency;
        private bool drawBorder = true;
        private Color borderColor = Color.Black;
        private int borderWidth = 1;

        public FilledFrame()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        public bool Fill
        {
            get { return fill; }
            set { fill = value; Invalidate(); }
        }

        public Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; Invalidate(); }
        }

        /// <summary>
        /// Transparency of the fill in percent: 0 is opaque, 100 invisible.
        /// </summary>
        public int FillTransparency
        {
            get { return fillTransparency; }
            set { fillTransparency = value; Invalidate(); }
        }

        public bool DrawBorder
        {
            get { return drawBorder; }
            set { drawBorder = value; Invalidate(); }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; Invalidate(); }
        }

        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; Invalidate(); }
        }

        /// <summary>
        /// A new pen in the border color and width; the caller owns it.
        /// </summary>
        protected Pen GetBorderPen()
        {
            return new Pen(borderColor, borderWidth);
        }
    }
}
