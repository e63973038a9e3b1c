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
            var named = xml.Descendants().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct();
            var callbacks = typeof(Connect).GetMethods().Where(m => m.GetParameters().Length == 1
                && (m.GetParameters()[0].ParameterType == typeof(IRibbonControl) || m.GetParameters()[0].ParameterType == typeof(IRibbonUI))).Select(m => m.Name).Distinct();
            Assert.Equal(callbacks.OrderBy(n => n), named.OrderBy(n => n));

            foreach (var id in xml.Descendants().Where(e => e.Name.LocalName == "button").Select(e => e.Attribute("id").Value))
            {
                Assert.False(string.IsNullOrEmpty(connect.Button_GetLabel(new RibbonControlClass(id))), id);
                Assert.False(string.IsNullOrEmpty(connect.Button_GetSupertip(new RibbonControlClass(id))), id);
            }
        }

        [Fact]
        public void GroupAndButtonsFollowTheConfigurationItems()
        {
            var connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(new Microsoft.Office.Interop.Word.ApplicationClass(), ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
            RibbonControlClass group = new RibbonControlClass("grpSignature"), manage = new RibbonControlClass("btnManageSignature"), sign = new RibbonControlClass("btnSignDocument");
            try
            {
                Globals.Instance.ConfigObjects = null;
                Assert.False(connect.Group_GetVisible(group));
                Assert.False(connect.BtnManageSignature_GetVisible(manage));

                Globals.Instance.ConfigObjects = new List<ConfigObject> { new ConfigObject { ConfigItem = "WELRALIN_SIGN" } };
                Assert.True(connect.Group_GetVisible(group));
                Assert.False(connect.BtnManageSignature_GetEnabled(manage));

                Globals.Instance.ConfigObjects.Add(new ConfigObject { ConfigItem = "WELRALIN_SIGN_btnManageSignature" });
                Globals.Instance.ConfigObjects.Add(new ConfigObject { ConfigItem = "WELRALIN_SIGN_btnSignDocument" });
                Assert.True(connect.BtnManageSignature_GetVisible(manage) && connect.BtnManageSignature_GetEnabled(manage));
                Assert.False(connect.BtnSignDocument_GetEnabled(sign)); // not logged on
            }
            finally { Globals.Instance.ConfigObjects = null; }
        }

        [Fact]
        public void TabletFormSavesClearsAndReloadsTheSignature()
        {
            using (var form = new frmSignatureAdmin())
            {
                var pad = (WelralinSigPlus)typeof(frmSignatureAdmin).GetField("sigPlusNET1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                void Click(string handler) => typeof(frmSignatureAdmin).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Telbera", "Signatures");

                pad.SetSigString("SIGDATA");
                Click("btnSave_Click");
                Assert.Equal("SIGDATA", File.ReadAllText(Path.Combine(folder, "Test.asi")));
                using (var image = Image.FromFile(Path.Combine(folder, "Test.jpg")))
                    Assert.Equal(new Size(SignatureManager.SignatureWidth, SignatureManager.SignatureHeight), image.Size);

                Click("btnSignClear_Click");
                Assert.Equal(string.Empty, pad.GetSigString());
                Click("btnBrowseSignature_Click");
                Assert.Equal("SIGDATA", pad.GetSigString());
            }
        }
    }
}
