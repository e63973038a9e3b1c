using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Welralin.Fnd.Base
{
    /// <summary>A document of the ERP's document management: its key (class, number, sheet, revision), its files and its data.</summary>
    public class WelralinDocumentInfo
    {
        public string Class { get; set; }
        public string No { get; set; }
        public string Sheet { get; set; }
        public string Rev { get; set; }
        public string FormatSize { get; set; }
        public string Language { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string LuName { get; set; }
        public string LocalPath { get; set; }
        public string LocalFileName { get; set; }
        public string OriginalFileName { get; set; }
        public string FileExt { get; set; }
        public string ViewExt { get; set; }
        public byte[] BinaryDataOriginal { get; set; }
        public byte[] BinaryDataView { get; set; }
        public bool DataStreamed { get; set; }
        public string NumberCreationMode { get; set; }
        public string NumberKeyInput { get; set; }
        public string Sender { get; set; }
        public string LetterDate { get; set; }
        public string Description4 { get; set; }
        public string Description5 { get; set; }
        public string Description6 { get; set; }
        public string PostTypeDb { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string SenderId { get; set; }
        public string PartyTypeDB { get; set; }
        public string Attention { get; set; }
        public string Reference { get; set; }
        public string ResponsiblePerson { get; set; }
        public string LastResponseDate { get; set; }
        public string ArchiveNo { get; set; }
        public string ArchiveStatus { get; set; }
        public string SecurityClass { get; set; }
        public bool AutoAddViewFiles { get; set; }
        /// <summary>The mail (Internet Message-ID) and attachment name a document was checked in from.</summary>
        public string MailId { get; set; }
        public string MailAttachment { get; set; }
        public List<WelralinConnectionObject> ObjectConnections { get; set; } = new List<WelralinConnectionObject>();
        /// <summary>The object connections as text, one connection a line (the search dialogs show and edit them so).</summary>
        public string ObjectConnection { get; set; }

        public string FullFileName => Path.Combine(LocalPath ?? string.Empty, LocalFileName ?? string.Empty);
        /// <summary>The view file (e.g. the PDF) beside the local file.</summary>
        public string LocalViewName => string.IsNullOrEmpty(ViewExt) ? string.Empty : Path.ChangeExtension(LocalFileName ?? string.Empty, ViewExt);
        public string FullViewName => string.IsNullOrEmpty(ViewExt) ? string.Empty : Path.Combine(LocalPath ?? string.Empty, LocalViewName);

        public void SetMailId(string messageId, string attachment)
        {
            MailId = messageId;
            MailAttachment = attachment;
            // The revision keeps the id in DESCRIPTION5 (100 characters) and DESCRIPTION4 (the rest), the attachment in DESCRIPTION6.
            Description5 = messageId?.Length > 100 ? messageId.Substring(0, 100) : messageId;
            Description4 = messageId?.Length > 100 ? messageId.Substring(100) : null;
            Description6 = attachment;
        }

        /// <summary>The letter date in the ERP client's date format (yyyy-MM-dd-HH.mm.ss).</summary>
        public void SetLetterDate(DateTime date) => LetterDate = date.ToString("yyyy-MM-dd-HH.mm.ss", CultureInfo.InvariantCulture);

        public void SetLetterDateWithTime(DateTime date) => SetLetterDate(date);
    }
}
