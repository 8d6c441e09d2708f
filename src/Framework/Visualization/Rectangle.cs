/*
 * Paints over the base frame, filling the area inset by the border when ShapePainter returns a
 * brush, then stroking the border when DrawBorder is set, so the border always lies over the fill.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// A filled rectangle with a border.
    /// </summary>
    public class Rectangle : FilledFrame
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            RectangleF bounds = ShapePainter.GetBounds(this);
            using (SolidBrush brush = ShapePainter.GetFillBrush(this))
            {
                if (brush != null) e.Graphics.FillRectangle(brush, bounds);
            }
            if (DrawBorder)
            {
                using (Pen pen = GetBorderPen()) e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
        }
    }
}
