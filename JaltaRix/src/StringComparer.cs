/*
 * Orders strings by invariant-culture rules, optionally ignoring case; the parameterless
 * constructor compares case-sensitively, and null sorts before any string.
 */
using System.Collections.Generic;
using System.Globalization;

namespace JaltaRix
{
    internal class StringComparer : IComparer<string>
    {
        private readonly bool _ignoreCase;

        public StringComparer()
        {
            _ignoreCase = false;
        }

        public StringComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        public int Compare(string x, string y)
        {
            return string.Compare(x, y, _ignoreCase, CultureInfo.InvariantCulture);
        }
    }
}
