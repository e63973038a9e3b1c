/*
 * Runs the search dialog's document jobs against the ERP database, building each SearchOptions as
 * the dialog's view models would and running it through DocsManager.Instance and
 * DocumentInfoProvider. Erp.LogOn writes the settings, reuses the shared connection and logs on
 * for every test. Each test then creates its own checked-out document of a new class, so
 * assertions can single out that document by class. Tests that change the CheckOutFolder registry
 * value reset it to empty in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using WelveVia.Library;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.FindDocumentService;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.UI.Helpers.DataVirtualization;
using WelveVia.UI.Properties;
using WelveVia.UI.SearchDialogLogic;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using WelveVia.UI.Windows.RevisionHistoryWindow;
using Xunit;
using static JaltaRix.Globals;
using WelveVia.UI.Windows.QuickConnectionsWindow;
using WelveVia.UI.Helpers;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace WelveVia.UI.Tests
{
    // The settings of the ERP stand-in's environment, as the programs read them: ERP_DATABASE_URL, else this machine.
    internal static class Erp
    {
        public static void LogOn(JaltaRix.DataAccess data)
        {
            ErpStandIn.WriteSettings();
            // Opens a connection only when none exists; an existing one is reused as is.
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = ErpStandIn.Connection();
            Assert.True(data.LogOn(false), data.GetLastError());
        }
    }

    // The search dialog's document jobs through DocsManager, against the ERP stand-in (stubs/erp/setup.sh), with the
    // options each tab's view model builds: those view models need the window's view model, which holds WPF types
    // (SizeToContent, Visibility) that Mono can't load.
    [Collection("ERP")]
    public class DocumentSearchTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own DataAccess and
        /// logs on through the constructor.
        /// </summary>
        private readonly JaltaRix.DataAccess _data = new JaltaRix.DataAccess();

        public DocumentSearchTests() => Erp.LogOn(_data);

        // A document of a new class, checked out to the user.
        private WelralinDocumentInfo CheckedOutDocument()
        {
            // The class name is unique per call, e.g. "WV3F2A91BC", so the document's class
            // identifies it in any result list.
            string cls = "WV" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Search'); end;" };
            cmd.Columns.Add(new DBAttribute("C", cls, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "report.docx"), "text");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "report.docx", OriginalFileName = "report.docx", FileExt = "DOCX", Title = cls + " report", FormatSize = "A4", Language = "en" };
            // The check-in must succeed and must not be canceled; both are tested in one
            // assertion.
            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled) && !canceled, _data.GetLastError());
            // Leaves the document checked out to the logged-on user, which the checked-out
            // searches and the check-in tests rely on.
            Assert.True(_data.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty), _data.GetLastError());
            return doc;
        }

        [Fact]
        public void PredefinedCheckedOutSearchCountsAndPagesTheUsersDocuments()
        {
            var doc = CheckedOutDocument();
            // As PredefinedViewModel.RunPredefinedQuery sets it up.
            var options = new SearchOptions { ApplicationType = ADDOMSOType.Word, PreDefinedCondition = "CheckedOut", UseAnyTime = true };

            var provider = new DocumentInfoProvider(DocsManager.Instance, options);
            var found = provider.FetchAllItems();

            // Other checked-out documents of the user may also appear, so only this one is looked
            // for.
            Assert.Contains(found, d => d.Class == doc.Class && d.No == doc.No);
            Assert.True(found.All(d => d.FileState == "Checked Out"));
            // Counting and fetching must agree on the same options.
            Assert.Equal(found.Count, DocsManager.Instance.GetSelectRecordsCount(options));
            // A page of one item starting at 0 is a single document.
            Assert.Single(provider.FetchRange(0, 1));
            // The document is a DOCX, so the same search restricted to Excel never lists its
            // class.
            Assert.DoesNotContain(new DocumentInfoProvider(DocsManager.Instance, new SearchOptions { ApplicationType = ADDOMSOType.Excel, PreDefinedCondition = "CheckedOut", UseAnyTime = true }).FetchAllItems(), d => d.Class == doc.Class);
        }

        [Fact]
        public void RevisionHistoryWindowLoadsTheDocumentsRevisions()
        {
            var doc = CheckedOutDocument();

            // As ObjectConnectionWindow opens it on ShowRevisionHistoryClickedMessage; loading needs no owner.
            var history = new RevisionsHistoryViewModel(doc.No, doc.Rev, null);
            // Waits up to ten seconds for loading to finish. SpinUntil returns false on timeout,
            // which fails the test.
            Assert.True(SpinWait.SpinUntil(() => !history.IsBusy, 10000));

            Assert.Contains(history.DocumentRevisions, r => r.Class == doc.Class && r.Rev == doc.Rev);
            // The window shows the first revision of the list, and titles itself with the
            // NoTitleRev of the document's own revision.
            Assert.Equal(history.DocumentRevisions.First(), history.DocumentInfo);
            Assert.Equal(history.DocumentRevisions.First(r => r.Rev == doc.Rev).NoTitleRev, history.ListTitle);
        }

        [Fact]
        public void SearchByFieldFindsTheTitleWithinTheTimeSpanAndCountsAlike()
        {
            var doc = CheckedOutDocument();
            // As SearchByFieldViewModel's Search and Count set it up (all release levels).
            var options = new SearchOptions { ApplicationType = ADDOMSOType.Word, SearchKeyAttribText = doc.Class.ToLowerInvariant() + " REPORT",
                ReleaseLevel = string.Empty, UseTimeSpan = true, FromDate = DateTime.Now.AddDays(-90), ToDate = DateTime.Now.AddDays(1) };

            var found = new DocumentInfoProvider(DocsManager.Instance, options).FetchAllItems();

            Assert.Equal(doc.No, Assert.Single(found).No);
            Assert.Equal(1, DocsManager.Instance.GetSelectRecordsCount(options));
            // Moving the end of the span to three days ago leaves the just-created document
            // outside it.
            options.ToDate = DateTime.Now.AddDays(-3);
            Assert.Empty(new DocumentInfoProvider(DocsManager.Instance, options).FetchAllItems());
        }

        // A new customer order, connected to the document as FrmObjectConnectionMaintenance connects the object picked
        // in the object-connection window.
        private string ConnectedOrder(WelralinDocumentInfo doc, string suffix)
        {
            // The order number is the unique class plus a suffix, e.g. "WV3F2A91BC" + "O", so each
            // test's order is new.
            string order = doc.Class + suffix;
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            _data.AddObjectConnection(doc, "CustomerOrder", "ORDER_NO=" + order + "^");
            return order;
        }

        [Fact]
        public void ObjectsConnectedToADocumentFindItBySearchByObjectAndAreQuickConnectionsOfItsClass()
        {
            var doc = CheckedOutDocument();
            string order = ConnectedOrder(doc, "O");
            // The connection is stored under its key reference, e.g. "ORDER_NO=WV3F2A91BCO^".
            Assert.Contains(_data.GetObjectConnections(doc).Rows.Cast<DataRow>(), r => r["KEY_REF"].ToString() == "ORDER_NO=" + order + "^");

            // As SearchByObjectViewModel.BuildSearchOptions sets it up.
            var options = new SearchOptions { ApplicationType = ADDOMSOType.Word, LuName = "CustomerOrder", SearchKeyRef = "ORDER_NO=" + order + "^", UseAnyTime = true };
            Assert.Equal(doc.No, Assert.Single(new DocumentInfoProvider(DocsManager.Instance, options).FetchAllItems()).No);
            // A key reference differing by one character finds nothing, so the search matches the
            // whole reference.
            options.SearchKeyRef = "ORDER_NO=" + order + "X^";
            Assert.Empty(new DocumentInfoProvider(DocsManager.Instance, options).FetchAllItems());

            // The quick connections of the class and format then offer that object type.
            var quick = new QuickConnectionsViewModel(new JaltaRix.DocClassFormat(new JaltaRix.DocClass { Value = doc.Class }, new JaltaRix.DocFormat { Value = "A4" }));
            // With only one object type connected in this class, the first slot shows it and the
            // second stays hidden.
            Assert.Equal(new[] { true, false }, new[] { quick.Object1.IsVisible, quick.Object2.IsVisible });
            Assert.Equal(("CustomerOrder", "CUSTOMER_ORDER"), (quick.Object1.LuName, quick.Object1.ViewName.ToUpperInvariant()));
        }

        [Fact]
        public void QuickConnectionsOfAClassConnectedToMoreThanSixObjectTypesFillTheSixSlots()
        {
            var doc = CheckedOutDocument();
            // Seven object types are connected directly, with a placeholder key, to the same
            // revision.
            foreach (var lu in new[] { "Company", "CustomerInfo", "CustomerOrder", "DocClass", "DocFormat", "FndUser", "PersonInfo" })
            {
                var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.DOC_REFERENCE_OBJECT (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref) VALUES (:C, :N, :S, :R, :L, 'KEY=1^'); end;" };
                foreach (var (name, value) in new[] { ("C", doc.Class), ("N", doc.No), ("S", doc.Sheet), ("R", doc.Rev), ("L", lu) })
                    cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
                Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            }

            var quick = new QuickConnectionsViewModel(new JaltaRix.DocClassFormat(new JaltaRix.DocClass { Value = doc.Class }, new JaltaRix.DocFormat { Value = "A4" }));

            // All six slots are visible and each holds a different type, so the seventh type is
            // left out.
            Assert.All(quick.ObjectsData, slot => Assert.True(slot.IsVisible));
            Assert.Equal(6, quick.ObjectsData.Select(slot => slot.LuName).Distinct().Count());
        }

        [Fact]
        public async Task AQuickConnectionSlotOfTheCheckInPanePicksTheObjectOfTheKeyTypedAndNothingForAnUnknownKey()
        {
            var doc = CheckedOutDocument();
            string order = ConnectedOrder(doc, "Q");

            // The slot as CheckInNewViewModel.LoadQuickConnectedObjects makes it for the class and format.
            var row = _data.GetFastConnections(doc.Class, "A4", "").Rows[0];
            var type = new ConnectedObject(row["LU_NAME"].ToString(), row["LU_NAME_TRANS"].ToString(), row["view_name"].ToString());
            var info = await new ConnectedObjectsAsyncService().GetInformationAboutAsync(type);
            // The type gets the columns, keys and views from its information before the slot is
            // built, as Pick does in the library tests.
            type.Columns.AddRange(info.Columns);
            (type.KeyNames, type.ViewName, type.BaseViewName, type.MruViewName) = (info.KeyNames, info.ViewName, info.BaseViewName, info.MruViewName);
            var slot = new QuickConnectedObjectViewModel(type);

            // The slot resolves the typed key at once: SelectedConnectedObject is set before the
            // next line reads it.
            slot.SearchText = order; // the key typed, then Tab
            Assert.Equal(("CustomerOrder", "ORDER_NO=" + order + "^"), (slot.SelectedConnectedObject.ObjectNameValue, slot.SelectedConnectedObject.ObjectKeyValue));
            slot.SearchText = order + "X";
            // An unknown key clears the selection rather than keeping the previous object.
            Assert.Null(slot.SelectedConnectedObject);
        }

        [Fact]
        public void AnOpenSearchWindowSearchesByTheObjectTypeAndTextThatOasSendsThroughThePipes()
        {
            var doc = CheckedOutDocument();
            string order = ConnectedOrder(doc, "P");
            // SearchForDocsCommand's lines (RLS_LVL, OBJ_TYPE; then ATTRIB, OBJECTS, CONTENTS, DEFAULT, KEY_ATTRIB, SEARCH, APP_TYPE, STD_QUERY),
            // read as the open window's pipe servers read them.
            SearchOptions Sent(string objectType, string objects) => SearchPipeProtocol.ObjectSearch(SearchPipeProtocol.ReadSearchRequest(
                new StringReader($"False\n{objects}\nFalse\nTrue\nTrue\n{order}\nWord\n\n"),
                SearchPipeProtocol.Validate(new StringReader($"Latest\n{objectType}\n"), new StringWriter(), t => DocsManager.Instance.ConnectedObjects.Any(o => o.ObjectNameValue == t))));

            Assert.Equal(doc.No, Assert.Single(new DocumentInfoProvider(DocsManager.Instance, Sent("CustomerOrder", "True")).FetchAllItems()).No);
            // With OBJECTS False the document is still among the results; only its presence is
            // checked.
            Assert.Contains(new DocumentInfoProvider(DocsManager.Instance, Sent("CustomerOrder", "False")).FetchAllItems(), d => d.No == doc.No);
            // An empty or unknown object type yields no options at all, so no search is run.
            Assert.Null(Sent("", "True"));
            Assert.Null(Sent("NoSuchType", "True"));
        }

        [Fact]
        public async Task RecentlyUsedDocumentsPanelListsTheDocumentJustCheckedOutFirst()
        {
            var doc = CheckedOutDocument();
            // As QueryViewModel.LoadInformationAbout fills the picked document type and MRUDocumentObjectViewModel.LoadRecentObjects reads it.
            ConnectedObjectsService.ClearCache();
            var service = new ConnectedObjectsAsyncService();
            // Exactly one connectable type is the document type; Single fails otherwise.
            var docIssue = ConnectedObjectsService.GetAllConnectableObjectsList().Single(o => o.MatchesToFindDocumentMode());
            docIssue.SetMostRecentlyUsed((await service.GetInformationAboutAsync(docIssue)).MruObjIds);

            var recent = (await service.GetRecentlyUsedDocumentsAsync(docIssue)).Documents;

            // The newest entry comes first, so the document just checked out is at index 0, with
            // its checked-out state.
            Assert.Equal((doc.Class, doc.No, "Checked Out"), (recent[0].Class, recent[0].No, recent[0].FileState));
        }

        [Fact]
        public async Task RecentlyUsedObjectsAcrossTypesListThePickedObjectWithItsDocument()
        {
            var doc = CheckedOutDocument();
            string order = doc.Class + "O", keyRef = "ORDER_NO=" + order + "^";
            // One block inserts the order and returns its OBJKEY through the output bind :K.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); SELECT objkey INTO :K FROM &AO.CUSTOMER_ORDER WHERE order_no = :O; end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("K", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.DBOutput));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
            _data.AddObjectConnection(doc, "CustomerOrder", keyRef);
            var service = new ConnectedObjectsAsyncService();

            // As MRUConnectedObjectsViewModel.ModifyMruCollection records the picked row and SaveChanges stores it on closing.
            var picked = new RecentlyUsedProfileValue(((DBAttribute)cmd.Columns[1]).Value.ToString(), keyRef, order);
            Assert.NotNull(await service.UpdateMostRecentlyUsedForAsync("CustomerOrder", new List<RecentlyUsedProfileValue> { picked }));

            // LoadAllMruItems, the list shown while no object type is chosen.
            var listed = Assert.Single(await service.GetInformationAboutAllAsync(), o => o.ObjectKeyValue == keyRef);
            // The connected document's title is shown as the entry's description.
            Assert.Equal(("CustomerOrder", "CUSTOMER_ORDER", doc.Title), (listed.ObjectNameValue, listed.ViewName.ToUpperInvariant(), listed.DocumentDescription));
        }

        [Fact]
        public void CheckInExistingAndUndoCheckOutReleaseTheCheckedOutFile()
        {
            // A fresh folder per run, so files from earlier runs cannot be mistaken for this run's
            // check-out.
            var folder = Path.Combine(Path.GetTempPath(), "wvui-checkin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", folder);
            try
            {
                var checkedOut = new DocumentInfoProvider(DocsManager.Instance, new SearchOptions { ApplicationType = ADDOMSOType.Word, PreDefinedCondition = "CheckedOut", UseAnyTime = true });
                // Runs the same steps twice, first with check-in and then with undo check-out,
                // each on its own new document.
                foreach (var checkIn in new[] { true, false })
                {
                    var doc = CheckedOutDocument();
                    // The row the results list hands to its Check in / Undo check-out commands, and its file in the check-out folder.
                    var row = checkedOut.FetchAllItems().Single(d => d.Class == doc.Class);
                    // The local file name is derived from the row's class, number, sheet, revision
                    // and type, as the results list would find the file.
                    var local = Path.Combine(folder, new FindDocumentService().GetLocalFileName(new WelralinDocumentInfo { Class = row.Class, No = row.No, Sheet = row.Sheet, Rev = row.Rev, Type = row.DocumentType }).LocalFileName);
                    File.WriteAllText(local, "edited");

                    var result = checkIn ? DocsManager.Instance.CheckInExisting(row) : DocsManager.Instance.UndoCheckOutDocument(row);

                    Assert.True(result.Succeed, result.ErrorMessage);
                    // Both operations remove the local file and end the checked-out state, so the
                    // row leaves the checked-out list.
                    Assert.False(File.Exists(local));
                    Assert.DoesNotContain(checkedOut.FetchAllItems(), d => d.Class == doc.Class);
                }
            }
            finally
            {
                // Reset even on failure, so later tests do not inherit the temporary folder.
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", string.Empty);
            }
        }
    
        [Fact]
        public void CheckInAndUndoCheckOutRefuseWhatIsNotCheckedOutToTheFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "wvui2-checkout");
            Directory.CreateDirectory(folder);
            // A document in memory whose state is "Checked In", used where a checked-out one is
            // required.
            var checkedIn = new DocInfo { Class = "C", No = "1", Sheet = "1", Rev = "A1", FileState = "Checked In" };
            try
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", folder);
                // A null document gets its own error before any other check.
                Assert.Equal(Resources.errorDocumentInfoNull, DocsManager.Instance.CheckInExisting(null).ErrorMessage);
                Assert.Equal(Resources.errorFileNotCheckedOut, DocsManager.Instance.CheckInExisting(checkedIn).ErrorMessage);
                Assert.Equal(Resources.errorFileNotCheckedOut, DocsManager.Instance.UndoCheckOutDocument(checkedIn).ErrorMessage);

                // Points the setting at a folder that does not exist.
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", Path.Combine(folder, "missing"));
                // The same checked-in document now gets the missing-folder error, so undo
                // check-out checks the folder before the file state.
                Assert.Equal(Resources.errorIfsFolderNotExists, DocsManager.Instance.UndoCheckOutDocument(checkedIn).ErrorMessage);
            }
            finally
            {
                // Reset even on failure, so later tests read an empty CheckOutFolder.
                WelralinRegistry.WriteCurrentUser("Configuration", "CheckOutFolder", string.Empty);
            }
        }
    }
}
