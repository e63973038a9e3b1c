/*
 * Drives the tab that checks in selected rows (mails, their attachments and files) as new
 * documents. LoadClassAndFormat must run before FillData, because it gives each row its own
 * class/format tree. FillData then searches that tree to preselect each row's class and format,
 * and it also chooses the letter date. The check-in commands collect the pending rows through
 * Pending and fill gaps in each attachment from its mail. They call CheckInService once per
 * document with the tab-wide connections, sender and letter date, and report the outcome through
 * Message and CheckInFailed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Dialogs;
using ObdeTra.Controls;
using ObdeTra.Properties;
using ObdeTra.Service;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using WelralinFndWPF.Infrastructure;
using WelveVia.UI;

namespace ObdeTra
{
    /// <summary>
    /// The "check in as new document" tab: class and format, sender/receiver, letter date and object
    /// connections for all selected rows, each checked in as a new document.
    /// </summary>
    public class NewDocumentViewModel : TabViewModel
    {
        /// <summary>
        /// May be null; every use goes through a null check, and without it the class and format
        /// lists are reloaded on each LoadClassAndFormat.
        /// </summary>
        private readonly IApplicationApi _application;
        /// <summary>
        /// Read only by FillData, to default the letter date to today when no row is a mail.
        /// </summary>
        private readonly bool _loadByDefault;
        private bool _isIFSApplicationsTen;
        private bool _isMail;
        /// <summary>
        /// Holds DateTime.MinValue until FillData or the user sets it.
        /// </summary>
        private DateTime _letterDateSelected;
        private string _message;
        private DocClassFormatTreeItem _selectedDocClassFormat;
        private ICommand _getConnectedObjectsCommand;
        /// <summary>Sender/receiver typed into the combo box that matches none of its entries.</summary>
        public string _newItem;

        public NewDocumentViewModel(List<DocumentViewModel> documents, ADDOMSOType applicationType, bool loadByDefault, IApplicationApi application)
        {
            DocumentsList = documents;
            ApplicationType = applicationType;
            _loadByDefault = loadByDefault;
            _application = application;
            // The six column widths come from the CheckinNewDocTab tuple in the global settings.
            var widths = WelralinGlobals.Instance().CheckinNewDocTab;
            Col1Width = widths.Item1; Col2Width = widths.Item2; Col3Width = widths.Item3;
            Col4Width = widths.Item4; Col5Width = widths.Item5; Col6Width = widths.Item6;
        }

        public int Col1Width { get; set; }
        public int Col2Width { get; set; }
        public int Col3Width { get; set; }
        public int Col4Width { get; set; }
        public int Col5Width { get; set; }
        public int Col6Width { get; set; }

        public bool IsIFSApplicationsTen
        {
            get => _isIFSApplicationsTen;
            // Raises the change on every set, even when the value is unchanged.
            set { _isIFSApplicationsTen = value; RaisePropertyChanged(() => IsIFSApplicationsTen); }
        }

        public ObservableCollection<DocClassFormatTreeItem> DocClassFormatCollection { get; } = new ObservableCollection<DocClassFormatTreeItem>();
        /// <summary>
        /// -1 means no format is selected.
        /// </summary>
        public int DocFormatSelectedIndex { get; set; } = -1;

        /// <summary>The class or format picked in the tree; it is given to every selected row that is not filed yet.</summary>
        public DocClassFormatTreeItem SelectedDocClassFormat
        {
            get => _selectedDocClassFormat;
            set
            {
                _selectedDocClassFormat = value;
                // Rows that are already checked in keep their class and format.
                foreach (var doc in DocumentsList.Where(d => d.Selected && !d.IsCheckedIn))
                    doc.UpdateDocClassFormat(value, false);
                RaisePropertyChanged(() => SelectedDocClassFormat);
            }
        }

        public string SenderReceiver { get; set; }

        /// <summary>Midnight when the user picked a day; the mail's own date while IsMail.</summary>
        public DateTime LetterDateSelected
        {
            get => _letterDateSelected;
            set { _letterDateSelected = value; RaisePropertyChanged(() => LetterDateSelected); }
        }

        /// <summary>The letter date of each mail is its received date (until the user picks another date).</summary>
        public bool IsMail
        {
            get => _isMail;
            set { _isMail = value; RaisePropertyChanged(() => IsMail); }
        }

        /// <summary>
        /// Starts empty; CheckInNew receives this same list for every document of a pass.
        /// </summary>
        public List<WelralinConnectionObject> ObjectConnections { get; private set; } = new List<WelralinConnectionObject>();
        public string ObjectConnectionsDescription { get; private set; }
        /// <summary>Told after each check-in pass whether a check-in of it failed (MainViewModel then keeps "check in as new item" on).</summary>
        public Action<bool> CheckInFailed { get; set; }

        public string Message
        {
            get => _message;
            private set { _message = value; RaisePropertyChanged(() => Message); }
        }

        public ICommand GetConnectedObjectsCommand => _getConnectedObjectsCommand ?? (_getConnectedObjectsCommand = new RelayCommand(OnGetConnectedObjects));

        private void OnGetConnectedObjects()
        {
            var result = SearchDialog.ShowDialog(null, false, false, objects: ObjectConnections, applicationType: ApplicationType, isMultiselect: true);
            // A cancelled dialog, or one without a selection, keeps the previous connections.
            if (result != null && result.HasResults && result.SelectedConnectionObjectsResult != null)
                SetObjectConnections(result.SelectedConnectionObjectsResult);
        }

        public void SetObjectConnections(List<WelralinConnectionObject> objects)
        {
            ObjectConnections = objects;
            // Each object shows its key description, or its key value when the description is
            // null, joined by "; " as in "A; B".
            ObjectConnectionsDescription = string.Join("; ", objects.Select(o => o.ObjectKeyDescription ?? o.ObjectKeyValue));
            RaisePropertyChanged(() => ObjectConnectionsDescription);
        }

        /// <summary>Reads the classes and formats (once per host application) and builds the class/format tree of every row.</summary>
        public void LoadClassAndFormat()
        {
            // The lists are cached on the application object; if either one is missing, both are
            // reloaded and stored back.
            var classes = _application?.DocClasses;
            var formats = _application?.DocFormats;
            if (classes == null || formats == null)
            {
                new DataAccess().LoadClassAndFormat(ref classes, ref formats);
                if (_application != null)
                {
                    _application.DocClasses = classes;
                    _application.DocFormats = formats;
                }
            }
            // Every row gets its own new collection and its own tree items, because NewTreeItem
            // runs once per row, so one row's selection does not alter another row's items.
            DocClassFormatCollection.Clear();
            foreach (var document in DocumentsList)
                document.DocClassFormatCollection = new ObservableCollection<DocClassFormatTreeItem>();
            foreach (var docClass in classes)
            {
                DocClassFormatCollection.Add(NewTreeItem(docClass, formats));
                foreach (var document in DocumentsList)
                    document.DocClassFormatCollection.Add(NewTreeItem(docClass, formats));
            }
        }

        private static DocClassFormatTreeItem NewTreeItem(DocClass docClass, List<DocFormat> formats)
        {
            var item = new DocClassFormatTreeItem(docClass, null, null);
            // A format belongs to the class whose Value equals the format's DocClass.
            foreach (var format in formats.Where(f => f.DocClass == docClass.Value))
                item.Children.Add(new DocClassFormatTreeItem(docClass, format, null));
            return item;
        }

        /// <summary>
        /// Gives each row the class and format it names (by description; a named format stays with the class),
        /// the index of its format, and takes the letter date from the first mail.
        /// </summary>
        public void FillData()
        {
            foreach (var document in DocumentsList)
            {
                var classItem = document.DocClassFormatCollection.FirstOrDefault(d => d.DocClass.ToString() == document.SelectedDocClassText);
                // A row whose class text matches no class keeps its current state.
                if (classItem == null)
                    continue;
                // The format is looked up by SelectedClassFormatDescription, or by DocClassFormat
                // when that is null. For example, with formats A and B and a row naming B, the row
                // gets B and index 1. When nothing matches, the class itself is used,
                // CustomClassFormat is false and the index is -1.
                var formatItem = classItem.Children.FirstOrDefault(f => f.DocFormat.ToString() == (document.SelectedClassFormatDescription ?? document.DocClassFormat));
                document.UpdateDocClassFormat(formatItem ?? classItem, false);
                document.CustomClassFormat = formatItem != null;
                document.DocFormatSelectedIndex = formatItem == null ? -1 : classItem.Children.IndexOf(formatItem);
            }
            // Only the first mail row sets the date; with no mail and _loadByDefault off, the date
            // stays as it was.
            var mail = DocumentsList.FirstOrDefault(d => d.IsMailItem);
            if (mail != null)
            {
                LetterDateSelected = mail.EmailDate;
                IsMail = true;
            }
            else if (_loadByDefault)
            {
                LetterDateSelected = DateTime.Today;
            }
        }

        public override void Checkin(bool createStructured, bool enableStructured)
        {
            // Structured filing needs both flags; plain check-in leaves documents PRELIMINARY,
            // while CheckinAndRelease uses RELEASE.
            CheckInSelected("PRELIMINARY", createStructured && enableStructured, Resources.msgCheckInDone_Text, Resources.msgCheckInFailed_Text);
        }

        public override void CheckinAndRelease(bool createStructured, bool enableStructured)
        {
            CheckInSelected("RELEASE", createStructured && enableStructured, Resources.msgCheckInAndReleaseDone_Text, Resources.msgCheckInAndReleaseFailed_Text);
        }

        /// <summary>Creates the document from the template file and checks it out again, opened in the host application.</summary>
        public override void CreateAndContinue()
        {
            // Stops at the first failure; documents handled before it stay checked in and opened.
            var service = new CheckInService();
            foreach (var document in Pending(false))
            {
                if (!service.CheckInNew(document, "PRELIMINARY", ObjectConnections, SenderText(), LetterDate(document), out var info))
                {
                    Message = Resources.msgCheckInAndContinueFailed_Text + " " + service.LastError;
                    return;
                }
                var localFile = service.CheckOut(info);
                if (localFile == null)
                {
                    Message = Resources.msgCheckInAndContinueFailed_Text + " " + service.LastError;
                    return;
                }
                _application?.OpenDocument(localFile, false);
            }
            Message = Resources.msgCheckInAndContinueDone_Text;
        }

        /// <summary>The selected rows not filed yet; with structured filing, each mail's attachments follow the mail (and go under it).</summary>
        private List<DocumentViewModel> Pending(bool structured)
        {
            var pending = new List<DocumentViewModel>();
            foreach (var document in DocumentsList)
            {
                // Each row's attachments are added right after the row. In a structured pass this
                // checks a mail in before its attachments, so the IsCheckedIn test in
                // CheckInSelected can link them to it.
                if (!document.IsCheckedIn && (document.Selected || document.SelectedMail || document.SelectedAll))
                    pending.Add(document);
                // An attachment is included when it is selected itself, when its row has
                // SelectedAll, or when the pass is structured.
                pending.AddRange(document.AttachmentsList.Where(a => !a.IsCheckedIn && (a.Selected || structured || document.SelectedAll)));
            }
            return pending;
        }

        private void CheckInSelected(string state, bool structured, string done, string failed)
        {
            var service = new CheckInService();
            var pending = Pending(structured);
            // With nothing pending, CheckInFailed is not invoked.
            if (pending.Count == 0)
            {
                Message = Resources.msgDocumentWasNotSelected;
                return;
            }
            int checkedIn = 0;
            string error = null;
            foreach (var document in pending)
            {
                // An attachment takes the class, format and connections of its mail where it has none of its own.
                var parent = document.ParentMailModel;
                // The parent != document test keeps a mail from copying from itself.
                if (string.IsNullOrEmpty(document.DocClass) && parent != null && parent != document)
                {
                    document.DocClass = parent.DocClass;
                    document.DocFormat = parent.DocFormat;
                }
                if (parent != null && parent != document && document.ConnectionObjects.Count == 0)
                    document.ConnectionObjects = parent.ConnectionObjects;
                // A failure records the error and the loop goes on, so only the last error
                // survives. checkedIn counts the documents that were checked in, and also linked
                // wherever a link was attempted.
                if (!service.CheckInNew(document, state, ObjectConnections, SenderText(), LetterDate(document), out var info))
                    error = service.LastError;
                else if (structured && parent != null && parent != document && parent.IsCheckedIn && !service.CheckInSub(parent, info))
                    error = service.LastError;
                else
                    checkedIn++;
            }
            // True when any document of the pass failed.
            CheckInFailed?.Invoke(error != null);
            // On success, a structured pass reports counts, so 3 of 3 formats
            // msgStructuredCheckInSub with 3 and 3; on failure, the failure text is followed by
            // the last error.
            Message = error == null
                ? (structured ? string.Format(Resources.msgStructuredCheckInSub, checkedIn, pending.Count) : done)
                : failed + " " + error;
        }

        /// <summary>
        /// When nothing is selected in the combo box, the typed text that matches no entry is used.
        /// </summary>
        private string SenderText() => string.IsNullOrEmpty(SenderReceiver) ? _newItem : SenderReceiver;

        /// <summary>
        /// While IsMail is set, a row with its own email date uses that date; rows without one,
        /// such as files, take LetterDateSelected.
        /// </summary>
        private DateTime LetterDate(DocumentViewModel document) =>
            IsMail && document.EmailDate > DateTime.MinValue ? document.EmailDate : LetterDateSelected;
    }
}
