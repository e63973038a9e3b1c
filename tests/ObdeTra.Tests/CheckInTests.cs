/*
 * Exercises the check-in paths of the new-document and new-revision tab view models,
 * CheckInService and the NewRevisionCheckIn dialog against the database reached through the global
 * JaltaRix connection. Most tests call LogOn first. It opens the shared connection only when
 * needed and makes sure the per-run class and a TXT file type exist. NewFile then writes a temp
 * text file bound to that class, and Filed checks one in so a test starts from a document that has
 * a number and revision. Results are read back with SQL keyed by the class and the number the
 * check-in leaves in ResultValue. The last few tests touch only view-model and service state and
 * never log on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaltaRix;
using DataAccess = JaltaRix.DataAccess;
using JaltaRix.Dialogs;
using Microsoft.Win32;
using ObdeTra.Controls;
using ObdeTra.Service;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;
using Telbera.CheckInNewRevisionWindow;
using Text = ObdeTra.Properties.Resources;
using DialogText = Telbera.CheckInNewRevisionWindow.Properties.Resources;

namespace ObdeTra.Tests
{
    // The tab view models' check-in, as the dialog's buttons call it, against the ERP stand-in
    // (stubs/erp/setup.sh); the environment is a setting: ERP_DATABASE_URL, else this machine.
    public class CheckInTests
    {
        /// <summary>
        /// One class name shared by every test in the process: "OBD" plus the first six hex digits
        /// of a new GUID, upper-cased (for example "OBD3F9A1C"), so rows from earlier runs never
        /// match this run's queries.
        /// </summary>
        private static readonly string DocClass = "OBD" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();

        /// <summary>
        /// Must run before any database work: it connects if needed, logs on and seeds the rows
        /// that NewFile's documents depend on.
        /// </summary>
        private static void LogOn()
        {
            ErpStandIn.WriteSettings();
            // The existing connection is reused when it reports Connected; "!= true" also catches
            // a null connection, in which case a new one is built.
            if (JaltaRix.Globals.AGlobal._gConnection?.Connected != true)
            {
                JaltaRix.Globals.AGlobal._gConnection = ErpStandIn.Connection();
                // _gDbAccess is reset only together with a replaced connection; when the open
                // connection is reused it is left as it is.
                JaltaRix.Globals.AGlobal._gDbAccess = null;
            }
            var da = new DataAccess();
            // On failure the assert message carries the last database error.
            Assert.True(da.LogOn(false), da.GetLastError());
            // Both inserts are guarded by NOT EXISTS, so the block can run in every test without
            // duplicate-key errors; :CLS is bound once and used three times, and the TXT row
            // matches the .txt files NewFile writes.
            var cmd = new DBCommand { CommandString = "BEGIN INSERT INTO &AO.doc_class (doc_class, doc_name) SELECT :CLS, :CLS FROM dual WHERE NOT EXISTS (SELECT 1 FROM &AO.doc_class WHERE doc_class = :CLS); " +
                "INSERT INTO &AO.edm_application (document_type, file_type, file_extension, description) SELECT 'ORIGINAL', 'TXT', 'TXT', 'Text' FROM dual WHERE NOT EXISTS (SELECT 1 FROM &AO.edm_application WHERE file_type = 'TXT'); END;" };
            cmd.Columns.Add(new DBAttribute("CLS", DocClass, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(da.ExecuteDbCommand(cmd), da.GetLastError());
        }

        /// <summary>
        /// Joins the chosen columns of one doc_issue row with "|", e.g. columns "rev_comment,
        /// state" give "second|Released"; Rows[0] throws when the revision has no row, which fails
        /// the test.
        /// </summary>
        private static string Issue(DocumentViewModel doc, string rev, string columns) =>
            string.Join("|", new DataAccess().RunSqlQuery($"SELECT {columns} FROM &AO.doc_issue WHERE doc_class = '{doc.DocClass}' AND doc_no = '{doc.ResultValue}' AND doc_rev = '{rev}'").Rows[0].ItemArray);

        // A document filed by the new-document check-in.
        private static DocumentViewModel Filed(string messageId = null)
        {
            // Logs on here so callers that only need a filed document skip their own LogOn.
            LogOn();
            var doc = NewFile("obdetra-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            doc.MessageId = messageId;
            // Checks in with state "PRELIMINARY" and DateTime.MinValue as the letter date; a false
            // result fails the calling test here, before its own assertions.
            Assert.True(new CheckInService().CheckInNew(doc, "PRELIMINARY", null, null, DateTime.MinValue, out _));
            return doc;
        }

        private static DocumentViewModel NewFile(string title)
        {
            // The file's content is its own title, which the revision-dialog test later compares
            // with the downloaded bytes.
            var path = Path.Combine(Path.GetTempPath(), title + ".txt");
            File.WriteAllText(path, title);
            var doc = new DocumentViewModel { FileName = path, Selected = true };
            // A class node with no format sets DocClass and leaves DocFormat empty, the same state
            // a user reaches by picking only a class.
            doc.UpdateDocClassFormat(new DocClassFormatTreeItem(new DocClass(DocClass, DocClass), null, null), false);
            return doc;
        }

        /// <summary>
        /// Files a document through the new-document tab, then checks in a second revision of the
        /// same object through the revision tab, sharing one list.
        /// </summary>
        [Fact]
        public void CheckinFilesTheSelectedFileAndTheRevisionTabChecksInItsNextRevision()
        {
            LogOn();
            var doc = NewFile("obdetra-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var docs = new List<DocumentViewModel> { doc };
            var newDocument = new NewDocumentViewModel(docs, ADDOMSOType.None, false, null);

            // Both flags false gives the plain, non-structured check-in; the view model writes its
            // outcome to Message.
            newDocument.Checkin(false, false);

            Assert.Equal(Text.msgCheckInDone_Text, newDocument.Message);
            Assert.True(doc.IsCheckedIn);
            // doc.ResultValue holds the number the check-in assigned; without it this query would
            // find no row.
            var issue = new DataAccess().RunSqlQuery($"SELECT title, doc_rev FROM &AO.doc_issue WHERE doc_class = '{DocClass}' AND doc_no = '{doc.ResultValue}'");
            Assert.Equal(doc.DocumentTitle, issue.Rows[0]["TITLE"]);

            var firstRevision = doc.DocRevision;
            // The next revision is the current one with "1" appended, so it is always different
            // from the first.
            doc.DocumentNewRevision = firstRevision + "1";
            doc.RevisionText = "second issue";
            // The revision tab gets the same list, so it sees the number and revision the first
            // check-in wrote back.
            var newRevision = new NewRevisionViewModel(docs, ADDOMSOType.None);
            newRevision.Checkin(false, false);

            Assert.Equal(Text.msgNewRevisionCreated, newRevision.Message);
            // The view model updates DocRevision on success, which is how later code sees the new
            // current revision.
            Assert.Equal(firstRevision + "1", doc.DocRevision);
            var revisions = new DataAccess().RunSqlQuery($"SELECT doc_rev FROM &AO.doc_issue WHERE doc_class = '{DocClass}' AND doc_no = '{doc.ResultValue}'");
            // Both revisions remain under the one number: the original issue plus the new one.
            Assert.Equal(2, revisions.Rows.Count);
        }

        [Fact]
        public void CheckinAndReleaseFilesTheDocumentReleasedWithTheLetterDate()
        {
            LogOn();
            var doc = NewFile("obdetra-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The letter date comes from the tab's date picker property rather than from the row.
            var newDocument = new NewDocumentViewModel(new List<DocumentViewModel> { doc }, ADDOMSOType.None, false, null) { LetterDateSelected = new DateTime(2026, 3, 4) };

            newDocument.CheckinAndRelease(false, false);

            Assert.Equal(Text.msgCheckInAndReleaseDone_Text, newDocument.Message);
            var issue = new DataAccess().RunSqlQuery($"SELECT state, letter_date FROM &AO.doc_issue WHERE doc_class = '{DocClass}' AND doc_no = '{doc.ResultValue}'");
            Assert.Equal("Released", issue.Rows[0]["STATE"]);
            // Only the leading part is compared, so whatever follows the date in the column's
            // string form does not matter.
            Assert.StartsWith("2026-03-04", issue.Rows[0]["LETTER_DATE"].ToString());
        }

        [Fact]
        public void StructuredCheckinFilesEachAttachmentUnderItsMail()
        {
            LogOn();
            var mail = NewFile("obdetra-mail-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var attachment = NewFile("obdetra-att-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // The attachment itself is not selected; it is filed only because it hangs under a
            // selected mail.
            attachment.Selected = false;
            attachment.ParentMailModel = mail;
            mail.AttachmentsList.Add(attachment);
            var newDocument = new NewDocumentViewModel(new List<DocumentViewModel> { mail }, ADDOMSOType.None, false, null);

            // Both flags true asks for the structured check-in, which files the mail and its
            // attachments and links them.
            newDocument.Checkin(true, true);

            // Both format arguments are 2, matching the mail plus its one attachment.
            Assert.Equal(string.Format(Text.msgStructuredCheckInSub, 2, 2), newDocument.Message);
            // The structure row ties the mail's number to the attachment's, proving the attachment
            // went in as a sub-document.
            var structure = new DataAccess().RunSqlQuery($"SELECT sub_doc_no FROM &AO.doc_structure WHERE doc_class = '{DocClass}' AND doc_no = '{mail.ResultValue}'");
            Assert.Equal(attachment.ResultValue, structure.Rows[0]["SUB_DOC_NO"]);
        }

        [Fact]
        public void AnAttachmentOfTheSyncFoldersReviewIsFiledWithItsMailsConnections()
        {
            LogOn();
            // Order number built from "CO", the class and six GUID digits, so it is unique per run
            // and per call.
            string order = "CO" + DocClass + Guid.NewGuid().ToString("N").Substring(0, 6);
            var cmd = new DBCommand { CommandString = "INSERT INTO &AO.customer_order (order_no, state) VALUES (:O, 'Planned')" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(new DataAccess().ExecuteDbCommand(cmd));
            var mi = (Outlook.MailItem)new Outlook.ApplicationClass().CreateItem(Outlook.OlItemType.olMailItem);
            mi.Subject = "Order " + order;
            // The attachment is the temp file NewFile wrote, so SetMailItem gives the mail row one
            // attachment row.
            mi.Attachments.Add(NewFile("obdetra-att-" + order).FileName, null, null, null);
            // Connect.MailCheckinOnAction's review model: the mail row holds the sync folder's connections.
            var mail = new DocumentViewModel { ConnectionObjects = new List<WelralinConnectionObject> { new WelralinConnectionObject { ObjectNameValue = "CustomerOrder", ObjectKeyValue = "ORDER_NO=" + order + "^" } } };
            mail.SetMailItem(mi, true, mail);
            mail.UpdateDocClassFormat(new DocClassFormatTreeItem(new DocClass(DocClass, DocClass), null, null), false);
            // The attachment row is built by SetMailItem from the mail item's attachments.
            var attachment = mail.AttachmentsList[0];
            attachment.Selected = true;

            // The Outlook add-in type with both flags false: a plain check-in of the selected
            // attachment row.
            new NewDocumentViewModel(new List<DocumentViewModel> { mail }, ADDOMSOType.Outlook, false, null).Checkin(false, false);

            Assert.True(attachment.IsCheckedIn);
            // The attachment's reference row carries the mail's CustomerOrder key exactly, so
            // connections pass from the mail row to its attachment.
            Assert.Equal("ORDER_NO=" + order + "^", new DataAccess().RunSqlQuery($"SELECT key_ref FROM &AO.doc_reference_object WHERE doc_class = '{DocClass}' AND doc_no = '{attachment.ResultValue}'").Rows[0][0]);
        }

        [Fact]
        public void APassWithAFailedCheckInTellsTheWindowSoCheckInAsNewStaysOn()
        {
            LogOn();
            var doc = NewFile("obdetra-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // Same file but no class, so this row's check-in fails while the first one succeeds in
            // the same pass.
            var noClass = new DocumentViewModel { FileName = doc.FileName, Selected = true };
            bool? failed = null;
            // As MainViewModel's constructor joins it; the window resets "as new" only while CheckinAsNewItemError is false.
            var newDocument = new NewDocumentViewModel(new List<DocumentViewModel> { doc, noClass }, ADDOMSOType.Outlook, false, null) { CheckInFailed = f => failed = f };

            newDocument.Checkin(false, false);
            // One pass reports failure through CheckInFailed even though the other row was filed.
            Assert.Equal((true, true, false), (failed, doc.IsCheckedIn, noClass.IsCheckedIn));

            // Giving the row a class and running the same view model again clears the failure flag
            // once that row is filed.
            noClass.DocClass = DocClass;
            newDocument.Checkin(false, false);
            Assert.Equal((false, true), (failed, noClass.IsCheckedIn));
        }

        [Fact]
        public void TheRevisionTabChecksInANewRevisionOfTheNumberTypedInWithItsLetterDateAndSender()
        {
            var filed = Filed();
            var typed = NewFile("obdetra-rev-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            // Copying the number mimics typing it into the revision tab; no lookup is needed for
            // the check-in to find the filed document.
            typed.ResultValue = filed.ResultValue;
            // Appending "9" gives a revision that cannot clash with the filed one.
            typed.DocumentNewRevision = filed.DocRevision + "9";
            typed.RevisionText = "typed in";
            // _newItem is the sender typed on the tab; it ends up in the correspondent column
            // asserted below.
            var newRevision = new NewRevisionViewModel(new List<DocumentViewModel> { typed }, ADDOMSOType.None) { LetterDateSelected = new DateTime(2026, 5, 6), _newItem = "ACME" };

            newRevision.Checkin(false, false);

            Assert.Equal(Text.msgNewRevisionCreated, newRevision.Message);
            Assert.StartsWith("2026-05-06", Issue(filed, filed.DocRevision + "9", "letter_date"));
            Assert.Equal("ACME", Issue(filed, filed.DocRevision + "9", "correspondent"));
        }

        [Fact]
        public void AMailFiledBeforeIsFoundFiledSoItMayBeCheckedInAgainAsNew()
        {
            // Random message id in angle brackets, so no mail from another run can match.
            string messageId = "<" + Guid.NewGuid().ToString("N") + "@obdetra>";
            Filed(messageId);

            // As MainViewModel.Logon sets CheckinAsNewItemAvailable.
            Assert.True(new CheckInService().IsMailFiled(new DocumentViewModel { MessageId = messageId }));
            // A different id is not reported as filed, so the match is on the exact message id.
            Assert.False(new CheckInService().IsMailFiled(new DocumentViewModel { MessageId = messageId + "x" }));
        }

        [Fact]
        public void AMailIsFiledUnderTheTitleTypedAsNewAndAsANewRevisionAndThenShowsFiled()
        {
            LogOn();
            var service = new CheckInService();
            // Builds a fresh mail row each call, so the new-document pass and the reply start from
            // identical, unfiled rows.
            DocumentViewModel Mail()
            {
                // The subject holds quotes and angle brackets, characters that file names cannot
                // take.
                var mail = new Microsoft.Office.Interop.Outlook.MailItemClass { Subject = "RE: \"Q3\" <offer>" };
                new Microsoft.Office.Interop.Outlook.ApplicationClass().Receive(mail);
                var doc = new DocumentViewModel { Selected = true };
                doc.SetMailItem(mail, false);
                // The title typed holds characters no file name takes ('/' one also on Mono).
                doc.DocumentTitle = mail.Subject + " 1/2";
                doc.UpdateDocClassFormat(new DocClassFormatTreeItem(new DocClass(DocClass, DocClass), null, null), false);
                return doc;
            }
            var filed = Mail();

            new NewDocumentViewModel(new List<DocumentViewModel> { filed }, ADDOMSOType.aOutlook, false, null).Checkin(false, false);

            Assert.True(service.IsMailFiled(filed));
            var item = new DataAccess().GetMailItem(filed.MessageId);
            // The title is stored as typed, while the file name is the title run through
            // MakeValidFileName plus ".msg".
            Assert.Equal((filed.DocumentTitle, JaltaRix.Globals.MakeValidFileName(filed.DocumentTitle) + ".msg"), (item.Title, item.UserFileName));

            var reply = Mail();
            // The reply takes the filed number and a new revision, so it goes in as a revision of
            // the first mail.
            reply.ResultValue = filed.ResultValue;
            reply.DocumentNewRevision = filed.DocRevision + "2";
            reply.RevisionText = "reply";
            new NewRevisionViewModel(new List<DocumentViewModel> { reply }, ADDOMSOType.aOutlook).Checkin(false, false);

            // After the revision check-in the reply's own message id is also reported as filed.
            Assert.True(service.IsMailFiled(reply));
        }

        [Fact]
        public void NewRevisionDialogLooksUpTheNumberAndChecksInTheLatestFileAsANewReleasedRevision()
        {
            var filed = Filed();
            var dialog = new NewRevisionCheckIn();

            // LookUp returns null on success and an error text otherwise; on success it loads
            // Document and Title.
            Assert.Null(dialog.LookUp(filed.ResultValue));
            Assert.Equal((filed.DocRevision, filed.DocumentTitle), (dialog.Document.DocRevision, dialog.Title));
            // Check in and continue would check the revision out again: DataAccess.CheckOut asks through WPF, which Mono lacks.
            Assert.Null(dialog.CheckIn(filed.DocRevision + "2", "second", "", DateTime.MinValue, true, false, out _));

            // Revision text and the released state are read back from the new revision's issue
            // row.
            Assert.Equal("second|Released", Issue(filed, filed.DocRevision + "2", "rev_comment, state"));
            // Downloads the ORIGINAL file of the new revision; its bytes are the title text that
            // NewFile wrote.
            new DataAccess().GetFileNameAndData(filed.DocClass, filed.ResultValue, filed.DocSheet, filed.DocRevision + "2", out byte[] data, out _, "ORIGINAL");
            Assert.Equal(filed.DocumentTitle, System.Text.Encoding.UTF8.GetString(data));
        }

        [Fact]
        public void NewRevisionDialogWantsANumberOfADocumentAndANewRevisionWithItsText()
        {
            var filed = Filed();
            var dialog = new NewRevisionCheckIn();

            // Validate called before any lookup fails with the "not validated" message, whatever
            // the revision and text are.
            Assert.Equal(DialogText.msgFieldNotValidated, dialog.Validate("B", "text"));
            // A number of only a space counts as missing.
            Assert.Equal(DialogText.msgDocNoIsMandatory, dialog.LookUp(" "));
            // A random number gives the "no document found" message.
            Assert.Equal(DialogText.msgNoDocFound, dialog.LookUp("NO-SUCH-" + Guid.NewGuid().ToString("N")));
            // The remaining checks rely on the dialog state this successful lookup leaves, so the
            // order of these assertions matters.
            Assert.Null(dialog.LookUp(filed.ResultValue));
            Assert.Equal(DialogText.msgNewRevisionIsMandatory, dialog.Validate("", "text"));
            // The document's current revision is refused as the new one.
            Assert.Equal(DialogText.msgRevisionAlreadyExists, dialog.Validate(filed.DocRevision, "text"));
            // The revision text is checked at CheckIn, not in Validate; the empty text here is
            // rejected.
            Assert.Equal(DialogText.msgRevisionTextIsMandatory, dialog.CheckIn("B", "", "", DateTime.MinValue, false, false, out _));
        }

        [Fact]
        public void CreateFromTemplateKeepsTheFormatTheTemplateNamesUntilAnotherClassIsPicked()
        {
            var letters = new DocClass("LTR", "Letters");
            var doc = new DocumentViewModel { FileName = "offer.docx", SelectedDocClassText = "Letters", SelectedClassFormatDescription = "A4 page" };
            foreach (var docClass in new[] { letters, new DocClass("MEMO", "Memos") })
                doc.DocClassFormatCollection.Add(new DocClassFormatTreeItem(docClass, null, null) { Children = { new DocClassFormatTreeItem(docClass, new DocFormat("A4", "A4 page", docClass.Value), null) } });
            // The third constructor argument true is the create-from-template mode; FillData runs
            // with no database access.
            new NewDocumentViewModel(new List<DocumentViewModel> { doc }, ADDOMSOType.None, true, null).FillData();

            // MainViewModel.LogonAsync with createFromTemplate: the class node of the row's class, then the tree's format node.
            doc.UpdateDocClassFormat(doc.DocClassFormatCollection[0], false);
            // The format comes from the row's SelectedClassFormatDescription, matched against the
            // class node's children.
            Assert.Equal(("LTR", "A4", "A4 page"), (doc.DocClass, doc.DocFormat, doc.DocClassFormat));
            Assert.Contains(doc.DocClassFormatCollection[0].Children, f => f.DocFormat.ValueDescription.Equals(doc.DocClassFormat));

            // Picking the other class drops the template's format, leaving DocFormat null.
            doc.UpdateDocClassFormat(doc.DocClassFormatCollection[1], false);
            Assert.Equal(("MEMO", null), (doc.DocClass, doc.DocFormat));
        }

        [Fact]
        public void NothingIsFiledWithoutClassNumberNewRevisionOrRevisionText()
        {
            // No logon here; each call stops at a field check before filing anything.
            var service = new CheckInService();
            var file = new DocumentViewModel { FileName = Path.GetTempFileName() };
            // A file with no class is refused, and the reason is read from LastError.
            Assert.False(service.CheckInNew(file, "PRELIMINARY", null, null, DateTime.MinValue, out _));
            Assert.Equal(Text.msgDocumentClassMandatory, service.LastError);

            // A class and a revision but no number means the revision data cannot be fetched.
            var filed = new DocumentViewModel { FileName = file.FileName, DocClass = "C", DocRevision = "A1" };
            Assert.False(service.CheckInNewRevision(filed, false, null, DateTime.MinValue));
            Assert.Equal(Text.msgCheckInGetDocRevInfo, service.LastError);
            filed.ResultValue = "100";
            // A new revision equal to the current one is treated as not set.
            filed.DocumentNewRevision = "A1";
            Assert.False(service.CheckInNewRevision(filed, false, null, DateTime.MinValue));
            Assert.Equal(Text.msgNewDocumentRevisionMustBeSet, service.LastError);
            // A different revision passes that check, and the missing revision text fails next.
            filed.DocumentNewRevision = "A2";
            Assert.False(service.CheckInNewRevision(filed, false, null, DateTime.MinValue));
            Assert.Equal(Text.msgRevisionTextIsMandatory, service.LastError);
            // None of the refused calls marks the row as checked in.
            Assert.False(filed.IsCheckedIn);
        }

        [Fact]
        public void AFiledItemIsShownFiledAndSavedAsCopyItIsFiledAgainAsNew()
        {
            var filed = new MailItemProperties { DocNumber = "1001", DocRevision = "A1", DocClass = "MAIL", ClassDescription = "Mails", FormatDescription = "Letter", Title = "Offer" };
            var doc = new DocumentViewModel { FileName = "offer.pdf" };

            // SetMailProperties shows the item as already filed: checked in, disabled for editing,
            // carrying its number.
            doc.SetMailProperties(filed);
            Assert.True(doc.IsCheckedIn);
            Assert.False(doc.IsEnabled);
            Assert.Equal("1001", doc.ResultValue);

            // SetMailPropertiesAsNew clears the number and selects the row, but keeps class, title
            // and format description for the new filing.
            doc.SetMailPropertiesAsNew(filed);
            Assert.False(doc.IsCheckedIn);
            Assert.True(doc.Selected);
            Assert.True(string.IsNullOrEmpty(doc.ResultValue));
            Assert.Equal(("MAIL", "Offer", "Letter"), (doc.DocClass, doc.DocumentTitle, doc.DocClassFormat));
        }

        [Fact]
        public void FillDataGivesEachRowTheClassAndFormatItNames()
        {
            var docClass = new DocClass("LTR", "Letters");
            var tree = new DocClassFormatTreeItem(docClass, null, null);
            // Two formats under one class; "A3 page" is the second child, at index 1.
            tree.Children.Add(new DocClassFormatTreeItem(docClass, new DocFormat("A4", "A4 page", "LTR"), null));
            tree.Children.Add(new DocClassFormatTreeItem(docClass, new DocFormat("A3", "A3 page", "LTR"), null));
            var named = new DocumentViewModel { FileName = "a.docx", SelectedDocClassText = "Letters", SelectedClassFormatDescription = "A3 page" };
            var classOnly = new DocumentViewModel { FileName = "b.docx", SelectedDocClassText = "Letters" };
            // Both rows share the same tree instance.
            foreach (var doc in new[] { named, classOnly })
                doc.DocClassFormatCollection.Add(tree);

            new NewDocumentViewModel(new List<DocumentViewModel> { named, classOnly }, ADDOMSOType.None, false, null).FillData();

            // The named format is found at index 1; a row naming only a class gets no format and
            // index -1.
            Assert.Equal(("LTR", "A3", 1), (named.DocClass, named.DocFormat, named.DocFormatSelectedIndex));
            Assert.Equal(("LTR", null, -1), (classOnly.DocClass, classOnly.DocFormat, classOnly.DocFormatSelectedIndex));
        }
    }
}
