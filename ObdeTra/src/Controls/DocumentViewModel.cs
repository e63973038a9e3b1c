using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using JaltaRix;
using JaltaRix.Dialogs;
using Microsoft.Office.Interop.Outlook;
using Welralin.Fnd.Base;
using WelralinFndWPF.Infrastructure;
using WelveVia.UI;

namespace ObdeTra.Controls
{
    /// <summary>
    /// One row of the check-in dialog: a file, a mail or a mail's attachment, with the class, format,
    /// title and connections it is filed with, and after the check-in the number it got.
    /// </summary>
    public class DocumentViewModel : ViewModelBase
    {
        public static event EventHandler CheckBoxUpdated;
        public static event EventHandler CheckBoxMailUpdated;

        private string _fileName;
        private bool _selected;
        private bool _selectedMail;
        private bool _isCheckedIn;
        private bool _isEnabled = true;
        private string _resultValue;
        private ICommand _getConnectedObjectsCommand;

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                FileExtension = Path.GetExtension(JaltaRix.Globals.MakeValidFileName(value)).TrimStart('.').ToUpperInvariant();
                if (string.IsNullOrEmpty(DocumentTitle))
                    DocumentTitle = Path.GetFileNameWithoutExtension(value ?? string.Empty);
                RaisePropertyChanged(() => FileName);
            }
        }

        public string FileExtension { get; private set; }
        public string DocumentTitle { get; set; }

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                RaisePropertyChanged(() => Selected);
                CheckBoxUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool SelectedMail
        {
            get => _selectedMail;
            set
            {
                _selectedMail = value;
                RaisePropertyChanged(() => SelectedMail);
                CheckBoxMailUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The mail together with all its attachments is to be filed.</summary>
        public bool SelectedAll { get; set; }

        public List<DocumentViewModel> AttachmentsList { get; } = new List<DocumentViewModel>();

        public bool IsCheckedIn
        {
            get => _isCheckedIn;
            set { _isCheckedIn = value; RaisePropertyChanged(() => IsCheckedIn); }
        }

        /// <summary>False while the row shows an item that is filed already.</summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set { _isEnabled = value; RaisePropertyChanged(() => IsEnabled); }
        }

        public bool IsMailItem { get; private set; }
        public MailItem MailItem { get; private set; }
        public DocumentViewModel ParentMailModel { get; set; }
        public Attachment MailAttachment { get; set; }
        public MailItem MailItemofAttachment { get; set; }
        public string MessageId { get; set; }
        public DateTime EmailDate { get; set; }
        public string DocFolderPath { get; set; }

        /// <summary>The document number given by the check-in, or of the filed item.</summary>
        public string ResultValue
        {
            get => _resultValue;
            set { _resultValue = value; RaisePropertyChanged(() => ResultValue); }
        }

        public string DocClass { get; set; }
        public string DocFormat { get; set; }
        public string DocSheet { get; set; }
        public string DocRevision { get; set; }
        /// <summary>The revision checked in, or on the revision tab the new revision to create.</summary>
        public string DocumentNewRevision { get; set; }
        public string RevisionText { get; set; }

        public ObservableCollection<DocClassFormatTreeItem> DocClassFormatCollection { get; set; } = new ObservableCollection<DocClassFormatTreeItem>();
        public int DocFormatSelectedIndex { get; set; } = -1;
        public string SelectedDocClassText { get; set; }
        public string SelectedClassFormatDescription { get; set; }
        /// <summary>The format's description.</summary>
        public string DocClassFormat { get; set; }
        /// <summary>The row's format was given (named by the row or picked), so its class picked again leaves it in place.</summary>
        public bool CustomClassFormat { get; set; }

        public List<WelralinConnectionObject> ConnectionObjects { get; set; } = new List<WelralinConnectionObject>();
        public string SelectedConnectedObjectsDescription { get; set; }

        public ICommand GetConnectedObjectsCommand => _getConnectedObjectsCommand ?? (_getConnectedObjectsCommand = new RelayCommand(OnGetConnectedObjects));

        private void OnGetConnectedObjects()
        {
            var result = SearchDialog.ShowDialog(null, false, false, objects: ConnectionObjects, isMultiselect: true);
            if (result != null && result.HasResults && result.SelectedConnectionObjectsResult != null)
                SetConnectionObjects(result.SelectedConnectionObjectsResult);
        }

        public void SetConnectionObjects(List<WelralinConnectionObject> objects)
        {
            ConnectionObjects = objects;
            SelectedConnectedObjectsDescription = string.Join("; ", objects.Select(o => o.ObjectKeyDescription ?? o.ObjectKeyValue));
            RaisePropertyChanged(() => SelectedConnectedObjectsDescription);
        }

        /// <summary>Sets the class, and the format when the item is a format, picked in the class/format tree.</summary>
        public void UpdateDocClassFormat(DocClassFormatTreeItem item, bool select)
        {
            if (item?.DocClass == null)
                return;
            bool sameClass = DocClass == item.DocClass.Value;
            DocClass = item.DocClass.Value;
            SelectedDocClassText = item.DocClass.ToString();
            if (item.DocFormat != null)
            {
                DocFormat = item.DocFormat.Value;
                DocClassFormat = item.DocFormat.ToString();
            }
            else if (!CustomClassFormat || !sameClass)
            {
                DocFormat = null;
                DocClassFormat = null;
            }
            SelectedClassFormatDescription = DocClassFormat;
            RaisePropertyChanged(() => SelectedDocClassText);
            RaisePropertyChanged(() => DocClassFormat);
            if (select)
                Selected = true;
        }

        /// <summary>
        /// The mail as a document (file name from its subject, type MSG) with one row per attachment.
        /// </summary>
        public void SetMailItem(MailItem mail, bool withAttachments = true, DocumentViewModel parentMailModel = null)
        {
            if (mail == null)
                return;
            MailItem = mail;
            IsMailItem = true;
            ParentMailModel = parentMailModel ?? this;
            var subject = string.IsNullOrWhiteSpace(mail.Subject) ? "Mail" : mail.Subject;
            DocumentTitle = string.Concat(subject.Split(Path.GetInvalidFileNameChars()));
            FileName = subject + ".msg";
            MessageId = JaltaRix.Globals.GetMessageId(mail);
            EmailDate = mail.ReceivedTime;
            if (!withAttachments || mail.Attachments == null)
                return;
            for (int i = 1; i <= mail.Attachments.Count; i++)
            {
                var attachment = mail.Attachments[i];
                AttachmentsList.Add(new DocumentViewModel
                {
                    MailAttachment = attachment,
                    MailItemofAttachment = mail,
                    FileName = attachment.FileName,
                    MessageId = MessageId,
                    EmailDate = EmailDate,
                    ParentMailModel = this
                });
            }
        }

        /// <summary>Shows the row as the item filed before: its number, revision, class, format and title.</summary>
        public void SetMailProperties(MailItemProperties item)
        {
            if (item == null)
                return;
            ApplyFiledProperties(item);
            ResultValue = item.DocNumber;
            DocRevision = item.DocRevision;
            DocumentNewRevision = item.DocRevision;
            IsCheckedIn = true;
            IsEnabled = false;
        }

        /// <summary>Files the item again as a new document, with the class, format and title it was filed with.</summary>
        public void SetMailPropertiesAsNew(MailItemProperties item)
        {
            if (item == null)
                return;
            ApplyFiledProperties(item);
            ResultValue = string.Empty;
            DocRevision = null;
            DocumentNewRevision = null;
            IsCheckedIn = false;
            Selected = true;
        }

        private void ApplyFiledProperties(MailItemProperties item)
        {
            DocClass = item.DocClass;
            DocFormat = item.DocFormat;
            DocSheet = item.DocSheet;
            SelectedDocClassText = item.ClassDescription;
            DocClassFormat = item.FormatDescription;
            SelectedClassFormatDescription = item.FormatDescription;
            if (!string.IsNullOrEmpty(item.Title))
                DocumentTitle = item.Title;
            RaisePropertyChanged(() => DocumentTitle);
        }
    }
}
