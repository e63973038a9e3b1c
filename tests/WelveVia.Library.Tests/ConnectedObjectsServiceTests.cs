/*
 * Checks the SELECT text that ConnectedObjectsService.ComposeSelectQuery builds from an object's
 * columns and their filter values. The constructor sets the global connection before each test,
 * and its application owner appears as the schema prefix in the expected SQL.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.Entities;
using Xunit;
using static JaltaRix.Globals;

namespace WelveVia.Library.Tests
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, so classes sharing the global
    /// connection don't interleave.
    /// </summary>
    [Collection("ERP")]
    public class ConnectedObjectsServiceTests
    {
        public ConnectedObjectsServiceTests()
        {
            AGlobal._gConnection = new WelralinConnection { AppOwner = "IFSAPP", IFSVersion = ADDOIFSVersion.IFS10 };
        }

        /// <summary>
        /// Builds a CUSTOMER_ORDER object with one column per pair; each column's display name
        /// equals its name.
        /// </summary>
        private static ConnectedObject Order(params (string name, string filter)[] columns)
        {
            var order = new ConnectedObject("CustomerOrder", "Customer Order", "CUSTOMER_ORDER", "CUSTOMER_ORDER") { MruViewName = "CUSTOMER_ORDER" };
            foreach (var (name, filter) in columns)
                order.Columns.Add(new ConnectedObjectColumn(name, name) { FilterValue = filter });
            return order;
        }

        [Fact]
        public void ObjectSearchSelectsTheColumnsWithTheirFilters()
        {
            var sql = new ConnectedObjectsService().ComposeSelectQuery(null, Order(("ORDER_NO", "CO1;CO2"), ("STATE", "<>Closed")),
                true, false, false, null, null, false, null);

            // A semicolon list becomes ORed equalities and a leading <> becomes an inequality;
            // OBJKEY is appended after the requested columns, and the rows are ordered by STATE.
            Assert.Equal("SELECT ORDER_NO, STATE, OBJKEY FROM IFSAPP.CUSTOMER_ORDER WHERE (ORDER_NO = 'CO1' OR ORDER_NO = 'CO2') AND (STATE <> 'Closed') ORDER BY STATE", sql);
        }

        [Fact]
        public void TreeSelectKeepsTheParentPlaceholderAndSortsFoldersByName()
        {
            var service = new ConnectedObjectsService();
            var folders = new ConnectedObject("DocFolder", "Folder", "DOC_FOLDER", "DOC_FOLDER");
            folders.Columns.Add(new ConnectedObjectColumn("FOLDER_NAME", "Name") { FilterValue = "A%" });

            // With the first tree definition and the tree flag set, the query gets DISTINCT and an
            // added READ_ONLY column, and the parent condition stays as the literal
            // {PARENT_NODE_CONDITION} token.
            var sql = service.ComposeSelectQuery(null, folders, true, false, false, null, service.TreeDefinition[0], true, null);

            Assert.Equal("SELECT DISTINCT FOLDER_NAME, READ_ONLY FROM IFSAPP.DOC_FOLDER WHERE PARENT_FOLDER_SEQUENCE {PARENT_NODE_CONDITION} AND (FOLDER_NAME LIKE 'A%') ORDER BY FOLDER_NAME", sql);
        }
    }
}
