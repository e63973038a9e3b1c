/*
 * Runs the business-object search against the ERP database through the JaltaRix data access, which
 * the constructor logs on. The first test inserts three orders under a random prefix and searches
 * for them. It pages the results through RecordsListProvider two rows at a time and checks the
 * rows, the columns offered for display and how Sort behaves on repeated calls. The second test
 * opens the order type as the search window fills it and finds one new order. It records that
 * order as recently used, then reopens the type to see it listed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;
using WelveVia.UI.Helpers;
using WelveVia.UI.Helpers.DataVirtualization;
using Xunit;

namespace WelveVia.UI.Tests
{
    // The Advanced tab's business-object search as ResultsViewModel pages it, against the ERP stand-in.
    [Collection("ERP")]
    public class ObjectResultsTests
    {
        /// <summary>
        /// Used for the inserts; xUnit makes a new class instance, and so a new logon, for each
        /// test.
        /// </summary>
        private readonly JaltaRix.DataAccess _data = new JaltaRix.DataAccess();

        public ObjectResultsTests() => Erp.LogOn(_data);

        [Fact]
        public void ObjectSearchIsPagedWithTheColumnsItReturned()
        {
            // A random six-character suffix keeps this run's rows apart from others, so the
            // prefix% filter below matches only these three orders.
            string prefix = "WV" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            // P is bound once and concatenated, giving the order numbers prefix1, prefix2 and
            // prefix3.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:P || '1', 'Planned'), (:P || '2', 'Released'), (:P || '3', 'Planned'); end;" };
            cmd.Columns.Add(new DBAttribute("P", prefix, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            var order = new ConnectedObject("CustomerOrder", "Customer Order", "CUSTOMER_ORDER", "CUSTOMER_ORDER") { MruViewName = "CUSTOMER_ORDER" };
            order.Columns.Add(new ConnectedObjectColumn("ORDER_NO", "Order No") { FilterValue = prefix + "%" });
            order.Columns.Add(new ConnectedObjectColumn("STATE", "Status"));
            var service = new ConnectedObjectsAsyncService();
            // The composed query is set on the service before the provider is built over it.
            service.Query = service.ComposeSelectQuery(null, order, true, false, false, null, null, false, null);
            var provider = new RecordsListProvider(service, order);

            var first = provider.FetchRange(0, 2);
            // The second page of two returns the one remaining row; order within pages isn't
            // relied on, so the numbers are sorted before comparing.
            var rest = provider.FetchRange(2, 2);

            Assert.Equal(2, first.Count);
            Assert.Equal(new[] { prefix + "1", prefix + "2", prefix + "3" }, first.Concat(rest).Select(r => r["ORDER_NO"].ToString()).OrderBy(n => n));
            // ColumnsToShow lists only the requested columns, without the OBJKEY that the composed
            // query adds.
            Assert.Equal(new[] { "ORDER_NO", "STATE" }, provider.ColumnsToShow.Select(c => c.Name));
            // Sorting by STATE first puts Released last, after Planned.
            var sorted = provider.Sort(first.Concat(rest).ToList(), "STATE");
            Assert.Equal("Released", sorted.Last()["STATE"]);
            // Sorting the result again by the same column puts Released first, so a repeated sort
            // on one column reverses the order.
            Assert.Equal("Released", provider.Sort(sorted, "STATE").First()["STATE"]);
        }

        [Fact]
        public async Task APickInTheByObjectTabsWindowIsRecentlyUsedTheNextTime()
        {
            // A unique order number lets the search below match exactly one row.
            string no = "WV" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:P, 'Planned'); end;" };
            cmd.Columns.Add(new DBAttribute("P", no, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            var service = new ConnectedObjectsAsyncService();
            // SearchByObjectViewModel.SelectObject's single-selection window for the type, filled as QueryViewModel.LoadInformationAbout
            // fills it; its ConnectedObjectWasInitializedMessage makes the Recently Used panel.
            async Task<ConnectedObject> Opened()
            {
                // Each call builds a fresh type object from the service's metadata, so the second
                // call sees only what was saved in the database, not state left on the first
                // object.
                var type = new ConnectedObject("CustomerOrder", "Customer Order", "CUSTOMER_ORDER");
                var info = await service.GetInformationAboutAsync(type);
                type.Columns.AddRange(info.Columns);
                // MRU ids are applied only when the metadata returned some.
                if (!string.IsNullOrEmpty(info.MruObjIds)) type.SetMostRecentlyUsed(info.MruObjIds);
                (type.KeyNames, type.ViewName, type.BaseViewName, type.MruColumns, type.MruViewName) = (info.KeyNames, info.ViewName, info.BaseViewName, info.MruColumns, info.MruViewName);
                return type;
            }
            var order = await Opened();
            order.Columns.First(c => c.Name == "ORDER_NO").FilterValue = no;
            service.Query = service.ComposeSelectQuery(null, order, true, false, false, null, null, false, null);
            // The single matching row carries the OBJKEY that identifies the pick.
            var row = Assert.Single(await service.GetQueryResultAsync()).Row;

            // The pick (ResultsViewModel.SelectConnectionObject), the panel's OnSelectConnectionObject (which closes the window) and its SaveChanges on closing.
            order.SelectedRowObjKey = row["OBJKEY"].ToString();
            // Resolves the picked row into the object's key fields; ObjectKeyValue then reads
            // ORDER_NO=<no>^, as asserted below.
            await service.SetKeyRefFromObjIdForAsync(order, order.SelectedRowObjId);
            // With no saved list an empty one is started; the pick goes to the front so it counts
            // as the most recent.
            var recent = await service.GetRecentObjectsAsync(order) ?? new RecentlyUsedObjects { ObjectsIdsList = new List<RecentlyUsedProfileValue>() };
            recent.ObjectsIdsList.Insert(0, new RecentlyUsedProfileValue(order.SelectedRowObjKey, order.ObjectKeyValue, order.ObjectKeyDescription));
            // Saving must return a non-null result.
            Assert.NotNull(await service.UpdateMostRecentlyUsedForAsync(order.ObjectNameValue, recent.ObjectsIdsList));

            Assert.Equal("ORDER_NO=" + no + "^", order.ObjectKeyValue);
            // Reopening the type reads the saved list back, and its first row is the order just
            // picked.
            Assert.Equal(no, (await service.GetRecentObjectsAsync(await Opened())).ObjectsDataTable.Rows[0]["ORDER_NO"]);
        }
    }
}
