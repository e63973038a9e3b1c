using System.Collections.Generic;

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
    }

}
