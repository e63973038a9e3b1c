/*
 * Each check either hands back the value it checked, so it can sit inside an expression, or throws
 * an AssertionException made by Fail. The checks that count matches read no more than two matching
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaRix.Helpers.Assertions
{
    /// <summary>Checks of the code's own assumptions; a failed one throws <see cref="AssertionException"/>.</summary>
    public static class AssertionHelper
    {
        /// <summary>
        /// Fail returns the exception instead of throwing it, so each check below can use it as a
        /// throw expression after ?? or ?:.
        /// </summary>
        public static Exception Fail(string message = "Assertion failed") => new AssertionException(message);

        public static T AssertNotNull<T>(this T value) where T : class => value ?? throw Fail("Value is null");
        // The same check for calls by simple name through "using static", which does not reach extension methods.
        public static T AssertNotNull<T>(T value, string message = "Value is null") where T : class => value ?? throw Fail(message);
        /// <summary>
        /// This check passes only on null and then returns null.
        /// </summary>
        public static T AssertNull<T>(this T value) where T : class => value == null ? null : throw Fail("Value is not null");
        /// <summary>
        /// It returns the value it checked, which can only be true here, so it can close a
        /// condition chain. False throws with the default message.
        /// </summary>
        public static bool AssertTrue(this bool value) => value ? true : throw Fail();
        public static bool AssertFalse(this bool value) => !value ? false : throw Fail();

        public static T AssertCast<T>(this object value)
        {
            if (value is T t) return t;
            // Null passes only when T can hold null. AssertCast<string>(null) gives null, while
            // AssertCast<int>(null) throws "null is not Int32".
            if (value == null && default(T) == null) return default;
            throw Fail($"{value?.GetType().Name ?? "null"} is not {typeof(T).Name}");
        }

        /// <summary>Each element of a non-generic list (for example the rows of a DataView) cast to T.</summary>
        public static IEnumerable<T> AssertCast<T>(this System.Collections.IList source) => source.Cast<object>().Select(item => item.AssertCast<T>());

        public static T AssertSingle<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            // Take(2) is enough to tell one match from none or several, so the rest of the source
            // is not read. Finding two gives the message "found 2" even when there are more.
            var items = (predicate == null ? source : source.Where(predicate)).Take(2).ToList();
            return items.Count == 1 ? items[0] : throw Fail($"Expected one element, found {items.Count}");
        }

        public static T AssertSingleOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            var items = (predicate == null ? source : source.Where(predicate)).Take(2).ToList();
            // No match gives default(T); two or more matches throw.
            return items.Count <= 1 ? items.FirstOrDefault() : throw Fail("Expected at most one element");
        }

        public static T AssertFirst<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            foreach (var item in source)
                if (predicate == null || predicate(item)) return item;
            // Unlike First, a miss throws an AssertionException rather than an
            // InvalidOperationException.
            throw Fail("No element matched");
        }

        /// <summary>
        /// This starts a fresh enumeration to look for one element, then returns the source itself
        /// so the call can wrap a collection inline.
        /// </summary>
        public static C AssertNotEmpty<C>(this C source) where C : System.Collections.IEnumerable =>
            source.GetEnumerator().MoveNext() ? source : throw Fail("Sequence is empty");
    }

    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message) { }
    }
}
