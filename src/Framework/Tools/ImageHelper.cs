/*
 * Two GDI+ bitmap helpers: one scales an image to an exact size with high-quality settings, and
 * the other draws centered text onto a copy. Both return a new bitmap that the caller must
 * dispose, and the input image is left unchanged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace LORREVEX.Framework.Tools
{
    public class ImageHelper
    {
        /// <summary>
        /// Stretches the whole source to width by height without keeping the aspect ratio, and
        /// carries over the source DPI.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    // Mirrored tiling gives the bicubic filter real pixels beyond the source
                    // edges, which avoids a faint border around the result.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        public static Image AddText(Image image, string text, string fontName, Brush color)
        {
            Bitmap bitmap = new Bitmap(image);
            Graphics g = Graphics.FromImage(bitmap);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            // The font size is half the bitmap height in points, so a 64-pixel-tall image gets a
            // 32-point font.
            using (Font font = new Font(fontName, bitmap.Height / 2f))
            {
                g.DrawString(text, font, color, bitmap.Width / 2f, bitmap.Height / 2f, new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            }
            g.Flush();

            image = bitmap;

            return image;
        }
    }
}
