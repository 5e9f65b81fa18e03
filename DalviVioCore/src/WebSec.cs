using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DalviVio.Core
{
    /// <summary>
    /// Checks on the values that the pad sends in its query strings.
    /// </summary>
    public static class WebSec
    {
        public static bool IsAlphanum(string value)
        {
            return value != null && Regex.IsMatch(value, "^[A-Za-z0-9]+$");
        }

        public static bool IsBool(string value)
        {
            return value == "true" || value == "false";
        }

        public static bool IsDouble(string value)
        {
            return value != null && Regex.IsMatch(value, @"^-?\d+(\.\d+)?$") && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        public static bool IsInt(string value)
        {
            return value != null && Regex.IsMatch(value, @"^-?\d+$") && int.TryParse(value, out _);
        }

        /// <summary>
        /// A file or folder name, or a relative path, that can't climb out of the folder it is
        /// appended to: no "..", no drive or stream separator, no control character.
        /// </summary>
        public static bool IsLfiSafe(string value)
        {
            return value != null && !value.Contains("..") && !value.Contains(":") && !value.Any(char.IsControl);
        }

        /// <summary>
        /// Text for a flight plan waypoint id: accents dropped, then only letters, digits,
        /// spaces, '-' and '_' kept.
        /// </summary>
        public static string MsfsEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value.Normalize(NormalizationForm.FormD))
            {
                if (c < 128 && (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '_'))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }
    }
}
