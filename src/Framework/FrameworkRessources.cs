using System.Drawing;

namespace LORREVEX.Framework
{
    /// <summary>
    /// Resources of the framework. The images are blank placeholders.
    /// </summary>
    public static class FrameworkRessources
    {
        public static Bitmap LORREVEXCompanyLogo
        {
            get { return new Bitmap(16, 16); }
        }

        public static Bitmap Hintergrund
        {
            get { return new Bitmap(16, 16); }
        }

        /// <summary>
        /// Compared with the MD5 hash (32 hex digits) of an entered password. It holds no value,
        /// so no hash equals it and no master password exists.
        /// </summary>
        public static string MasterPW
        {
            get { return string.Empty; }
        }
    }
}
