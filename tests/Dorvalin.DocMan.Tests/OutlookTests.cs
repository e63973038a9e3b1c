using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dorvalin.DocMan.GUI;
using Dorvalin.DocMan.ViewModels;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService.Entities;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Dorvalin.DocMan.Tests
{
    // Outlook's jobs of the add-in below their windows: an open mail's new-revision pane, the properties of a filed mail.
    public class OutlookTests
    {
        private readonly Outlook.ApplicationClass _outlook = new Outlook.ApplicationClass();
        private readonly DataAccess _data = Erp.LogOn();

        /// <summary>A mail received and selected in the main window.</summary>
        private Outlook.MailItemClass SelectedMail(string subject)
        {
            var mail = new Outlook.MailItemClass { Subject = subject, SenderName = "Ann", SenderEmailAddress = "ann@example.com" };
            // Receiving the mail and adding it to Selected put it where a mail arrived and picked
            // by the user would be.
            _outlook.Receive(mail);
            _outlook.Selected.Add(mail);
            return mail;
        }

        [Fact]
        public void TheNewRevisionGridOffersTheRevisionsOfTheNumberTypedForTheMail()
        {
            // The random class name keeps the document class and its temp folder new on each run,
            // so the number typed below can only find this test's document.
            string cls = "R" + Guid.NewGuid().ToString("N").Substring(0, 8), folder = Path.Combine(Path.GetTempPath(), cls);
            _data.Execute("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:A, 'Offers'); end;", cls);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "offer.docx"), "offer");
            var filed = new WelralinDocumentInfo { Class = cls, Title = "Offer", LocalPath = folder, LocalFileName = "offer.docx", FileExt = "DOCX", Type = "ORIGINAL" };
            // The document is checked in and then given revision A2, so it has more than one
            // revision for the grid to choose from.
            Assert.True(_data.CreateAndCheckInDocument(filed, "PRELIMINARY", string.Empty, out _), _data.GetLastError());
            Assert.True(_data.CheckinNewRevisionFile(ref filed, "A2", "signed", out _), _data.GetLastError());
            var mail = SelectedMail("Offer, signed");
            // The grid of the mail pane's new-revision mode (Connect.ShowMailPane) as CreateMailCheckInNewRevisionModeControls fills it.
            var pane = new WelralinTaskPane { Dock = DockStyle.Fill };
            new Form { Controls = { pane } }.Show();
            // dgvCheckinNewRevs is private and read by reflection, so renaming it breaks this
            // test.
            var grid = (DataGridViewDocManCheckInNewRevision)typeof(WelralinTaskPane).GetField("dgvCheckinNewRevs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane);
            grid.Visible = true;
            grid.CreateItemRow(mail, null);
            var row = grid.Rows[0];

            // Typing the document number into cell 4 and ending the edit makes the grid look up
            // its revisions, which the test then reads from cell 6.
            grid.CurrentCell = row.Cells[4];
            grid.BeginEdit(false);
            grid.EditingControl.Text = filed.No;
            grid.EndEdit();

            // GetDocumentRevisions lists the newest first: the grid takes A2.
            Assert.Equal("A2", row.Cells[6].Value);
            // Cell 6's Tag holds the list of revisions offered, and every entry must belong to
            // this class and number.
            Assert.All((IList<DocInfoRevision>)row.Cells[6].Tag, r => Assert.Equal((cls, filed.No), (r.Class, r.No)));
        }

        [Fact]
        public void TheFiledMailsPropertiesWindowListsItsDocument()
        {
            string cls = "P" + Guid.NewGuid().ToString("N").Substring(0, 8), folder = Path.Combine(Path.GetTempPath(), cls);
            _data.Execute("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:A, 'Mails'); end;", cls);
            Directory.CreateDirectory(folder);
            var mail = SelectedMail("Order 12");
            // The mail is saved as .msg into the folder that is filed, and its message id is set
            // on the document, so the properties model can match the selected mail to it.
            mail.SaveAs(Path.Combine(folder, "order.msg"), Outlook.OlSaveAsType.olMSG);
            var filed = new WelralinDocumentInfo { Class = cls, Title = "Order 12", LocalPath = folder, LocalFileName = "order.msg", FileExt = "MSG", Type = "ORIGINAL" };
            filed.SetMailId(Globals.GetMessageId(mail), string.Empty);
            Assert.True(_data.CreateAndCheckInDocument(filed, "PRELIMINARY", string.Empty, out _), _data.GetLastError());

            // What the properties button of a mail shows (Connect.ShowTaskPaneIfClosedOrActivateIt, FrmDocumentProperties).
            var model = new DocumentPropertiesViewModel(new DataAccess().GetMailWithAttachments((Outlook.MailItem)new OutlookApi(_outlook).GetMailItem()));

            // Single() requires exactly one mail item in the model, and that item must carry the
            // filed document's number and title.
            Assert.Equal((filed.No, "Order 12"), (model.MailItems.Single().DocNumber, model.MailItems.Single().Title));
        }
    }
}
