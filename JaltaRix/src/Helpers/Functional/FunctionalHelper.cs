/*
 * These are small, stateless extension helpers over integers, sequences, strings and dictionaries.
 * Each is a thin wrapper over a loop or a LINQ or collection call, and none calls another. Set
 * compares and subtracts sequences as sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JaltaRix.Helpers.Functional
{
    public static class FunctionalHelper
    {
        /// <summary>
        /// Both bounds are included, and nothing runs until the result is enumerated. For example,
        /// 1.UpTo(3) yields 1, 2, 3, while 3.UpTo(1) yields nothing.
        /// </summary>
        public static IEnumerable<int> UpTo(this int from, int to) { for (int i = from; i <= to; i++) yield return i; }
        /// <summary>
        /// This counts down with both bounds included: 3.DownTo(1) yields 3, 2, 1.
        /// </summary>
        public static IEnumerable<int> DownTo(this int from, int to) { for (int i = from; i >= to; i--) yield return i; }
        /// <summary>
        /// A count of zero or less runs the action no times.
        /// </summary>
        public static void TimesDo(this int count, Action action) { for (int i = 0; i < count; i++) action(); }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) { foreach (var item in source) action(item); }
        /// <summary>
        /// The index starts at 0 and follows the enumeration order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action) { int i = 0; foreach (var item in source) action(item, i++); }
        /// <summary>ForEach over an untyped collection (an Outlook selection): each item is taken as a T.</summary>
        public static void ForEach<T>(this System.Collections.IEnumerable source, Action<T> action) { foreach (T item in source) action(item); }

        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();
        /// <summary>
        /// Only one step of a new enumerator is taken, so at most one item is read.
        /// </summary>
        public static bool IsEmpty(this System.Collections.IEnumerable source) => !source.GetEnumerator().MoveNext();
        public static bool IsNotEmpty<T>(this IEnumerable<T> source) => source.Any();
        public static bool IsNotEmpty(this System.Collections.IEnumerable source) => source.GetEnumerator().MoveNext();
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// The source is copied into a list first, so later changes to it do not show. The
        /// dictionary overload below wraps its source instead, so changes to that dictionary do
        /// show.
        /// </summary>
        public static ReadOnlyCollection<T> ToReadOnly<T>(this IEnumerable<T> source) => new ReadOnlyCollection<T>(source.ToList());
        public static ReadOnlyDictionary<K, V> ToReadOnly<K, V>(this IDictionary<K, V> source) => new ReadOnlyDictionary<K, V>(source);
        public static T[] MkArray<T>(this T item) => new[] { item };

        /// <summary>Like SingleOrDefault, but more than one match gives the default too instead of throwing.</summary>
        public static T SingleOrDefault2<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            // Take(2) stops after the second match; no match or two matches give default.
            var items = (predicate == null ? source : source.Where(predicate)).Take(2).ToList();
            return items.Count == 1 ? items[0] : default;
        }

        public static string StringJoin<T>(this IEnumerable<T> source, string separator = ", ") => string.Join(separator, source);
        /// <summary>
        /// The end index is exclusive: "abcdef".Slice(1, 4) gives "bcd". An end before the start
        /// makes Substring throw.
        /// </summary>
        public static string Slice(this string value, int start, int end) => value.Substring(start, end - start);
        /// <summary>
        /// ElementAt throws when the index is out of range.
        /// </summary>
        public static T Nth<T>(this IEnumerable<T> source, int index) => source.ElementAt(index);

        /// <summary>
        /// A missing key gives default(V), which is null for reference types and zero for numbers.
        /// </summary>
        public static V GetOrDefault<K, V>(this IDictionary<K, V> dictionary, K key) => dictionary.TryGetValue(key, out V value) ? value : default;
    }

    public static class Set
    {
        /// <summary>
        /// Order and duplicates are ignored, so {1, 1, 2} equals {2, 1}.
        /// </summary>
        public static bool Equal<T>(IEnumerable<T> a, IEnumerable<T> b) => new HashSet<T>(a).SetEquals(b);
        /// <summary>
        /// LINQ Except also drops duplicates from a: {1, 1, 2} minus {2} yields a single 1.
        /// </summary>
        public static IEnumerable<T> Except<T>(IEnumerable<T> a, IEnumerable<T> b) => a.Except(b);
    }
}
