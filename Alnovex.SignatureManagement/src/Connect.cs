/*
 * Provides the Office add-in entry point that adds a signature ribbon group to the host
 * application. OnConnection finds the host type and, outside embedded mode, creates the
 * application API and reads the Office version and theme. OnStartupComplete subscribes to window,
 * document, logon, translation, ribbon-update and theme events, checks the license and registers a
 * version string. The ribbon callbacks read the shared fields and the configuration objects, and
 * each event handler invalidates the ribbon so that Office queries those callbacks again. The
 * button actions open modal dialogs owned by the Office window.
 */
using System;
using System.Text;
using System.Xml;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Alnovex.SignatureManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using Extensibility;
    using Microsoft.Office.Core;
    using JaltaRix;
    using Welralin.Fnd.Base;
    using Welralin.Fnd.Library;
    using Welralin.GUI.WPF;
    using Welralin.Fnd.Office;

    [Guid("EC2DC3AD-1FF7-4e6b-9344-99B4709BF6F5"), ProgId("Alnovex.SignatureManagement.Connect")]
    public class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Stays null until OnConnectionImpl creates it for a known host type; startup and the lazy
        /// connect in Group_GetVisible check it for null.
        /// </summary>
        private JaltaRix.ApplicationAPI.IApplicationApi _applicationObject;
        private object _officeApplication;
        private ADDOMSOType _appType;
        /// <summary>
        /// Major Office version from the API, used to pick the theme and the icons; it stays 0
        /// while no API exists.
        /// </summary>
        private int _appVersion;

        /// <summary>
        /// Theme read from the registry for _appVersion; its Value is compared with a Themes16 name
        /// in Button_GetImage.
        /// </summary>
        private KeyValuePair<int, string> _appTheme;

        private ViewModels.ProcessSignatureViewModel _signatureViewModel;

        private IRibbonUI _ribbon;
        private bool _licenseValid;
        /// <summary>
        /// Holds the last logon result and gates BtnSignDocument_GetEnabled.
        /// </summary>
        private bool _connectionValid;

        private static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager(typeof(Properties.Resources));

        /// <summary>
        /// Only the member names are used here: Black.ToString() is compared with the theme's
        /// string value.
        /// </summary>
        private enum Themes16
        {
            Colorful = 0,
            LightGray = 1,
            DarkGray1 = 2,
            DarkGray = 3,
            Black = 4,
            White = 5
        }

        #region Constructor

        public Connect()
        {
            //Initialize all the visual elements.
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        #endregion

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _officeApplication = application;
            // The host type is stored before the embedded-mode check, so OnConnectionImpl can use
            // it later, including when Group_GetVisible calls it.
            _appType = JaltaRix.Globals.Instance.GetApplicationType(application);

            // In embedded mode no API is created and no events are hooked; the switch takes no
            // action for any host type.
            if (!JaltaRix.Globals.Instance.IsRunningInEmbeddedMode(application))
                OnConnectionImpl(application, connectMode, addInInst, ref custom);
            else
            {
                switch (_appType)
                {
                    case ADDOMSOType.Excel:
                        break;
                    case ADDOMSOType.Word:
                        break;
                    case ADDOMSOType.PowerPoint:
                        break;
                    case ADDOMSOType.Outlook:
                        break;
                    default:
                        break;

                }
            }
        }

        public void OnConnectionImpl(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            WelralinDebug.Instance.Host(_appType);

            // An Unknown host leaves _applicationObject null, so the method returns before it
            // reads the version or the theme.
            if (_appType != ADDOMSOType.Unknown)
            {
                _applicationObject = JaltaRix.Globals.Instance.CreateApplicationApi(application);
            }

            if (_applicationObject == null)
                return;

            _appVersion = _applicationObject.OfficeVersion();
            _appTheme = WelralinRegistry.Theme(_appVersion);

            // In this mode startup is finished here, so the event hooks, the license check and the
            // version registration still run.
            if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                OnStartupComplete(ref custom);

        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            if (_applicationObject == null)
                return;

            _applicationObject.OnWindowActivate += OnWindowActivate;
            _applicationObject.OnDocumentClose += OnDocumentClose;
            Events.Instance.OnLogon+=OnLogon;
            Events.Instance.OnTranslate+=OnTranslate;
            Events.Instance.OnRibbonUpdate+=OnRibbonUpdate;
            Events.Instance.OnThemeChanged+=OnThemeChanged;

            // The license counts as valid only if validation passes and, once the signature
            // product is active, its state is neither Expired nor NotInitialized.
            _licenseValid = JaltaRix.Globals.AGlobal.License.ValidateLicense("", false);

            if (_licenseValid)
            {
                JaltaRix.Globals.AGlobal.License.ActiveProduct = WELRALINProducts.welralinSignature;
                var licenseState = JaltaRix.Globals.AGlobal.License.CheckLicenseState();
                if (licenseState == WELRALINLicenseState.Expired || licenseState == WELRALINLicenseState.NotInitialized)
                    _licenseValid = false;
            }

            SetVersion();
        }


        private void OnRibbonUpdate()
        {
            // Invalidate makes Office call every get callback again; the null check covers events
            // that arrive before Ribbon_OnLoad.
            _ribbon?.Invalidate();
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        #region IRibbonExtensibility Members
        /// <summary>
        /// Callback names in this ribbon XML must match the public methods of this class.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            //Load the Xml resource for the customUI here.
            return Properties.Resources.Ribbon;

        }
        #endregion

        #region Ribbon Callbacks

        public void Ribbon_OnLoad(IRibbonUI ribbonUi)
        {
            // Kept so that event handlers can invalidate the ribbon later.
            _ribbon = ribbonUi;
        }
        public bool Group_GetVisible(IRibbonControl control)
        {
            // Lazy connect: if no API was created and the host is not embedded, connection is
            // retried here as after-startup, which also runs OnStartupComplete; the ribbon is then
            // invalidated so the other callbacks see the new state.
            if (_applicationObject == null && !Globals.Instance.IsRunningInEmbeddedMode(_officeApplication))
            {
                Array custom = new[] { "telbera" };
                OnConnectionImpl(_officeApplication, ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
                _ribbon?.Invalidate();
            }

            // The whole group is shown only when the user's configuration grants the WELRALIN_SIGN
            // object; a null configuration hides it.
            bool groupEnable = Globals.Instance.ConfigObjects != null && 
                               Globals.Instance.ConfigObjects.Any(co => { return co.ConfigItem == "WELRALIN_SIGN"; });
            if (!groupEnable)
            {
                WelralinDebug.Instance.WriteLine("Button group for file control has been hidden due to missing access to WELRALIN_SIGN presentation object",
                    WELRALINTraceStatus.ErrorMessage);
            }
            return groupEnable;
        }

        public string Group_GetLabel(IRibbonControl control)
        {
            // Looks up the control id plus "_Label", e.g. id btnSignDocument reads
            // btnSignDocument_Label; a missing resource gives null.
            return ResourceManager.GetString(control.Id + "_Label");
        }

        private void OnWindowActivate(bool reloadData)
        {
            _ribbon?.Invalidate();
        }

        private void OnLogon(bool success)
        {
            // Only a change in logon state triggers a ribbon refresh.
            if (_connectionValid != success)
            {
                _connectionValid = success;
                _ribbon?.Invalidate();
            }
        }

        private void OnTranslate()
        {
            bool invalidated = false;
            // Retries every 400 ms until Invalidate returns without throwing; with no ribbon
            // loaded, the first pass ends the loop.
            while (!invalidated)
            {
                try
                {
                    _ribbon?.Invalidate();
                    invalidated = true;
                }
                catch
                {
                    System.Threading.Thread.Sleep(400);
                }
            }
        }

        private void OnThemeChanged()
        {
            // The theme is read again so that the next image request picks the matching icon.
            _appTheme = WelralinRegistry.Theme(_appVersion);

            _ribbon?.Invalidate();
        }

        private void OnDocumentClose(string id)
        {
            _ribbon?.Invalidate();
        }

        public string Button_GetLabel(IRibbonControl control)
        {
            return ResourceManager.GetString(control.Id + "_Label");
        }

        public stdole.IPictureDisp Button_GetImage(IRibbonControl control)
        {
            stdole.IPictureDisp p = null;
            // Prefers the live version and falls back to the cached _appVersion when no API
            // exists.
            var appVersion = _applicationObject?.OfficeVersion() ?? _appVersion;

            // Only btnManageSignature gets an image; every other id returns null.
            if (control.Id == "btnManageSignature")
            {
                if (appVersion >= 16)
                {
                    // From version 16 on, the Black theme gets ManageSignatureO365 and any other
                    // theme the W variant; version 15 and below get the O13 image.
                    if (_appTheme.Value == Themes16.Black.ToString())
                        p = ImgConverter.Convert(Properties.Resources.ManageSignatureO365);
                    else
                        p = ImgConverter.Convert(Properties.Resources.ManageSignatureO365W);
                }
                else if (appVersion == 15)
                    p = ImgConverter.Convert(Properties.Resources.ManageSignatureO13);
                else
                    p = ImgConverter.Convert(Properties.Resources.ManageSignatureO13);
            }
            return p;
        }


        public bool BtnSignDocument_GetVisible(IRibbonControl control)
        {
            return true;
        }

        public bool BtnSignDocument_GetEnabled(IRibbonControl control)
        {
            // Disabled until a logon has succeeded and at least one document is open.
            if (!_connectionValid || _applicationObject.DocumentsCount() == 0)
                return false;

            var docType = Globals.GetDocumentType();
            bool isConfigEnable = Globals.Instance.ConfigObjects.Any(co => { return co.ConfigItem == "WELRALIN_SIGN_btnSignDocument"; });
            // The document type must include the ooApplication flag, and the configuration must
            // grant the button's item.
            return (docType & DocType.ooApplication) == DocType.ooApplication && isConfigEnable;
        }

        public bool BtnManageSignature_GetVisible(IRibbonControl control)
        {
            // Visibility and enabled state use the same condition; ToArray takes a snapshot of the
            // configuration objects before Any runs.
            return Globals.Instance != null && Globals.Instance.ConfigObjects != null &&
                   Globals.Instance.ConfigObjects.ToArray().Any(co => co.ConfigItem == "WELRALIN_SIGN_btnManageSignature");
        }

        public bool BtnManageSignature_GetEnabled(IRibbonControl control)
        {
            //Check if config item WELRALIN_SIGN_btnManageSignature exists.
            return Globals.Instance != null && Globals.Instance.ConfigObjects != null && 
                Globals.Instance.ConfigObjects.ToArray().Any(co => { return co.ConfigItem == "WELRALIN_SIGN_btnManageSignature"; });
        }

        /// <summary>
        /// Runs the signing workflow on the active document in its dialog, owned by the Office window.
        /// </summary>
        public void BtnSignDocument_OnAction(IRibbonControl control)
        {
            // A new view model is created for each run; CloseAction lets it close its window
            // without holding a reference to the view.
            _signatureViewModel = new ViewModels.ProcessSignatureViewModel(_applicationObject);
            var window = new Views.ProcessSignatureWindow { DataContext = _signatureViewModel };
            _signatureViewModel.CloseAction = window.Close;
            // Setting the Office window as owner keeps the modal dialog tied to Office.
            new WindowInteropHelper(window).Owner = _applicationObject.GetWindowHandle();
            window.ShowDialog();
            // The ribbon is refreshed after the dialog closes, because its state may have changed.
            _ribbon?.Invalidate();
        }

        public void BtnManageSignature_OnAction(IRibbonControl control)
        {
            // The warning is shown before any logon check.
            OfficeDialog.ShowMessage(Properties.Resources.warningNoContentControls);

            // Without single sign-on, or without a global object or connection, the user must log
            // on; a cancelled or failed logon (ShowDialog not true) ends the action.
            if ((Globals.AGlobal == null || Globals.AGlobal.Connection == null || !Globals.AGlobal.Connection.SingleSignon))
            {
                Window w = new WelralinLogon();
                var helper = new WindowInteropHelper(w);
                helper.Owner = _applicationObject.GetWindowHandle();
                
                var logon = w.ShowDialog();
                var isValid = logon != null && logon.GetValueOrDefault();
                if (!isValid)
                    return;
            }

            ObveMex.Windows.EditorWindow ew = new ObveMex.Windows.EditorWindow();
            // With single sign-on, the editor is shown only if its impersonation context is
            // active.
            if (Globals.AGlobal.Connection.SingleSignon && !ew._userImpersonationContext.Impersonating)
                return;

            var helperOwner = new WindowInteropHelper(ew);
            helperOwner.Owner = _applicationObject.GetWindowHandle();

            ew.ShowDialog();
        }

        /// <summary>The signature pad's administration (capture, clear, save and reload), owned by the Office window.</summary>
        public void BtnSignatureAdmin_OnAction(IRibbonControl control)
        {
            // The form and the owner wrapper are both disposed after the dialog returns.
            using (var form = new GUI.frmSignatureAdmin())
            using (var owner = new JaltaRix.GUI.Win32Window(_applicationObject.GetWindowHandle()))
                form.ShowDialog(owner);
        }
        #endregion

        public void SetVersion()
        {
            string revision = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string version = $"Signature version {revision}";

            JaltaRix.Globals.AGlobal.AddVersion(version);
        }

        public string Button_GetSupertip(IRibbonControl control)
        {
            // A failed lookup is logged with its stack trace and yields an empty string instead of
            // passing the exception on to Office.
            try
            {
                return ResourceManager.GetString(control.Id + "_Supertip");
            }
            catch (Exception ex)
            {
                string message = $"Exception (Alnovex.SignatureManagement) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
            }

            return string.Empty;
        }
        /// <summary>
        /// Same lookup, but for a resource key supplied by the caller instead of a control id.
        /// </summary>
        public string Button_GetSupertip(string resourceStringId)
        {
            try
            {
                return ResourceManager.GetString(resourceStringId);
            }
            catch (Exception ex)
            {
                string message = $"Exception (Alnovex.SignatureManagement) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
            }

            return string.Empty;
        }
    }
}
