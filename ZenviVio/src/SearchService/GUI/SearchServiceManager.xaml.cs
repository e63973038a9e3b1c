/*
 * Hosts the search starter window: it builds the view model, forwards the view model's results
 * through OnResult, and on Closing cleans up and detaches the view model.
 */
namespace ZenviVio.SearchService.GUI
{
    using System;
    using System.Windows;

    public partial class SearchServiceManager : Window
    {
        public Action<string> OnResult;
        private string _result;
        
        internal SearchServiceManager(SearchServiceMode serviceMode, SearchService searchService)
        {
            InitializeComponent();

            var vm = new SearchServiceManagerViewModel(serviceMode, searchService);
            DataContext = vm;
            // The lambda reads OnResult when a result arrives, so the handler can be assigned
            // after construction, as the search service does.
            vm.OnResult = r => OnResult(r);
            Closing += (sender, args) => { vm.CleanUp(); vm.OnResult = null; vm = null; };
        }
    }
}
