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
            // The document as a check-out leaves it.
            var document = PaneTests.NewDocument();
            var properties = (DocumentProperties)document.CustomDocumentProperties;
            properties.Add("Welralin_DocCheckedOut", false, MsoDocProperties.msoPropertyTypeBoolean, true, null);
            foreach (var (name, value) in new[] { ("Welralin_DocCheckedOutByApp", "NativeIFS"), ("Welralin_DocClass", "GI"), ("Welralin_DocNo", order), ("Welralin_DocSheet", "1"), ("Welralin_DocRevision", "A1") })
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            var api = Globals.Instance.CreateApplicationApi(PaneTests.SharedWord);
            ((JaltaRix.ApplicationAPI.WordApi)api).InitializeAllDocuments();
            api.UpdateDocumentState();

            Assert.True(api.GetDocumentInfo(true));
            Assert.Equal(new object[] { "Offer", "PO-7", "Released" }, new[] { properties["DOC_TITLE"].Value, properties["CUSTOMER_PO_NO"].Value, properties["ORDER_STATE"].Value });
        }
    }
}
