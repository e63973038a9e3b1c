/*
 * Builds the automation assistant panel's state. The constructor caches the version and theme,
 * subscribes to theme changes, and decides which of four tabs are available. Availability depends
 * on the host application type, the items in Globals.Instance.ConfigObjects and cached license
 * checks. Only available tabs get a child view model, built with the shared messenger, and then
 * GlobalObjectsInitializedMessage is sent. Each license check runs at most once per instance and
 * switches the global license's ActiveProduct while it runs. The tab icon properties pick image
 * paths from the cached version and theme key.
 */
using System.Collections.Generic;
using System.Linq;

using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Notifications;

using JaltaRix;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;

using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.DocumentBlocksTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.GridQueriesTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.LabelsAndMailingsTab;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab;

using Jalveza.TemplateBuilder.Properties;

using Welralin.Fnd.Base;

using WELRALINLicenseState = Welralin.Fnd.Base.WELRALINLicenseState;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant
{
    public class AutomationAssistantViewModel : ViewModelBase
    {
        #region fields
        /// <summary>
        /// Shared messenger handed to every child tab view model and also used to announce
        /// initialization and panel hiding.
        /// </summary>
        private readonly Messenger _messagesService;
        private DocumentBlocksViewModel _documentBlocksTabVm;
        private GridQueriesTabViewModel _gridQueriesTabVm;
        private LabelsAndMailingTabViewModel _labelsAndMailingTabVm;
        private readonly Notification _notification;

        /// <summary>
        /// Read once in the constructor and never refreshed, unlike the theme, so icon choices keep
        /// the version seen at construction.
        /// </summary>
        private int _officeVersion;
        private KeyValuePair<int, string> _officeTheme;
        private PropertiesTabViewModel _propertiesTabVm;

        /// <summary>
        /// Null means the product license has not been checked yet; after the first check the
        /// result is kept for the lifetime of this instance.
        /// </summary>
        private bool? _licenseBuildingBlocksAvailable = null;
        private bool? _licenseLabelsAndMailingsAvailable = null;
        private bool? _licenseGridQueriesAvailable = null;

        // check the license for the building blocks tab
        public bool LicenseBuildingBlocksAvailable()
        {
            if (!_licenseBuildingBlocksAvailable.HasValue)
            {
                // General license validation runs first; the product-specific state is only looked
                // at when it passes.
                bool lV = AGlobal.License.ValidateLicense(string.Empty, false);
                if (lV == true)
                {
                    // Switches the shared global license to this product so that CheckLicenseState
                    // reports on it; the global keeps this product selected after the method
                    // returns.
                    AGlobal.License.ActiveProduct = WELRALINProducts.WELRALIN_BUILDING_BLOCKS;
                    WELRALINLicenseState lLicState = AGlobal.License.CheckLicenseState();
                    // Only expired or invalid states deny access; any other state leaves the
                    // validation result of true in place.
                    if (lLicState == WELRALINLicenseState.WELRALIN_LIC_EXPIRED || lLicState == WELRALINLicenseState.WELRALIN_LIC_INVALID)
                        lV = false;
                }

                // Cached, so later calls return this value without touching the license object
                // again.
                _licenseBuildingBlocksAvailable = lV;
            }

            return _licenseBuildingBlocksAvailable.Value;
        }

        // check the license for the labels and mailings tab
        public bool LicenseLabelsAndMailingsAvailable()
        {
            if (!_licenseLabelsAndMailingsAvailable.HasValue)
            {
                bool lV = AGlobal.License.ValidateLicense(string.Empty, false);
                if (lV == true)
                {
                    // Same pattern as the building blocks check, but selects the labels and
                    // mailings product on the global license.
                    AGlobal.License.ActiveProduct = WELRALINProducts.WELRALIN_LABELS_AND_MAILINGS;
                    WELRALINLicenseState lLicState = AGlobal.License.CheckLicenseState();
                    if (lLicState == WELRALINLicenseState.WELRALIN_LIC_EXPIRED || lLicState == WELRALINLicenseState.WELRALIN_LIC_INVALID)
                        lV = false;
                }

                _licenseLabelsAndMailingsAvailable = lV;
            }

            return _licenseLabelsAndMailingsAvailable.Value;
        }

        // check the license for the grid queries tab
        public bool LicenseGridQueriesAvailable()
        {
            if (!_licenseGridQueriesAvailable.HasValue)
            {
                bool lV = AGlobal.License.ValidateLicense(string.Empty, false);
                if (lV == true)
                {
                    // The grid queries tab is checked against the information merger product.
                    AGlobal.License.ActiveProduct = WELRALINProducts.WELRALIN_INFORMATION_MERGER;
                    WELRALINLicenseState lLicState = AGlobal.License.CheckLicenseState();
                    if (lLicState == WELRALINLicenseState.WELRALIN_LIC_EXPIRED || lLicState == WELRALINLicenseState.WELRALIN_LIC_INVALID)
                        lV = false;
                }

                _licenseGridQueriesAvailable = lV;
            }

            return _licenseGridQueriesAvailable.Value;
        }
        #endregion

        /// <summary>
        /// Field initializers run before the constructor body, so the host application type is
        /// known when InitializeViewModels tests it.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        #region constructor
        public AutomationAssistantViewModel(Messenger messenger)
        {
            _messagesService = messenger;
            _notification = new Notification(Resources.msgOfficeAutomationSuite_Text, string.Empty);
            _officeVersion = Globals.AGlobal.OfficeVersion;
            _officeTheme = Globals.AGlobal.OfficeTheme;

            // Only the theme is kept in sync, and the handler raises no property change, so icon
            // paths reflect a new theme only when they are read again.
            Events.Instance.OnThemeChanged += OnThemeChanged;

            InitializeViewModels();

            // Sent last, after every available child view model has been created.
            _messagesService.Send(new GlobalObjectsInitializedMessage(_notification));
        }
        #endregion

        private void OnThemeChanged()
        {
            _officeTheme = Globals.AGlobal.OfficeTheme;
        }

        #region tab viewmodels
        public PropertiesTabViewModel PropertiesTabVm
        {
            get { return _propertiesTabVm; }
            set
            {
                // Only a different reference updates the field and raises PropertyChanged;
                // assigning the same instance does nothing, and the three setters below follow the
                // same rule.
                if (_propertiesTabVm != value)
                {
                    _propertiesTabVm = value;
                    RaisePropertyChanged(() => PropertiesTabVm);
                }
            }
        }

        public GridQueriesTabViewModel GridQueriesTabVm
        {
            get { return _gridQueriesTabVm; }
            set
            {
                if (_gridQueriesTabVm != value)
                {
                    _gridQueriesTabVm = value;
                    RaisePropertyChanged(() => GridQueriesTabVm);
                }
            }
        }

        public LabelsAndMailingTabViewModel LabelsAndMailingTabVm
        {
            get { return _labelsAndMailingTabVm; }
            set
            {
                if (_labelsAndMailingTabVm != value)
                {
                    _labelsAndMailingTabVm = value;
                    RaisePropertyChanged(() => LabelsAndMailingTabVm);
                }
            }
        }

        public DocumentBlocksViewModel DocumentBlocksTabVm
        {
            get { return _documentBlocksTabVm; }
            set
            {
                if (_documentBlocksTabVm != value)
                {
                    _documentBlocksTabVm = value;
                    RaisePropertyChanged(() => DocumentBlocksTabVm);
                }
            }
        }

        /// <summary>
        /// Plain auto-properties without change notification, filled by SetAvailabilityOfTabs
        /// before any child view model is created.
        /// </summary>
        public bool IsPropertiesTabAvailble { get; set; }
        public bool IsGridQueriesTabAvailble { get; set; }
        public bool IsLabelsAndMailingsTabAvailble { get; set; }
        public bool IsDocumentBlocksTabAvailble { get; set; }

        private void InitializeViewModels()
        {
            // Availability has to be decided first; a tab that is not available keeps a null view
            // model.
            SetAvailabilityOfTabs();

            if (IsPropertiesTabAvailble)
                PropertiesTabVm = PropertiesTabViewModel.Create(_messagesService);

            // The grid queries tab is available only if LicenseGridQueriesAvailable already
            // returned true, so the flag passed here comes from the cache and is true; the same
            // holds for the two tabs below.
            if (IsGridQueriesTabAvailble)
                GridQueriesTabVm = GridQueriesTabViewModel.Create(_messagesService, LicenseGridQueriesAvailable());

            if (IsLabelsAndMailingsTabAvailble)
                LabelsAndMailingTabVm = LabelsAndMailingTabViewModel.Create(_messagesService, LicenseLabelsAndMailingsAvailable());

            if (IsDocumentBlocksTabAvailble)
                DocumentBlocksTabVm = DocumentBlocksViewModel.Create(_messagesService, LicenseBuildingBlocksAvailable());
        }
        #endregion

        #region tab availabilities

        /// <summary>
        /// Toggled by DisableTabs and EnableTabs without change notification; SetAvailabilityOfTabs
        /// switches it on during construction.
        /// </summary>
        public bool IsEnabled { get; set; }

        public void DisableTabs()
        {
            IsEnabled = false;
        }

        public void EnableTabs()
        {
            IsEnabled = true;
        }

        private void SetAvailabilityOfTabs()
        {
            EnableTabs();

            // the document properties are always enabled
            IsPropertiesTabAvailble = true;

            // set the grid queries tab
            IsGridQueriesTabAvailble = IsGridQueriesTabAvaible();

            // set the labels and mailings tab
            IsLabelsAndMailingsTabAvailble = IsLabelsAndMailingsTabAvaible();

            // set the document blocks tab
            IsDocumentBlocksTabAvailble = IsBuildingBlocksTabAvaible();
        }

        /// <summary>
        /// Requires the Word host, a loaded config list, this tab's config item and the license.
        /// Because &amp;&amp; short-circuits, the license (and with it the global ActiveProduct) is
        /// only checked when the config item is present.
        /// </summary>
        private bool IsBuildingBlocksTabAvaible()
        {
            // for documents and templates only
            if (_applicationObject is WordApi && Globals.Instance.ConfigObjects != null)
            {
                // the document/template must have the BuildingBlocks tab active
                return Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_tabBuildingBlocks") && LicenseBuildingBlocksAvailable();
            }
            return false;
        }

        /// <summary>
        /// Same rules as the building blocks check, using the labels and mailings config item and
        /// license.
        /// </summary>
        private bool IsLabelsAndMailingsTabAvaible()
        {
            // for documents and templates only
            if (_applicationObject is WordApi && Globals.Instance.ConfigObjects != null)
            {
                // the document/template must have the LabelsAndMailings tab active
                return Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_tabLabelsAndMailings") && LicenseLabelsAndMailingsAvailable();
            }
            return false;
        }

        /// <summary>
        /// Unlike the other two optional tabs, this one is also offered in Excel and PowerPoint
        /// hosts; a null config list yields false.
        /// </summary>
        private bool IsGridQueriesTabAvaible()
        {
            // for documents, templates, spreadsheets and presentations
            if (_applicationObject is WordApi ||
                _applicationObject is ExcelApi ||
                    _applicationObject is PowerPointApi)
            {
                if (Globals.Instance.ConfigObjects != null)
                {
                    bool pane;

                    // the object must have the grid queries tab active
                    pane = Globals.Instance.ConfigObjects
                            .Any(co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_tabGridQueries");

                    // The license is checked only when the config item was found.
                    return pane && LicenseGridQueriesAvailable();
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Only announces that the panel is hidden; tab availability, child view models and cached
        /// license results stay as they are.
        /// </summary>
        internal void Reset()
        {
            _messagesService.Send(new PanelIsHiddenMessage());
        }

        #region resources
        /// <summary>
        /// For version 16 with theme key 4 the O365 image is used; every other combination,
        /// including versions 14 and 15 and unlisted versions, gets the O16Sml image.
        /// </summary>
        public string Tab_Properties
        {
            get
            {
                // _officeVersion is fixed at construction while _officeTheme follows theme
                // changes, so only the case 16 branch can change its answer over time.
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/PropertiesO16Sml.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/PropertiesO16Sml.png";
                    case 16:
                        if (_officeTheme.Key == 4)
                            return "/Welralin.Fnd.Resources;component/Images/PropertiesO365.png";
                        else
                            return "/Welralin.Fnd.Resources;component/Images/PropertiesO16Sml.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/PropertiesO16Sml.png";
                }
            }
        }

        /// <summary>
        /// Same selection as Tab_Properties, using the grid query images.
        /// </summary>
        public string Tab_GridQueries
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/GridQueryO16Sml.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/GridQueryO16Sml.png";
                    case 16:
                        if (_officeTheme.Key == 4)
                            return "/Welralin.Fnd.Resources;component/Images/GridQueryO365.png";
                        else
                            return "/Welralin.Fnd.Resources;component/Images/GridQueryO16Sml.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/GridQueryO16Sml.png";
                }
            }
        }

        public string Tab_LabelsAndMailings
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/LabelsAndMailingsO16Sml.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/LabelsAndMailingsO16Sml.png";
                    case 16:
                        if (_officeTheme.Key == 4)
                            return "/Welralin.Fnd.Resources;component/Images/LabelsAndMailingsO365.png";
                        else
                            return "/Welralin.Fnd.Resources;component/Images/LabelsAndMailingsO16Sml.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/LabelsAndMailingsO16Sml.png";
                }
            }
        }

        /// <summary>
        /// Differs from the other icons: version 16 with a theme key other than 4 gets
        /// BuildingBlocksO365W.png, and the O16Sml image is only used for versions 14, 15 and
        /// unlisted ones.
        /// </summary>
        public string Tab_DocumentBlocks
        {
            get
            {
                switch (_officeVersion)
                {
                    case 14:
                        return "/Welralin.Fnd.Resources;component/Images/BuildingBlocksO16Sml.png";
                    case 15:
                        return "/Welralin.Fnd.Resources;component/Images/BuildingBlocksO16Sml.png";
                    case 16:
                        if (_officeTheme.Key == 4)
                            return "/Welralin.Fnd.Resources;component/Images/BuildingBlocksO365.png";
                        else
                            return "/Welralin.Fnd.Resources;component/Images/BuildingBlocksO365W.png";
                    default:
                        return "/Welralin.Fnd.Resources;component/Images/BuildingBlocksO16Sml.png";
                }
            }
        }
        #endregion
    }
}
