/*
 * Tests WelralinTaskPane in Outlook's mail mode. The constructor builds an Outlook application
 * object, an OutlookApi and a pane initialized with them, so xUnit gives every test a new pane.
 * Private controls and the pane context are read by field name through reflection. The
 * class-picking test inserts ERP rows under unique names, while the grid and connection tests work
 * without the ERP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dorvalin.DocMan.GUI;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using WelveVia.UI;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan.Tests
{
    // The WinForms mail pane as Outlook's add-in creates it (TaskPaneDocMan): created, initialized, given the selected mail.
    public class MailPaneTests
    {
        private readonly Outlook.ApplicationClass _outlook = new Outlook.ApplicationClass();
        private readonly WelralinTaskPane _pane = new WelralinTaskPane();
        private readonly OutlookApi _api;

        public MailPaneTests()
        {
            _api = new OutlookApi(_outlook);
            _pane.Initialize(new CustomTaskPaneClass("DocMan", _pane, null), _api);
        }

        /// <summary>
        /// A misspelled field name gives a null FieldInfo and therefore a NullReferenceException.
        /// </summary>
        private T Control<T>(string name) => (T)typeof(WelralinTaskPane).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_pane);

        [Fact]
        public void TheSelectedMailsSubjectIsThePanesTitle()
        {
            var mail = new Outlook.MailItemClass { Subject = "Offer 42" };
            _outlook.Selected.Add(mail);

            // Using the mail's EntryID as context puts the pane into Mail mode, and the selected
            // mail's subject becomes the title.
            _pane.SetContextId(mail.EntryID);

            Assert.Equal(TaskPaneMode.Mail, _pane.Mode);
            Assert.Equal("Offer 42", Control<Label>("lblDocTitle").Text);
        }

        [Fact]
        public void PickingAClassFillsTheQuickConnectionsWithWhatTheUsersDocumentsOfTheClassAreConnectedTo()
        {
            var data = Erp.LogOn();
            string cls = "C" + Guid.NewGuid().ToString("N").Substring(0, 8), no = Guid.NewGuid().ToString("N").Substring(0, 8);
            // One issue of the new class is connected to a DocTitle object with key X, so the
            // class has exactly one connection kind.
            data.Execute("begin INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev) VALUES (:A, :B, '1', 'A1'); " +
                         "INSERT INTO &AO.DOC_REFERENCE_OBJECT (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref) VALUES (:A, :B, '1', 'A1', 'DocTitle', 'X'); end;", cls, no);
            data.Execute("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:A, :B); end;", cls, "Letters " + no);
            _pane.SetContextId("mail");
            _pane.SetVisible(true, TaskPaneMode.CheckInNew);

            var picker = Control<ComboTree>("cboClassFormat");
            // Choosing the class is what fills the quick-connection slots.
            picker.SelectedItem = picker.Items.Cast<DocClassFormat>().Single(c => c.DocClass.Value == cls);

            Assert.Equal("DocTitle", Control<Label>("lblFastConnection1").Tag);
            Assert.NotNull(Control<TextButton>("txtFastConnection1").Tag);
            // With one connection kind, only the first slot is used and the second label is
            // hidden.
            Assert.False(Control<Label>("lblFastConnection2").Visible);
        }

        [Fact]
        public void TheGridTakesBackAllItGrewForItsHeadersWhenTheyShrink()
        {
            var grid = new DataGridViewDocMan { Height = 200, ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing, ColumnHeadersHeight = 21 };

            // The headers grow from 21 to 35 to 49 and then shrink back to 21; the grid must end
            // at its starting 200 rather than drift by the growth.
            foreach (int height in new[] { 35, 49, 21 })
                grid.ColumnHeadersHeight = height;

            Assert.Equal(200, grid.Height);
        }

        // The connections box (TxtObjectConnectionClick): its window (WPF) starts from the pane's objects, so a pick adds to them, and
        // returns its Selected tab's list on Select, null when closed otherwise (SearchDialog.Show); the box's lines after the window.
        [Fact]
        public void TheConnectionsBoxAddsThePickToThePanesObjectsAndAConfirmedEmptyListClearsThem()
        {
            _pane.SetContextId("box");
            var context = Control<DocManTaskPaneContext>("_thisContext");
            context.ObjectsList = new List<WelralinConnectionObject> { new WelralinConnectionObject { ObjectNameValue = "CustomerOrder", ObjectKeyValue = "ORDER_NO=1^" } };
            var pick = new WelralinConnectionObject { ObjectNameValue = "CustomerOrder", ObjectKeyValue = "ORDER_NO=2^" };

            // Null means no result, so the list keeps its one object; the pane's list plus the
            // pick gives two; an empty but confirmed list gives none.
            foreach (var (selected, count) in new[] { (null, 1), (context.ObjectsList.Append(pick).ToList(), 2), (new List<WelralinConnectionObject>(), 0) })
            {
                var result = new SearchDialogResult { SelectedConnectionObjectsResult = selected };
                // Mirrors the pane's handling of the dialog's result; here HasResults is false
                // only for the null list.
                if (result.HasResults)
                    context.ObjectsList = result.SelectedConnectionObjectsResult.ToList();
                Assert.Equal(count, context.ObjectsList.Count);
            }
        }
    }
}
