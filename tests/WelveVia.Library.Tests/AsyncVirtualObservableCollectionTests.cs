/*
 * Drives a paged, asynchronously loading observable collection with an in-memory provider that
 * logs each range fetch or full fetch. The tests check the order of fetches, the resulting rows
 * and the status text. Settle polls every 10 ms, at most 200 times (about two seconds), until
 * loading stops and the expected count is reached. The last test holds paging with CanLoad and
 * shows that sorting fetches all rows and orders them with the provider's Sort.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelveVia.Library.DataVirtualization;
using Xunit;

namespace WelveVia.Library.Tests
{
    public class AsyncVirtualObservableCollectionTests
    {
        private sealed class Provider : IDataItemsProvider<int>
        {
            private readonly List<int> _rows;
            public readonly List<string> Calls = new List<string>();
            public Provider(params int[] rows) { _rows = rows.ToList(); }
            public IList<int> FetchRange(int startIndex, int count)
            {
                // Calls is locked because fetches can come from background loading threads.
                lock (Calls) Calls.Add($"{startIndex}+{count}");
                // Skip/Take past the end returns fewer rows or none, which is how the last page
                // comes back short.
                return _rows.Skip(startIndex).Take(count).ToList();
            }
            public IList<int> FetchAllItems() { lock (Calls) Calls.Add("all"); return _rows.ToList(); }
            /// <summary>
            /// Ignores byProp and always sorts ascending.
            /// </summary>
            public IList<int> Sort(IList<int> list, string byProp) => list.OrderBy(i => i).ToList();
        }

        private static async Task Settle(AsyncVirtualObservableCollection<int> c, int count)
        {
            // Stops once loading is over and at least count rows are present; after about two
            // seconds it returns anyway, so a stuck load shows up in the asserts rather than here.
            for (var i = 0; i < 200 && (c.IsLoading || c.Count < count); i++)
                await Task.Delay(10);
        }

        public AsyncVirtualObservableCollectionTests()
        {
            // Pins the UI culture so the status strings compared below come out the same on any
            // machine.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public async Task LoadsFirstPageThenTheRestInPages()
        {
            var provider = new Provider(5, 4, 3, 2, 1);
            var rows = new AsyncVirtualObservableCollection<int>(provider, 2);

            Assert.True(await rows.LoadFirstPage());
            await Settle(rows, 5);

            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, rows);
            // Page size 2 over 5 rows gives 0+2, 2+2, then 4+2, which returns only the last row.
            Assert.Equal(new[] { "0+2", "2+2", "4+2" }, provider.Calls);
            Assert.StartsWith("Loaded all 5 rows from database in ", rows.Status);
        }

        [Fact]
        public async Task EmptyResultHasNoRows()
        {
            var rows = new AsyncVirtualObservableCollection<int>(new Provider());
            // With no rows the first page loads nothing and LoadFirstPage returns false.
            Assert.False(await rows.LoadFirstPage());
        }

        [Fact]
        public async Task CanLoadHoldsPagesAndSortFetchesAllRows()
        {
            var provider = new Provider(5, 4, 3, 2, 1);
            var rows = new AsyncVirtualObservableCollection<int>(provider, 2);
            rows.CanLoad = false;

            await rows.LoadFirstPage();
            await Task.Delay(50);
            Assert.Equal(new[] { 5, 4 }, rows);
            Assert.Equal("Fetched 2 rows from all rows in database", rows.Status);

            await rows.SortAsync("any");
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, rows);
            Assert.Equal("Loaded all rows from database!", rows.Status);

            rows.CanLoad = true;
            await Task.Delay(50);
            // Re-enabling CanLoad fetches nothing more, because the sort already loaded every row.
            Assert.Equal(new[] { "0+2", "all" }, provider.Calls);
        }
    }
}
