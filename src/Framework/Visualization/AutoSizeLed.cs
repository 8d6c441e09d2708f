using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A round lamp that grows with the control, in the color and on/off state of its LedType.
    /// Without Stretch it stays a circle, centred.
    /// </summary>
    public class AutoSizeLed : Control
    {
        private AutoSizeLedType ledType = AutoSizeLedType.GreenOff;
        private bool stretch;

        public AutoSizeLed()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            Size = new Size(24, 24);
        }

        public AutoSizeLedType LedType
        {
            get { return ledType; }
            set { ledType = value; Invalidate(); }
        }

        public bool Stretch
        {
            get { return stretch; }
            set { stretch = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int width = ClientSize.Width - 1, height = ClientSize.Height - 1;
            if (!stretch)
            {
                width = height = Math.Min(width, height);
            }
            PaintLamp(e.Graphics, new System.Drawing.Rectangle((ClientSize.Width - 1 - width) / 2, (ClientSize.Height - 1 - height) / 2, width, height), ledType.ToString());
        }

        /// <summary>
        /// Draws a lamp for a LedType or AutoSizeLedType name ("GreenOn16", "RedOff"): its color,
        /// dark when off, with a grey rim.
        /// </summary>
        internal static void PaintLamp(Graphics graphics, System.Drawing.Rectangle bounds, string type)
        {
            bool on = type.Contains("On");
            string colorName = type.Substring(0, type.IndexOf(on ? "On" : "Off"));
            Color color = colorName == "Amber" ? Color.Orange : colorName == "Uv" ? Color.BlueViolet : colorName == "Green" ? Color.LimeGreen : Color.FromName(colorName);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(on ? color : ControlPaint.Dark(color, 0.6f)))
            {
                graphics.FillEllipse(brush, bounds);
            }
            graphics.DrawEllipse(Pens.DimGray, bounds);
        }
    }
}
