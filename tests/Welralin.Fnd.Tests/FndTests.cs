/*
 * Unit tests for the Fnd helpers: attribute and key-reference strings, the debug trace log,
 * registry settings, license checks, the diagnostics HTML report and document file names. The
 * debug and registry tests change shared state and undo it in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals.TorleRianostics;
using Welralin.Fnd.Globals.TorleRianostics.ReportGenerator;
using Welralin.Fnd.Library;
using Xunit;

namespace Welralin.Fnd.Tests
{
    public class ClientSysTests
    {
        [Fact]
        public void AttributeStringIsBuiltWithTheErpSeparatorsAndKeyReferencesAreReadBack()
        {
            string attr = WelralinClientSys.AddToAttr(string.Empty, "DOC_CLASS", "MEMO");
            attr = WelralinClientSys.AddToAttrEmptyValue(attr, "DESCRIPTION6");
            Assert.Equal("DOC_CLASS\u001fMEMO\u001eDESCRIPTION6\u001f\u001e", attr);

            // Key references are NAME=value pairs, each ending in ^.
            const string keyRef = "NO=7^ORDER_NO=A-1^LINE_NO=2^";
            Assert.Equal("A-1", WelralinClientSys.GetKeyReferenceValue("ORDER_NO", keyRef));
            Assert.Equal("7", WelralinClientSys.GetKeyReferenceValue("NO", keyRef));
            // A name that is not present gives an empty string, not null.
            Assert.Equal(string.Empty, WelralinClientSys.GetKeyReferenceValue("PART_NO", keyRef));
        }
    }

    public class DebugTests
    {
        [Fact]
        public void OnlyMessagesWithinTheTraceLevelAreKeptAndWrittenToTheLog()
        {
            // WelralinDebug is a singleton, so the previous TraceLevel is saved and restored in
            // finally.
            var debug = WelralinDebug.Instance;
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            var level = debug.TraceLevel;
            debug.LogFile = log;
            debug.TraceLevel = WELRALINTraceStatus.Warning;
            try
            {
                // Verbose is below the Warning level, so this line is neither kept nor written.
                debug.WriteLine("detail " + log, WELRALINTraceStatus.Verbose);
                debug.WriteLine("problem " + log, WELRALINTraceStatus.Error);
                debug.WriteLine("caller's status " + log, TraceLevel.Error); // another enum is taken by its member's name
                ((TraceListener)debug).WriteLine("listener " + log);

                Assert.Contains(debug.LogItems, i => i.Message == "problem " + log && i.Status == WELRALINTraceStatus.Error);
                Assert.Contains(debug.LogItems, i => i.Message == "caller's status " + log && i.Status == WELRALINTraceStatus.Error);
                // The log path makes each message unique to this run; the line written through the
                // TraceListener interface may only appear with Error status.
                Assert.DoesNotContain(debug.LogItems, i => i.Message.EndsWith(log) && i.Status != WELRALINTraceStatus.Error);
                string text = File.ReadAllText(log);
                Assert.Contains("problem " + log, text);
                Assert.DoesNotContain("detail", text);
            }
            finally
            {
                debug.TraceLevel = level;
                File.Delete(log);
            }
        }
    }

    public class RegistryTests
    {
        [Fact]
        public void UserSettingWinsAndTheCompanySettingIsTheFallback()
        {
            string section = "Test" + Guid.NewGuid().ToString("N");
            string path = WelralinRegistry.Root + @"\" + section;
            try
            {
                using (var key = Registry.LocalMachine.CreateSubKey(path))
                    key.SetValue("Mode", "Company");
                Assert.Equal("Company", WelralinRegistry.ReadCurrentUser(section, "Mode"));
                // Passing false turns off the machine-wide fallback, so the default "none" is
                // returned.
                Assert.Equal("none", WelralinRegistry.ReadCurrentUser(section, "Mode", "none", false));

                WelralinRegistry.WriteCurrentUser(section, "Mode", true);
                // Registry value names ignore case, so "MODE" overwrites the boolean written under
                // "Mode".
                WelralinRegistry.WriteCurrentUser(section, "MODE", "User");
                Assert.Equal("User", WelralinRegistry.ReadCurrentUser(section, "Mode"));
                Assert.Equal("Company", WelralinRegistry.ReadLocalMachine(section, "Mode"));
                // With true, ReadLocalMachine prefers the user's value.
                Assert.Equal("User", WelralinRegistry.ReadLocalMachine(section, "Mode", string.Empty, true));
            }
            finally
            {
                // false means no exception if a tree is already missing.
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
        }
    }

    public class LicenseTests
    {
        [Fact]
        public void InventedAndForgedKeysAreRefused()
        {
            var license = new WelralinLicense { ActiveProduct = WELRALINProducts.OASIFSClient };
            Assert.False(license.ValidateLicense("ABCD-1234-EFGH-5678", false));
            // Well-formed payload.signature key whose signature bytes are invented.
            string forged = Convert.ToBase64String(Encoding.UTF8.GetBytes("Acme;OASIFSClient=2099-12-31"))
                + "." + Convert.ToBase64String(new byte[256]);
            Assert.False(license.ValidateLicense(forged, false));
            // Failed validations leave the state NotInitialized and no user license.
            Assert.Equal(WELRALINLicenseState.NotInitialized, license.CheckLicenseState());
            Assert.Empty(license.GetCurrentUserLicense());
        }
    }

    public class DiagnosticsTests
    {
        [Fact]
        public void ReportListsEveryCheckWithItsOutcome()
        {
            // Without a license or ERP session those two checks fail.
            var results = new TorleRianostics().RunDefaultTests();
            Assert.Contains(results, r => r.Name == "Licence" && !r.Passed);
            Assert.Contains(results, r => r.Name == "ERP session" && !r.Passed);
            // Markup in Details tests HTML escaping.
            results.Add(new TestResult { Name = "Markup", Passed = true, Details = "<b>&" });

            string html = Encoding.UTF8.GetString(new HtmlReportGenerator().Generate(results));
            Assert.StartsWith("<!DOCTYPE html>", html);
            // One <tr><td> per result: splitting gives one more piece than there are rows.
            Assert.Equal(results.Count, html.Split(new[] { "<tr><td>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<td>Licence</td><td style=\"color:red\">Failed</td>", html);
            Assert.Contains("&lt;b&gt;&amp;", html);
        }
    }

    public class BaseFunctionsTests
    {
        // A checked-out file's name is not offered as a new title; any other name is.
        [Fact]
        public void OnlyTheServersFileNamesGiveADocumentId()
        {
            // The document number keeps its own dash ("1000-12"), so the last three dash-separated
            // parts before the extension are sheet, revision and type.
            Assert.True(BaseFunctions.GetDocIDFromFileName("1000-12-1-A1-ORIGINAL.DOCX", out string no, out string sheet, out string rev, out string type, out string ext));
            Assert.Equal(("1000-12", "1", "A1", "ORIGINAL", "DOCX"), (no, sheet, rev, type, ext));
            Assert.False(BaseFunctions.GetDocIDFromFileName("Offer to customer.docx", out _, out _, out _, out _, out _));
            // Same dash count as a server name but refused, so not only the dashes decide.
            Assert.False(BaseFunctions.GetDocIDFromFileName("Budget-2024-final-v2.xlsx", out _, out _, out _, out _, out _));
        }
    }
}
