/*
 * Supplies DataRowView pages from a connected-objects query result for data virtualization. On the
 * first fetch that returns rows, it builds the list of columns to show by joining the query's
 * columns with those configured on the connected object. Sorting is done in memory on a named
 * column, and the direction alternates on each call.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.Entities;

namespace WelveVia.UI.Helpers.DataVirtualization
{
    public class RecordsListProvider : IDataItemsProvider<DataRowView>
    {
        /// <summary>
        /// Stays empty until a fetch returns rows; the join is attempted again on every later fetch
        /// for as long as it yields an empty list.
        /// </summary>
        public IList<ConnectedObjectColumn> ColumnsToShow { get; private set; }

        private readonly ConnectedObject _connectionViewItem;
        private SortType _currentSortType;
        private readonly ConnectedObjectsService _connectedObjectsService;

        public RecordsListProvider(ConnectedObjectsService connectionObjectService, ConnectedObject connectionItem)
        {
            _connectionViewItem = connectionItem;
            _connectedObjectsService = connectionObjectService;
            ColumnsToShow = new List<ConnectedObjectColumn>();
        }

        public IList<DataRowView> FetchRange(int startIndex, int count)
        {
            IList<DataRowView> retList = _connectedObjectsService.GetQueryResult(startIndex, count);
            // A null result returns at once and leaves the column list untouched.
            if (retList == null) return null;
            // The column join runs only when there is a connected object to take columns from.
            if (ColumnsToShow.Count == 0 && _connectionViewItem != null)
                ColumnsToShow = _connectedObjectsService.JoinQueryColumnsWith(_connectionViewItem.Columns);
            return retList;
        }


        public IList<DataRowView> FetchAllItems()
        {
            IList<DataRowView> retList = _connectedObjectsService.GetQueryResult();
            if (retList == null) return null;
            if (ColumnsToShow.Count == 0 && _connectionViewItem != null)
                ColumnsToShow = _connectedObjectsService.JoinQueryColumnsWith(_connectionViewItem.Columns);
            return retList;
        }

        public IList<DataRowView> Sort(IList<DataRowView> list, string byProp)
        {
            if (_currentSortType == SortType.None || _currentSortType == SortType.Descending)
            {
                // Rows are keyed through the DataRowView column indexer, so byProp must be a
                // column name of the underlying table. Example: after an ascending sort on any
                // column, the next call sorts descending, whichever column it names.
                list = list.OrderBy(row => row[byProp]).ToList();
                _currentSortType = SortType.Ascending;
            }
            else
            {
                list = list.OrderByDescending(row => row[byProp]).ToList();
                _currentSortType = SortType.Descending;
            }

            return list;
        }
    }
}
