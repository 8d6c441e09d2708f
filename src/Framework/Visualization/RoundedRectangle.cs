/*
 * Paints a rounded rectangle by insetting the client area for the border, turning the inherited
 * transparency percentage into a fill alpha and passing both to the shared rounded-path routine.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
namespace LORREVEX.Framework.Visualization
{
	/// <summary>
	/// Summary description for RoundedRectangle
	/// </summary>
	public class RoundedRectangle : RoundedRectangleBase
	{
		private int cornerSize;
		public int CornerSize
		{
			get { return this.cornerSize; }
			set
			{
				// Clamps to at least 1, so 0 or -5 becomes 1.
				value = Math.Max(1, value);
				cornerSize = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			// Half-width inset keeps the centred pen stroke inside the client area; border 4 on
			// width 100 gives offset 2, width 95.
			float borderOffset = this.BorderWidth / 2f;
			float width = this.ClientRectangle.Width - this.BorderWidth - 1;
			float height = this.ClientRectangle.Height - this.BorderWidth - 1;
			// Alpha is 255 minus the transparency share of 255, clamped to 0..255; 25 gives 191.
			using ( SolidBrush fillBrush = new SolidBrush( Color.FromArgb( 
				(int)Math.Min ( 255d, Math.Max ( 0d, 255d - ( this.FillTransparency * 255d )/100d ) ), 
				this.FillColor.R, this.FillColor.G, this.FillColor.B ) ) )
			{
				// A null pen or brush skips that stroke or fill.
				DrawRoundRect( e.Graphics, this.DrawBorder ? this.GetBorderPen () : null, borderOffset, borderOffset, width, height, this.CornerSize, (this.Fill?fillBrush:null) );
			}
		}
	}
}
