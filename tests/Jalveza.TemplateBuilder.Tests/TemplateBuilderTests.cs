using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Extensibility;
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Jalveza.TemplateBuilder.Properties;
using Jalveza.TemplateBuilder.Services;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Xunit;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace Jalveza.TemplateBuilder.Tests
{
    // The add-in as the host joins it, and the rules of the pane's jobs that need no WPF.
    public class TemplateBuilderTests
    {
        private static Connect Connected(object application)
        {
            var connect = new Connect();
            Array custom = new object[0];
            connect.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            connect.OnStartupComplete(ref custom);
            return connect;
        }

        [Fact]
        public void RibbonNamesOnlyCallbacksThatConnectHas()
        {
            var methods = typeof(Connect).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name).ToList();
            var callbacks = XDocument.Parse(Resources.Ribbon).Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")).Select(a => a.Value).Distinct().ToList();

            Assert.Contains("BtnGetInfo_OnClick", callbacks);
            Assert.Empty(callbacks.Except(methods));
        }

        [Fact]
        public void GroupStaysHiddenWithoutLicenceAndLabelsFollowTheHost()
        {
            var word = Connected(new Word.ApplicationClass());
            var excel = Connected(new Excel.ApplicationClass());
            var control = new RibbonControlClass("btnDeleteProperties_All");

            Assert.False(word.Group_GetVisible(new RibbonControlClass("grpTemplateBuilder")));
            Assert.Equal(Resources.btnDeleteProperties_All_Label, word.Button_GetLabel_WordExcel(control));
            Assert.Equal(Resources.btnDeleteProperties_All_Label_Excel, excel.Button_GetLabel_WordExcel(control));
        }

        [Fact]
        public void PropertyPrefixesShortenUntilAGroupMatches()
        {
            string approval = "DOCAPR", folder = "DFOLDX", unknown = "QQ";

            Assert.Equal(Resources.nodeDocumentApproval_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref approval));
            Assert.Equal(Resources.nodeDocumentFolder_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref folder));
            Assert.Equal("DFOLD", folder);
            Assert.Equal(Resources.nodeOther_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref unknown));
        }

        [Fact]
        public void BlockQueryBindsDocumentPropertiesAsQuotedLiterals()
        {
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("DOC_TITLE", "O'Neil", WELRALINDocPropType.typText));

            Assert.Equal("select 1 from dual where title = 'O''Neil' and no = ''",
                DocumentBlocksServices.ParseBindVariables("select 1 from dual where title =:DOC_TITLE and no =:DOC_NO"));
            Assert.Equal(string.Empty, DocumentBlocksServices.ParseBindVariables(""));
        }
    }
}
