/*
 * View model for the document information pane. It listens on a messenger for
 * LoadTaskPaneContextMessage, fetches the DocManTaskPaneContext for the given document id, and
 * copies that data, plus the current file's name, write date and size on disk, into bindable
 * strings. Instances come only from Create, which builds the model and registers it for messages,
 * because the constructor is private. The update command reads the technical characteristics table
 * from the application API and writes it back through FillCharacteristics when the table has rows.
 * Whether the command can run depends on the context stored by the last load, so a context must be
 * loaded before the command's can-execute check is queried.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Dorvalin.DocMan.GUI.DocManTaskPane;
using Dorvalin.DocMan.GUI.DocManTaskPane.Messages;
using Dorvalin.DocMan.Properties;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using JaltaRix;
using JaltaRix.ApplicationAPI;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.DocumentInfo
{
    public class DocumentInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the bound strings; all of them are null until the first context load
        /// fills them.
        /// </summary>
        private string _class;
        private string _documentAccess;
        private string _documentStatus;
        private string _fileState;
        private string _format;
        private string _localDiskDate;
        private string _localDiskSize;
        private string _number;
        private string _responsible;
        private string _revision;
        private string _revisionDate;
        private string _sheet;
        private string _title;

        /// <summary>
        /// The TaskPane context, that contains data to display in the TaskPane.
        /// </summary>
        private DocManTaskPaneContext _context;

        /// <summary>
        /// The ApplicationObject, that is used to manipulate documents.
        /// </summary>
        private readonly IApplicationApi _applicationObject;

        /// <summary>
        /// The Message service.
        /// </summary>
        private readonly Messenger _messagesService;

        /// <summary>
        /// The command to execute an UDA update.
        /// </summary>
        private ICommand _updateUdaCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentInfoViewModel"/> class.
        /// </summary>
        /// <param name="messagesService">The messages service.</param>
        private DocumentInfoViewModel(Messenger messagesService)
        {
            // The application API is read from the global singleton at construction, so it must
            // already be set when Create is called.
            _applicationObject = Globals.Instance.ApplicationApi;
            _messagesService = messagesService;
        }

        /// <summary>
        /// The title of the document.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                // Every property below follows the same pattern: an equal value returns early, so
                // bindings receive PropertyChanged only on a real change.
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Class
        {
            get { return _class; }
            set
            {
                if (_class == value) return;
                _class = value;
                RaisePropertyChanged(() => Class);
            }
        }

        public string Format
        {
            get { return _format; }
            set
            {
                if (_format == value) return;
                _format = value;
                RaisePropertyChanged(() => Format);
            }
        }

        public string Revision
        {
            get { return _revision; }
            set
            {
                if (_revision == value) return;
                _revision = value;
                RaisePropertyChanged(() => Revision);
            }
        }

        public string Sheet
        {
            get { return _sheet; }
            set
            {
                if (_sheet == value) return;
                _sheet = value;
                RaisePropertyChanged(() => Sheet);
            }
        }

        public string Number
        {
            get { return _number; }
            set
            {
                if (_number == value) return;
                _number = value;
                RaisePropertyChanged(() => Number);
            }
        }

        public string DocumentAccess
        {
            get { return _documentAccess; }
            set
            {
                if (_documentAccess == value) return;
                _documentAccess = value;
                RaisePropertyChanged(() => DocumentAccess);
            }
        }

        public string LocalDiskDate
        {
            get { return _localDiskDate; }
            set
            {
                if (_localDiskDate == value) return;
                _localDiskDate = value;
                RaisePropertyChanged(() => LocalDiskDate);
            }
        }

        public string LocalDiskSize
        {
            get { return _localDiskSize; }
            set
            {
                if (_localDiskSize == value) return;
                _localDiskSize = value;
                RaisePropertyChanged(() => LocalDiskSize);
            }
        }

        public string DocumentStatus
        {
            get { return _documentStatus; }
            set
            {
                if (_documentStatus == value) return;
                _documentStatus = value;
                RaisePropertyChanged(() => DocumentStatus);
            }
        }

        public string FileState
        {
            get { return _fileState; }
            set
            {
                if (_fileState == value) return;
                _fileState = value;
                RaisePropertyChanged(() => FileState);
            }
        }

        public string Responsible
        {
            get { return _responsible; }
            set
            {
                if (_responsible == value) return;
                _responsible = value;
                RaisePropertyChanged(() => Responsible);
            }
        }

        public string RevisionDate
        {
            get { return _revisionDate; }
            set
            {
                if (_revisionDate == value) return;
                _revisionDate = value;
                RaisePropertyChanged(() => RevisionDate);
            }
        }

        public ICommand UdaUpdateCommand
        {
            // The command is created on first read and then reused, with UdaExists as its
            // can-execute check.
            get { return _updateUdaCommand ?? (_updateUdaCommand = new RelayCommand(OnUdaUpdate, UdaExists)); }
        }

        private void OnUdaUpdate()
        {
            // The table is disposed after use. A null or empty table means there is nothing to
            // write back, so FillCharacteristics is skipped.
            using (DataTable udaDataTable = _applicationObject.GetTechnicalCharacteristics())
            {
                if (udaDataTable != null && udaDataTable.Rows.Count > 0)
                    _applicationObject.FillCharacteristics(udaDataTable);
            }
        }

        /// <summary>
        /// Creates a new DocumentInfoViewModel and registers the instance for relevant messages.
        /// </summary>
        public static DocumentInfoViewModel Create(Messenger messenger)
        {
            // Registration happens here rather than in the constructor, so every instance returned
            // by Create already listens for context loads.
            var instance = new DocumentInfoViewModel(messenger);
            instance.RegisterForMessages();
            return instance;
        }

        /// <summary>
        /// Registers the instance for all relevant messages.
        /// </summary>
        internal void RegisterForMessages() =>
            _messagesService.Register<LoadTaskPaneContextMessage>(this, OnLoadContext);

        /// <summary>
        /// Load a TaskPaneContext to display in the view.
        /// </summary>
        /// <param name="msg">Message that provides a document id to load the context from.</param>
        private void OnLoadContext(LoadTaskPaneContextMessage msg)
        {
            // If no context is stored for the document id, the previous context and every
            // displayed value stay unchanged.
            var context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(msg.DocumentId);
            if (context == null)
                return;

            _context = context;

            // The API's file name may be URI-escaped; for example, 'My%20Doc.docx' becomes 'My
            // Doc.docx'. The unescaped full path is kept for the disk lookup below.
            string fullPath = Uri.UnescapeDataString(_applicationObject.FileName());
            string filePath = Path.GetFileName(fullPath);
            // Title is the file name without directory or last extension; for example,
            // 'C:\Docs\Plan.v2.docx' gives 'Plan.v2'.
            Title = Path.GetFileNameWithoutExtension(filePath) ?? string.Empty;
            Class = _context.DocClass.ToString();
            Format = _context.DocFormat.ToString();
            Revision = _context.DocRevision;
            Sheet = _context.DocSheet;
            Number = _context.DocNumber;
            DocumentAccess = _context.DocProtection;
            var file = new FileInfo(fullPath);
            if (file.Exists)
            {
                // The write time is formatted with the invariant culture, so the text does not
                // vary with the user's regional settings.
                LocalDiskDate = file.LastWriteTime.ToString(CultureInfo.InvariantCulture);
                // Size is whole kilobytes by integer division; for example, 1,500 bytes shows as
                // 1, and anything under 1,024 bytes shows as 0.
                LocalDiskSize = string.Format(Resources.lblSizeKb, file.Length/1024);
            }
            else
            {
                // When the file is not on disk, the date shows the unknown label and the size
                // shows 0 kilobytes.
                LocalDiskDate = Resources.lblUnknown;
                LocalDiskSize = string.Format(Resources.lblSizeKb, 0);
            }
            DocumentStatus = _context.DocState;
            // Three cases set the file state, responsible user and revision date: checked out,
            // checked in by a known user, or neither. Only the checked-out case fills the revision
            // date from the context.
            if (_context.DocCheckedOut)
            {
                // A checked-out document whose protection is exactly "Read" is labelled as a view
                // copy; any other protection is labelled as checked out.
                FileState = _context.DocProtection == "Read" ? Resources.lblViewCopy : Resources.lblCheckedOut;
                Responsible = _context.UserCheckedOut;
                RevisionDate = _context.DateTimeCheckedOut;
            }
            else if (!string.IsNullOrEmpty(_context.UserCheckedIn))
            {
                FileState = Resources.lblCheckedIn;
                Responsible = _context.UserCheckedIn;
                RevisionDate = string.Empty;
            }
            else
            {
                FileState = Resources.lblNotCheckedIn;
                Responsible = Resources.lblAuthorUnknown;
                RevisionDate = string.Empty;
            }
        }

        /// <summary>
        /// Checks if there exist UDAs.
        /// </summary>
        private bool UdaExists()
        {
            // The pane sends the context before its view binds the update button.
            if (_context.DocCheckedOut || !string.IsNullOrEmpty(_context.UserCheckedIn))
            {
                // For a checked-out or checked-in document, the command is enabled when the
                // characteristics table has at least one row. This is the same test OnUdaUpdate
                // applies before writing.
                using (DataTable udaDataTable = _applicationObject.GetTechnicalCharacteristics())
                {
                    return udaDataTable != null && udaDataTable.Rows.Count > 0;
                }
            }
            // A document that was never checked in but has a class counts as having UDAs when any
            // property of the current document info has a name starting with "UDA_". A null info,
            // list or collection gives false.
            if (_context.DocClass != null)
            {
                WelralinDocPropertyCol properties = _applicationObject
                                                    .CurrentDocumentInfo()
                                                    ?.PropertiesList?.PropertyCollection;
                return properties != null && properties.Cast<WelralinDocProperty>().Any(p => p.Name.StartsWith("UDA_"));
            }
            // With no class and no check-in or check-out, the command stays disabled.
            return false;
        }
    }
}
