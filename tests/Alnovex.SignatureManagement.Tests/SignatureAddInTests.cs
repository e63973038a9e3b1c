using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Alnovex.SignatureManagement.GUI;
using Extensibility;
using JaltaRix;
using Microsoft.Office.Core;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using ObveMex.SigPlus;
using Xunit;

namespace Alnovex.SignatureManagement.Tests
{
    // 002 as the host joins it (Connect on the Word stand-in) and its signature-tablet form; both share JaltaRix.Globals.
    [Collection("Globals")]
    public class SignatureAddInTests
    {
        [Fact]
        public void RibbonXmlNamesExactlyConnectsCallbacksAndEveryControlHasItsTexts()
        {
            var connect = new Connect();
            var xml = XDocument.Parse(connect.GetCustomUI("Microsoft.Word.Document"));
            // Takes every attribute value anywhere in the XML whose name starts with on or get, so
            // onAction or getLabel both count; Distinct lets one callback serve several controls.
            var named = xml.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct();
            // A callback here is any public method of Connect, inherited ones included, with
            // exactly one parameter of type IRibbonControl or IRibbonUI; methods with more
            // parameters are not counted.
            var callbacks = typeof(Connect).GetMethods().Where(m => m.GetParameters().Length == 1
                && (m.GetParameters()[0].ParameterType == typeof(IRibbonControl) || m.GetParameters()[0].ParameterType == typeof(IRibbonUI))).Select(m => m.Name).Distinct();
            // Comparing the sorted lists fails both on a name in the XML that Connect lacks and on
            // a one-parameter callback that no attribute names.
            Assert.Equal(callbacks.OrderBy(n => n), named.OrderBy(n => n));

            // Only elements named button are checked, and each must have an id; the id is passed
            // as the assertion message so a failure names the button.
            foreach (var id in xml.Descendants().Where(e => e.Name.LocalName == "button").Select(e => e.Attribute("id").Value))
            {
                Assert.False(string.IsNullOrEmpty(connect.Button_GetLabel(new RibbonControlClass(id))), id);
                Assert.False(string.IsNullOrEmpty(connect.Button_GetSupertip(new RibbonControlClass(id))), id);
            }
        }

        [Fact]
        public void GroupAndButtonsFollowTheConfigurationItemsAndSigningAnOpenPresentationNeedsALogon()
        {
            var connect = new Connect();
            var powerPoint = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            Array custom = new object[0];
            connect.OnConnection(powerPoint, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
            Assert.Equal(ADDOMSOType.PowerPoint, WelralinDebug.Instance.HostType);
            RibbonControlClass group = new RibbonControlClass("grpSignature"), manage = new RibbonControlClass("btnManageSignature"), sign = new RibbonControlClass("btnSignDocument");
            // The finally block sets ConfigObjects back to null, so a failed assertion leaves no
            // configuration items behind for later tests in the collection.
            try
            {
                Globals.Instance.ConfigObjects = null;
                Assert.False(connect.Group_GetVisible(group));
                Assert.False(connect.BtnManageSignature_GetVisible(manage));

                // The bare WELRALIN_SIGN item should show the group but not enable the manage
                // button; the items below, named WELRALIN_SIGN_ plus a control id
                // (WELRALIN_SIGN_btnManageSignature for btnManageSignature), then show and enable
                // it.
                Globals.Instance.ConfigObjects = new List<ConfigObject> { new ConfigObject { ConfigItem = "WELRALIN_SIGN" } };
                Assert.True(connect.Group_GetVisible(group));
                Assert.False(connect.BtnManageSignature_GetEnabled(manage));

                Globals.Instance.ConfigObjects.Add(new ConfigObject { ConfigItem = "WELRALIN_SIGN_btnManageSignature" });
                Globals.Instance.ConfigObjects.Add(new ConfigObject { ConfigItem = "WELRALIN_SIGN_btnSignDocument" });
                Assert.True(connect.BtnManageSignature_GetVisible(manage) && connect.BtnManageSignature_GetEnabled(manage));
                // With both button items present and a presentation open, signing must still stay
                // disabled until InvokeOnLogon(true) raises the logon event.
                powerPoint.Presentations.Open(Path.Combine(Path.GetTempPath(), "offer.pptx"));
                Assert.False(connect.BtnSignDocument_GetEnabled(sign)); // not logged on
                Events.Instance.InvokeOnLogon(true);
                Assert.True(connect.BtnSignDocument_GetEnabled(sign));
            }
            finally { Globals.Instance.ConfigObjects = null; }
        }

        // Signature administration as its ribbon button opens it: the pad's signature saved to Test.asi and Test.jpg, cleared and reloaded.
        [Fact]
        public void SignatureAdministrationSavesClearsAndReloadsThePadsSignature()
        {
            var connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(new Microsoft.Office.Interop.Word.ApplicationClass(), ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
            // The form is expected to write Test.asi and Test.jpg into this folder under the
            // roaming application data folder, and the test reads them from there.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbera", "Signatures");
            string saved = null, cleared = null, reloaded = null;
            // The values set inside the handler are asserted only after BtnSignatureAdmin_OnAction
            // returns, so the form must have opened, been driven from Idle inside its message
            // loop, and closed by then.
            EventHandler onIdle = null;
            onIdle = (s, e) =>
            {
                // Unsubscribing first makes the handler run once, since Idle is raised again each
                // time the message queue empties.
                System.Windows.Forms.Application.Idle -= onIdle;
                var form = System.Windows.Forms.Application.OpenForms.OfType<frmSignatureAdmin>().Single();
                // The pad field and the click handlers are private, so they are reached by
                // reflection under these exact names; renaming any of them breaks this test.
                var pad = (WelralinSigPlus)typeof(frmSignatureAdmin).GetField("sigPlusNET1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                void Click(string handler) => typeof(frmSignatureAdmin).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                // The string set here is what Save should write, so the saved file must not be
                // empty.
                pad.SetSigString("SIGDATA");
                Click("btnSave_Click");
                saved = File.ReadAllText(Path.Combine(folder, "Test.asi"));
                Click("btnSignClear_Click");
                cleared = pad.GetSigString();
                // Browse must reload the pad without asking for a file, because the assertion
                // below needs the pad's string to equal the text of Test.asi.
                Click("btnBrowseSignature_Click");
                reloaded = pad.GetSigString();
                form.Close();
            };
            System.Windows.Forms.Application.Idle += onIdle;
            connect.BtnSignatureAdmin_OnAction(new RibbonControlClass("btnSignatureAdmin"));

            Assert.NotEqual(string.Empty, saved);
            // One tuple comparison asserts both that clearing emptied the pad and that reloading
            // restored exactly the saved text.
            Assert.Equal((string.Empty, saved), (cleared, reloaded));
            // The JPEG written next to the .asi file must have SignatureManager's signature width
            // and height.
            using (var image = Image.FromFile(Path.Combine(folder, "Test.jpg")))
                Assert.Equal(new Size(SignatureManager.SignatureWidth, SignatureManager.SignatureHeight), image.Size);
        }

        // The editor's pad asks the control whether the pad's driver is installed and the pad connected, and reads a
        // signature stored under the key that signing decodes with.
        [Fact]
        public void EditorPadFollowsThePadDriverAndReadsSignaturesUnderTheSigningKey()
        {
            const string driver = @"HKEY_CURRENT_USER\Software\Topaz Systems\SigPlus";
            // GetTempFileName creates the file, so this port path exists until the test deletes
            // it.
            string port = Path.GetTempFileName();
            using (var pad = new WelralinSigPlus())
            using (var signing = new Topaz.SigPlusNET())
            {
                try
                {
                    // An empty value gives neither installed nor connected; the temp file path
                    // gives both; after the file is deleted the pad is still installed but no
                    // longer connected.
                    Registry.SetValue(driver, "TabletComPort", "");
                    Assert.False(pad.GetIsInstalled() || pad.TabletConnectQuery());
                    Registry.SetValue(driver, "TabletComPort", port);
                    Assert.True(pad.GetIsInstalled() && pad.TabletConnectQuery());
                    File.Delete(port);
                    Assert.True(pad.GetIsInstalled() && !pad.TabletConnectQuery());
                }
                finally { Registry.SetValue(driver, "TabletComPort", ""); }

                signing.SetSigString("strokes");
                signing.SetSigSettings(SignatureManager.EncryptionKey);
                string stored = signing.GetSigString();
                pad.SetSigSettings();
                pad.SetSigString(stored);
                Assert.Equal(stored, pad.GetSignatureString());
            }
        }
    }
}
