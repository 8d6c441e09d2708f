using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LORREVEX.Framework.Tools
{
    /// <summary>
    /// String helpers. The parameter strings are the comma-separated lists that carry script
    /// arguments and results: "text" with inner quotes doubled, numbers in invariant culture,
    /// arrays in brackets ([1,2] or ["a","b"]), "[]" and "string[]" for empty arrays, null.
    /// </summary>
    public static class StringTools
    {
        /// <summary>
        /// Joins the items' texts with the separator; null gives an empty string.
        /// </summary>
        public static string Join(string separator, IEnumerable values)
        {
            return values == null ? string.Empty : string.Join(separator, values.Cast<object>());
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, ignoring case. An empty oldValue changes nothing.
        /// </summary>
        public static string ReplaceIgnoreCase(string text, string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(oldValue))
            {
                return text;
            }
            return Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Turns a name into a C# identifier: every character that is not a letter, digit or '_'
        /// becomes '_', and a leading digit gets a '_' in front ("1st run" gives "_1st_run").
        /// </summary>
        public static string MakeNameCSharpConform(string name)
        {
            var builder = new StringBuilder();
            foreach (char c in name)
            {
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            }
            if (builder.Length > 0 && char.IsDigit(builder[0]))
            {
                builder.Insert(0, '_');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes the parameters as a parameter string: strings quoted, other values in invariant
        /// culture, arrays in brackets.
        /// </summary>
        public static string CreateParameterString(object[] parameter)
        {
            var items = new List<string>();
            foreach (object o in parameter)
            {
                var array = o as Array;
                if (array == null)
                {
                    items.Add(CreateValueString(o));
                }
                else if (array.Length == 0)
                {
                    items.Add(array is string[] ? "string[]" : "[]");
                }
                else
                {
                    items.Add("[" + string.Join(",", array.Cast<object>().Select(CreateValueString)) + "]");
                }
            }
            return string.Join(",", items);
        }

        /// <summary>
        /// Reads a parameter string: quoted items become strings, bracketed items string[] (when
        /// they hold a quoted item) or double[], "null" null, and every other item a double
        /// (true/false as 1/0). Empty text gives no parameters.
        /// </summary>
        public static object[] ParseParamterString(string text, char separator, char quote)
        {
            return Split(text, separator, quote).Select(item => ParseItem(item, separator, quote)).ToArray();
        }

        private static string CreateValueString(object value)
        {
            var s = value as string;
            if (s != null)
            {
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            }
            return value == null ? "null" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object ParseItem(string item, char separator, char quote)
        {
            if (item == "string[]")
            {
                return new string[0];
            }
            if (item.Length >= 2 && item[0] == '[' && item[item.Length - 1] == ']')
            {
                object[] values = Split(item.Substring(1, item.Length - 2), separator, quote).Select(i => ParseItem(i, separator, quote)).ToArray();
                if (values.Any(v => v is string))
                {
                    return Array.ConvertAll(values, v => Convert.ToString(v, CultureInfo.InvariantCulture));
                }
                return Array.ConvertAll(values, v => (double)v);
            }
            if (item.Length > 0 && item[0] == quote)
            {
                if (item.Length < 2 || item[item.Length - 1] != quote)
                {
                    throw new FormatException("Missing closing quote: " + item);
                }
                string q = quote.ToString();
                return item.Substring(1, item.Length - 2).Replace(q + q, q);
            }
            if (item == "null")
            {
                return null;
            }
            bool flag;
            if (bool.TryParse(item, out flag))
            {
                return flag ? 1.0 : 0.0;
            }
            return double.Parse(item, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits at the separators outside quotes and brackets and trims the items.
        /// </summary>
        private static List<string> Split(string text, char separator, char quote)
        {
            var items = new List<string>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return items;
            }
            bool inQuote = false;
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == quote)
                {
                    inQuote = !inQuote;
                }
                else if (!inQuote && c == '[')
                {
                    depth++;
                }
                else if (!inQuote && c == ']')
                {
                    depth--;
                }
                else if (!inQuote && depth == 0 && c == separator)
                {
                    items.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            items.Add(text.Substring(start).Trim());
            return items;
        }
    }
}
