/*
 * Creates a document record, checks it in, then checks it out into the configured check-out folder
 * so the user gets a local working copy. Each stage is reported through the notification, and a
 * failure shows a dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Welralin.Fnd.Library;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;

namespace Oas.Commands
{
    public class CreateDocCommand : CreateAndCheckoutCommand
    {
        public CreateDocCommand(Dictionary<string, string> parameters, DataAccess da, string[] args)
            : base("CREATE_DOC", parameters, da, args)
        {
        }

        protected override bool ProcessTemplate(ref WelralinDocumentInfo doc, Notification notification, bool unsafeMode = false)
        {
            bool result = false;
            // Returns true only when both the check-in and the check-out succeed. A failed
            // check-in skips the check-out and shows the last data-access error after the warning
            // text.
            if (this.da.CreateAndCheckInDocument(doc, "PRELIMINARY", string.Empty, out bool _, false, unsafeMode))
            {
                notification.Subheading = Oas.Properties.Resources.toastHeaderDocument;
                notification.Message = Oas.Properties.Resources.toastDetailsCheckIn;
                this.da.SetLanguage(doc, doc.Language);
                // The local name is emptied and the path is pointed at the check-out folder before
                // CheckOut, which receives doc by reference and may replace these fields.
                doc.LocalFileName = string.Empty;
                doc.LocalPath = WelralinRegistry.IFSCheckOutFolder();
                if (this.da.CheckOut(ref doc))
                {
                    notification.Message = Oas.Properties.Resources.toastDetailsCheckOut;
                    result = true;
                }
                else
                {
                    WelralinDialog.ShowMessage(Oas.Properties.Resources.warningCheckOutDocument);
                }
            }
            else
            {
                WelralinDialog.ShowMessage($"{Oas.Properties.Resources.warningCheckInDocument}{Environment.NewLine}{this.da.GetLastError()}");
            }
            return result;
        }
    }
}
