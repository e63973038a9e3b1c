/*
 * Fills a list of objects from a table, one new T per row, by matching writable properties to
 * columns after dropping underscores and ignoring case. Null cells leave the property at its
 * default. Values convert to the property's type, and nullable types convert through their
 * underlying type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Welralin.Fnd.DataAccess
{
    public static class DataTableExtensions
    {
        /// <summary>One T a row: each writable property takes the column of its name (case and underscores ignored).</summary>
        public static List<T> MapToClass<T>(this DataTable table) where T : new()
        {
            // "ORDER_ID" and "OrderId" both become "ORDERID"; two columns that collide, such as
            // "A_B" and "AB", make ToDictionary throw.
            string Key(string name) => name.Replace("_", string.Empty).ToUpperInvariant();
            var columns = table.Columns.Cast<DataColumn>().ToDictionary(c => Key(c.ColumnName), c => c);
            var result = new List<T>();
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite))
                    if (columns.TryGetValue(Key(property.Name), out DataColumn column) && !row.IsNull(column))
                    {
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        // Strings take the cell's text; other types go through Convert.ChangeType,
                        // which throws if the cell cannot convert.
                        property.SetValue(item, type == typeof(string) ? row[column].ToString() : Convert.ChangeType(row[column], type));
                    }
                result.Add(item);
            }
            return result;
        }
    }
}
