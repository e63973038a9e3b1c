/*
 * Checks SqlResultsDataProvider in two ways. Against the shared database it pages rows into an
 * AsyncVirtualObservableCollection and reports the query's columns. Without a database its Sort
 * orders rows that are given to it.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using WelveVia.Library.DataVirtualization;
using Xunit;
using ZenviVio.SearchService.DataProviders;

namespace ZenviVio.Tests
{
    // Below the SQL search's window (WPF): the rows and columns its list shows, as SqlDialogViewModel loads them.
    [Collection("ERP")]
    public class SearchTests
    {
        [Fact]
        public async Task TheSearchQueryFillsTheListWithTheErpsRowsAndItsColumns()
        {
            var data = Erp.LogOn();
            string cls = Erp.Unique("S");
            Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Offers'); end;", ("C", cls));
            // The new class code is placed inside the SQL text, so the query matches only this
            // test's row.
            var provider = new SqlResultsDataProvider($"select doc_class, doc_name from &AO.doc_class where doc_class = '{cls}' order by doc_class");
            var rows = new AsyncVirtualObservableCollection<DataRowView>(provider);

            Assert.True(await rows.LoadFirstPage());
            Assert.Equal("Offers", rows.Single().Row["DOC_NAME"]);
            // Each reported name is upper-cased before comparing, so the letter case the provider
            // returns does not matter.
            Assert.Equal(new[] { "DOC_CLASS", "DOC_NAME" }, provider.Columns.Select(c => c.ToUpperInvariant()));
        }

        [Fact]
        public void AColumnWithEmptyValuesSortsWithThemFirst()
        {
            var table = new DataTable();
            table.Columns.Add("DOC_NAME");
            table.Rows.Add("Offers");
            table.Rows.Add(System.DBNull.Value);
            table.Rows.Add("Letters");
            // Sort does not run the query. It orders the rows it is given by the named column,
            // with DBNull first and then text ascending: null, "Letters", "Offers".
            var provider = new SqlResultsDataProvider("select doc_name from &AO.doc_class");
            var sorted = provider.Sort(table.DefaultView.Cast<DataRowView>().ToList(), "DOC_NAME");
            Assert.Equal(new object[] { System.DBNull.Value, "Letters", "Offers" }, sorted.Select(r => r["DOC_NAME"]));
        }
    }
}
