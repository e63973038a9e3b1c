/*
 * Holds what the document task pane shows about one document: its archive keys, check-out flags,
 * protection, the format, class description and state from the archive row, and inputs for mail
 * items. Read fills these from the host's DocumentInfo and then, only when a document number
 * exists, from the extended-properties row. Connected records whether that row was found, and
 * Initialized marks the end of the read. NewRevisionDocument turns the keys taken by Read into a
 * selected DocumentViewModel, so it gives empty keys if called before Read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix;
using Dorvalin.DocMan.Properties;

namespace Dorvalin.DocMan.GUI
{
    public class DocManTaskPaneContext : ITaskPaneContext
    {
        /// <summary>
        /// Starts true and keeps that value until Read replaces it with whether the archive row was
        /// found.
        /// </summary>
        public bool Connected = true;
        public bool Visible;
        public bool Initialized;
        public string DocumentId { get; set; }
        public DocClass DocClass = new DocClass();
        public string DocNumber = string.Empty;
        public string DocSheet = string.Empty;
        public string DocRevision = string.Empty;
        public bool DocCheckedOut;
        public string DocCheckedOutApp = string.Empty;

        public string DocProtection = string.Empty;
        public DocClassFormat ClassFormatSelected;
        public DocFormat DocFormat = new DocFormat();
        public string DocState = string.Empty;

        public string UserCheckedOut = string.Empty;
        public string UserCheckedIn = string.Empty;
        public string DateTimeCheckedOut = string.Empty;
        public string DateTimeCheckedIn = string.Empty;

        public List<WelralinConnectionObject> ObjectsList;

        public DocClassFormat[] SelectedClassFormats;

        public int[] SelectedClasses;
        public int[] SelectedFormats;

        public string TxtTitleText = string.Empty;
        public DateTime DtLetterDate = DateTime.Now;
        public string SenderReceiver = string.Empty;
        public List<MailItemProperties> MailItems = new List<MailItemProperties>();

        /// <summary>Reads the document's keys and access (its properties) and its state in the archive (the ERP's row), once.</summary>
        internal void Read(JaltaRix.ApplicationAPI.DocumentInfo info)
        {
            DocClass.Value = info.DocClass;
            DocNumber = info.DocNumber;
            DocSheet = info.DocSheet;
            DocRevision = info.DocRevision;
            DocCheckedOut = info.IsCheckedOut;
            // A missing protection property or a null value yields an empty string rather than an
            // exception.
            DocProtection = info.PropertiesList.PropertyCollection.Item("Welralin_DocProtection")?.Value?.ToString() ?? string.Empty;
            // An empty document number skips the database lookup, so row is null and the context
            // counts as not connected.
            var row = string.IsNullOrEmpty(info.DocNumber) ? null : new DataAccess().GetExtendedProperties(info.DocNumber, info.DocClass, info.DocRevision, info.DocSheet);
            Connected = row != null;
            if (row != null)
            {
                DocFormat.Value = row["FORMAT_SIZE"].ToString();
                DocFormat.Description = row["FORMAT_DESCRIPTION"].ToString();
                DocClass.Description = row["CLASS_DESCRIPTION"].ToString();
                DocState = row["STATE"].ToString();
                UserCheckedOut = row["CHECKED_OUT_BY"].ToString();
                UserCheckedIn = row["CHECKED_IN_BY"].ToString();
                // Only a DateTime column value is formatted, using the invariant culture; a DBNull
                // or any other type leaves the field empty.
                DateTimeCheckedOut = row["CHECKED_OUT_DATE"] is DateTime date ? date.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
            }
            Initialized = true;
        }

        /// <summary>The open (saved) document as 011's check-in window takes it: its file, selected, with the archive keys read here.</summary>
        internal ObdeTra.Controls.DocumentViewModel NewRevisionDocument(JaltaRix.ApplicationAPI.IApplicationApi application)
        {
            return new ObdeTra.Controls.DocumentViewModel
            {
                FileName = WelralinRegistry.UriToLocalFilePath(application.FileName()),
                Selected = true,
                DocClass = DocClass.Value,
                ResultValue = DocNumber,
                DocSheet = DocSheet,
                DocRevision = DocRevision
            };
        }
    }
}
