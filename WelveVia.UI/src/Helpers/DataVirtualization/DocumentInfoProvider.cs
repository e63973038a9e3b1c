/*
 * Supplies pages of document records for data virtualization: it writes paging values into the
 * stored search options and passes them to the document manager. Sorting is done in memory by a
 * DocInfo property named at run time, and the direction alternates on each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WelveVia.Library.DataVirtualization;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;

namespace WelveVia.UI.Helpers.DataVirtualization
{
    public class DocumentInfoProvider : IDataItemsProvider<DocInfo>
    {
        private readonly DocsManager _documentManager;
        private readonly SearchOptions _searchParms;

        /// <summary>
        /// Shared across all properties: None and Descending both lead to an ascending sort next,
        /// and Ascending leads to a descending one.
        /// </summary>
        private SortType _currentSortType;

        public DocumentInfoProvider(DocsManager documentManager, SearchOptions searchParms)
        {
            _documentManager = documentManager;
            _searchParms = searchParms;
        }

        public IList<DocInfo> FetchRange(int skipLines, int maxrows)
        {
            // Overwrites the options object held since construction, so it keeps the last
            // requested page.
            _searchParms.MaxRows = maxrows;
            _searchParms.SkipLines = skipLines;
            return _documentManager.LoadDocuments(_searchParms);
        }

        public IList<DocInfo> FetchAllItems()
        {
            // Zeroes both paging values before loading, unlike FetchRange.
            _searchParms.MaxRows = 0;
            _searchParms.SkipLines = 0;
            return _documentManager.LoadDocuments(_searchParms);
        }

        public IList<DocInfo> Sort(IList<DocInfo> list, string byProp)
        {
           
            var pi = typeof(DocInfo).GetProperty(byProp);
            // Example: Sort("Title") sorts ascending, and a following Sort("Date") sorts
            // descending even though the property changed. Keys are compared as objects, so the
            // property values need a default comparer.
            if (_currentSortType == SortType.None || _currentSortType == SortType.Descending)
            {
                list = list.OrderBy(d => pi.GetValue(d, null)).ToList();
                _currentSortType = SortType.Ascending;
            }
            else
            {
                list = list.OrderByDescending(d => pi.GetValue(d, null)).ToList();
                _currentSortType = SortType.Descending;
            }

            return list;
        }
    }

}
