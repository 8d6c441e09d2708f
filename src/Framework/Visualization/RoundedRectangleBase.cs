using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LORREVEX.Framework.Visualization
{
	/// <summary>
	/// Summary description for RoundedRectangleBase
	/// </summary>
	public class RoundedRectangleBase : FilledFrame
	{
		/// <summary>
		/// Does nothing when both brush and pen are null; otherwise fills before drawing the border
		/// so the border stays on top.
		/// </summary>
		protected static void DrawRoundRect( System.Drawing.Graphics graphics, System.Drawing.Pen pen, float x, float y, float width, float height, float radius, SolidBrush brush )
		{
			if ( ( brush != null ) || ( pen != null ) )
			{
				// The radius is capped at half the width and height so opposite arcs never
				// overlap, and floored at 0.1 so AddArc never gets a zero-sized rectangle.
				radius = (float) Math.Min ( width/2, radius );
				radius = (float) Math.Min ( height/2, radius );
				radius = Math.Max( 0.1f, radius );

				// The arc rectangle is radius wide, so the visible corner curve is about half that
				// size.
				GraphicsPath graphicsPath = new GraphicsPath();
					
				// this first arc is actually the last in the loop, but it has to be the first, due to rounding influences
				graphicsPath.AddArc(x + width - radius, y, radius, radius, 270.0f, 90.0f);

				// now start counting clockwise at top right corner
				graphicsPath.AddArc(x + width - radius, y + height - radius, radius, radius, 0.0f, 90.0f);
					
				graphicsPath.AddArc(x, y + height - radius, radius, radius, 90.0f, 90.0f);
					
				graphicsPath.AddArc(x, y, radius, radius, 180.0f, 90.0f);
					
				// Closing the figure adds the straight edges between the four arcs.
				graphicsPath.CloseFigure();

				if ( brush != null ) graphics.FillPath(brush, graphicsPath);

				if ( pen != null ) graphics.DrawPath(pen, graphicsPath);

				//Dispose of objects
				graphicsPath.Dispose();
			}
		}
	}
}
