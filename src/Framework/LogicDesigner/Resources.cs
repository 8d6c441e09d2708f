using System.Drawing;

namespace LORREVEX.Framework.LogicDesigner
{
    /// <summary>
    /// Images of the logic blocks (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static readonly Bitmap debouncerImage = new Bitmap(32, 32);

        public static Bitmap debouncer
        {
            get { return debouncerImage; }
        }
    }
}
