/*
 * Adds a string Replace overload that finds the old text under a chosen StringComparison, such as
 * ignoring case, and rebuilds the result piece by piece in a StringBuilder.
 */
using System;
using System.Text;

namespace ZenviVio
{
    static class Extensions
    {
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparisonType)
        {
            // Check inputs.
            if (s == null)
            {
                return null;
            }

            // An empty oldValue must return early: IndexOf finds an empty value at the search
            // start every time, and previousIndex would never advance.
            if (string.IsNullOrEmpty(oldValue))
            {
                return s;
            }




            var sb = new StringBuilder(Math.Min(4096, s.Length));
            var previousIndex = 0;

            // Example with OrdinalIgnoreCase, old "x" and new "-": for "aXbx" the loop copies "a"
            // and "-" (match at 1), then "b" and "-" (match at 3), then finds nothing, giving
            // "a-b-".
            while (true)
            {
                var index = s.IndexOf(oldValue, previousIndex, comparisonType);
                if (index < 0)
                {
                    break;
                }

                sb.Append(s, previousIndex, index - previousIndex);
                sb.Append(newValue);
                // The search resumes after the match, so text inserted from newValue is never
                // rescanned and matches never overlap.
                previousIndex = index + oldValue.Length;
            }

            sb.Append(s, previousIndex, s.Length - previousIndex);
            return sb.ToString();
        }
    }
}
