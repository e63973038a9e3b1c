/*
 * Wraps a query in a ConnectedObjectsService and serves its rows to a data-virtualization
 * consumer, a page at a time through FetchRange or all at once through FetchAllItems. Whichever
 * fetch first gets rows back also fills Columns from the service, so Columns stays empty until a
 * non-null result arrives. Sort keeps one direction toggle for the whole provider.
 */
namespace ZenviVio.SearchService.DataProviders
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using WelveVia.Library.ConnectedObjectsServices;
    using WelveVia.Library.DataVirtualization;

    internal class SqlResultsDataProvider : IDataItemsProvider<DataRowView>
    {
        private readonly ConnectedObjectsService _connectedObjectsService;
        /// <summary>
        /// Starts at None, so the first Sort is ascending and each later call flips the direction,
        /// even when byProp names a different column.
        /// </summary>
        private SortType _currentSortType;

        public IList<string> Columns { get; private set; }

        public SqlResultsDataProvider(string query)
        {
            _connectedObjectsService = new ConnectedObjectsService
            {
                Query = query
            };
            Columns = new List<string>();
        }

        public IList<DataRowView> FetchRange(int startIndex, int count)
        {
            var res = _connectedObjectsService.GetQueryResult(startIndex, count);
            // A null result leaves Columns untouched, so a later fetch can still fill it.
            if (res == null) return null;

            if (Columns.Count == 0) Columns = _connectedObjectsService.QueryColumns;
            return res;
        }

        public IList<DataRowView> FetchAllItems()
        {
            var res = _connectedObjectsService.GetQueryResult();
            if (res == null) return null;

            if (Columns.Count == 0) Columns = _connectedObjectsService.QueryColumns;
            return res;
        }

        public IList<DataRowView> Sort(IList<DataRowView> list, string byProp)
        {
            if (_currentSortType == SortType.None || _currentSortType == SortType.Descending)
            {
                // Rows whose value is DBNull get key 0 and sort before all others; in the
                // descending branch the same key puts them last.
                list = list.OrderBy(row => row[byProp] == DBNull.Value ? 0 : 1).ThenBy(row => row[byProp]).ToList();
                _currentSortType = SortType.Ascending;
            }
            else
            {
                list = list.OrderByDescending(row => row[byProp] == DBNull.Value ? 0 : 1).ThenByDescending(row => row[byProp]).ToList();
                _currentSortType = SortType.Descending;
            }

            return list;
        }

        private enum SortType
        {
            None,
            Ascending,
            Descending
        }
    }
}
