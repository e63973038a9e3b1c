/*
 * Collects the details for checking a new document into the document store from an Office task
 * pane, and hands them to the check-in service as one options object. Instances come only from
 * Create, which builds the object and then subscribes it to five messenger messages; those
 * handlers drive everything else. A load-context message binds the per-document task pane context,
 * a load-data message fills the class/format tree, and a class-or-format selection refills the
 * format list and the quick connected objects. The three check-in commands share one enable rule.
 * Each check-in handler gathers the bound fields into CheckInOptions. The context object is shared
 * state that the handlers read and write, so most of them need a load-context message to have set
 * it first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Metadata;
using WelralinFndWPF.Metadata.Validation.Rules;
using WelralinFndWPF.ViewHelpers;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI.Themes;
using JaltaRix.Helpers.Functional;
using JaltaRix.Messages;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.Entities;
using WelveVia.UI;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Helpers;
using JaltaRix.Dialogs;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using Dorvalin.DocMan.GUI.DocManTaskPane.Messages;
using Dorvalin.DocMan.GUI.DocManTaskPane.Services;
using Dorvalin.DocMan.Properties;

using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using LogOnMessage = Welralin.GUI.WPF.Messages.LogOnMessage;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.CheckInNew
{
    /// <summary>
    /// Most properties raise a change notification only when the new value differs from the stored
    /// one. The lookup-list properties raise it on every assignment.
    /// </summary>
    public class CheckInNewViewModel : ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// The host application object, taken from Globals. It supplies the file name, the cached
        /// class and format lists, and the application type used to pick a template language.
        /// </summary>
        private readonly IApplicationApi _applicationObject;
        private readonly ICheckInService _checkInService;
        private readonly ISenderReceiverProvider _senderReceiverProvider;

        /// <summary>
        /// Lazily created relay commands. Each is built on its first get and reused after that.
        /// </summary>
        private ICommand _checkInAndClose;
        private ICommand _checkInAndContinue;
        private ICommand _checkInAndRelease;

        /// <summary>
        /// Per-document context looked up in OnLoadContext. It holds the original title, the chosen
        /// class/format and the connected objects list, and it outlives this view model's field
        /// values.
        /// </summary>
        private DocManTaskPaneContext _context;
        private List<DocClass> _docClasses;
        private List<DocFormat> _docFormats;
        /// <summary>
        /// Index into DocFormatsCollection. The value -1 means no format is selected.
        /// </summary>
        private int _docFormatSelectedIndex;
        private ICommand _getConnectedObjectCommand;
        private bool _hasQuickConnectedObjects;
        private bool _isSenderReceiverEnabled;
        private DateTime _letterDateTime;
        private bool _noDocClassesFound;
        private ICommand _searchForSenderReceiver;
        private string _selectedConnectedObjectsDesc;
        private string _selectedDocClassText;
        /// <summary>
        /// Validation metadata with a mandatory rule for the class/format text box.
        /// </summary>
        private WelralinMetadata _selectedDocClassTextMetadata;
        private string _senderReceiver;
        private string _title;
        private readonly Messenger _messagesService;
        private WelralinMetadata _titleMetadata;
        private ICommand _titleTouchedCommand;
        /// <summary>
        /// Set once the user first interacts with the title. It gates the check-in commands and
        /// triggers SetDocumentTitle.
        /// </summary>
        private bool _titleTouched;
        /// <summary>
        /// Bindable width value. Nothing in this class reads or writes it beyond the property.
        /// </summary>
        private double _dynaWidth;
        /// <summary>
        /// Title style starts italic and dark gray so the file-name title looks like a placeholder
        /// until it is touched.
        /// </summary>
        private FontStyle _titleFontStyle;
        private string _titleForeGroundBrush;
        /// <summary>
        /// Lookup lists of code to description loaded from DataAccess in the constructor. A list
        /// stays empty when its field is not visible.
        /// </summary>
        private Dictionary<string, string> _postTypeList;
        private Dictionary<string, string> _securityClassList;
        private Dictionary<string, string> _archiveNoList;
        private Dictionary<string, string> _archiveStatusList;
        private Dictionary<string, string> _responsiblePersonList;
        private string _selectedPostType;        
        private string _selectedSecurityClass;        
        private string _selectedArchiveNo;        
        private string _selectedArchiveStatus;        
        /// <summary>
        /// Text form of LastResponseDate; this string, not the DateTime, is what goes into the
        /// check-in options.
        /// </summary>
        private string _selectedLastResponseDate;        
        private string _selectedResponsiblePerson;
        /// <summary>
        /// Starts at today, but SelectedLastResponseDate is only filled by the setter, so it stays
        /// null until the date is changed.
        /// </summary>
        private DateTime _lastResponseDate = DateTime.Today;        
        private bool _isCheckInAndReleaseVisible;
        private bool _isCheckInAndContinueVisible;
        private bool _isCheckInAndCloseVisible;
        /// <summary>
        /// Starts true. Nothing in this class changes it.
        /// </summary>
        private bool _enableCheckInAndContinue = true;
        private string _attention;
        private string _reference;
        private bool _isSecurityClassEnabled;
        private bool _isCorrEnabled;
        private bool _isAttentionEnabled;
        private bool _isReferenceEnabled;
        private bool _isLastResponseEnabled;
        private bool _isResponsiblePersonEnabled;
        private bool _isArchiveNoEnabled;
        private bool _isArchiveStatusEnabled;
        private bool _isArchiveEnabled;
        /// <summary>
        /// True when the connection reports the version-10 constant. The constructor and
        /// ResetViewModel both recompute it.
        /// </summary>
        private bool _isIFSApplicationsTen;
        private bool _isCreatePDFChecked;
        private bool _isCreatePDFEnabled;
        /// <summary>
        /// Written directly in the constructor when security classes are enabled, so that
        /// assignment raises no notification.
        /// </summary>
        private bool _expandSection;
        #endregion

        #region Private Methods
        /// <summary>
        /// Private so callers must go through Create, which also registers the message handlers.
        /// Reads global settings and the database once to set field visibility and fill the lookup
        /// lists.
        /// </summary>
        private CheckInNewViewModel(Messenger messagesService)
        {
            _applicationObject = Globals.Instance.ApplicationApi;
            _messagesService = messagesService;
            DocClassFormatCollection = new ObservableCollection<DocClassFormatTreeItem>();
            DocFormatsCollection = new ObservableCollection<DocFormat>();
            QuickConnectedObjects = new ObservableCollection<QuickConnectedObjectViewModel>();
            // The check-in service is created here rather than injected, with the same application
            // object.
            _checkInService = new CheckInService(_applicationObject);
            _senderReceiverProvider = new SenderReceiverProvider();            
            // Asked once at construction; later changes to the provider's setting are not picked
            // up.
            IsSenderReceiverEnabled = _senderReceiverProvider.IsSenderReceiverEnabled();
            // Both metadata objects carry a mandatory rule whose message is a tooltip resource, so
            // an empty box shows that text as its validation error.
            SelectedDocClassTextMetadata = new WelralinMetadata(null, new MandatoryValidationRule
            {
                Message = Resources.documentInfo_txtClassFormatTitle_SupertipText
            });
            TitleMetadata = new WelralinMetadata(null, new MandatoryValidationRule
            {
                Message = Resources.documentInfo_txtTitle_SupertipText
            });

            // The initial title is the plain file name. SetDocumentTitle replaces it when the
            // title is first touched.
            Title = _applicationObject.FileName();
            TitleFontStyle = FontStyles.Italic;
            TitleForeGroundBrush = "DarkGray";

            // All per-field flags stay false unless the connection is version 10. Even then each
            // flag also needs its own FieldVisible setting.
            if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS_VERSION_10)
            {
                IsIFSApplicationsTen = true;
                IsSecurityClassEnabled = Globals.AGlobal.SecurityClassEnabled && IsIFSApplicationsTen;
                IsResponsiblePersonEnabled = Globals.AGlobal.FieldVisibleResponsiblePerson && IsIFSApplicationsTen;
                // The correspondence section is enabled when at least one of its five fields is
                // visible. Only then are the individual field flags set.
                IsCorrEnabled = (Globals.AGlobal.FieldVisibleAttention || Globals.AGlobal.FieldVisibleReference || Globals.AGlobal.FieldVisibleLastResponseDate || Globals.AGlobal.FieldVisibleArchiveNo || Globals.AGlobal.FieldVisibleArchiveStatus) && IsIFSApplicationsTen;
                if (IsCorrEnabled)
                {
                    IsAttentionEnabled = Globals.AGlobal.FieldVisibleAttention && IsIFSApplicationsTen;
                    IsReferenceEnabled = Globals.AGlobal.FieldVisibleReference && IsIFSApplicationsTen;
                    IsLastResponseEnabled = Globals.AGlobal.FieldVisibleLastResponseDate && IsIFSApplicationsTen;
                    IsArchiveNoEnabled = Globals.AGlobal.FieldVisibleArchiveNo && IsIFSApplicationsTen;
                    IsArchiveStatusEnabled = Globals.AGlobal.FieldVisibleArchiveStatus && IsIFSApplicationsTen;
                }
            }

            // One DataAccess instance serves all lookup loads below.
            var db = new DataAccess();

            PostTypeList = new Dictionary<string, string>();
            PostTypeList = db.LoadPostType();
            ArchiveNoList = new Dictionary<string, string>();
            // Loading is skipped for hidden fields, which keeps the empty dictionary so bindings
            // never see null.
            if (Globals.AGlobal.FieldVisibleArchiveNo)
            {
                ArchiveNoList = db.LoadArchiveNo();
            }

            // When the mail-letter-date setting asks for an empty date, LetterDateTime stays at
            // default(DateTime).
            if (!Globals.AGlobal.MailLetterDateEmpty)
            {
                LetterDateTime = DateTime.Today;
            }

            ArchiveStatusList = new Dictionary<string, string>();
            if (Globals.AGlobal.FieldVisibleArchiveStatus)
            {
                ArchiveStatusList = db.LoadArchiveStatus();
            }

            ResponsiblePersonList = new Dictionary<string, string>();
            if (Globals.AGlobal.FieldVisibleResponsiblePerson)
            {
                ResponsiblePersonList = db.LoadResponsiblePersonList();
            }

            SecurityClassList = new Dictionary<string, string>();
            // Uses the computed flag rather than a raw global, so security classes load only on
            // version 10 with the setting on. The expandable section then starts open.
            if (IsSecurityClassEnabled)
            {
                SecurityClassList = db.LoadSecurityClasses();
                _expandSection = true;
            }

            // Each check-in button is shown only when a config object with its item name exists.
            // With no config objects, all three stay hidden.
            if (Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnOfficeCheckInRelease"))
            {
                IsCheckInAndReleaseVisible = true;
            }

            if (Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnOfficeCheckInContinue"))
            {
                IsCheckInAndContinueVisible = true;
            }

            if (Globals.Instance.ConfigObjects != null && Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnOfficeCheckIn"))
            {
                IsCheckInAndCloseVisible = true;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Tree of class items, each with format items as children. FillDocClassFormatCollection
        /// rebuilds it.
        /// </summary>
        public ObservableCollection<DocClassFormatTreeItem> DocClassFormatCollection { get; set; }
        /// <summary>
        /// Formats of the currently selected class. DocFormatSelectedIndex indexes into this
        /// collection.
        /// </summary>
        public ObservableCollection<DocFormat> DocFormatsCollection { get; set; }
        public ObservableCollection<QuickConnectedObjectViewModel> QuickConnectedObjects { get; set; }
        /// <summary>
        /// Selected tree item; null after ResetViewModel. GetOptionsToCheckInDocument writes the
        /// chosen format back into its DocFormat.
        /// </summary>
        public DocClassFormatTreeItem SelectedDocClassFormat { get; set; }

        public bool IsCheckInAndReleaseVisible
        {
            get => _isCheckInAndReleaseVisible;
            set
            {
                if (_isCheckInAndReleaseVisible != value)
                {
                    _isCheckInAndReleaseVisible = value;
                    RaisePropertyChanged(() => IsCheckInAndReleaseVisible);
                }
            }
        }

        public bool IsCheckInAndContinueVisible
        {
            get => _isCheckInAndContinueVisible;
            set
            {
                if (_isCheckInAndContinueVisible != value)
                {
                    _isCheckInAndContinueVisible = value;
                    RaisePropertyChanged(() => IsCheckInAndContinueVisible);
                }
            }
        }

        public bool IsCheckInAndCloseVisible
        {
            get => _isCheckInAndCloseVisible;
            set
            {
                if (_isCheckInAndCloseVisible != value)
                {
                    _isCheckInAndCloseVisible = value;
                    RaisePropertyChanged(() => IsCheckInAndCloseVisible);
                }                
            }
        }

        public bool EnableCheckInAndContinue
        {
            get => _enableCheckInAndContinue;

            set
            {
                if (_enableCheckInAndContinue == value)
                {
                    return;
                }

                _enableCheckInAndContinue = value;
                RaisePropertyChanged(() => EnableCheckInAndContinue);
            }
        }

        public FontStyle TitleFontStyle
        {
            get => _titleFontStyle;

            set
            {
                if (_titleFontStyle == value)
                {
                    return;
                }

                _titleFontStyle = value;
                RaisePropertyChanged(() => TitleFontStyle);
            }
        }

        public string TitleForeGroundBrush
        {
            get => _titleForeGroundBrush;

            set
            {
                if (_titleForeGroundBrush == value)
                {
                    return;
                }

                _titleForeGroundBrush = value;
                RaisePropertyChanged(() => TitleForeGroundBrush);
            }
        }

        public double DynaWidth
        {
            get => _dynaWidth;

            set
            {
                if (_dynaWidth == value)
                {
                    return;
                }

                _dynaWidth = value;
                RaisePropertyChanged(() => DynaWidth);
            }
        }

        public string SelectedDocClassText
        {
            get => _selectedDocClassText;

            set
            {
                if (_selectedDocClassText == value)
                {
                    return;
                }

                _selectedDocClassText = value;
                RaisePropertyChanged(() => SelectedDocClassText);
            }
        }

        /// <summary>
        /// Setting a new date also refreshes its string form through FormatDate before notifying.
        /// </summary>
        public DateTime LastResponseDate
        {
            get => _lastResponseDate;
            set
            {
                if (_lastResponseDate != value)
                {
                    _lastResponseDate = value;
                    SelectedLastResponseDate = FormatDate(_lastResponseDate);
                    RaisePropertyChanged(() => LastResponseDate);
                }
            }
        }

        public string SelectedLastResponseDate
        {
            get => _selectedLastResponseDate;

            set
            {
                if (_selectedLastResponseDate == value)
                {
                    return;
                }

                _selectedLastResponseDate = value;
                RaisePropertyChanged(() => SelectedLastResponseDate);
            }
        }

        public string SelectedResponsiblePerson
        {
            get => _selectedResponsiblePerson;

            set
            {
                if (_selectedResponsiblePerson == value)
                {
                    return;
                }

                _selectedResponsiblePerson = value;
                RaisePropertyChanged(() => SelectedResponsiblePerson);
            }
        }

        public WelralinMetadata SelectedDocClassTextMetadata
        {
            get => _selectedDocClassTextMetadata;

            set
            {
                if (ReferenceEquals(_selectedDocClassTextMetadata, value))
                {
                    return;
                }

                _selectedDocClassTextMetadata = value;
                RaisePropertyChanged(() => SelectedDocClassTextMetadata);
            }
        }

        /// <summary>
        /// Selecting a format, meaning an index of 0 or more, reloads the quick connected objects
        /// for that class/format pair.
        /// </summary>
        public int DocFormatSelectedIndex
        {
            get => _docFormatSelectedIndex;

            set
            {
                if (_docFormatSelectedIndex == value)
                {
                    return;
                }

                _docFormatSelectedIndex = value;
                RaisePropertyChanged(() => DocFormatSelectedIndex);
                // Inside OnDocClassFormatSelected this runs while SelectedDocClassFormat is still
                // null after the reset, so that load finds no table and returns early. The
                // explicit reload at the end of that handler does the real work.
                if (DocFormatSelectedIndex >= 0) //NOTE: -1 means 'The item was deselected', so no action is needed.
                {
                    LoadQuickConnectedObjects();
                }
            }
        }

        public string SelectedConnectedObjectsDesc
        {
            get => _selectedConnectedObjectsDesc;

            set
            {
                if (_selectedConnectedObjectsDesc == value)
                {
                    return;
                }

                _selectedConnectedObjectsDesc = value;
                RaisePropertyChanged(() => SelectedConnectedObjectsDesc);
            }
        }

        public bool HasQuickConnectedObjects
        {
            get => _hasQuickConnectedObjects;

            set
            {
                if (_hasQuickConnectedObjects == value)
                {
                    return;
                }

                _hasQuickConnectedObjects = value;
                RaisePropertyChanged(() => HasQuickConnectedObjects);
            }
        }

        /// <summary>
        /// The message text is re-read only when the flag turns true, since it depends on the last
        /// database error at that moment.
        /// </summary>
        public bool NoDocClassesFound
        {
            get => _noDocClassesFound;

            set
            {
                if (_noDocClassesFound == value)
                {
                    return;
                }

                _noDocClassesFound = value;
                RaisePropertyChanged(() => NoDocClassesFound);
                if (_noDocClassesFound)
                {
                    RaisePropertyChanged(() => NoDocClassesFoundMessage);
                }
            }
        }

        /// <summary>
        /// Computed on each read. A privilege error code in the last database error picks the
        /// insufficient-privileges text; otherwise the ribbon name from the registry, defaulting to
        /// "Office Automation", is put into the no-default-classes message.
        /// </summary>
        public string NoDocClassesFoundMessage
        {
            get
            {
                if (Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage?.Contains("ORA-01031") ?? false)
                {
                    return Resources.msgInsufficientPrivileges;
                }
                else
                {
                    string ribbonName = WelralinRegistry.ReadLocalMachine("Configuration",
                        "RibbonName", "Office Automation", false);
                    return string.Format(Resources.msgNoDefaultClasses, ribbonName);
                }
            }
        }

        public string Title
        {
            get => _title;

            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public WelralinMetadata TitleMetadata
        {
            get => _titleMetadata;

            set
            {
                if (ReferenceEquals(_titleMetadata, value))
                {
                    return;
                }

                _titleMetadata = value;
                RaisePropertyChanged(() => TitleMetadata);
            }
        }

        /// <summary>
        /// On each change from false to true, SetDocumentTitle runs before the notification, so
        /// bindings see the recomputed Title first.
        /// </summary>
        public bool TitleTouched
        {
            get => _titleTouched;

            set
            {
                if (_titleTouched == value)
                {
                    return;
                }

                _titleTouched = value;
                if (_titleTouched)
                {
                    // SetDocumentTitle reads _context, so the load-context message must have set
                    // it before the title is touched.
                    SetDocumentTitle();
                }

                RaisePropertyChanged(() => TitleTouched);
            }
        }

        /// <summary>
        /// Identity and party type of the chosen sender/receiver. They are passed to check-in
        /// alongside the display name.
        /// </summary>
        public string SenderReceiverIdentity { get; set; }
        public string SenderReceiverPartyTypeDb { get; set; }
        public string SenderReceiver
        {
            get => _senderReceiver;

            // Any change to the name clears identity and party type, so a hand-typed name is never
            // sent with the identity of an earlier search result.
            set
            {
                if (_senderReceiver == value)
                {
                    return;
                }

                SenderReceiverIdentity = string.Empty;
                SenderReceiverPartyTypeDb = string.Empty;

                _senderReceiver = value;
                RaisePropertyChanged(() => SenderReceiver);
            }            
        }

        public DateTime LetterDateTime
        {
            get => _letterDateTime;

            set
            {
                if (_letterDateTime == value)
                {
                    return;
                }

                _letterDateTime = value;
                RaisePropertyChanged(() => LetterDateTime);
            }
        }

        public bool IsSenderReceiverEnabled
        {
            get => _isSenderReceiverEnabled;

            set
            {
                if (_isSenderReceiverEnabled == value)
                {
                    return;
                }

                _isSenderReceiverEnabled = value;
                RaisePropertyChanged(() => IsSenderReceiverEnabled);
            }
        }

        /// <summary>
        /// List setters have no equality check and notify on every assignment, including the empty
        /// dictionary set first in the constructor.
        /// </summary>
        public Dictionary<string, string> PostTypeList
        {
            get => _postTypeList;
            set
            {
                _postTypeList = value;
                RaisePropertyChanged(() => PostTypeList);
            }
        }

        public string SelectedPostType
        {
            get => _selectedPostType;

            set
            {
                if (_selectedPostType == value)
                {
                    return;
                }

                _selectedPostType = value;
                RaisePropertyChanged(() => SelectedPostType);
            }
        }

        public string SelectedArchiveNo
        {
            get => _selectedArchiveNo;

            set
            {
                if (_selectedArchiveNo == value)
                {
                    return;
                }

                _selectedArchiveNo = value;
                RaisePropertyChanged(() => SelectedArchiveNo);
            }
        }

        public string SelectedArchiveStatus
        {
            get => _selectedArchiveStatus;

            set
            {
                if (_selectedArchiveStatus == value)
                {
                    return;
                }

                _selectedArchiveStatus = value;
                RaisePropertyChanged(() => SelectedArchiveStatus);
            }
        }

        public Dictionary<string, string> SecurityClassList
        {
            get => _securityClassList;
            set
            {
                _securityClassList = value;
                RaisePropertyChanged(() => SecurityClassList);
            }
        }        

        public string Attention
        {
            get => _attention;

            set
            {
                if (_attention != value)
                {
                    _attention = value;
                    RaisePropertyChanged(() => Attention);
                }
            }
        }

        public string Reference
        {
            get => _reference;

            set
            {
                if (_reference != value)
                {
                    _reference = value;
                    RaisePropertyChanged(() => Reference);
                }
            }
        }

        public Dictionary<string, string> ArchiveNoList
        {
            get => _archiveNoList;
            set
            {
                _archiveNoList = value;
                RaisePropertyChanged(() => ArchiveNoList);
            }
        }

        public Dictionary<string, string> ArchiveStatusList
        {
            get => _archiveStatusList;
            set
            {
                _archiveStatusList = value;
                RaisePropertyChanged(() => ArchiveStatusList);
            }
        }

        public Dictionary<string, string> ResponsiblePersonList
        {
            get => _responsiblePersonList;
            set
            {                
                _responsiblePersonList = value;                
                RaisePropertyChanged(() => ResponsiblePersonList);
            }
        }

        public string SelectedSecurityClass
        {
            get => _selectedSecurityClass;

            set
            {
                if (_selectedSecurityClass == value)
                {
                    return;
                }
                
                _selectedSecurityClass = value;
                RaisePropertyChanged(() => SelectedSecurityClass);
            }
        }

        /// <summary>
        /// Also notifies ExpandSection, whose section visibility depends on security classes being
        /// enabled.
        /// </summary>
        public bool IsSecurityClassEnabled
        {
            get => _isSecurityClassEnabled;

            set
            {
                if (_isSecurityClassEnabled == value)
                {
                    return;
                }                

                _isSecurityClassEnabled = value;
                RaisePropertyChanged(() => IsSecurityClassEnabled);
                RaisePropertyChanged(() => ExpandSection);
            }
        }
        
        public bool IsCorrEnabled
        {
            get => _isCorrEnabled;

            set
            {
                if (_isCorrEnabled == value)
                {
                    return;
                }
                _isCorrEnabled = value;
                RaisePropertyChanged(() => IsCorrEnabled);
            }
        }

        public bool IsAttentionEnabled
        {
            get => _isAttentionEnabled;

            set
            {
                if (_isAttentionEnabled == value)
                {
                    return;
                }
                _isAttentionEnabled = value;
                RaisePropertyChanged(() => IsAttentionEnabled);
            }
        }

        public bool IsReferenceEnabled
        {
            get => _isReferenceEnabled;

            set
            {
                if (_isReferenceEnabled == value)
                {
                    return;
                }
                _isReferenceEnabled = value;
                RaisePropertyChanged(() => IsReferenceEnabled);
            }
        }

        public bool IsLastResponseEnabled
        {
            get => _isLastResponseEnabled;

            set
            {
                if (_isLastResponseEnabled == value)
                {
                    return;
                }
                _isLastResponseEnabled = value;
                RaisePropertyChanged(() => IsLastResponseEnabled);
            }
        }

        public bool IsResponsiblePersonEnabled
        {
            get => _isResponsiblePersonEnabled;

            set
            {
                if (_isResponsiblePersonEnabled == value)
                {
                    return;
                }
                _isResponsiblePersonEnabled = value;
                RaisePropertyChanged(() => IsResponsiblePersonEnabled);
            }
        }

        public bool IsArchiveNoEnabled
        {
            get => _isArchiveNoEnabled;

            set
            {
                if (_isArchiveNoEnabled == value)
                {
                    return;
                }
                _isArchiveNoEnabled = value;
                RaisePropertyChanged(() => IsArchiveNoEnabled);
            }
        }

        public bool IsArchiveStatusEnabled
        {
            get => _isArchiveStatusEnabled;

            set
            {
                if (_isArchiveStatusEnabled == value)
                {
                    return;
                }
                _isArchiveStatusEnabled = value;
                RaisePropertyChanged(() => IsArchiveStatusEnabled);
            }
        }

        public bool IsArchiveEnabled
        {
            get => _isArchiveEnabled;

            set
            {
                if (_isArchiveEnabled == value)
                {
                    return;
                }
                _isArchiveEnabled = value;
                RaisePropertyChanged(() => IsArchiveEnabled);
            }
        }

        public bool IsIFSApplicationsTen
        {
            get => _isIFSApplicationsTen;

            set
            {
                if (_isIFSApplicationsTen == value)
                {
                    return;
                }
                _isIFSApplicationsTen = value;
                RaisePropertyChanged(() => IsIFSApplicationsTen);
            }
        }

        /// <summary>
        /// Mirrors the class's view-file requirement on selection. It is sent to check-in as
        /// CreateViewCopy.
        /// </summary>
        public bool IsCreatePDFChecked
        {
            get => _isCreatePDFChecked;
            set
            {
                if (_isCreatePDFChecked == value)
                {
                    return;
                }                
                _isCreatePDFChecked = value;
                RaisePropertyChanged(() => IsCreatePDFChecked);
            }
        }

        public bool IsCreatePDFEnabled
        {
            get => _isCreatePDFEnabled;
            set
            {
                if (_isCreatePDFEnabled == value)
                {
                    return;
                }
                _isCreatePDFEnabled = value;
                RaisePropertyChanged(() => IsCreatePDFEnabled);
            }
        }

        public bool ExpandSection
        {
            get => _expandSection;

            set
            {                
                if (_expandSection == value)
                {
                    return;
                }
                _expandSection = value;
                RaisePropertyChanged(() => ExpandSection);
            }
        }
        
        #region Commands

        /// <summary>
        /// Called when the title box is first used. It restyles the text and sets TitleTouched.
        /// </summary>
        public ICommand TitleTouchedCommand => _titleTouchedCommand ?? (_titleTouchedCommand = new RelayCommand(OnTitleTouchedCommand));

        public ICommand GetConnectedObjectCommand => _getConnectedObjectCommand ?? (_getConnectedObjectCommand = new RelayCommand(OnGetConnectedObject));

        /// <summary>
        /// All three check-in commands use IsCheckInProcessEnabled as their can-execute test.
        /// </summary>
        public ICommand CheckInAndContinue => 
            _checkInAndContinue ?? (_checkInAndContinue = new RelayCommand(OnCheckInAndContinue, IsCheckInProcessEnabled));

        public ICommand CheckInAndClose => 
            _checkInAndClose ?? (_checkInAndClose = new RelayCommand(OnCheckInAndClose, IsCheckInProcessEnabled));

        public ICommand CheckInAndRelease => 
            _checkInAndRelease ?? (_checkInAndRelease = new RelayCommand(OnCheckInAndRelease, IsCheckInProcessEnabled));

        /// <summary>
        /// Opens the sender/receiver search from the provider and copies the result into the three
        /// fields.
        /// </summary>
        public ICommand SearchForSenderReceiver =>
            _searchForSenderReceiver ?? (_searchForSenderReceiver = new RelayCommand(OnSearchForSenderReceiver));
        #endregion
        #endregion

        #region Factory Method

        /// <summary>
        /// Builds the view model and subscribes it to messages. Registration is tied to this
        /// instance, so the messenger delivers to it from now on.
        /// </summary>
        internal static CheckInNewViewModel Create(Messenger messagesService)
        {
            var viewModel = new CheckInNewViewModel(messagesService);
            viewModel.RegisterToMessages();

            return viewModel;
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Subscribes this instance to the five task pane messages. Calling it twice would register
        /// the handlers again.
        /// </summary>
        internal void RegisterToMessages()
        {
            _messagesService.Register<LoadTaskPaneContextMessage>(this, OnLoadContext);
            _messagesService.Register<DocClassFormatSelectedMessage>(this, OnDocClassFormatSelected);
            _messagesService.Register<SaveContextMessage>(this, OnSaveContextMessage);
            _messagesService.Register<LoadTaskPaneDataMessage>(this, OnLoadData);
            _messagesService.Register<LogOnMessage>(this, OnLogOn);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Switches from the placeholder look to normal text. The foreground is white when the
        /// theme URI from the registry contains "Black", otherwise black. The restyle happens only
        /// on the first touch, but TitleTouched is set every time.
        /// </summary>
        private void OnTitleTouchedCommand()
        {
            if (!TitleTouched)
            {
                TitleFontStyle = FontStyles.Normal;

                if (WpfThemeHelper.GetThemeUriFromRegistry(_applicationObject).ToString().Contains("Black"))
                {
                    TitleForeGroundBrush = "White";
                }
                else
                {
                    TitleForeGroundBrush = "Black";
                }
            }

            TitleTouched = true;
        }

        /// <summary>
        /// Stores the title, or the file name when the title is empty, together with the letter
        /// date and sender/receiver into the context so they survive a reload of the pane.
        /// </summary>
        private void OnSaveContextMessage(SaveContextMessage obj)
        {
            _context.TxtTitleText = !string.IsNullOrEmpty(Title)
                ? Title
                : _applicationObject.FileName();
            _context.DtLetterDate = LetterDateTime;
            _context.SenderReceiver = SenderReceiver;
        }

        /// <summary>
        /// Rebuilds the format list for the chosen class and selects the format if a format item
        /// was clicked. Sender/receiver is kept across class changes.
        /// </summary>
        private void OnDocClassFormatSelected(DocClassFormatSelectedMessage msg)
        {
            ResetViewModel(clearSenderReceiver: false);
            var selectedDocClass = msg.DocClassFormatTreeItem;
            if (selectedDocClass.IsDocClassItem)
            {
                // A class item lists all its child formats and leaves the format unselected, index
                // -1.
                selectedDocClass.Children.ForEach(f => DocFormatsCollection.Add(f.DocFormat));
                DocFormatSelectedIndex = -1;
            }
            else if (selectedDocClass.IsDocFormatItem)
            {
                // A format item carries only its own format, so the matching class item in the
                // tree supplies the sibling formats. If no class matches, the list stays empty and
                // IndexOf gives -1.
                DocClassFormatCollection
                    .FirstOrDefault(d => d.DocClass.Equals(selectedDocClass.DocClass))?
                    .Children.ForEach(f => DocFormatsCollection.Add(f.DocFormat));
                DocFormatSelectedIndex = DocFormatsCollection.IndexOf(selectedDocClass.DocFormat);
            }

            // Set after the index so the setter-triggered load above runs without a selection. The
            // explicit load below then uses this selection.
            SelectedDocClassText = selectedDocClass.DocClass.ToString();
            SelectedDocClassFormat = selectedDocClass;
            // When the class requires a view file, PDF creation is forced on and locked; otherwise
            // it starts off and the user may tick it.
            IsCreatePDFChecked = selectedDocClass.DocClass.ViewFileReq;
            IsCreatePDFEnabled = !selectedDocClass.DocClass.ViewFileReq;                        

            LoadQuickConnectedObjects();
        }

        /// <summary>
        /// Binds the context for the given document and restores its saved class/format selection.
        /// When no context is found the handler returns and leaves _context null.
        /// </summary>
        private void OnLoadContext(LoadTaskPaneContextMessage msg)
        {
            _context = TaskPaneContextService<DocManTaskPaneContext>.GetContext(msg.DocumentId);
            if (_context is null) return;

            if (_context.ClassFormatSelected != null)
            {
                SetSelectedDocClassFormat(_context.ClassFormatSelected);
            }
        }

        /// <summary>
        /// Only the check-in-new mode loads the class/format tree; other modes are ignored here.
        /// </summary>
        private void OnLoadData(LoadTaskPaneDataMessage msg)
        {
            if(msg.Mode == TaskPaneMode.CheckInNew)
                InitDocClassFormatColletion();
        }

        /// <summary>
        /// A new logon clears the form, the connection count text and the context's connected
        /// objects, including the sender/receiver.
        /// </summary>
        private void OnLogOn(LogOnMessage msg)
        {
            ResetViewModel(clearSenderReceiver: true);
            SelectedConnectedObjectsDesc = string.Empty;
            _context.ObjectsList = null;
        }

        /// <summary>
        /// Chooses the title shown after the first touch. A non-empty context title wins, but a
        /// context title that parses as a document ID becomes empty. Otherwise the file name
        /// without extension is used, replaced by the enter-new-title prompt when it parses as a
        /// document ID.
        /// </summary>
        private void SetDocumentTitle()
        {
            var contextDocIdExists = BaseFunctions.GetDocIDFromFileName(_context.TxtTitleText,
                out string _, out string _, out string _, out string _, out string _);
            var contextTitleText = contextDocIdExists ? string.Empty : _context.TxtTitleText;

            // Path.GetFileNameWithoutExtension returns null only for a null path; the fallback
            // keeps titleText non-null.
            var docTitleWithoutExtension = Path.GetFileNameWithoutExtension(_applicationObject.FileName(null, true)) ?? string.Empty;
            var titleText = BaseFunctions.GetDocIDFromFileName(docTitleWithoutExtension,
                out string _, out string _, out string _, out string _, out string _)
                    ? Resources.msgEnterNewTitle
                    : docTitleWithoutExtension;
            // Decodes URL escapes in the name, for example "Q3%20Plan+v2" becomes "Q3 Plan v2"
            // because UrlDecode also turns '+' into a space.
            titleText = System.Web.HttpUtility.UrlDecode(titleText);

            //NOTE: Below I used _context.TxtTitleText and not Title, since Title property can be changed by the user in GUI,
            //but context must use origin values calculated at the first load.
            Title = !string.IsNullOrEmpty(_context.TxtTitleText) ? contextTitleText : titleText; 
        }

        /// <summary>
        /// Order matters: the class and format lists must be loaded before the tree is filled, and
        /// the tree must exist before a selection is applied to its items.
        /// </summary>
        private void InitDocClassFormatColletion()
        {
            LoadClassAndFormat();
            FillDocClassFormatCollection();

            // Builds the selection from the context's class and format. SetSelectedDocClassFormat
            // then returns early when the context has no class.
            DocClassFormat docClassFormat = new DocClassFormat(_context.DocClass, _context.DocFormat);
            _context.ClassFormatSelected = docClassFormat;

            if (_context.ClassFormatSelected != null)
            {
                SetSelectedDocClassFormat(_context.ClassFormatSelected);
            }
        }

        /// <summary>
        /// Fetches formats and classes through the application object's cache, sorts them, then
        /// applies the exclude filter and, when enabled, the user's default company filter. Only
        /// the class list gets the company filter.
        /// </summary>
        private void LoadClassAndFormat()
        {
            
            bool applyFilter = Globals.ReadApplyFilterFlag();
            string filterExclude = Globals.ReadExcludeFilter();
            string filterCompany = string.Empty;

            var dbAccess = new DataAccess();

            if (applyFilter)
            {
                filterCompany = dbAccess.GetDefaultCompanyFromUser();
            }

            // Formats are fetched from the database only when the cache is null. Classes are also
            // refetched when the cached list is empty.
            _applicationObject.DocFormats = _applicationObject.DocFormats ?? dbAccess.GetDocFormats();
            _docFormats = _applicationObject.DocFormats;
            _docFormats.Sort();
            if (!string.IsNullOrEmpty(filterExclude))
            {
                // Drops any format whose description contains the exclude text. Contains is an
                // ordinal, case-sensitive match.
                _docFormats.RemoveAll(f => f.Description.Contains(filterExclude));

            }

            if (_applicationObject.DocClasses is null || _applicationObject.DocClasses.Count == 0)
            {
                _applicationObject.DocClasses = dbAccess.GetDocClasses();
                // Cleared only when classes are refetched; the emptiness check below can set it
                // again.
                NoDocClassesFound = false;
            }

            _docClasses = _applicationObject.DocClasses;
            _docClasses.Sort();
            if (!string.IsNullOrEmpty(filterExclude))
            {
                _docClasses.RemoveAll(c => c.Description.Contains(filterExclude));
            }

            if (applyFilter && !string.IsNullOrEmpty(filterCompany))
            {
                // Keeps classes whose value starts with the company followed by a hyphen. With
                // company "10", "10-INV" stays while "20-INV" and "100-INV" are removed.
                _docClasses.RemoveAll(c => !c.Value.StartsWith(filterCompany + "-"));
            }

            // Set after every filter, so it also reports classes that the filters removed
            // entirely.
            if (_docClasses is null || _docClasses.Count == 0)
            {
                NoDocClassesFound = true;
            }
        }

        /// <summary>
        /// Rebuilds the tree: one class item with a null format per class, and as its children a
        /// format item for each format whose DocClass equals that class's Value. A class with no
        /// formats still appears, without children.
        /// </summary>
        private void FillDocClassFormatCollection()
        {
            DocClassFormatCollection.Clear();
            foreach (DocClass docClass in _docClasses)
            {
                var docClassItem = new DocClassFormatTreeItem(docClass, null, _messagesService);
                IEnumerable<DocClassFormatTreeItem> docFormatItems =
                    _docFormats
                        .Where(f => f.DocClass == docClass.Value)
                        .Select(docFormat => new DocClassFormatTreeItem(docClass, docFormat, _messagesService));

                foreach (var docFormatItem in docFormatItems)
                {
                    docClassItem.Children.Add(docFormatItem);
                }
                
                DocClassFormatCollection.Add(docClassItem);
            }
        }

        /// <summary>
        /// Marks the tree item for a saved class/format as selected. A null selection or null class
        /// does nothing.
        /// </summary>
        private void SetSelectedDocClassFormat(DocClassFormat docClassFormat)
        {
            if (docClassFormat == null)
            {
                return;
            }

            if (docClassFormat.DocClass == null)
            {
                return;
            }

            if (docClassFormat.DocFormat == null) //only doc class is present (doc format is missing)
            {
                //Here we will select DocClass in DocClassFormatCollection, 
                //but since in currect implementation, DocClassFormatTreeItem objects in DocClassFormatCollection 
                //are not returned as selected item (it's DocFormatTreeItem from Children collection).
                //We can do such selection: DocClassFormatCollection.First(d => d.DocClass.Equals(docClassFormat.DocClass)).IsSelected = true;
                //However, such selection will be lost on the first change in the list of DocFormat items. 
                //Therefore we do selection in below way:

                foreach (var docClassItem in DocClassFormatCollection.Where(d => d.IsDocClassItem))
                {
                    if (docClassItem.DocClass.Equals(docClassFormat.DocClass))
                    {
                        docClassItem.IsSelected = true;
                        return;
                    }
                }                
            }
            else //doc class and doc format are present, so we have to select DocFormatItem in DocClassFormatCollection
            {                
                foreach (var docClassItem in DocClassFormatCollection)
                {
                    // break leaves only this inner loop, so later class items are still scanned
                    // for the same pair.
                    foreach (var docFormatItem in docClassItem.Children)
                    {
                        if (docFormatItem.DocClass.Equals(docClassFormat.DocClass) &&
                            docFormatItem.DocFormat.Equals(docClassFormat.DocFormat))
                        {
                            docFormatItem.IsSelected = true;
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Closes any open search window, then shows the search dialog in multi-select mode seeded
        /// with the context's current objects. A result replaces the whole list and refreshes the
        /// count text.
        /// </summary>
        private void OnGetConnectedObject()
        {
            SearchDialog.ActiveSearchWindow?.Hide();
            SearchDialog.ActiveSearchWindow = null;
            var result = SearchDialog.ShowDialog(null, false, false,
                objects: _context.ObjectsList, isTwinObj:false, window:null, isMultiselect:true);

            if (result.HasResults)
            {
                _context.ObjectsList = result.SelectedConnectionObjectsResult;
                UpdateConnectionsNumber();
            }
        }

        /// <summary>
        /// async void, so callers do not wait for it and exceptions are not returned to them. The
        /// busy cursor is set at the start and cleared on both the empty and the filled path.
        /// </summary>
        private async void LoadQuickConnectedObjects()
        {
            UiMouseState.IsBusy = true;
            QuickConnectedObjects.Clear();

            DataTable table = null;
            // With a format selected, the fast connections are filtered by class and format value;
            // with none, the format argument is an empty string. The first branch needs a
            // selection, which OnDocClassFormatSelected sets only after its reset.
            if (DocFormatSelectedIndex >= 0)
            {
                if (SelectedDocClassFormat != null)
                {
                    string format = DocFormatsCollection?.ElementAt(DocFormatSelectedIndex)?.Value;
                    var connectionsResult = new DataAccess();
                    table = connectionsResult.GetFastConnections(SelectedDocClassFormat.DocClass.Value,
                        format ?? string.Empty, "");
                }
            }
            else
            {
                var connectionsResult = new DataAccess();
                table = connectionsResult.GetFastConnections(SelectedDocClassFormat.DocClass.Value, "", "");
            }
            // A null table counts as zero rows, which ends the load with the list already cleared.
            var count = table?.Rows.Count ?? 0;
            
            if (count == 0)
            {
                UiMouseState.IsBusy = false;
                return;
            }

            var asyncService = new ConnectedObjectsAsyncService();
            // Each row becomes a connected object from its LU_NAME, LU_NAME_TRANS and view_name
            // columns. Details are awaited one row at a time, so items are added in table order.
            for (int i = 0; i < count; i++)
            {
                var objDetails = new ConnectedObject(table.Rows[i]["LU_NAME"].ToString(),
                    table.Rows[i]["LU_NAME_TRANS"].ToString(), table.Rows[i]["view_name"].ToString());
                ConnectedObjectInformation objInformation = await asyncService.GetInformationAboutAsync(objDetails);
                objDetails.Columns.AddRange(objInformation.Columns);
                objDetails.KeyNames = objInformation.KeyNames;
                // Most-recently-used ids are applied only when the lookup returned some.
                if (!string.IsNullOrEmpty(objInformation?.MruObjIds))
                {
                    objDetails.SetMostRecentlyUsed(objInformation.MruObjIds);
                }

                objDetails.ViewName = objInformation.ViewName;
                objDetails.BaseViewName = objInformation.BaseViewName;
                objDetails.MruColumns = objInformation.MruColumns;
                objDetails.MruViewName = objInformation.MruViewName;

                bool isSearchByKeyEnabled = true;
                // The search hint names the first key name, for example "Enter ORDER_NO and press
                // Tab" in the style of the resource text.
                var connectedObj = new QuickConnectedObjectViewModel(objDetails)
                {
                    IsSearchByKeyEnabled = isSearchByKeyEnabled,
                    SearchHint = isSearchByKeyEnabled
                        ? string.Format(WelveVia.UI.Properties.Resources.msgEnterObjectKeyAndPressTab, objDetails.KeyNames.First())
                        : "Multiple keys, use magnifying glass"
                };
                QuickConnectedObjects.Add(connectedObj);
                objDetails = null;
            }

            // Updated only after all rows are added; the empty path keeps the false set by
            // ResetViewModel.
            HasQuickConnectedObjects = QuickConnectedObjects.Count > 0;
            UiMouseState.IsBusy = false;
        }

        /// <summary>
        /// Warns when the check-out folder from the registry does not exist; the check-in call
        /// follows after the message.
        /// </summary>
        private void OnCheckInAndContinue()
        {
            if (!Directory.Exists(WelralinRegistry.IFSCheckOutFolder(true)))
            {
                OfficeDialog.ShowMessage(Resources.errorIfsFolderNotExist);
            }
            _checkInService.CheckInAndContinue(GetOptionsToCheckInDocument());
        }

        private void OnCheckInAndClose()
        {
            _checkInService.CheckInAndClose(GetOptionsToCheckInDocument());
        }

        /// <summary>
        /// Asks for confirmation first. Any answer other than Yes cancels the release.
        /// </summary>
        private void OnCheckInAndRelease()
        {
            if (OfficeDialog.ShowMessage(Resources.questionRelease, 
                    button: MessageBoxButton.YesNo,
                    icon: WelralinDialog.MessageBoxIcon.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            _checkInService.CheckInAndRelease(GetOptionsToCheckInDocument());
        }

        /// <summary>
        /// Gathers all bound fields into one options object. Callers rely on
        /// IsCheckInProcessEnabled, which requires a non-null SelectedDocClassFormat.
        /// </summary>
        private CheckInOptions GetOptionsToCheckInDocument()
        {
            // Language comes from the template info of Excel or Word hosts only; other application
            // types, or a missing template info, leave it null.
            string language = null;
            if (_applicationObject.ApplicationType == ADDOMSOType.WELRALIN_MSO_TYPE_EXCEL)
            {
                var excelApplication = (ExcelApi)_applicationObject;
                if (excelApplication._templateInfoList != null)
                {
                    language = excelApplication._templateInfoList.Language;
                }
            }
            else if (_applicationObject.ApplicationType == ADDOMSOType.WELRALIN_MSO_TYPE_WORD)
            {
                var wordApplication = (WordApi)_applicationObject;
                if (wordApplication._templateInfoList != null)
                {
                    language = wordApplication._templateInfoList.Language;
                }
            }
            var options = new CheckInOptions
            {
                Title = Title,
                ConnectedObjects = _context.ObjectsList,
                QuickConnectedObjects = QuickConnectedObjects.Where(q => q.SelectedConnectedObject != null)
                    .Select(q => q.SelectedConnectedObject).ToList()
            };

            // Writes the chosen format into the selected tree item. With no format chosen the item
            // keeps its own format, which is null for a class item.
            if (DocFormatSelectedIndex >= 0 && SelectedDocClassFormat != null)
            {
                SelectedDocClassFormat.DocFormat = DocFormatsCollection?.ElementAt(DocFormatSelectedIndex);
            }
            options.DocClassFormat = new DocClassFormat(SelectedDocClassFormat.DocClass, SelectedDocClassFormat.DocFormat);
            options.SenderReceiver = SenderReceiver;
            options.SenderReceiverIdentity = SenderReceiverIdentity;
            options.SenderReceiverPartyTypeDb = SenderReceiverPartyTypeDb;
            options.LetterDate = LetterDateTime;
            options.Language = language;
            options.PostType = SelectedPostType;
            options.CreateViewCopy = IsCreatePDFChecked;
            options.SecurityClass = SelectedSecurityClass;
            options.ArchiveNo = SelectedArchiveNo;
            options.ArchiveStatus = SelectedArchiveStatus;
            options.Attention = Attention;
            options.Reference = Reference;
            options.LastResponseDate = SelectedLastResponseDate;
            options.ResponsiblePerson = SelectedResponsiblePerson;

            return options;
        }

        /// <summary>
        /// Shows how many objects are connected. A missing context or list counts as 0, so the text
        /// reads with 0 rather than failing.
        /// </summary>
        internal void UpdateConnectionsNumber()
        {
            var objectsCount = _context?.ObjectsList != null ? _context?.ObjectsList.Count : 0;
            SelectedConnectedObjectsDesc = string.Format(Resources.txtConnectionsNumber, objectsCount);
        }

        /// <summary>
        /// Clears the class-dependent state before a new selection or logon. Title, dates and the
        /// lookup selections are left as they are.
        /// </summary>
        private void ResetViewModel(bool clearSenderReceiver)
        {
            DocFormatsCollection.Clear();
            QuickConnectedObjects.Clear();
            HasQuickConnectedObjects = false;
            SelectedDocClassText = string.Empty;
            SelectedDocClassFormat = null;

            if (clearSenderReceiver)
            {
                SenderReceiver = string.Empty;
            }

            if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS_VERSION_10)
            {
                IsIFSApplicationsTen = true;
            }
            else
            {
                IsIFSApplicationsTen = false;
            }
        }

        /// <summary>
        /// Check-in needs a non-empty title, a selected class/format, a touched title, and a chosen
        /// format when the class has OverrideFormat "Y". A class item with OverrideFormat "Y" and
        /// index -1 therefore disables all three commands.
        /// </summary>
        private bool IsCheckInProcessEnabled()
        {
            bool isCheckInEnabled = !string.IsNullOrEmpty(Title)
                    && SelectedDocClassFormat != null
                    && !(DocFormatSelectedIndex == -1 && SelectedDocClassFormat.DocClass.OverrideFormat == "Y")
                    && TitleTouched;
            // A quick object with typed search text but no selected object also blocks check-in.
            if (QuickConnectedObjects.Any(q => q.SelectedConnectedObject == null &&
                                               !string.IsNullOrEmpty(q.SearchText))) //user typed key in search box, but didn't select object
            {
                isCheckInEnabled = false;
            }
            return isCheckInEnabled;
        }

        /// <summary>
        /// The name is assigned first because the SenderReceiver setter clears identity and party
        /// type; swapping the order would erase them. A null result sets all three to null.
        /// </summary>
        private void OnSearchForSenderReceiver()
        {
            var props = _senderReceiverProvider.GetSenderReceiverProperties();
            SenderReceiver = props?.Name;
            SenderReceiverIdentity = props?.Identity;
            SenderReceiverPartyTypeDb = props?.PartyTypeDB;
        }

        /// <summary>
        /// Uses DateTime.ToString() with the current culture, so the text includes the time part.
        /// </summary>
        private string FormatDate(DateTime date)
        {
            return date.ToString();
        }
        #endregion
    }
}
