/*
 * Defines a source of items that can be fetched a range at a time by start index and count,
 * fetched whole, or sorted by a property name, plus the SortType directions.
 */
using System.Collections.Generic;

namespace WelveVia.Library.DataVirtualization
{
    public interface IDataItemsProvider<T>
    {
        IList<T> FetchRange(int startIndex, int count);
        IList<T> FetchAllItems();
        IList<T> Sort(IList<T> list, string byProp);
    }
    public enum SortType
    {
        /// <summary>
        /// No sort applied.
        /// </summary>
        None,
        /// <summary>
        /// Ascending sort applied.
        /// </summary>
        Ascending,
        /// <summary>
        /// Descending sort applied.
        /// </summary>
        Descending
    }
}
