/*
 * Checks two service rules that run without WPF: grouping document properties by name prefix, and
 * putting document property values into a block's SQL.
 */
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services;
using Jalveza.TemplateBuilder.Properties;
using Jalveza.TemplateBuilder.Services;
using Welralin.Fnd.Base;
using Xunit;

namespace Jalveza.TemplateBuilder.Tests
{
    // The rules of the pane's jobs that need no WPF.
    public class TemplateBuilderTests
    {
        [Fact]
        public void PropertyPrefixesShortenUntilAGroupMatches()
        {
            string approval = "DOCAPR", folder = "DFOLDX", unknown = "QQ";

            // DOCAPR matches the approval group; the prefix is passed by reference so the matched
            // prefix can be read back.
            Assert.Equal(Resources.nodeDocumentApproval_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref approval));
            Assert.Equal(Resources.nodeDocumentFolder_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref folder));
            // DFOLDX has no group of its own, so one character is dropped and DFOLD, left in the
            // variable, matches the folder group.
            Assert.Equal("DFOLD", folder);
            // QQ matches nothing and falls back to the Other group.
            Assert.Equal(Resources.nodeOther_Text, DocumentPropertiesService.GetGroupNameFromPrefix(ref unknown));
        }

        [Fact]
        public void BlockQueryBindsDocumentPropertiesAsQuotedLiterals()
        {
            Globals.AGlobal._docProp = new WelralinDocumentProperties();
            Globals.AGlobal._docProp.PropertyCollection.Add(new WelralinDocProperty("DOC_TITLE", "O'Neil", WELRALINDocPropType.typText));

            // The quote in O'Neil is doubled, and DOC_NO, absent from _docProp, becomes ''; each
            // :NAME is replaced by a space and the quoted value.
            Assert.Equal("select 1 from dual where title = 'O''Neil' and no = ''",
                DocumentBlocksServices.ParseBindVariables("select 1 from dual where title =:DOC_TITLE and no =:DOC_NO"));
            // An empty query gives an empty string.
            Assert.Equal(string.Empty, DocumentBlocksServices.ParseBindVariables(""));
        }
    }
}
