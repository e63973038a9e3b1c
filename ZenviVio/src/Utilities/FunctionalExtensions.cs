// JaltaRix's sequence helper that only ZenviVio calls (namespace JaltaRix.Helpers.Functional, as its callers import it).
using System.Collections.Generic;

namespace JaltaRix.Helpers.Functional
{
    public static class FunctionalExtensions
    {
        /// <summary>The position of the first item equal to value, or -1.</summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int index = 0;
            foreach (var item in source)
            {
                if (EqualityComparer<T>.Default.Equals(item, value))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
