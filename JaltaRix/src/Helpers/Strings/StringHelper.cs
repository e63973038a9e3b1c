/*
 * Small string extensions: strip one pair of quotes, convert values to and from culture-invariant
 * text, read loose boolean flags, and pull a named regex group. FromInvariantString reverses
 * ToInvariantString for primitive, nullable and enum types.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JaltaRix.Helpers.Strings
{
    public static class StringHelper
    {
        /// <summary>Strips one pair of surrounding double quotes, as Word writes them around a MERGEFIELD name.</summary>
        public static string Unquote(this string value)
        {
            // A lone '"' is too short and is returned as is; only the outer pair goes, so ""a""
            // becomes "a" with its inner quotes kept.
            if (value != null && value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                return value.Substring(1, value.Length - 2);
            return value;
        }

        public static string ToInvariantString(this object value) => value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>The inverse of ToInvariantString.</summary>
        public static T FromInvariantString<T>(this string value)
        {
            if (value == null) return default;
            // A nullable type converts as its underlying type, so "5" read as int? gives 5.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public static bool StrToBoolF(this string value)
        {
            value = value?.Trim();
            // After trimming, only "1", "-1", "true" and "yes" give true, the words in any letter
            // case.
            return !string.IsNullOrEmpty(value) && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value == "-1");
        }
    }

    public static class RegexHelper
    {
        /// <summary>The group "name" of the first match, else the whole match; null when nothing matches.</summary>
        public static string Extract(this string input, string pattern)
        {
            var match = Regex.Match(input ?? string.Empty, pattern);
            if (!match.Success) return null;
            return match.Groups["name"].Success ? match.Groups["name"].Value : match.Value;
        }
    }
}
