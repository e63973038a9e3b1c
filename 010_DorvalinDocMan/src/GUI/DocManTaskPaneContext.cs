using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using JaltaRix;
using Dorvalin.DocMan.Properties;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// Holds the pane's state for one document in public mutable fields. Strings start empty rather
    /// than null. ObjectsList and the Selected arrays stay null until they are assigned.
    /// </summary>
    public class DocManTaskPaneContext : ITaskPaneContext
    {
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
        /// <summary>
        /// The date is taken in local time when the context is created, not when it is shown.
        /// </summary>
        public DateTime DtLetterDate = DateTime.Now;
        public string SenderReceiver = string.Empty;
        public List<MailItemProperties> MailItems = new List<MailItemProperties>();
    }
}
