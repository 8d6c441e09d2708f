/*
 * Maps axis values to client pixels through ToClient and paints three lists in a fixed order:
 * polygons, then lines, then markers, so later items cover earlier ones. Each visible polygon is
 * converted point by point, filled, outlined and, if asked, marked at every vertex. Changing an
 * axis bound repaints at once, and a resize repaints the whole control because the mapping depends
 * on ClientSize. Pens and brushes are created for each item and disposed right after use.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Draws polygons, lines and markers given in axis values; XMin .. XMax runs left to right,
    /// YMin .. YMax bottom to top. Call Invalidate after changing the lists.
    /// </summary>
    public class PolygonDisplay : Control
    {
        /// <summary>
        /// The defaults give both axes the range 0 to 1, so ToClient works before any bound is set.
        /// </summary>
        private float xMin, xMax = 1, yMin, yMax = 1;

        public PolygonDisplay()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            Size = new Size(200, 150);
        }

        /// <summary>
        /// Min is not required to be below Max: with XMin 1 and XMax 0 the value 0 maps to the
        /// rightmost pixel, so the axis is mirrored.
        /// </summary>
        public float XMin { get { return xMin; } set { xMin = value; Invalidate(); } }
        public float XMax { get { return xMax; } set { xMax = value; Invalidate(); } }
        public float YMin { get { return yMin; } set { yMin = value; Invalidate(); } }
        public float YMax { get { return yMax; } set { yMax = value; Invalidate(); } }

        /// <summary>
        /// Browsable(false) keeps the three lists out of the property grid.
        /// </summary>
        [Browsable(false)]
        public List<Polygon> Polygons { get; } = new List<Polygon>();

        [Browsable(false)]
        public List<DisplayLine> Lines { get; } = new List<DisplayLine>();

        [Browsable(false)]
        public List<Marker> Markers { get; } = new List<Marker>();

        /// <summary>
        /// Client coordinates of a point in axis values.
        /// </summary>
        public PointF ToClient(PointF value)
        {
            // Scales to Width - 1 so XMax lands on the last pixel column; with XMin 0, XMax 10 and
            // width 201, the value 5 gives 5 / 10 * 200 = 100. Equal bounds give 0 instead of
            // dividing by zero, and values outside the range are not clamped, so they fall outside
            // the client area.
            float x = xMax == xMin ? 0 : (value.X - xMin) / (xMax - xMin) * (ClientSize.Width - 1);
            // The Y axis is inverted so that YMax is row 0 and YMin is the bottom row; with YMin
            // 0, YMax 4 and height 101, the value 1 gives (4 - 1) / 4 * 100 = 75.
            float y = yMax == yMin ? 0 : (yMax - value.Y) / (yMax - yMin) * (ClientSize.Height - 1);
            return new PointF(x, y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // Polygons with fewer than two points are skipped.
            foreach (Polygon polygon in Polygons.Where(p => p.Visible && p.Points.Length > 1))
            {
                PointF[] points = polygon.Points.Select(ToClient).ToArray();
                // The fill comes before the outline so the outline stays on top of it.
                using (var brush = new SolidBrush(polygon.FillColor)) graphics.FillPolygon(brush, points);
                using (Pen pen = CreatePen(polygon.LineColor, polygon.LineWidth, polygon.DashStyle, polygon.DashPattern)) graphics.DrawPolygon(pen, points);
                if (polygon.DrawMarkers)
                {
                    foreach (PointF point in points)
                    {
                        // Vertex markers are drawn right after their own polygon, so a later
                        // polygon in the list can cover them.
                        DrawMarker(graphics, point, polygon.MarkerStyle, polygon.MarkerSize, polygon.MarkerLineColor, polygon.MarkerLineWidth, polygon.MarkerFillColor, polygon.MarkerDashStyle, polygon.MarkerDashPattern);
                    }
                }
            }
            // Lines have no Visible filter and use a plain solid pen, with no dash settings.
            foreach (DisplayLine line in Lines)
            {
                using (var pen = new Pen(line.LineColor, line.LineWidth)) graphics.DrawLine(pen, ToClient(line.Start), ToClient(line.End));
            }
            foreach (Marker marker in Markers.Where(m => m.Visible))
            {
                PointF point = ToClient(new PointF(marker.X, marker.Y));
                DrawMarker(graphics, point, marker.MarkerStyle, marker.Size, marker.LineColor, marker.LineWidth, marker.FillColor, marker.DashStyle, marker.DashPattern);
                if (!string.IsNullOrEmpty(marker.Text))
                {
                    // The label starts marker.Size pixels right of the point and is centred
                    // vertically on it by using half the font height.
                    using (var brush = new SolidBrush(marker.TextColor)) graphics.DrawString(marker.Text, marker.TextFont, brush, point.X + marker.Size, point.Y - marker.TextFont.FontValue.Height / 2f);
                }
            }
        }

        /// <summary>
        /// A dash pattern is applied only for DashStyle.Custom with a non-empty pattern; the preset
        /// styles ignore dashPattern.
        /// </summary>
        private static Pen CreatePen(Color color, float width, DashStyle dashStyle, float[] dashPattern)
        {
            var pen = new Pen(color, width) { DashStyle = dashStyle };
            if (dashStyle == DashStyle.Custom && dashPattern != null && dashPattern.Length > 0) pen.DashPattern = dashPattern;
            return pen;
        }

        private static void DrawMarker(Graphics graphics, PointF point, MarkerStyle style, float size, Color lineColor, float lineWidth, Color fillColor, DashStyle dashStyle, float[] dashPattern)
        {
            // The marker occupies a square of side size centred on the point; size 8 at (50, 20)
            // gives bounds (46, 16, 8, 8).
            float half = size / 2;
            var bounds = new RectangleF(point.X - half, point.Y - half, size, size);
            // The diamond's corners are the midpoints of the square's top, right, bottom and left
            // edges.
            PointF[] diamond = { new PointF(point.X, bounds.Top), new PointF(bounds.Right, point.Y), new PointF(point.X, bounds.Bottom), new PointF(bounds.Left, point.Y) };
            using (var brush = new SolidBrush(fillColor))
            using (Pen pen = CreatePen(lineColor, lineWidth, dashStyle, dashPattern))
            {
                switch (style)
                {
                    // Cross, VLine and HLine are strokes only, so fillColor has no effect for
                    // them; a style with no case here draws nothing.
                    case MarkerStyle.Cross:
                        graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
                        graphics.DrawLine(pen, bounds.Left, bounds.Bottom, bounds.Right, bounds.Top);
                        break;
                    case MarkerStyle.Square:
                        graphics.FillRectangle(brush, bounds);
                        graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
                        break;
                    case MarkerStyle.Circle:
                        graphics.FillEllipse(brush, bounds);
                        graphics.DrawEllipse(pen, bounds);
                        break;
                    case MarkerStyle.Diamond:
                        graphics.FillPolygon(brush, diamond);
                        graphics.DrawPolygon(pen, diamond);
                        break;
                    case MarkerStyle.VLine:
                        graphics.DrawLine(pen, point.X, bounds.Top, point.X, bounds.Bottom);
                        break;
                    case MarkerStyle.HLine:
                        graphics.DrawLine(pen, bounds.Left, point.Y, bounds.Right, point.Y);
                        break;
                }
            }
        }
    }
}
