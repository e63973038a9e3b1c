/*
 * Runs ConnectedObjectsService and FindDocumentService against a live database, through the
 * connection and settings that the ErpStandIn helper provides. The constructor writes those
 * settings, turns on UseDocSearchAccessGroup for that environment, keeps the global connection
 * when it is already connected, logs on through the shared DataAccess instance and clears the
 * service cache. Each test inserts its own rows through Sql, with names made by Unique so they
 * cannot clash with rows left by earlier runs. It then picks an object type as Pick does and
 * queries, counts, pages or searches it. The "ERP" collection keeps these tests from running in
 * parallel with each other, because they share the global connection, the registry and the
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using DataAccess = JaltaRix.DataAccess;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;
using WelveVia.Library.FindDocumentService.Entities;
using Xunit;
using static JaltaRix.Globals;

namespace WelveVia.Library.Tests
{
    // 017's jobs against the ERP stand-in (stubs/erp/setup.sh; ERP_DATABASE_URL, else this machine),
    // logged on through the environment settings the programs read.
    [Collection("ERP")]
    public class ErpJobTests
    {
        /// <summary>
        /// A single static instance serves every helper and every test, so all statements go
        /// through the one logged-on session.
        /// </summary>
        private static readonly DataAccess Data = DataAccessSingelton.Instance;

        public ErpJobTests()
        {
            ErpStandIn.WriteSettings();
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
                env.SetValue("UseDocSearchAccessGroup", "True");
            // A connection is made only when there is none or it is not connected; an existing
            // live connection is reused across tests.
            if (AGlobal._gConnection?.Connected != true)
                AGlobal._gConnection = ErpStandIn.Connection();
            // On failure the assertion message is the data layer's last error, so a failed logon
            // shows the database's reason.
            Assert.True(Data.LogOn(false), Data.GetLastError());
            // The cache is cleared so each test reads object type information fresh, including
            // recently used ids that an earlier test may have changed.
            ConnectedObjectsService.ClearCache();
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID in upper case. For example, Unique("C")
        /// gives "C" followed by 8 characters, 9 in all.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        private static void Sql(string plsql, params (string, string)[] binds)
        {
            var cmd = new DBCommand { CommandString = plsql };
            // Each (name, value) pair becomes a string input bind. Every statement binds by name,
            // as :C and :O.
            foreach (var (name, value) in binds) cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(Data.ExecuteDbCommand(cmd), Data.GetLastError());
        }

        // As the search window picks a type: the object is filled from its information.
        private static ConnectedObject Pick(string luName)
        {
            // Single demands exactly one listed type with that name; it throws when there is none
            // or more than one.
            var picked = ConnectedObjectsService.GetAllConnectableObjectsList().Single(o => o.ObjectNameValue == luName);
            var info = new ConnectedObjectsService().GetInformationAbout(picked);
            // The listed object's columns are replaced, not appended to, so it holds only the
            // columns from the information lookup.
            picked.Columns.Clear();
            foreach (var column in info.Columns) picked.Columns.Add(column);
            picked.KeyNames = info.KeyNames;
            // Recently used ids are set only when the information carries any; an empty list
            // leaves the object's own ids alone.
            if (!string.IsNullOrEmpty(info.MruObjIds)) picked.SetMostRecentlyUsed(info.MruObjIds);
            picked.ViewName = info.ViewName;
            picked.BaseViewName = info.BaseViewName;
            picked.MruColumns = info.MruColumns;
            picked.MruViewName = info.MruViewName;
            return picked;
        }

        [Fact]
        public void ObjectTypesAreListedWithTheirColumnsAndAViewWithoutObjkeyIsRefused()
        {
            var order = Pick("CustomerOrder");

            Assert.Equal(("Customer Order", "CUSTOMER_ORDER"), (order.ObjectNameDescription, order.ViewName));
            Assert.Equal(new[] { "ORDER_NO" }, order.KeyNames);
            Assert.Contains(order.Columns, c => c.Name == "CUSTOMER_NO");
            Assert.DoesNotContain(order.Columns, c => c.Name == "OBJKEY");
            // A type built by hand from a view the service refuses throws a plain Exception
            // instead of returning information.
            var error = Assert.Throws<Exception>(() => new ConnectedObjectsService().GetInformationAbout(new ConnectedObject("FndEventLog", "Event Log", "FND_EVENT_LOG")));
            Assert.Equal("Object not found in database", error.Message); // msgObjectNotAvailable_Text in place of "View missing OBJKEY"
        }

        [Fact]
        public void ObjectsAreFoundByTheirFiltersCountedAndPaged()
        {
            string customer = Unique("C");
            // Three orders share one unique customer number; only the "-3" order is Closed.
            Sql("begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, customer_no, state) VALUES (:C || '-1', :C, 'Planned'), (:C || '-2', :C, 'Released'), (:C || '-3', :C, 'Closed'); end;", ("C", customer));
            var order = Pick("CustomerOrder");
            order.Columns.First(c => c.Name == "CUSTOMER_NO").FilterValue = customer;
            // "<>Closed" is a not-equal filter. Together with the customer filter it keeps "-1"
            // and "-2" and drops "-3", so both the rows and the count come to 2.
            order.Columns.First(c => c.Name == "STATE").FilterValue = "<>Closed";
            var service = new ConnectedObjectsService();

            service.Query = service.ComposeSelectQuery(null, order, true, false, false, null, null, false, null);
            var rows = service.GetQueryResult();

            Assert.Equal(new[] { customer + "-1", customer + "-2" }, rows.Select(r => r["ORDER_NO"].ToString()).OrderBy(n => n));
            Assert.Equal(2, service.GetResultCount(null, order, null, true, false, false).Total);
            // Paging with (1, 1) returns one row of the two.
            Assert.Single(service.GetQueryResult(1, 1));
            service.SetKeyRefFromDataRowFor(order, rows[0].Row);
            // The key reference has the form key name, "=", value, "^". For example, "ORDER_NO="
            // followed by the order number and "^".
            Assert.Equal("ORDER_NO=" + rows[0]["ORDER_NO"] + "^", order.ObjectKeyValue);
        }

        [Fact]
        public void RecentlyUsedObjectsAreAddedReadAndClearedAndUnknownIdsDropped()
        {
            string no = Unique("CO");
            Sql("begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;", ("O", no));
            var order = Pick("CustomerOrder");
            var service = new ConnectedObjectsService();
            service.Query = service.ComposeSelectQuery(null, order, false, false, false, null, null, false, null);
            // OBJKEY is read from the result row even though Pick's columns leave it out, so the
            // select still returns it.
            string objkey = service.GetQueryResult().Single(r => r["ORDER_NO"].ToString() == no)["OBJKEY"].ToString();

            // A real objkey and the unknown id "GONE" are saved together. After the cache is
            // cleared and the type is picked again, only the real one is left.
            string saved = service.UpdateMostRecentlyUsedFor("CustomerOrder", new List<RecentlyUsedProfileValue> { new RecentlyUsedProfileValue(objkey, null, null), new RecentlyUsedProfileValue("GONE", null, null) });
            Assert.NotNull(saved);
            ConnectedObjectsService.ClearCache();
            order = Pick("CustomerOrder");
            Assert.Equal(new[] { objkey }, order.MruUsedIds.Select(v => v.ObjectId));
            Assert.Equal(no, service.GetRecentObjectsFor(order).ObjectsDataTable.Rows[0]["ORDER_NO"]);

            // Saving an empty list clears the recently used ids, and GetRecentObjectsFor then
            // returns null rather than an empty table.
            service.UpdateMostRecentlyUsedFor("CustomerOrder", new List<RecentlyUsedProfileValue>());
            Assert.Null(service.GetRecentObjectsFor(Pick("CustomerOrder")));
        }

        // A document checked in through 012 (the job that writes it), connected to an order, with a
        // second revision.
        private static WelralinDocumentInfo NewDocument(string title, string order, string text = "text")
        {
            // The class name is unique, and it also names a temp folder that ends in a backslash;
            // the file is written into that folder.
            string cls = Unique("W"), folder = Path.Combine(Path.GetTempPath(), cls + "\\");
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;", ("C", cls), ("O", order));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), text);
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", OriginalFileName = "letter.docx", FileExt = "DOCX", Title = title, FormatSize = "A4", Language = "en" };
            // The check-in fills doc.No, doc.Sheet and doc.Rev, which the next statement binds.
            // The tests expect the first revision to be "A1".
            Assert.True(Data.CreateAndCheckInDocument(doc, "", "", out _), Data.GetLastError());
            // One block connects the revision to the order by key reference, creates revision "B1"
            // with the comment "second", and checks in a file for "B1". Each document therefore
            // has revisions A1 and B1.
            Sql("begin &AO.Doc_Reference_Object_API.Create_New_Reference(:C, :N, :S, :R, 'CustomerOrder', 'ORDER_NO=' || :O || '^', NULL, NULL);" +
                " &AO.Doc_Issue_API.New_Revision_(:C, :N, :S, :R, 'B1', 'second');" +
                " &AO.Edm_File_API.Check_In_File(:C, :N, :S, 'B1', 'ORIGINAL', 'DOCX', 'letter.docx', NULL, NULL); end;",
                ("C", doc.Class), ("N", doc.No), ("S", doc.Sheet), ("R", doc.Rev), ("O", order));
            return doc;
        }

        [Fact]
        public void DocumentsAreFoundByKeyAttributesObjectsAndReleaseLevelCountedAndPaged()
        {
            string title = Unique("Letter "), order = Unique("CO");
            var doc = NewDocument(title, order);
            var search = new FindDocumentService.FindDocumentService();

            // The title is searched in lower case, so the key attribute search must ignore case to
            // find both revisions.
            var byTitle = new SearchOptions { SearchKeyAttribText = title.ToLowerInvariant() };
            var found = search.LoadDocuments(byTitle);
            Assert.Equal(new[] { "A1", "B1" }, found.Select(d => d.Rev).OrderBy(r => r));
            Assert.All(found, d => Assert.Equal((doc.No, ADDOMSOType.Word, title), (d.No, d.ApplicationType, d.Title)));
            Assert.Equal(2, search.GetSelectRecordsCount(byTitle));
            // MaxRows 1 with SkipLines 1 returns one hit of the two.
            Assert.Single(search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title, MaxRows = 1, SkipLines = 1 }));

            Assert.Equal("B1", search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title, ReleaseLevel = "Latest" }).Single().Rev);
            // "Latest" keeps only B1, and the test expects "Latest_released" to find neither
            // revision.
            Assert.Empty(search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title, ReleaseLevel = "Latest_released" }));

            var byObject = search.LoadDocuments(new SearchOptions { LuName = "CustomerOrder", SearchKeyRef = "ORDER_NO=" + order + "^" });
            Assert.Equal(new[] { "A1", "B1" }, byObject.Select(d => d.Rev).OrderBy(r => r));
            Assert.Contains("CustomerOrder", byObject[0].ObjectConnections);
            // The file is a DOCX and the hits report ADDOMSOType.Word, so a search for Excel finds
            // nothing.
            Assert.Empty(search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title, ApplicationType = ADDOMSOType.Excel }));
            var revisions = search.GetDocumentRevisions(doc.No).Where(r => r.Class == doc.Class);
            // Revisions come newest first, and A1, which was created without a comment, reports an
            // empty string.
            Assert.Equal(new[] { ("B1", "second"), ("A1", "") }, revisions.Select(r => (r.Rev, r.RevisionComments)));
        }

        // A saved query's sort statement orders the hits, also with a time span, and the count of such a query counts them.
        [Fact]
        public void ASortStatementOrdersTheHitsWithATimeSpanAndTheCountCountsThem()
        {
            string title = Unique("Order "), order = Unique("CO");
            var doc = NewDocument(title, order);
            // The extra order by clause is raw SQL on the Dir alias; sorting by Doc_Rev descending
            // puts B1 before A1.
            var sorted = new SearchOptions { SearchKeyAttribText = title, UseAnyTime = true, ExtraOrderByStatement = "Dir.Doc_Rev desc" };
            var search = new FindDocumentService.FindDocumentService();
            try
            {
                Assert.Equal(new[] { "B1", "A1" }, search.LoadDocuments(sorted).Select(d => d.Rev));
                Assert.Equal(2, search.GetSelectRecordsCount(sorted));
            }
            finally
            {
                // The delete runs in finally, so it runs even when an assertion fails. The rows
                // naming the class go first, and DOC_CLASS and the order go last.
                Sql("begin DELETE FROM &AO.DOC_REFERENCE_OBJECT WHERE doc_class = :C; DELETE FROM &AO.EDM_FILE WHERE doc_class = :C; DELETE FROM &AO.DOCUMENT_ISSUE_ACCESS WHERE doc_class = :C;" +
                    " DELETE FROM &AO.DOCUMENT_ISSUE_HISTORY WHERE doc_class = :C; DELETE FROM &AO.DOC_ISSUE WHERE doc_class = :C; DELETE FROM &AO.DOC_TITLE WHERE doc_class = :C;" +
                    " DELETE FROM &AO.DOC_CLASS WHERE doc_class = :C; DELETE FROM &AO.CUSTOMER_ORDER WHERE order_no = :O; end;", ("C", doc.Class), ("O", order));
            }
        }

        // The content search finds the words in the stored files; "distributed to me" the revisions sent to the person;
        // a revision is found only where its access names the person or a group of the person.
        [Fact]
        public void DocumentsAreFoundByContentDistributionAndAccess()
        {
            string title = Unique("Note "), word = Unique("Word"), group = Unique("G");
            var doc = NewDocument(title, Unique("CO"), "The " + word + " is here, " + word + " again.");
            var search = new FindDocumentService.FindDocumentService();

            // The content words may differ in case from the file text. The test expects only the
            // A1 revision to match.
            Assert.Equal(new[] { (doc.No, "A1") }, search.LoadDocuments(new SearchOptions { SearchOraContentText = word.ToLowerInvariant() + " HERE" }).Select(d => (d.No, d.Rev)));
            // One word that is not in the file is enough to find nothing, so every word of the
            // content text has to match.
            Assert.Empty(search.LoadDocuments(new SearchOptions { SearchOraContentText = word + " elsewhere" }));

            // A distribution row for B1, naming the logged-on person, makes B1 the only hit of the
            // "Distributed" condition.
            Sql("begin INSERT INTO &AO.DOC_DIST_LIST (doc_class, doc_no, doc_sheet, doc_rev, receiver_person) VALUES (:C, :N, :S, 'B1', :P); end;",
                ("C", doc.Class), ("N", doc.No), ("S", doc.Sheet), ("P", AGlobal._gConnection.PersonID));
            Assert.Equal(new[] { "B1" }, search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title, PreDefinedCondition = "Distributed" }).Select(d => d.Rev));

            // Removing A1's access rows hides A1 from the person. Access rows for a group the
            // person belongs to bring it back.
            Sql("begin DELETE FROM &AO.DOCUMENT_ISSUE_ACCESS WHERE doc_class = :C AND doc_rev = 'A1'; end;", ("C", doc.Class));
            Assert.Equal(new[] { "B1" }, search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title }).Select(d => d.Rev));
            Sql("begin INSERT INTO &AO.DOCUMENT_ISSUE_ACCESS (doc_class, doc_no, doc_sheet, doc_rev, group_id) VALUES (:C, :N, :S, 'A1', :G); " +
                "INSERT INTO &AO.DOCUMENT_GROUP_MEMBERS (group_id, person_id) VALUES (:G, :P); end;",
                ("C", doc.Class), ("N", doc.No), ("S", doc.Sheet), ("G", group), ("P", AGlobal._gConnection.PersonID));
            Assert.Equal(new[] { "A1", "B1" }, search.LoadDocuments(new SearchOptions { SearchKeyAttribText = title }).Select(d => d.Rev).OrderBy(r => r));
        }

        // IFS 7 has no content search: its from list and conditions leave the contents out, so the select and order do too.
        [Fact]
        public void AContentSearchOnIfs7FindsTheDocumentsByTheOtherCriteria()
        {
            string title = Unique("Memo ");
            var doc = NewDocument(title, Unique("CO"));
            // The connection is global, so its version is put back in finally; otherwise later
            // tests would run as ADDOIFSVersion.IFS7.
            var version = AGlobal._gConnection.IFSVersion;
            AGlobal._gConnection.IFSVersion = ADDOIFSVersion.IFS7;
            try
            {
                var found = new FindDocumentService.FindDocumentService().LoadDocuments(new SearchOptions { SearchKeyAttribText = title, SearchOraContentText = "text" });
                Assert.Contains((doc.No, "A1"), found.Select(d => (d.No, d.Rev)));
            }
            finally
            {
                AGlobal._gConnection.IFSVersion = version;
            }
        }

        // A hit's last handling is its last history line's date, read alike in every UI culture (a Thai one counts years from 543 BC).
        [Fact]
        public void AHitIsLastHandledAtItsLastHistoryLineInAThaiUiCultureToo()
        {
            string title = Unique("Deed ");
            NewDocument(title, Unique("CO"));
            var culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // The UI culture is put back in finally, because it belongs to the test thread. The
            // check allows one day either side of now, so a date misread through the Thai
            // calendar's year count would fall outside the range.
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                var found = new FindDocumentService.FindDocumentService().LoadDocuments(new SearchOptions { SearchKeyAttribText = title });
                Assert.All(found, d => Assert.InRange(d.LastHandled, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        // "My documents for approval": the revisions whose current approval step is the person's.
        [Fact]
        public void DocumentsForApprovalAreTheOnesAtThePersonsStep()
        {
            string title = Unique("Plan ");
            var doc = NewDocument(title, Unique("CO"));
            // The key lists class, number, revision and sheet in that order, with the revision
            // fixed to B1.
            string key = $"DOC_CLASS={doc.Class}^DOC_NO={doc.No}^DOC_REV=B1^DOC_SHEET={doc.Sheet}^";
            // Step 1 belongs to another person and step 2 to the logged-on person, so B1 is not at
            // the person's step until step 1 is approved.
            Sql("begin INSERT INTO &AO.APPROVAL_ROUTING (lu_name, key_ref, step_no, person_id) VALUES ('DocIssue', :K, 1, 'OTHER'), ('DocIssue', :K, 2, :P); end;",
                ("K", key), ("P", AGlobal._gConnection.PersonID));
            var mine = new SearchOptions { SearchKeyAttribText = title, PreDefinedCondition = "Approval" };
            var search = new FindDocumentService.FindDocumentService();

            Assert.Empty(search.LoadDocuments(mine));
            Sql("begin UPDATE &AO.APPROVAL_ROUTING SET approval_status = 'Approved' WHERE key_ref = :K AND step_no = 1; end;", ("K", key));
            Assert.Equal(new[] { "B1" }, search.LoadDocuments(mine).Select(d => d.Rev));
            // r, p and g are declared only as variables for the call's remaining arguments. Once
            // the person's step is approved, B1 drops out of the search.
            Sql("declare r integer; p varchar2(2000); g varchar2(2000); begin &AO.Approval_Routing_API.Approve_Step('DocIssue', :K, r, p, g); end;", ("K", key));
            Assert.Empty(search.LoadDocuments(mine));
        }

        [Fact]
        public void RecentlyUsedDocumentsAreTheCheckedInOnes()
        {
            string title = Unique("Memo ");
            var doc = NewDocument(title, Unique("CO"));
            var docIssue = Pick("DocIssue");

            var recent = new ConnectedObjectsService().GetRecentlyUsedDocumentsFor(docIssue);

            Assert.Contains(recent.Documents, d => d.No == doc.No && d.Rev == doc.Rev);
            // Only a document type gives recently used documents; a customer order type throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new ConnectedObjectsService().GetRecentlyUsedDocumentsFor(Pick("CustomerOrder")));
        }

        [Fact]
        public void FolderTreesListTopNodesThenChildrenWithTheirLocks()
        {
            string top = Unique("F");
            // The top folder has two children: ".2", which is read only and described as "Locked",
            // and ".1", which has no description. The equipment rows form one plant with two
            // children through sup_mch_code.
            Sql("begin INSERT INTO &AO.DOC_FOLDER (folder_sequence, folder_name, description, parent_folder_sequence, read_only, folder_identifier) VALUES" +
                " (:T, :T || ' top', 'Top', NULL, '0', 'A'), (:T || '.2', :T || ' b', 'Locked', :T, '1', 'B'), (:T || '.1', :T || ' a', NULL, :T, '0', 'A');" +
                " INSERT INTO &AO.EQUIPMENT_OBJECT (contract, mch_code, mch_name, sup_mch_code) VALUES ('S1', :T, 'Plant', NULL), ('S1', :T || '.P', 'Pump', :T), ('S1', :T || '.V', 'Valve', :T); end;", ("T", top));
            var service = new ConnectedObjectsService();
            var folders = Pick("DocFolder");
            var def = service.TreeDefinition[0];
            folders.Columns.First(c => c.Name == "FOLDER_NAME").FilterValue = top + "%";

            // The folder tree is definition 0, and its FilterDescription is formatted with an
            // empty string before it is passed in.
            service.Query = service.ComposeSelectQuery(null, folders, false, false, false, string.Format(def.FilterDescription, ""), def, true, string.Empty, true, true);
            var root = Assert.Single(service.GetFirstLevelFolders(def, true));
            var children = service.GetFolderChildren(root.Row[def.FolderId].ToString(), def, true);

            Assert.Equal("Top", root.Description);
            // Children come as ".1" then ".2". The child with a null description shows its folder
            // name, and IsLocked follows read_only.
            Assert.Equal(new[] { (top + " a", false), ("Locked", true) }, children.Select(c => (c.Description, c.IsLocked)));

            var equipment = Pick("EquipmentObject");
            var tree = service.TreeDefinition[2];
            equipment.Columns.First(c => c.Name == "MCH_CODE").FilterValue = top + "%";
            service.Query = service.ComposeSelectQuery(null, equipment, false, false, false, null, tree, true, string.Empty, true, true);
            var plant = Assert.Single(service.GetFirstLevelFolders(tree, true));
            // Equipment children are listed by their parent's code, and the test sorts their names
            // because their order is not checked.
            Assert.Equal(new[] { "Pump", "Valve" }, service.GetFolderChildren(top, tree, true, true).Select(c => c.Description).OrderBy(l => l));
            Assert.Equal("Plant", plant.Description);
        }
    }
}
