/*
 * Builds Windows Forms dialogs from dynamic-dialog XML with UIGenerator, shows them and drives
 * their controls to check what the generated dialog does. Most tests deserialize a small XML
 * dialog and generate a GeneratedUI. They find controls by key through its DynamicMappings, set
 * values on them, then read other controls, CommonParams or the parser and validator results. The
 * LOV, quick-connection and preview-number tests first write the ErpStandIn settings and put a new
 * connection in the JaltaRix globals, because their controls reach the database. CommonParams is
 * reached through CompilerContext.CompilerBase rather than through a dialog, and the check-in
 * script and the quick connections leave their results there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using Dialog = Telbera.DynamicDialog.Models.DynamicDialog;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Tests
{
    public class GeneratedDialogTests
    {
        private const string Xml = @"<DynamicDialog><Controls>
 <Group Id='1' Label='Document'><Controls>
  <Control Key='title' Type='string' Label='Title' Group='1'><Parameters><Parameter Key='default_text' Value='[@dynamic_title.x]'/></Parameters></Control>
  <Control Key='kind' Type='combobox' Label='Kind' Group='1' Sequence='1'><Parameters><Parameter Key='items' Value='a,b'/></Parameters></Control>
  <Control Key='pages' Type='int' Label='Pages' Group='1' Sequence='2'/>
  <Control Key='states' Type='state_list_tester' Label='States' Group='1' Sequence='3'/>
  <Control Key='checkin' Type='check_in_buttons' Label='' Group='1' Sequence='4'>
   <Parameters><Parameter Key='OnCheckInClick' Value='CommonParams[&quot;result&quot;] = &quot;[@kind.value]/[@pages.value]&quot;;'/></Parameters>
   <Conditions><Condition DependentOf='kind' Operator='Equals' Value='b'/><Condition DependentOf='pages' Operator='NotEquals' Value=''/></Conditions>
  </Control>
 </Controls></Group>
 <Group Id='2' Label='Items list'><Controls><Control Key='other' Type='string' Group='2'/></Controls></Group>
</Controls></DynamicDialog>";

        /// <summary>
        /// Generates the shared dialog with group 2 passed to Generate (the check-in test expects
        /// no mapping for that group's 'other') and with the given control keys excluded. Both
        /// dynamic parameters are set before the form is shown: 'dynamic_title' feeds the title's
        /// default text, read back as 'Report', and 'state_list_tester_states' gives the state list
        /// the two entries that the state test selects by index.
        /// </summary>
        private static GeneratedUI Show(params string[] excludeControls)
        {
            var dialog = Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
            GeneratedUI ui = new UIGenerator().Generate(dialog, new[] { 2 }, excludeControls);
            ui.DynamicParameters["dynamic_title"] = "Report";
            ui.DynamicParameters["state_list_tester_states"] = "first,second";
            // The first mapping's control is used only to reach its form and show it.
            ui.DynamicMappings[0].WindowsFormsControl.Control.FindForm().Show();
            return ui;
        }

        private static T Get<T>(GeneratedUI ui, string key) where T : Control
        {
            // Single throws when no mapping or more than one has the key, so a missing or excluded
            // control fails the calling test here; the cast throws if the control has another
            // type.
            return (T)ui.DynamicMappings.Single(m => m.Key == key).WindowsFormsControl.Control;
        }

        [Fact]
        public void CheckIn_IsEnabledByItsConditionsAndRunsTheScriptWithTheDialogsValues()
        {
            GeneratedUI ui = Show();
            Button checkIn = Get<Control>(ui, "checkin").Controls.OfType<Button>().Single();

            Assert.Equal("Report", Get<TextBox>(ui, "title").Text);
            Assert.DoesNotContain(ui.DynamicMappings, m => m.Key == "other");
            // Kind has no selection and pages is empty, so check-in starts disabled; index 1 then
            // picks 'b' from the items 'a,b', and pages gets '12'.
            Assert.False(Get<Control>(ui, "checkin").Enabled);

            Get<ComboBox>(ui, "kind").SelectedIndex = 1;
            Get<TextBox>(ui, "pages").Text = "12";
            Assert.True(Get<Control>(ui, "checkin").Enabled);

            // The click runs the OnCheckInClick script with its tokens replaced by the current
            // values, so CommonParams holds 'b/12'.
            checkIn.PerformClick();
            Assert.Equal("b/12", CompilerContext.CompilerBase.CommonParams["result"]);
        }

        [Fact]
        public void StateChange_SavesTheOtherControlsAndRestoresThemWhenTheStateComesBack()
        {
            GeneratedUI ui = Show("checkin");
            ListBox states = Get<Control>(ui, "states").Controls.OfType<ListBox>().Single();
            TextBox pages = Get<TextBox>(ui, "pages");

            // Each state keeps its own values for the other controls: '1' is typed under 'first',
            // switching to 'second' clears pages, '2' is typed there, and returning to 'first'
            // brings back '1', not '2'.
            states.SelectedIndex = 0;
            pages.Text = "1";
            states.SelectedIndex = 1;
            Assert.Equal(string.Empty, pages.Text);
            pages.Text = "2";
            states.SelectedIndex = 0;

            Assert.Equal("1", pages.Text);
        }

        [Fact]
        public void Lov_ListsTheRowsOfItsSqlOnceTheControlItNamesHasAValue()
        {
            // The LOV runs its SQL against the database, so the settings and a new connection that
            // is not yet logged on are installed first.
            ErpStandIn.WriteSettings();
            JaltaRix.Globals.AGlobal._gConnection = ErpStandIn.Connection();
            var xml = @"<DynamicDialog><Controls><Control Key='kind' Type='combobox' Label='Kind'><Parameters><Parameter Key='items' Value='a,b'/></Parameters></Control>
 <Control Key='doc' Type='lov' Label='Doc' Sequence='1' SQL=""SELECT '[@kind.value]' code, 'Kind [@kind.value]' name FROM dual""/></Controls></DynamicDialog>";
            GeneratedUI ui = new UIGenerator().Generate(Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            ComboBox kind = Get<ComboBox>(ui, "kind"), lov = Get<ComboBox>(ui, "doc");
            kind.FindForm().Show();
            // With kind empty, the SQL's token has no value and the list stays empty; once kind
            // picks 'b', the query gives one row whose code 'b' becomes SelectedValue and whose
            // name 'Kind b' becomes the text.
            Assert.Empty(lov.Items);

            kind.SelectedIndex = 1;
            lov.SelectedIndex = 0;

            Assert.Equal("b", lov.SelectedValue);
            Assert.Equal("Kind b", lov.Text);
        }

        [Fact]
        public void ObjectConnections_ShowTheNumberOfConnectedObjects()
        {
            var xml = @"<DynamicDialog><Controls><Control Key='objects' Type='object_connections_general' Label='Objects'/>
 <Control Key='quick' Type='object_connections_quick' Label='Quick' Sequence='1'/></Controls></DynamicDialog>";
            GeneratedUI ui = new UIGenerator().Generate(Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            var objects = (Controls.ObjectConnectionsControl)ui.DynamicMappings.Single(m => m.Key == "objects").WindowsFormsControl.Control;
            // The text counts the entries in ObjectsList, here two, giving 'Connections: 2'.
            objects.ObjectsList = new List<Welralin.Fnd.Base.WelralinConnectionObject> { new Welralin.Fnd.Base.WelralinConnectionObject(), new Welralin.Fnd.Base.WelralinConnectionObject() };
            objects.FindForm().Show();

            objects.SetConnectionsNumber();

            Assert.Equal("Connections: 2", objects.Text);
        }

        [Fact]
        public void ButtonAndLabel_KeepsItsValueWhenTheDialogIsValidated()
        {
            var xml = @"<DynamicDialog><Controls><Control Key='preview' Type='button_and_label' Label='Number'><Parameters><Parameter Key='OnButtonClick' Value='&quot;DOC-[@note.value]&quot;'/></Parameters></Control>
 <Control Key='note' Type='int' Label='Note' Sequence='1'/></Controls></DynamicDialog>";
            GeneratedUI ui = new UIGenerator().Generate(Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            var preview = Get<Controls.ButtonAndLabelControl>(ui, "preview");
            preview.FindForm().Show();
            Get<TextBox>(ui, "note").Text = "7";

            ((Button)preview.Controls.Find("btnButton", true).Single()).PerformClick();
            // The click evaluated 'DOC-[@note.value]' while note was '7'; changing note to '8'
            // afterwards must leave the stored value, which GetValue still returns as 'DOC-7'.
            Get<TextBox>(ui, "note").Text = "8";

            Assert.Equal("DOC-7", preview.GetValue());
        }

        [Fact]
        public void Tokens_FailWhenAKeyIsUnknownEvenAfterOthersWereReplaced()
        {
            GeneratedUI ui = Show();

            // The first token resolves to 'Report' and the second names no parameter, so parsing
            // reports failure while ParserResults keeps the part already replaced.
            var parsed = DynamicTokensParser.ParseDynamicTokens(ui, "[@dynamic_title.x] [@missing.x]");

            Assert.False(parsed.SuccessfullyParsed);
            Assert.StartsWith("Report ", parsed.ParserResults);
        }

        [Fact]
        public void Tokens_FailWhenAValueRefersBackToItsOwnKeyButExpandATokenHeldInAnotherValue()
        {
            GeneratedUI ui = Show();
            // 'self' refers to itself and 'ping' and 'pong' refer to each other, so none of these
            // can resolve; 'heading' holds a token that does resolve, and using it twice gives
            // 'Report: Report:'.
            ui.DynamicParameters["self"] = "[@self.x]";
            ui.DynamicParameters["ping"] = "[@pong.x]";
            ui.DynamicParameters["pong"] = "[@ping.x]";
            ui.DynamicParameters["heading"] = "[@dynamic_title.x]:";

            // Parsing runs on a task with a 10-second wait, so a parser looping on the cyclic
            // values fails the assertion instead of blocking the test.
            var parse = System.Threading.Tasks.Task.Run(() => new[] { "[@self.x]", "[@ping.x]", "[@heading.x] [@heading.x]" }.Select(input => DynamicTokensParser.ParseDynamicTokens(ui, input)).ToList());

            Assert.True(parse.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { false, false, true }, parse.Result.Select(p => p.SuccessfullyParsed));
            Assert.Equal("Report: Report:", parse.Result[2].ParserResults);
        }

        /// <summary>
        /// Worked cases: LessThan on '9' and '10' is expected to be true, which is numeric order,
        /// since as text '9' sorts after '10'; In and NotIn treat 'a,b' as the items a and b; IsSet
        /// on 'False' and IsNotNull on '' are both false.
        /// </summary>
        [Theory]
        [InlineData(OperatorEnum.NotEquals, "a", "b", true)]
        [InlineData(OperatorEnum.LessThan, "9", "10", true)]
        [InlineData(OperatorEnum.GreaterThan, "b", "a", true)]
        [InlineData(OperatorEnum.In, "b", "a,b", true)]
        [InlineData(OperatorEnum.NotIn, "b", "a,b", false)]
        [InlineData(OperatorEnum.Contains, "report", "port", true)]
        [InlineData(OperatorEnum.IsSet, "False", null, false)]
        [InlineData(OperatorEnum.IsNotNull, "", null, false)]
        public void BasicStringValidator_ComparesTheValueWithTheCondition(OperatorEnum op, string value, string expected, bool result)
        {
            var condition = new Condition("other", op, expected);

            // Validates gets null for its first two arguments; these cases rely on the condition
            // and the value alone.
            Assert.Equal(result, new BasicStringValidator().Validates(null, null, condition, value));
        }

        [Fact]
        public void BasicStringValidator_TakesAListAsItsItems()
        {
            var condition = new Condition("other", OperatorEnum.NotNull, null);

            // An empty array counts as no value for NotNull, and the array {a, b} is expected to
            // match the condition value 'a,b' under Equals.
            Assert.False(new BasicStringValidator().Validates(null, null, condition, new string[0]));
            Assert.True(new BasicStringValidator().Validates(null, null, new Condition("other", OperatorEnum.Equals, "a,b"), new[] { "a", "b" }));
        }

        [Fact]
        public void CheckBoxList_TellsItsDependentsWhenTheSelectedRowsBoxIsChecked()
        {
            var xml = @"<DynamicDialog><Controls><Control Key='list' Type='checkboxlist' Label='List'><Parameters><Parameter Key='items' Value='a,b'/></Parameters></Control>
 <Control Key='note' Type='string' Label='Note' Sequence='1'><Conditions><Condition DependentOf='list' Operator='Equals' Value='b'/></Conditions></Control></Controls></DynamicDialog>";
            GeneratedUI ui = new UIGenerator().Generate(Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            CheckedListBox list = Get<CheckedListBox>(ui, "list");
            list.FindForm().Show();
            // Selecting row 1 ('b') without checking it leaves note disabled; the test expects
            // only the check of that row to enable it.
            list.SelectedIndex = 1;
            Assert.False(Get<TextBox>(ui, "note").Enabled);

            list.SetItemChecked(1, true);
            // DoEvents runs the pending window messages before the assertion; the test expects
            // note to be enabled only after them.
            Application.DoEvents();

            Assert.True(Get<TextBox>(ui, "note").Enabled);
        }

        [Fact]
        public void QuickConnections_DropTheEarlierPicksWhenTheFormatChanges()
        {
            ErpStandIn.WriteSettings();
            JaltaRix.Globals.AGlobal._gConnection = ErpStandIn.Connection();
            var xml = @"<DynamicDialog><Controls><Control Key='format' Type='doc_format' Label='Format'/>
 <Control Key='quick' Type='object_connections_quick' Label='Quick' Sequence='1'/></Controls></DynamicDialog>";
            GeneratedUI ui = new UIGenerator().Generate(Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            var format = Get<Controls.DocumentFormatControl>(ui, "format");
            var quick = Get<Controls.QuickConnectionsControl>(ui, "quick");
            format.FindForm().Show();
            // A pick made for the earlier format, as the connection window leaves it.
            var picked = new WelveVia.Library.Entities.ConnectedObject { ObjectKeyValue = "ORDER_NO=1^" };
            // The pick is kept both as the tag of the first quick-connection box and in
            // CommonParams['quick_object_connections'], the list the assertion expects to be
            // emptied.
            quick.Controls["txtFastConnection1"].Tag = picked;
            CompilerContext.CompilerBase.CommonParams["quick_object_connections"] = new List<Welralin.Fnd.Base.WelralinConnectionObject> { picked };
            var formats = new System.Data.DataTable();
            formats.Columns.Add("FORMAT");
            formats.Columns.Add("DESCRIPTION");
            formats.Rows.Add("A4", "A4 sheet");
            // Adds one checked A4 row, built from FORMAT and DESCRIPTION columns, which gives the
            // format control a value.
            format.Items.Add(formats.DefaultView[0], true);

            // Validating the quick control with 'format' as the changed control drops the earlier
            // picks from CommonParams.
            quick.ValidateControl(ui.DynamicMappings.Single(m => m.Key == "quick"), "format");

            Assert.Empty((List<Welralin.Fnd.Base.WelralinConnectionObject>)CompilerContext.CompilerBase.CommonParams["quick_object_connections"]);
        }

        [Fact]
        public void PreviewNumber_OfAnAttachmentWithoutExtensionEndsWithTheServersRefusal()
        {
            ErpStandIn.WriteSettings();
            JaltaRix.Globals.AGlobal._gConnection = ErpStandIn.Connection();
            var da = new JaltaRix.DataAccess();
            Assert.True(da.LogOn(false), da.GetLastError());
            // Inserts class TDD only when it is absent, so repeated runs against the same database
            // don't fail on a duplicate row.
            var cmd = new DBCommand { CommandString = "INSERT INTO &AO.doc_class (doc_class, doc_name) SELECT 'TDD', 'TDD' FROM dual WHERE NOT EXISTS (SELECT 1 FROM &AO.doc_class WHERE doc_class = 'TDD')" };
            Assert.True(da.ExecuteDbCommand(cmd), da.GetLastError());
            // A GUID in 'N' format has no dot, so the file name has no extension.
            string file = Path.Combine(Path.GetTempPath(), "notes" + Guid.NewGuid().ToString("N"));
            File.WriteAllText(file, "notes");
            var mi = (Microsoft.Office.Interop.Outlook.MailItem)new Microsoft.Office.Interop.Outlook.ApplicationClass().CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
            var attachment = mi.Attachments.Add(file, null, null, null);

            string number = Controls.CheckInHelper.GeneratePreviewNumber(new MailObject { Content = attachment, DocClass = "TDD", DocFormat = "A4", Title = "notes" });

            // The server refuses a file without a type, so no number comes back.
            Assert.Null(number);
            // The refusal is read from the last error of the global data access, and its message
            // is expected to start with NOFILETYPE.
            Assert.StartsWith("NOFILETYPE", ((WelralinDataAccessBase)JaltaRix.Globals.AGlobal._gDbAccess).DataAccess._result.LastErrorMessage);
        }
    }
}
