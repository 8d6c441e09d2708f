using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Turns a Font into the text stored in XML files ("Arial, 9.75pt, style=Bold") and back.
    /// </summary>
    public static class FontXmlConverter
    {
        private static readonly TypeConverter Converter = TypeDescriptor.GetConverter(typeof(Font));

        public static string ConvertToString(Font font)
        {
            if (font == null)
                return string.Empty;
            return Converter.ConvertToString(null, CultureInfo.InvariantCulture, font);
        }

        public static Font ConvertToFont(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return (Font) Converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
