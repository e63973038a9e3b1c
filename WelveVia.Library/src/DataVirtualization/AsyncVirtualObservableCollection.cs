using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.Library.Properties;

namespace WelveVia.Library.DataVirtualization
{
    /// <summary>
    /// A result list that fetches its rows from an IDataItemsProvider page by page on a worker
    /// thread. The first page is awaited; the next pages follow while CanLoad is true. Items are
    /// added on the awaiting thread (the UI thread when a view model calls it).
    /// </summary>
    public class AsyncVirtualObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IDataItemsProvider<T> _provider;
        private readonly int _pageSize;
        private readonly Stopwatch _watch = new Stopwatch();
        private bool _allLoaded;
        private bool _canLoad = true;
        private bool _isLoading;
        private string _status;

        public AsyncVirtualObservableCollection(IDataItemsProvider<T> provider) : this(provider, 100)
        {
        }

        public AsyncVirtualObservableCollection(IDataItemsProvider<T> provider, int pageSize)
        {
            _provider = provider;
            _pageSize = pageSize;
        }

        public new event PropertyChangedEventHandler PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        public string Status
        {
            get { return _status; }
            private set { _status = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(Status))); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            private set { _isLoading = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoading))); }
        }

        /// <summary>
        /// False holds the loading of further pages (while a filter or a sort is applied); true
        /// resumes it.
        /// </summary>
        public bool CanLoad
        {
            get { return _canLoad; }
            set
            {
                _canLoad = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanLoad)));
                if (value)
                    _ = LoadRemainingPages();
            }
        }

        /// <summary>
        /// Clears the list and loads the first page; returns whether it holds any row. The
        /// remaining pages load afterwards.
        /// </summary>
        public async Task<bool> LoadFirstPage()
        {
            ClearItems();
            _allLoaded = false;
            _watch.Restart();
            await LoadPage();
            _ = LoadRemainingPages();
            return Count > 0;
        }

        /// <summary>
        /// The form a search view calls with its options: they are already the provider's, and the
        /// first page is always loaded afresh.
        /// </summary>
        public Task<bool> LoadFirstPage(SearchOptions options, bool clear) => LoadFirstPage();

        /// <summary>
        /// Sorts every row by the provider's rule: rows not fetched yet are fetched first.
        /// </summary>
        public async Task SortAsync(string byProp)
        {
            var items = new List<T>(this);
            if (!_allLoaded)
            {
                IsLoading = true;
                try
                {
                    items = new List<T>(await Task.Run(() => _provider.FetchAllItems()) ?? new List<T>());
                }
                finally
                {
                    IsLoading = false;
                }
                _allLoaded = true;
                Status = Text("statusFetchedAll");
            }
            var sorted = await Task.Run(() => _provider.Sort(items, byProp));
            ClearItems();
            foreach (var item in sorted)
                Add(item);
        }

        private async Task LoadRemainingPages()
        {
            while (_canLoad && !_allLoaded && !_isLoading)
                await LoadPage();
        }

        private async Task LoadPage()
        {
            IsLoading = true;
            Status = string.Format(Text("statusFetchingData"), _pageSize);
            try
            {
                var start = Count;
                var page = await Task.Run(() => _provider.FetchRange(start, _pageSize));
                if (page != null)
                    foreach (var item in page)
                        Add(item);
                _allLoaded = page == null || page.Count < _pageSize;
            }
            finally
            {
                IsLoading = false;
            }
            Status = _allLoaded
                ? string.Format(Text("statusFetchedAllWithCount"), Count, (int)_watch.Elapsed.TotalSeconds)
                : string.Format(Text("statusFetchedRows"), Count);
        }

        /// <summary>
        /// The status texts come in the product's languages as name_xx_YY; English is the plain name.
        /// </summary>
        private static string Text(string name)
        {
            var culture = CultureInfo.CurrentUICulture.Name.Replace('-', '_');
            return Resources.ResourceManager.GetString(name + "_" + culture, CultureInfo.InvariantCulture)
                   ?? Resources.ResourceManager.GetString(name, CultureInfo.InvariantCulture);
        }
    }
}
