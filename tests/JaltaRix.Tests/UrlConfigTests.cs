/*
 * Checks how UrlConfig turns the DocMan registry settings and a document's identity into links.
 * Each test first calls DocMan, which writes ServerUrl, UrlGroup and any extra values under the
 * DocMan key. DocMan also logs on to the ERP if no connection exists yet. Dispose deletes the
 * whole key afterwards, so no test sees another's settings. Doc supplies the class, number, sheet
 * and revision that appear in every expected URL.
 */
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Xunit;
using static JaltaRix.Globals;

namespace JaltaRix.Tests
{
    // The document links UrlConfig builds from the DocMan settings (server, URL group, process and parameter parts).
    [Collection("ERP")]
    public class UrlConfigTests : System.IDisposable
    {
        /// <summary>
        /// The false argument lets the delete pass silently when a test never created the key.
        /// </summary>
        public void Dispose() => Registry.LocalMachine.DeleteSubKeyTree(WelralinRegistry.Root + @"\DocMan", false);

        private static readonly WelralinDocumentInfo Doc = new WelralinDocumentInfo { Class = "LETTER", No = "100", Sheet = "1", Rev = "A1" };

        private static void DocMan(string group, params (string Name, string Value)[] values)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(WelralinRegistry.Root + @"\DocMan"))
            {
                key.SetValue("ServerUrl", "https://erp.test:8080");
                key.SetValue("UrlGroup", group);
                // Each extra pair becomes one string value beside ServerUrl and UrlGroup; passing
                // none writes only those two.
                foreach (var (name, value) in values) key.SetValue(name, value);
            }
            // The logon comes after the registry is written, and only when no connection exists
            // yet, so later calls in the same run reuse it.
            if (AGlobal._gConnection == null) Erp.LogOn(new DataAccess());
        }

        [Fact]
        public void SppLinkTakesProcessAndParametersFromTheSettings()
        {
            DocMan("spp", ("SppProcessUrl", "/sites/docs/default.aspx?"), ("DocIdParams", "CLASS={$Welralin_DocClass}&NO={$Welralin_DocNo}&TYPE={$Welralin_DocType}"));

            // Doc has no type, so TYPE comes out empty (TYPE=), and the expected link carries
            // further parameters after those built from DocIdParams.
            Assert.Equal("https://erp.test:8080/sites/docs/default.aspx?CLASS=LETTER&NO=100&TYPE=&ConfigID=31c0f4cf-4334-4e9f-a650-46a34ba80a36&ConfigType=FORM&APP=InfoDetail&LU_NAME=DocIssue&RunLightMode=True",
                UrlConfig.GetDocumentUrl("info", Doc.DocIdProperties()));
            // A link kind other than "info" yields an empty string, not null.
            Assert.Equal(string.Empty, UrlConfig.GetDocumentUrl("other", Doc.DocIdProperties()));

            // The group is given in capitals here and DocIdParams is emptied; with these settings
            // DocumentInfoUrl is expected to give null.
            DocMan("SPP", ("DocIdParams", ""));
            Assert.Null(UrlConfig.DocumentInfoUrl(Doc.DocIdProperties(), false));
        }

        [Fact]
        public void ProcessLinkFollowsTheUrlGroupOfTheVersion()
        {
            // The version is set on the shared connection and is not reset afterwards, so it stays
            // set for whatever runs next on that connection.
            AGlobal._gConnection.IFSVersion = ADDOIFSVersion.IFS10;
            DocMan("IFS_W");
            // Under "IFS_W" the class, number and revision go into a $filter with spaces and
            // quotes percent-encoded (%20, %27); the sheet is left out.
            Assert.Equal("https://erp.test:8080/main/ifsapplications/web/page/ManageDocuments/DocumentDetail;$filter=DocClass%20eq%20%27LETTER%27%20and%20DocNo%20eq%20%27100%27%20and%20DocRev%20eq%20%27A1%27",
                UrlConfig.GetProcessUrl(Doc.DocIdProperties(), "VIEW"));

            DocMan("IFS_EE");
            string ee = UrlConfig.GetProcessUrl(Doc.DocIdProperties(), "CHECKOUT");
            // The "IFS_EE" link percent-encodes the ?, = and & of the inner frmDocumentContainer
            // query (%3F, %3D, %26) and puts the action last.
            Assert.Equal("https://erp.test:8080/client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:frmDocumentContainer%3FDOC_CLASS%3DLETTER%26DOC_NO%3D100%26DOC_SHEET%3D1%26DOC_REV%3DA1%26ACTION%3DCHECKOUT", ee);
            Assert.True(UrlConfig.IsIfsUrl(ee));
            Assert.False(UrlConfig.HasUrlExternalParameters(ee));
            // RELEASE gets no link under this group, so GetProcessUrl returns null.
            Assert.Null(UrlConfig.GetProcessUrl(Doc.DocIdProperties(), "RELEASE"));
            // The view name is read from the view. segment of the url parameter and stops at the
            // following question mark.
            Assert.Equal("DocTitle", UrlConfig.GetConnectedObjectViewNameFromUrl("https://erp.test/client/runtime/Ifs.Fnd.Explorer.application?url=ifshome:view.DocTitle?CLIENTSEARCH=X"));
        }
    }
}
