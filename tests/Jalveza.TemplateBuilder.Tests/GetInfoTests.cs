using System;
using Dorvalin.DocMan.Tests;
using JaltaRix;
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
            var data = Erp.LogOn();
            string order = "GI" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, customer_po_no, state) VALUES (:O, 'PO-7', 'Released'); " +
                "INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES ('GI', :O, 'Offer'); INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES ('GI', :O, '1', 'A1', 'Offer'); " +
                "INSERT INTO &AO.DOC_REFERENCE_OBJECT (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref) VALUES ('GI', :O, '1', 'A1', 'CustomerOrder', 'ORDER_NO=' || :O || '^'); end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());

            var properties = GetInfoOfCheckedOutDocument(order);
            Assert.Equal(new object[] { "Offer", "PO-7", "Released" }, new[] { properties["DOC_TITLE"].Value, properties["CUSTOMER_PO_NO"].Value, properties["ORDER_STATE"].Value });
        }

        // The person and employee are the logged-on user's (by the ERP user id, in the user's default company); the project and supplier the connected ones.
        [Fact]
        public void GetInfoWritesTheUsersPersonAndEmployeeAndTheConnectedProjectAndSupplier()
        {
            var data = Erp.LogOn();
            string key = "GP" + Guid.NewGuid().ToString("N").Substring(0, 8), user = Globals.AGlobal._gConnection.UserID;
            data.Execute("begin INSERT INTO &AO.PROJECT (project_id, name) VALUES (:A, 'Bridge'); INSERT INTO &AO.SUPPLIER_INFO (supplier_id, name) VALUES (:A, 'Acme'); " +
                "INSERT INTO &AO.SUPPLIER_INFO_GENERAL (supplier_id, name) VALUES (:A, 'Acme'); INSERT INTO &AO.COMPANY (company, name) VALUES (:A, 'Co'); " +
                "DELETE FROM &AO.USER_FINANCE WHERE userid = :B; INSERT INTO &AO.USER_FINANCE (userid, company) VALUES (:B, :A); " +
                "INSERT INTO &AO.COMPANY_PERSON (company_id, emp_no, person_id) VALUES (:A, 'E1', &AO.Person_Info_API.Get_Id_For_User(:B)), (:A, 'E2', 'NOBODY'); " +
                "INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES ('GI', :A, 'Offer'); INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES ('GI', :A, '1', 'A1', 'Offer'); end;", key, user);
            var doc = new WelralinDocumentInfo { Class = "GI", No = key, Sheet = "1", Rev = "A1" };
            data.AddObjectConnection(doc, "Project", "PROJECT_ID=" + key + "^");
            data.AddObjectConnection(doc, "SupplierInfoGeneral", "SUPPLIER_ID=" + key + "^");

            var properties = GetInfoOfCheckedOutDocument(key);
            Assert.Equal(new object[] { user, "E1", "Bridge", "Acme" }, new[] { properties["PERS_ORACLE_USER"].Value, properties["EMP_NO"].Value, properties["PROJECT_NAME"].Value, properties["SUPPLIER_NAME"].Value });
        }

        // Get Info, as the button runs it, on a new document as a check-out of GI/docNo/1/A1 leaves it.
        private static DocumentProperties GetInfoOfCheckedOutDocument(string docNo)
        {
            var document = PaneTests.NewDocument();
            var properties = (DocumentProperties)document.CustomDocumentProperties;
            properties.Add("Welralin_DocCheckedOut", false, MsoDocProperties.msoPropertyTypeBoolean, true, null);
            foreach (var (name, value) in new[] { ("Welralin_DocCheckedOutByApp", "NativeIFS"), ("Welralin_DocClass", "GI"), ("Welralin_DocNo", docNo), ("Welralin_DocSheet", "1"), ("Welralin_DocRevision", "A1") })
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            ((JaltaRix.ApplicationAPI.WordApi)api).InitializeAllDocuments();
            api.UpdateDocumentState();

            Assert.True(api.GetDocumentInfo(true));
            return properties;
        }
    }
}
