/*
 * Tests the get-info action against a logged-on ERP. Each test inserts rows for a uniquely keyed
 * object and connects a new document revision to it. It then marks a Word document's custom
 * properties as a check-out would, calls GetDocumentInfo and reads the written properties back.
 * CheckedOut does the setup and returns the application API together with the properties
 * collection that the assertions read. The random suffix on every key keeps these rows from
 * clashing with those of earlier runs.
 */
using System;
using Dorvalin.DocMan.Tests;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.CustomQueryDialog;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Xunit;
using DataAccess = JaltaRix.DataAccess;

namespace Jalveza.TemplateBuilder.Tests
{
    // The get-info button's job: the ERP values of the objects connected to a checked-out document written into its properties.
    public class GetInfoTests
    {
        [Fact]
        public void GetInfoWritesTheErpValuesOfTheConnectedCustomerOrderIntoTheDocument()
        {
            // GI plus the first eight hex digits of a new Guid, for example GI3f2a9c1b, serves as
            // both the order number and the document number.
            string order = "GI" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The reference key written is ORDER_NO=<order>^, built in SQL as :K || :O || '^'.
            var api = CheckedOut("INSERT INTO &AO.CUSTOMER_ORDER (order_no, customer_po_no, state) VALUES (:O, 'PO-7', 'Released');", "GI", order, "CustomerOrder", "ORDER_NO=", out var properties);

            Assert.True(api.GetDocumentInfo(true));
            // DOC_TITLE comes from the inserted title row; the PO number and state come from the
            // customer order row.
            Assert.Equal(new object[] { "Offer", "PO-7", "Released" }, new[] { properties["DOC_TITLE"].Value, properties["CUSTOMER_PO_NO"].Value, properties["ORDER_STATE"].Value });
        }

        // The person and employee are the logged-on user's (by the ERP user id, in the user's default company); the project and supplier the connected ones.
        [Fact]
        public void GetInfoWritesTheUsersPersonAndEmployeeAndTheConnectedProjectAndSupplier()
        {
            string key = "GP" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // One key serves as project, supplier and company id, so the single :O binding fills
            // every insert. The user's USER_FINANCE rows are deleted first, which makes the new
            // company the user's only one. E2 belongs to another person, so EMP_NO must be picked
            // by the user's person id.
            var api = CheckedOut("INSERT INTO &AO.PROJECT (project_id, name) VALUES (:O, 'Bridge'); INSERT INTO &AO.SUPPLIER_INFO (supplier_id, name) VALUES (:O, 'Acme'); " +
                "INSERT INTO &AO.SUPPLIER_INFO_GENERAL (supplier_id, name) VALUES (:O, 'Acme'); INSERT INTO &AO.COMPANY (company, name) VALUES (:O, 'Co'); " +
                "DELETE FROM &AO.USER_FINANCE WHERE userid = &AO.Fnd_Session_API.Get_Fnd_User(); INSERT INTO &AO.USER_FINANCE (userid, company) VALUES (&AO.Fnd_Session_API.Get_Fnd_User(), :O); " +
                "INSERT INTO &AO.COMPANY_PERSON (company_id, emp_no, person_id) VALUES (:O, 'E1', &AO.Person_Info_API.Get_Id_For_User(&AO.Fnd_Session_API.Get_Fnd_User())), (:O, 'E2', 'NOBODY');",
                "GI", key, "Project", "PROJECT_ID=", out var properties);
            // A second connection, to the supplier, is added after setup, so the document carries
            // two connected objects.
            Erp.LogOn().AddObjectConnection(new WelralinDocumentInfo { Class = "GI", No = key, Sheet = "1", Rev = "A1" }, "SupplierInfoGeneral", "SUPPLIER_ID=" + key + "^");

            Assert.True(api.GetDocumentInfo(true));
            // PERS_ORACLE_USER is expected to equal the user id of the global connection.
            Assert.Equal(new object[] { Globals.AGlobal._gConnection.UserID, "E1", "Bridge", "Acme" }, new[] { properties["PERS_ORACLE_USER"].Value, properties["EMP_NO"].Value, properties["PROJECT_NAME"].Value, properties["SUPPLIER_NAME"].Value });
        }

        // A document connected to the object (:O) that objectSql writes, as a check-out leaves it, the active one of the shared Word.
        private static IApplicationApi CheckedOut(string objectSql, string cls, string no, string lu, string key, out DocumentProperties properties)
        {
            var data = Erp.LogOn();
            // All statements run in one anonymous PL/SQL block, so a single call writes the object
            // rows and the document's title, issue and reference rows; :C is the class, :O the
            // number, :L the LU name and :K the key prefix.
            var cmd = new DBCommand { CommandString = "begin " + objectSql +
                " INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES (:C, :O, 'Offer'); INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES (:C, :O, '1', 'A1', 'Offer'); " +
                "INSERT INTO &AO.DOC_REFERENCE_OBJECT (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref) VALUES (:C, :O, '1', 'A1', :L, :K || :O || '^'); end;" };
            // Each bind is an input string whose name matches a placeholder in the block.
            foreach (var (name, value) in new[] { ("O", no), ("C", cls), ("L", lu), ("K", key) })
                cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            // If the block fails, the ERP's last error becomes the assertion message.
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            var document = PaneTests.NewDocument();
            properties = (DocumentProperties)document.CustomDocumentProperties;
            // Only the checked-out flag is Boolean (true); the string properties name class,
            // number, sheet 1 and revision A1, and must match the rows inserted above.
            properties.Add("Welralin_DocCheckedOut", false, MsoDocProperties.msoPropertyTypeBoolean, true, null);
            foreach (var (name, value) in new[] { ("Welralin_DocCheckedOutByApp", "NativeIFS"), ("Welralin_DocClass", cls), ("Welralin_DocNo", no), ("Welralin_DocSheet", "1"), ("Welralin_DocRevision", "A1") })
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            // Documents are initialized and the state updated before returning, so the new
            // document's properties are read before the test calls GetDocumentInfo.
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            ((JaltaRix.ApplicationAPI.WordApi)api).InitializeAllDocuments();
            api.UpdateDocumentState();
            return api;
        }

        // An object without a lookup of its own: its view's columns under DocConn_<LU>_, and with the template's default custom query under Custom_<LU>_.
        [Fact]
        public void GetInfoWritesTheColumnsOfAnObjectWithoutALookupUnderItsName()
        {
            string package = "GP" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var api = CheckedOut("INSERT INTO &AO.PACKAGE_OBJECT (package_no, description, state) VALUES (:O, 'Pumps', 'Active');", "GP", package, "PackageObject", "PACKAGE_NO=", out var properties);

            Assert.True(api.GetDocumentInfo(true));
            // A view column is written as DocConn_PackageObject_<column>, so PACKAGE_NO holds the
            // generated package number.
            Assert.Equal(new object[] { package, "Pumps" }, new[] { properties["DocConn_PackageObject_PACKAGE_NO"].Value, properties["DocConn_PackageObject_DESCRIPTION"].Value });
            // The dialog's default query (its WPF busy cursor left out), saved as the dialog saves it.
            new CustomQueryVm("PackageObject", PropertiesTreeItemType.CustomGroup, api) { Query = new UnSupportedObjectsService(api, null).GetDefaultCustomQuery("PackageObject") }.SaveQuery.Execute(null);
            // The second get-info, run after the query is saved, adds the columns under the
            // Custom_PackageObject_ prefix.
            Assert.True(api.GetDocumentInfo(true));
            var state = properties["Custom_PackageObject_STATE"];
            Assert.Equal(new object[] { "Custom_PackageObject_STATE", "Active" }, new[] { state.Name, state.Value });
        }
    }
}
