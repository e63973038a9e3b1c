/*
 * Checks the add-in's Connect class as the Office host drives it. Connected runs OnConnection in
 * startup mode and then OnStartupComplete on the given application object. The tests compare the
 * ribbon XML from resources with the callbacks Connect exposes and call some of them directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Extensibility;
using Jalveza.TemplateBuilder.Properties;
using Microsoft.Office.Core;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Tests
{
    // The add-in as the host joins it: connected to a stand-in application, its ribbon and callbacks.
    public class ConnectTests
    {
        private static Connect Connected(object application)
        {
            var connect = new Connect();
            // An empty array serves as the custom argument, which both calls take by reference.
            Array custom = new object[0];
            connect.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            connect.OnStartupComplete(ref custom);
            return connect;
        }

        [Fact]
        public void RibbonNamesOnlyCallbacksThatConnectHas()
        {
            var methods = typeof(Connect).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name).ToList();
            // Every attribute, on any element, whose local name starts with "on" or "get" is taken
            // as a callback name.
            var callbacks = XDocument.Parse(Resources.Ribbon).Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct().ToList();

            Assert.Contains("BtnGetInfo_OnClick", callbacks);
            // Except leaves the callback names that have no public instance method on Connect;
            // that list must be empty.
            Assert.Empty(callbacks.Except(methods));
        }

        [Fact]
        public void GroupStaysHiddenWithoutLicenceAndLabelsFollowTheHost()
        {
            var word = Connected(new Word.ApplicationClass());
            var excel = Connected(new Excel.ApplicationClass());
            var control = new RibbonControlClass("btnDeleteProperties_All");

            // No licence is set up here, so the group's visibility callback is expected to give
            // false.
            Assert.False(word.Group_GetVisible(new RibbonControlClass("grpTemplateBuilder")));
            Assert.Equal(Resources.btnDeleteProperties_All_Label, word.Button_GetLabel_WordExcel(control));
            // The same control id gets a different label resource when Connect is attached to
            // Excel.
            Assert.Equal(Resources.btnDeleteProperties_All_Label_Excel, excel.Button_GetLabel_WordExcel(control));
        }
    }
}
