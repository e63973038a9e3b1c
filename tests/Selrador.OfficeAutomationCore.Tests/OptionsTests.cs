using System.Collections.Generic;
using Selrador.OfficeAutomationCore.GUI;
using Welralin.Fnd.Library;
using Xunit;

namespace Selrador.OfficeAutomationCore.Tests
{
    public class OptionsTests
    {
        private const string InventedKey = "Q29tcGFueTtET0NNQU49MjA5OS0xMi0zMQ==.c2lnbmVk";

        [Fact]
        public void AnInventedPersonalLicenceListsNoProduct()
        {
            WelralinRegistry.WriteCurrentUser("Configuration", "License", InventedKey, false, "");
            var info = new LicenseInfoViewModel();
            try
            {
                info.Initialize();
            }
            finally
            {
                WelralinRegistry.WriteCurrentUser("Configuration", "License", "", false, "");
            }
            Assert.Empty(info.PersonalLiceses);
            Assert.Equal(Properties.Resources.AddPersonalLicense, info.AddButtonText);
        }

        [Fact]
        public void VersionInfoShowsTheSetupVersionAndTheLoadedParts()
        {
            JaltaRix.Globals.AGlobal.AddVersion("Core version 1.2");
            var page = new VersionInfoViewModel();
            page.Initialize();

            Assert.StartsWith("Assembly version ", page.Versions);
            Assert.Contains("Core version 1.2", page.Versions);
        }

        [Fact]
        public void CopiedObjectsArePastedAsOneLineARecordOfTheChosenFields()
        {
            string copied = "!IFS.COPYOBJECT\n$LU=Customer\n$VIEW=CUSTOMER_INFO\n$RECORD=!\n-$1:CUSTOMER_ID=C1\n-$2:NAME=Acme\n-\n$RECORD=!\n-$1:CUSTOMER_ID=C2\n-$2:NAME=Bolt\n-\n";

            var records = FrmPasteSpecial.ParseRecords(copied);

            Assert.Equal(2, records.Count);
            Assert.Equal("Acme", records[0]["2:NAME"]);
            Assert.Equal("C1\tAcme\r\nC2\tBolt".Replace("\r\n", System.Environment.NewLine), FrmPasteSpecial.ToText(records, new List<string> { "1:CUSTOMER_ID", "2:NAME" }));
            Assert.Empty(FrmPasteSpecial.ParseRecords("plain text"));
        }
    }
}
