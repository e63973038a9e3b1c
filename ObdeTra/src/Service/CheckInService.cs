using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaltaRix;
using Microsoft.Office.Interop.Outlook;
using ObdeTra.Controls;
using ObdeTra.Properties;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService;
using WelveVia.Library.FindDocumentService.Entities;

namespace ObdeTra.Service
{
    /// <summary>
    /// Files the rows of the check-in dialog in the ERP: a new document, a new revision of a filed
    /// one, and a check-out of what was created. Mails and attachments are first written to a temp folder.
    /// </summary>
    public class CheckInService
    {
        private readonly DataAccess _dataAccess;

        public CheckInService(DataAccess dataAccess = null)
        {
            _dataAccess = dataAccess ?? new DataAccess();
        }

        public string LastError { get; private set; }

        /// <summary>The file the check-in reads: a file where it is, a mail saved as MSG, an attachment saved as its file.</summary>
        public static string LocalFile(DocumentViewModel doc)
        {
            if (doc.MailAttachment == null && !doc.IsMailItem)
                return doc.FileName;
            var folder = Path.Combine(Path.GetTempPath(), "ObdeTra", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (doc.MailAttachment != null)
            {
                var path = Path.Combine(folder, doc.MailAttachment.FileName);
                doc.MailAttachment.SaveAsFile(path);
                return path;
            }
            var mailPath = Path.Combine(folder, Globals.MakeValidFileName(doc.DocumentTitle) + ".msg");
            doc.MailItem.SaveAs(mailPath, OlSaveAsType.olMSG);
            return mailPath;
        }

        public bool CheckInNew(DocumentViewModel doc, string state, IEnumerable<WelralinConnectionObject> connections, string sender, DateTime letterDate, out WelralinDocumentInfo info)
        {
            info = null;
            LastError = string.Empty;
            if (string.IsNullOrEmpty(doc.DocClass))
            {
                LastError = Resources.msgDocumentClassMandatory;
                return false;
            }
            var file = LocalFile(doc);
            info = new WelralinDocumentInfo
            {
                Class = doc.DocClass,
                FormatSize = doc.DocFormat ?? string.Empty,
                Title = doc.DocumentTitle,
                Type = "ORIGINAL",
                LuName = "DocTitle",
                LocalPath = Path.GetDirectoryName(file),
                LocalFileName = Path.GetFileName(file),
                FileExt = Path.GetExtension(file).TrimStart('.'),
                Sender = sender
            };
            if (letterDate > DateTime.MinValue)
                info.SetLetterDate(letterDate);
            if (!string.IsNullOrEmpty(doc.MessageId))
                info.SetMailId(doc.MessageId, doc.MailAttachment?.FileName ?? string.Empty);
            foreach (var connection in (doc.ConnectionObjects ?? new List<WelralinConnectionObject>()).Concat(connections ?? Enumerable.Empty<WelralinConnectionObject>()))
            {
                if (!info.ObjectConnections.Any(c => c.ObjectNameValue == connection.ObjectNameValue && c.ObjectKeyValue == connection.ObjectKeyValue))
                    info.ObjectConnections.Add(connection);
            }
            if (!_dataAccess.CreateAndCheckInDocument(info, state, string.Empty, out bool canceled))
            {
                LastError = _dataAccess.GetLastError();
                return false;
            }
            if (canceled)
            {
                LastError = Resources.msgCheckinCanceled;
                return false;
            }
            doc.DocSheet = info.Sheet;
            doc.DocRevision = info.Rev;
            doc.DocumentNewRevision = info.Rev;
            doc.ResultValue = info.No;
            doc.IsCheckedIn = true;
            return true;
        }

        /// <summary>
        /// The revisions of the document whose number the row holds, latest first; the row takes the class, sheet
        /// and revision of the latest. Empty when the number names no document.
        /// </summary>
        public IList<DocInfoRevision> LookUpRevisions(DocumentViewModel doc)
        {
            var revisions = new FindDocumentService().GetDocumentRevisions(doc.ResultValue) ?? new List<DocInfoRevision>();
            var latest = revisions.FirstOrDefault();
            if (latest != null)
            {
                doc.DocClass = latest.Class;
                doc.DocSheet = latest.Sheet;
                doc.DocRevision = latest.Rev;
            }
            return revisions;
        }

        /// <summary>Whether the row's mail is in the ERP already.</summary>
        public bool IsMailFiled(DocumentViewModel doc) => _dataAccess.GetMailItems(doc.MessageId)?.Count > 0;

        /// <summary>
        /// Checks the row's file in as the revision DocumentNewRevision of the document it was filed as, or of the
        /// document whose number was typed in, with the sender and the letter date (when set).
        /// </summary>
        public bool CheckInNewRevision(DocumentViewModel doc, bool release, string sender, DateTime letterDate)
        {
            LastError = string.Empty;
            if (string.IsNullOrEmpty(doc.DocRevision) && !string.IsNullOrEmpty(doc.ResultValue))
                LookUpRevisions(doc);
            if (string.IsNullOrEmpty(doc.ResultValue) || string.IsNullOrEmpty(doc.DocClass))
            {
                LastError = Resources.msgCheckInGetDocRevInfo;
                return false;
            }
            if (string.IsNullOrEmpty(doc.DocumentNewRevision) || doc.DocumentNewRevision == doc.DocRevision)
            {
                LastError = Resources.msgNewDocumentRevisionMustBeSet;
                return false;
            }
            if (string.IsNullOrEmpty(doc.RevisionText))
            {
                LastError = Resources.msgRevisionTextIsMandatory;
                return false;
            }
            var file = LocalFile(doc);
            var info = new WelralinDocumentInfo
            {
                Class = doc.DocClass,
                No = doc.ResultValue,
                Sheet = doc.DocSheet,
                Rev = doc.DocRevision,
                Title = doc.DocumentTitle,
                Type = "ORIGINAL",
                LocalPath = Path.GetDirectoryName(file),
                LocalFileName = Path.GetFileName(file),
                FileExt = Path.GetExtension(file).TrimStart('.'),
                Sender = sender
            };
            if (letterDate > DateTime.MinValue)
                info.SetLetterDate(letterDate);
            if (!string.IsNullOrEmpty(doc.MessageId))
                info.SetMailId(doc.MessageId, doc.MailAttachment?.FileName ?? string.Empty);
            if (!_dataAccess.CheckinNewRevisionFile(ref info, doc.DocumentNewRevision, doc.RevisionText, out bool canceled, string.Empty, release))
            {
                LastError = string.IsNullOrEmpty(_dataAccess.GetLastError()) ? Resources.msgCreateNewRevFailed : _dataAccess.GetLastError();
                return false;
            }
            if (canceled)
            {
                LastError = Resources.msgCheckinCanceled;
                return false;
            }
            doc.DocRevision = info.Rev;
            doc.DocumentNewRevision = info.Rev;
            doc.IsCheckedIn = true;
            return true;
        }

        /// <summary>Puts a filed attachment's document under its mail's document in the document structure.</summary>
        public bool CheckInSub(DocumentViewModel parent, WelralinDocumentInfo child)
        {
            var parentInfo = new WelralinDocumentInfo { Class = parent.DocClass, No = parent.ResultValue, Sheet = parent.DocSheet, Rev = parent.DocRevision };
            if (_dataAccess.CheckInSub(parentInfo, child))
                return true;
            LastError = _dataAccess.GetLastError();
            return false;
        }

        /// <summary>Checks the created document out into the check-out folder; returns the local file, or null.</summary>
        public string CheckOut(WelralinDocumentInfo info)
        {
            info.LocalPath = Welralin.Fnd.Library.WelralinRegistry.IFSCheckOutFolder(false);
            info.LocalFileName = _dataAccess.GetCheckOutFileName(info);
            if (_dataAccess.CheckOut(ref info, true))
                return info.FullFileName;
            LastError = _dataAccess.GetLastError();
            return null;
        }
    }
}
