using System.Collections.Generic;
using System.Text;

namespace Oas.Helpers
{
    public static class Functions
    {
        /// <summary>
        /// Returns null instead of throwing when the key is absent.
        /// </summary>
        public static string GetValue(this Dictionary<string, string> values, string key)
        {
            return values.ContainsKey(key) ? values[key] : null;
        }

        /// <summary>Null and DBNull give an empty string.</summary>
        public static string SafeToString(this object value) => value == null || value is System.DBNull ? string.Empty : value.ToString();

        /// <summary>The text of an embedded file (UTF-8, with or without its byte order mark).</summary>
        public static string ToText(this byte[] data) => data == null ? null : Encoding.UTF8.GetString(data).TrimStart('\uFEFF');

        /// <summary>The title as a file name, by JaltaRix's rule.</summary>
        public static string MakeValidFileName(this string name) => JaltaRix.Globals.MakeValidFileName(name);
    }

}
