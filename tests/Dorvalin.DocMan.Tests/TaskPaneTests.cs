/*
 * Drives the Word task pane's view models against the ERP database and a Word instance. Selecting
 * a class-tree node sends a message on the messenger. Loading a checked-out document's pane
 * context fills the document-info view model. The new-revision tab checks a document in under a
 * typed revision. CheckedOut prepares the shared state: it inserts a title and revision A1 under a
 * fresh number, opens a Word document carrying those keys as custom properties, registers the Word
 * adapter, and creates and reads a pane context keyed by that number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorvalin.DocMan.GUI;
using Dorvalin.DocMan.GUI.DocManTaskPane;
using Dorvalin.DocMan.GUI.DocManTaskPane.DocumentInfo;
using Dorvalin.DocMan.GUI.DocManTaskPane.Messages;
using Dorvalin.DocMan.Properties;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Dialogs;
using JaltaRix.Messages;
using Microsoft.Office.Core;
using ObdeTra;
using ObdeTra.Controls;
using Welralin.Fnd.Base;
using WelralinFndWPF.Messanger;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace Dorvalin.DocMan.Tests
{
    // The Word pane below its WPF views (DocManTaskPane): the check-in form's class tree, the document's properties, its new revision.
    public class TaskPaneTests
    {
        /// <summary>A Word document checked out of the ERP stand-in as revision A1 of a new number, and its pane context.</summary>
        private static (IApplicationApi Api, DocManTaskPaneContext Context, string No) CheckedOut(string protection)
        {
            var data = Erp.LogOn();
            // The eight-character GUID suffix gives each run its own document number, so repeated
            // runs do not collide on the title and issue keys.
            string no = "TP" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The title row comes before the issue row that shares its keys; both bind :A to the
            // same number, and class 'TP' matches the Welralin_DocClass property written below.
            data.Execute("begin INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES ('TP', :A, 'Offer'); " +
                         "INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES ('TP', :A, '1', 'A1', 'Offer'); end;", no);
            string file = Path.Combine(Path.GetTempPath(), "Offer " + no + ".docx");
            File.WriteAllText(file, "offer");
            var word = new Word.ApplicationClass();
            var properties = (DocumentProperties)((Word.DocumentsClass)word.Documents).Open(file, false).CustomDocumentProperties;
            // The checked-out flag and the key properties below are what the adapter reads the
            // document's class, number, sheet and revision from; protection is passed in so each
            // test picks Read or ReadWrite.
            properties.Add("Welralin_DocCheckedOut", false, MsoDocProperties.msoPropertyTypeBoolean, true, null);
            foreach (var (name, value) in new[] { ("Welralin_DocClass", "TP"), ("Welralin_DocNo", no), ("Welralin_DocSheet", "1"), ("Welralin_DocRevision", "A1"), ("Welralin_DocProtection", protection) })
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            var api = Globals.Instance.CreateApplicationApi(word);
            ((WordApi)api).InitializeAllDocuments();
            // The adapter takes in the already open documents first and then refreshes their
            // state, before CurrentDocumentInfo is read below.
            api.UpdateDocumentState();
            // The context is stored under the document number, the same key that
            // LoadTaskPaneContextMessage names later to find it.
            TaskPaneContextService<DocManTaskPaneContext>.AddContext(no);
            var context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(no);
            context.Read(api.CurrentDocumentInfo());
            return (api, context, no);
        }

        [Fact]
        public void PickingAClassInTheTreeTellsTheCheckInForm()
        {
            var messenger = new Messenger();
            DocClassFormatSelectedMessage picked = null;
            // The handler keeps the message it receives, so picked stays null if selecting sends
            // nothing, and the assertion below then fails.
            messenger.Register<DocClassFormatSelectedMessage>(this, m => picked = m);
            var node = new DocClassFormatTreeItem(new DocClass("LTR", "Letters"), null, messenger);

            node.IsSelected = true;

            Assert.Same(node, picked.DocClassFormatTreeItem);
        }

        [Fact]
        public void AReadOnlyCheckOutShowsAsAViewCopy()
        {
            var messenger = new Messenger();
            // The view model is created on this messenger before anything is sent, so it is
            // registered to receive the load message.
            var model = DocumentInfoViewModel.Create(messenger);
            var (_, _, no) = CheckedOut("Read");

            messenger.Send(new LoadTaskPaneContextMessage(no));

            // A Read protection property shows as the access, and the file state becomes the
            // view-copy label.
            Assert.Equal("Read", model.DocumentAccess);
            Assert.Equal(Resources.lblViewCopy, model.FileState);
        }

        [Fact]
        public void TheOpenDocumentIsCheckedInAsTheRevisionTypedInTheCheckInWindow()
        {
            var (api, context, no) = CheckedOut("ReadWrite");
            var document = context.NewRevisionDocument(api);
            document.DocumentNewRevision = "A2";
            document.RevisionText = "prices";

            var tab = new NewRevisionViewModel(new List<DocumentViewModel> { document }, api.ApplicationType);
            tab.Checkin(false, false);

            Assert.Equal("A2", document.DocRevision);
            // Two issue rows for the number show that the check-in added A2 beside the original A1
            // instead of renaming it.
            Assert.Equal(2, new DataAccess().RunSqlQuery($"SELECT doc_rev FROM &AO.doc_issue WHERE doc_class = 'TP' AND doc_no = '{no}'").Rows.Count);
        }
    }
}
