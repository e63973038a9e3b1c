using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelveVia.UI.Helpers
{
    /// <summary>AddRange for the observable collections of the view models (items of another static type are cast).</summary>
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
                list.Add(item);
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable items)
        {
            list.AddRange(items.Cast<T>());
        }
    }
}
