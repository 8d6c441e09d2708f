using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace LORREVEX.Framework.Visualization
{
    /// <summary>
    /// Turns a Color into the text stored in XML files and back ("Red", "255, 10, 20, 30").
    /// </summary>
    public static class ColorXmlConverter
    {
        private static readonly TypeConverter Converter = TypeDescriptor.GetConverter(typeof(Color));

        public static string ConvertToString(Color color)
        {
            // An empty Color is written as an empty string and read back as Color.Empty.
            if (color.IsEmpty)
                return string.Empty;
            if (color.IsNamedColor)
                return color.Name;
            // Colors made from numbers are not named, even when they equal a named color. For
            // example 255, 10, 20, 30 is stored as "255, 10, 20, 30".
            return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", color.A, color.R, color.G, color.B);
        }

        public static Color ConvertToColor(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Color.Empty;
            // The invariant culture makes ',' the list separator on every machine, matching
            // ConvertToString.
            return (Color) Converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }
}
