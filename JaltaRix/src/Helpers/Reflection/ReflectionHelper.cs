/*
 * These are type-inspection helpers. One finds the item type that a type enumerates; the other
 * finds an attribute on a type or, failing that, on its interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaRix.Helpers.Reflection
{
    public static class ReflectionHelper
    {
        /// <summary>The element type of an IEnumerable&lt;T&gt; type (or of an array); null for other types.</summary>
        public static Type GetEnumerableElement(this Type type)
        {
            // String is excluded even though it enumerates chars, so text is not treated as a
            // sequence.
            if (type == null || type == typeof(string)) return null;
            if (type.IsArray) return type.GetElementType();
            // The type itself may be IEnumerable<T>; otherwise its interfaces are searched. For
            // example, List<int> gives int, and Dictionary<string, int> gives KeyValuePair<string,
            // int>.
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0];
        }
    }
}

namespace JaltaRix.Helpers.Reflection.Attributes
{
    public static class AttributeHelper
    {
        /// <summary>
        /// Attributes on the type itself, including inherited ones when inherit is set, are used
        /// first. Only when there are none are the interfaces searched, and the first match in
        /// GetInterfaces order is taken.
        /// </summary>
        public static T Attr<T>(this Type type, bool inherit) where T : Attribute
            => (T)type.GetCustomAttributes(typeof(T), inherit).FirstOrDefault()
               ?? type.GetInterfaces().SelectMany(i => i.GetCustomAttributes(typeof(T), inherit)).Cast<T>().FirstOrDefault();
    }
}
