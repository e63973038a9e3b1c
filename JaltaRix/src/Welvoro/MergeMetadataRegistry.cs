using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using JaltaRix.Helpers.Functional;
using JaltaRix.Helpers.Reflection;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Api;

namespace JaltaRix.Welvoro
{
    /// <summary>
    /// What a merge reads from a business type: its readable properties (less [MergeIgnore]), which of them
    /// identify a record ([MergeId]), which hold nested tables, and the names the fields show.
    /// </summary>
    public static class MergeMetadataRegistry
    {
        /// <summary>The merge properties of a type; null for a type that is not a business type (null, string, value types).</summary>
        public static ReadOnlyCollection<PropertyInfo> MergeSchema(this Type type)
        {
            if (type == null || type == typeof(string) || type.IsValueType) return null;
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(MergeIgnoreAttribute), true))
                .ToReadOnly();
        }

        public static ReadOnlyCollection<PropertyInfo> MergeIdSchema(this Type type)
            => MergeSchema(type).Where(p => p.IsDefined(typeof(MergeIdAttribute), true)).ToReadOnly();

        public static bool IsTableMergeProperty(this PropertyInfo property)
            => property != null && property.PropertyType.GetEnumerableElement().MergeSchema()?.Count > 0;

        public static IEnumerable<PropertyInfo> SimpleMergeProperties(this IEnumerable<PropertyInfo> schema) => schema.Where(p => !p.IsTableMergeProperty());
        public static IEnumerable<PropertyInfo> TableMergeProperties(this IEnumerable<PropertyInfo> schema) => schema.Where(p => p.IsTableMergeProperty());

        public static string MergeFieldName(this PropertyInfo property) => property.Name;

        /// <summary>The name the field shows: the [DisplayName] of the property, else its name.</summary>
        public static string MergeDisplayName(this PropertyInfo property, CultureInfo locale = null)
        {
            var display = (DisplayNameAttribute)property.GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault();
            return string.IsNullOrEmpty(display?.DisplayName) ? property.Name : display.DisplayName;
        }

        /// <summary>The identity of a business object (or of a record's object), for example ["Id" = 5, "Code" = A].</summary>
        public static object MergeId(this object obj)
        {
            if (obj is IMergeRecord record) obj = record.Raw;
            var criteria = obj.GetType().MergeIdSchema().Select(p => string.Format(@"""{0}"" = {1}", p.Name, p.GetValue(obj, null)));
            return string.Format("[{0}]", criteria.StringJoin(", "));
        }
    }
}
