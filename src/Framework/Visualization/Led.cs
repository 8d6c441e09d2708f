using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A round lamp whose LedType gives its color, on/off state and size in pixels
    /// ("GreenOn16" is a lit green lamp of 16 × 16).
    /// </summary>
    public class Led : Control
    {
        private LedType ledType;

        public Led()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer, true);
            LedType = LedType.GreenOff16;
        }

        public LedType LedType
        {
            get { return ledType; }
            set
            {
                ledType = value;
                int size = int.Parse(new string(value.ToString().SkipWhile(c => !char.IsDigit(c)).ToArray()));
                Size = new Size(size, size);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            AutoSizeLed.PaintLamp(e.Graphics, new System.Drawing.Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1), ledType.ToString());
        }
    }
}
