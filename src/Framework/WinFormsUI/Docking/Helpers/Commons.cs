/*
 * Small static helpers for the docking UI. DrawHelper mirrors coordinates for right-to-left
 * controls and builds tab and bitmap-shaped GraphicsPaths, ResourceHelper reads localized strings,
 * and Win32Helper finds controls under a screen point and packs two 16-bit values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Drawing.Drawing2D;
using LORREVEX.Framework.WinFormsUI.Docking.Win32;


namespace LORREVEX.Framework.WinFormsUI.Docking.Helpers
{
	#region DrawHelper
	internal static class DrawHelper
	{
        public static Point RtlTransform(Control control, Point point)
        {
            // Mirrors X only when RightToLeft is Yes, measuring from the control's Right edge in
            // its parent's coordinates.
            if (control.RightToLeft != RightToLeft.Yes)
                return point;

            point.X = control.Right - point.X;

            return point;
        }

        /// <summary>
        /// Mirrors within the client area, so for a 100-pixel-wide client a rectangle at X 10 and
        /// width 20 moves to X 70.
        /// </summary>
        public static Rectangle RtlTransform(Control control, Rectangle rectangle)
        {
            if (control.RightToLeft != RightToLeft.Yes)
                return rectangle;

            rectangle.X = control.ClientRectangle.Right - rectangle.Right;

            return rectangle;
        }

        /// <summary>
        /// Reuses a given path after clearing it. The 6-pixel arc box rounds corners with a 3-pixel
        /// radius, the top two when upCorner is set and otherwise the bottom two, and the path is
        /// left open at the unrounded side.
        /// </summary>
        public static GraphicsPath GetRoundedCornerTab(GraphicsPath path, Rectangle rect, bool upCorner)
        {
            if (path == null)
                path = new GraphicsPath();
            else
                path.Reset();

            int arcWidth = 6;

            if (upCorner)
            {
                path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Top + arcWidth / 2);
                path.AddArc(new Rectangle(rect.Left, rect.Top, arcWidth, arcWidth), 180, 90);
                path.AddLine(rect.Left + arcWidth / 2, rect.Top, rect.Right - arcWidth / 2, rect.Top);
                path.AddArc(new Rectangle(rect.Right - arcWidth, rect.Top, arcWidth, arcWidth), -90, 90);
                path.AddLine(rect.Right, rect.Top + arcWidth / 2, rect.Right, rect.Bottom);
            }
            else
            {
                path.AddLine(rect.Right, rect.Top, rect.Right, rect.Bottom - arcWidth / 2);
                path.AddArc(new Rectangle(rect.Right - arcWidth, rect.Bottom - arcWidth, arcWidth, arcWidth), 0, 90);
                path.AddLine(rect.Right - arcWidth / 2, rect.Bottom, rect.Left + arcWidth / 2, rect.Bottom);
                path.AddArc(new Rectangle(rect.Left, rect.Bottom - arcWidth, arcWidth, arcWidth), 90, 90);
                path.AddLine(rect.Left, rect.Bottom - arcWidth / 2, rect.Left, rect.Top);
            }

            return path;
        }

        public static GraphicsPath CalculateGraphicsPathFromBitmap(Bitmap Bitmap)
        {
            return CalculateGraphicsPathFromBitmap(Bitmap, Color.Empty);
        }

        /// <summary>
        /// Adds one 1-pixel-high rectangle per horizontal run of non-transparent pixels, using the
        /// top-left pixel as transparent when none is given. For example, a row reading T X X T X
        /// yields rectangles at X 1 width 2 and X 4 width 1.
        /// </summary>
        public static GraphicsPath CalculateGraphicsPathFromBitmap(Bitmap Bitmap, Color colorTransparent)
        {
            GraphicsPath GraphicsPath = new GraphicsPath();

            if (colorTransparent == Color.Empty)
                colorTransparent = Bitmap.GetPixel(0, 0);

            for (int rowIndex = 0; rowIndex < Bitmap.Height; rowIndex++)
            {

                int colIndex = 0;


                while (colIndex < Bitmap.Width)
                {
                    if (Bitmap.GetPixel(colIndex, rowIndex) != colorTransparent)
                    {
                        int colIndex2 = colIndex;
                        while (colIndex2 < Bitmap.Width)
                        {
                            if (Bitmap.GetPixel(colIndex2, rowIndex) == colorTransparent)
                                break;

                            colIndex2++;
                        }

                        GraphicsPath.AddRectangle(new Rectangle(colIndex, rowIndex, colIndex2 - colIndex, 1));
                        colIndex = colIndex2;
                    }

                    // After a run this skips the pixel that ended it, which is transparent or past
                    // the edge.
                    colIndex++;
                }

            }


            return GraphicsPath;

        }

    }

	#endregion DrawHelper

	#region ResourceHelper
	internal static class ResourceHelper
	{
        private static System.Resources.ResourceManager _resourceManager = null;

        /// <summary>
        /// Created on first use for the Docking.Strings resources in this assembly; GetString
        /// returns null for unknown names.
        /// </summary>
        private static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                    _resourceManager = new System.Resources.ResourceManager("LORREVEX.Framework.WinFormsUI.Docking.Strings", typeof(ResourceHelper).Assembly);

                return _resourceManager;
            }
        }

        public static string GetString(string name)
        {
            return ResourceManager.GetString(name);
        }
    }
	#endregion ResourceHelper

	#region Win32Helper
	internal static class Win32Helper
	{
        /// <summary>
        /// Finds the native window under the screen point and maps it to its owning Control,
        /// returning null if none is found.
        /// </summary>
        public static Control ControlAtPoint(Point pt)
        {
            IntPtr hWnd = NativeMethods.WindowFromPoint(pt);
            return Control.FromChildHandle(hWnd);
        }

		/// <summary>
		/// Puts high in the upper 16 bits and low in the lower, so low 5 and high 2 give
		/// 0x00020005.
		/// </summary>
		public static uint MakeLong(int low, int high)
		{
			return (uint) ((high << 16) + low);
		}

	}
	#endregion Win32Helper
}
