/*
 * Checks the Options pages' view models and two helpers without any UI. Covered are the licence
 * page with a stored personal key, the version page, the admin password check, FrmPasteSpecial's
 * parsing of copied object records, and that the ribbon XML resources name the same callbacks
 * Connect has. The licence and password tests write to the current user's Configuration registry
 * key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Selrador.OfficeAutomationCore.GUI;
using Welralin.Fnd.Library;
using Xunit;

namespace Selrador.OfficeAutomationCore.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// A licence key string that Initialize can read but that grants no product.
        /// </summary>
        private const string InventedKey = "Q29tcGFueTtET0NNQU49MjA5OS0xMi0zMQ==.c2lnbmVk";

        [Fact]
        public void AnInventedPersonalLicenceListsNoProduct()
        {
            WelralinRegistry.WriteCurrentUser("Configuration", "License", InventedKey, false, "");
            var info = new LicenseInfoViewModel();
            try
            {
                // The finally block resets the stored key to empty, so later tests see no licence
                // even if Initialize throws.
                info.Initialize();
            }
            finally
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "License", "", false, "");
            }
            Assert.Empty(info.PersonalLiceses);
            // With no personal licence listed, the button offers to add one.
            Assert.Equal(Properties.Resources.AddPersonalLicense, info.AddButtonText);
        }

        [Fact]
        public void VersionInfoShowsTheSetupVersionAndTheLoadedParts()
        {
            // AddVersion registers a loaded part's line, which the page lists after the assembly
            // version.
            JaltaRix.Globals.AGlobal.AddVersion("Core version 1.2");
            var page = new VersionInfoViewModel();
            page.Initialize();

            Assert.StartsWith("Assembly version ", page.Versions);
            Assert.Contains("Core version 1.2", page.Versions);
        }

        [Fact]
        public void CopiedObjectsArePastedAsOneLineARecordOfTheChosenFields()
        {
            // Each $RECORD=! starts a record, each -$n:KEY=value line adds a field keyed as n:KEY,
            // and a bare - ends the record.
            string copied = "!IFS.COPYOBJECT\n$LU=Customer\n$VIEW=CUSTOMER_INFO\n$RECORD=!\n-$1:CUSTOMER_ID=C1\n-$2:NAME=Acme\n-\n$RECORD=!\n-$1:CUSTOMER_ID=C2\n-$2:NAME=Bolt\n-\n";

            var records = FrmPasteSpecial.ParseRecords(copied);

            Assert.Equal(2, records.Count);
            Assert.Equal("Acme", records[0]["2:NAME"]);
            // ToText joins a record's chosen fields with tabs and separates records with the
            // platform's newline.
            Assert.Equal("C1\tAcme\r\nC2\tBolt".Replace("\r\n", System.Environment.NewLine), FrmPasteSpecial.ToText(records, new List<string> { "1:CUSTOMER_ID", "2:NAME" }));
            // Text without the copy header gives no records rather than an error.
            Assert.Empty(FrmPasteSpecial.ParseRecords("plain text"));
        }

        // The OAS admin password that a Windows administrator resets authorizes an Options page (the administrative tasks
        // have it from the base page); none set and a wrong one don't.
        [Fact]
        public void TheAdminPasswordAuthorizesAPage()
        {
            var page = new VersionInfoViewModel();
            // Clears any stored admin password first; with none set, even an empty entry is
            // refused.
            WelralinRegistry.WriteCurrentUser("Configuration", "AdminPassword", "", false, "");
            Assert.False(page.Authorize(string.Empty));
            OptionsPageViewModel.SetAdminPassword("s3cret");
            Assert.False(page.Authorize("wrong"));
            // A correct password also clears IsNotAuthorized.
            Assert.True(page.Authorize("s3cret") && !page.IsNotAuthorized);
        }

        // The shared tab's ribbon XML names exactly the callbacks Connect has.
        [Fact]
        public void RibbonXmlNamesExactlyConnectsCallbacks()
        {
            // Collects public methods whose first parameter is IRibbonControl or IRibbonUI.
            // Distinct folds overloads into one name.
            var callbacks = typeof(Connect).GetMethods().Where(m => m.GetParameters().FirstOrDefault()?.ParameterType == typeof(IRibbonControl)
                || m.GetParameters().FirstOrDefault()?.ParameterType == typeof(IRibbonUI)).Select(m => m.Name).Distinct().OrderBy(n => n);
            // Both ribbon resources must name the same set. Every attribute whose local name
            // starts with on or get, such as onAction or getLabel, counts as a callback.
            foreach (string ribbon in new[] { Properties.Resources.Ribbon, Properties.Resources.Ribbon2010 })
                Assert.Equal(callbacks, XDocument.Parse(ribbon).Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                    .Select(a => a.Value).Distinct().OrderBy(n => n));
        }
    }
}
