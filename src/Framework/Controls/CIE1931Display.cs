/*
 * Draws the CIE 1931 diagram for the point X, Y. On every paint the spectral locus table and the
 * point are mapped through ToClient into the current client size. The code then fills the locus,
 * draws both axes and marks the point with a red cross, its coordinates written at the top.
 * Setting X or Y repaints.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Controls
{
    /// <summary>
    /// The CIE 1931 xy chromaticity diagram (spectral locus from 380 to 700 nm and the line of
    /// purples) with the color point X, Y marked.
    /// </summary>
    public class CIE1931Display : Control
    {
        /// <summary>
        /// xy of the spectral colors 380, 460, 470 .. 600 (every 10 nm), 620 and 700 nm.
        /// </summary>
        private static readonly PointF[] SpectralLocus =
        {
            new PointF(0.1741f, 0.0050f), new PointF(0.1440f, 0.0297f), new PointF(0.1241f, 0.0578f), new PointF(0.0913f, 0.1327f),
            new PointF(0.0454f, 0.2950f), new PointF(0.0082f, 0.5384f), new PointF(0.0139f, 0.7502f), new PointF(0.0743f, 0.8338f),
            new PointF(0.1547f, 0.8059f), new PointF(0.2296f, 0.7543f), new PointF(0.3016f, 0.6923f), new PointF(0.3731f, 0.6245f),
            new PointF(0.4441f, 0.5547f), new PointF(0.5125f, 0.4866f), new PointF(0.5752f, 0.4242f), new PointF(0.6270f, 0.3725f),
            new PointF(0.6915f, 0.3083f), new PointF(0.7347f, 0.2653f)
        };

        private double x = 0.3127;
        private double y = 0.3290;

        public CIE1931Display()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Size = new Size(200, 200);
        }

        public double X
        {
            get { return x; }
            set { x = value; Invalidate(); }
        }

        public double Y
        {
            get { return y; }
            set { y = value; Invalidate(); }
        }

        /// <summary>
        /// Client coordinates of a chromaticity; the diagram spans x 0 .. 0.8 and y 0 .. 0.9.
        /// </summary>
        private PointF ToClient(double chromaticityX, double chromaticityY)
        {
            // Chromaticity y is flipped because client y grows downward. Example: 200 x 200 with
            // (0.4, 0.45) gives (0.5 * 199, 0.5 * 199) = (99.5, 99.5). Values outside the spans
            // land outside the client area.
            return new PointF((float)(chromaticityX / 0.8 * (ClientSize.Width - 1)), (float)((1 - chromaticityY / 0.9) * (ClientSize.Height - 1)));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            PointF[] locus = SpectralLocus.Select(p => ToClient(p.X, p.Y)).ToArray();
            // FillPolygon and DrawPolygon close the shape from the last point back to the first,
            // and that closing edge is the line of purples.
            graphics.FillPolygon(Brushes.Gainsboro, locus);
            graphics.DrawPolygon(Pens.DimGray, locus);
            PointF origin = ToClient(0, 0);
            graphics.DrawLine(Pens.Black, origin, ToClient(0.8, 0));
            graphics.DrawLine(Pens.Black, origin, ToClient(0, 0.9));
            PointF point = ToClient(x, y);
            // The cross is 10 px wide and 10 px high, centered on the color point.
            graphics.DrawLine(Pens.Red, point.X - 5, point.Y, point.X + 5, point.Y);
            graphics.DrawLine(Pens.Red, point.X, point.Y - 5, point.X, point.Y + 5);
            // The text starts at the horizontal middle instead of being centered on it.
            graphics.DrawString(string.Format("x={0:0.0000} y={1:0.0000}", x, y), Font, Brushes.Black, ClientSize.Width / 2f, 2);
        }
    }
}
