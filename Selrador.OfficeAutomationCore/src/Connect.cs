/*
 * Acts as the COM add-in object that the Office host loads: it runs the IDTExtensibility2
 * lifecycle, supplies the ribbon XML and answers the ribbon callbacks. OnConnection records the
 * host type and applies WPF colors. Outside embedded mode it hands off to OnConnectionImpl, which
 * reads language and configuration from the registry, creates the host API wrapper in
 * _applicationObject and, for after-startup loads, runs OnStartupComplete itself to subscribe
 * exception, window, translate and theme handlers. Ribbon getters build resource keys from the
 * control Id plus a suffix. Ribbon_GetVisible retries initialisation while _applicationObject is
 * still null. A WMI registry watcher raises the theme event, which refreshes appTheme and
 * invalidates the cached ribbon.
 */
using JaltaRix;

using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;

using System;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Extensibility;
using System.Text;
using System.Runtime.ExceptionServices;
using System.Windows.Media;

using Microsoft.Office.Core;

using System.Windows.Forms;
using System.Threading;


using Fnd = Welralin.Fnd;
using System.Collections.Generic;
using Selrador.OfficeAutomationCore.Properties;
using Selrador.OfficeAutomationCore.GUI;
using Microsoft.Win32;
using WelralinFndWPF.Styles;
using System.Windows.Input;



namespace Selrador.OfficeAutomationCore
{
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    [GuidAttribute("42084899-A8BB-425D-9C56-A9B22D87E007"), ProgId("Selrador.OfficeAutomationCore.Connect")]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        public class OfficeTheme
        {
            public int ThemeCode { get; set; }
        }

        /// <summary>
        /// Only Black is read in this class: Button_GetImage compares its ToString() text with
        /// appTheme.Value, so member names must match the theme names that WelralinRegistry.Theme
        /// returns.
        /// </summary>
        private enum Themes16
        {
            Colorful,
            LightGray,
            DarkGray1,
            DarkGray,
            Black,
            White,
        }

        /// <summary>
        /// Host-specific API wrapper created in OnConnectionImpl. While it is null,
        /// OnStartupComplete returns without subscribing anything, and Ribbon_GetVisible re-runs
        /// initialisation and reports the ribbon as hidden.
        /// </summary>
        private JaltaRix.ApplicationAPI.IApplicationApi _applicationObject;
        /// <summary>
        /// Raw host root object kept from OnConnection so that Ribbon_GetVisible can later pass it
        /// to OnConnectionImpl and to the embedded-mode check.
        /// </summary>
        private object application;
        /// <summary>
        /// Set once in OnConnection. It selects the WPF colors, gates the Excel AccessVBOM step and
        /// the PowerPoint window workaround, and limits paste special to Word and Excel.
        /// </summary>
        private Fnd.Base.ADDOMSOType appType;


        /// <summary>
        /// Office major version reported by the API wrapper. It is the key for the theme lookup and
        /// the fallback version in Button_GetImage when _applicationObject is null.
        /// </summary>
        private int appVersion;
        /// <summary>
        /// Theme pair read from the registry for appVersion. Its Value text is compared against
        /// Themes16 names, and OnThemeChanged reloads it.
        /// </summary>
        private KeyValuePair<int, string> appTheme;

        /// <summary>
        /// Lets the assembly-load first-chance exception be logged unconditionally once per Connect
        /// instance; later occurrences go only through the normal filtered path.
        /// </summary>
        bool alreadyFndWpfProcessed = false;
        /// <summary>
        /// Ribbon handle stored by Ribbon_OnLoad. It stays null until Office loads the ribbon, so
        /// most invalidation calls check it first.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Static, so the value is shared by every Connect instance in the process. When it is
        /// true, ButtonLogon_GetVisible hides the logon button.
        /// </summary>
        private static bool _singelSignon;
        private static bool _automaticLogonExecuted;
        /// <summary>
        /// Ribbon tab caption from the machine-wide Configuration key. When it is non-empty, it
        /// replaces the resource label for every tab in GetTabLabel. The read passes null as the
        /// default, which IsNullOrEmpty treats the same as empty.
        /// </summary>
        private string _ribbonName = string.Empty;

        /// <summary>
        /// Win32 import that returns nonzero when the given window was brought to the foreground.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern int SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Contact Resource manager, that obtains the language autonomously depending on the given environment.
        /// </summary>
        static readonly System.Resources.ResourceManager ResourceManager = new System.Resources.ResourceManager(typeof(Resources));

        /// <summary>
        /// Substrings looked for in first-chance exception text, which includes the inner exception
        /// message. A match with any of the four suppresses the regular warning log. The fourth
        /// also drives the one-time log guarded by alreadyFndWpfProcessed.
        /// </summary>
        private static string _ignoreException1 = "0x80040064";
        private static string _ignoreException2 = "0x800A03EC";
        private static string _ignoreException3 = "AutoFilter method of Range class failed";
        private static string _ignoreException4 = "Could not load file or assembly";

        /// <summary>
        ///		Implements the constructor for the Add-in object.
        ///		Place your initialization code within this method.
        ///	</summary>
        public Connect()
        {
            // Failures here are only logged, so COM activation of the add-in still succeeds. If
            // the watcher could not start, _themeWatcher stays null and theme changes are not
            // observed.
            try
            {
                // Visual styles must be enabled before any WinForms window is created, such as the
                // paste special form or the unhandled-exception message box, or those windows draw
                // with classic rendering.
                System.Windows.Forms.Application.EnableVisualStyles();
                Fnd.Base.WelralinDebug.Instance.Init(false);

                // The watcher subscribes to the registry value in its constructor, so theme
                // changes are observed from construction onward, before OnConnection runs.
                _themeWatcher = new OfficeThemeWatcher();
            }
            catch (Exception ex)
            {
                string logMessage = "Exception (OfficeAutomationCore)'" + ex.Message + "' " + ex.StackTrace;
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Chooses a per-host accent color, pressed color and hover color, then lets per-user
        /// registry values override the theme source and accent. The result goes into
        /// AppearanceManager, and the pressed and hover colors become six shared brush resources.
        /// appType must already be set, and System.Windows.Application.Current must exist for the
        /// resource writes.
        /// </summary>
        private void SetWpfOfficeTheme()
        {
            // Starts from the default theme. The registry Skin value can switch this only to the
            // classic or modern light source.
            var themeSource = AppearanceManager.DefaultThemeSource;

            // set Colors
            Color accentColor;
            Color buttonBackgroundHover;
            Color buttonBackgroundPressed;

            // Trace for Excel: accent is RGB 33,115,70, pressed is 134,191,160 and hover is
            // 211,240,224. The accent may still be replaced by the user's saved AccentColor
            // further down.
            switch (appType)
            {
                #region Word
                case Fnd.Base.ADDOMSOType.Word:
                    // Word
                    accentColor = Color.FromRgb(42, 87, 154);
                    buttonBackgroundPressed = Color.FromRgb(163, 189, 227);
                    buttonBackgroundHover = Color.FromRgb(194, 213, 242);
                    break;
                #endregion

                #region Excel
                case Fnd.Base.ADDOMSOType.Excel:
                    // Excel
                    accentColor = Color.FromRgb(33, 115, 70);
                    buttonBackgroundPressed = Color.FromRgb(134, 191, 160);
                    buttonBackgroundHover = Color.FromRgb(211, 240, 224);
                    break;
                #endregion

                #region Powerpoint
                case Fnd.Base.ADDOMSOType.PowerPoint:
                    // Powerpoint
                    accentColor = Color.FromRgb(210, 71, 38);
                    buttonBackgroundPressed = Color.FromRgb(245, 186, 157);
                    buttonBackgroundHover = Color.FromRgb(252, 228, 220);
                    break;
                #endregion

                #region Outlook
                case Fnd.Base.ADDOMSOType.Outlook:
                    // Outlook
                    accentColor = Color.FromRgb(0, 114, 198);
                    buttonBackgroundPressed = Color.FromRgb(146, 192, 224);
                    buttonBackgroundHover = Color.FromRgb(205, 230, 247);
                    break;
                #endregion

                #region Default Color
                // Used for ADDOMSOType.None and any host type not listed above.
                default:
                    accentColor = Color.FromRgb(51, 153, 51);
                    buttonBackgroundPressed = Color.FromRgb(153, 198, 142);
                    buttonBackgroundHover = Color.FromRgb(181, 234, 170);
                    break;
                    #endregion
            }

            // Check if User also manually selected an accent color and a theme, otherwise use the default one
            try
            {
                // The saved skin is stored as a relative URI string and compared with the known
                // theme sources just below.
                string savedSkin = Fnd.Library.WelralinRegistry.ReadCurrentUser("Startup", "Skin", String.Empty, false);
                if (!String.IsNullOrEmpty(savedSkin))
                {
                    themeSource = new Uri(savedSkin, UriKind.Relative);
                }

                // Whitelist check. Any saved skin other than the classic or modern light source,
                // including an unknown dictionary path, falls back to DefaultThemeSource. Uri
                // equality compares by value, not by reference.
                if (themeSource != AppearanceManager.ClassicThemeSource && themeSource != AppearanceManager.ModernLightThemeSource)
                    themeSource = AppearanceManager.DefaultThemeSource;
            }
            catch (Exception ex)
            {
                // A malformed Skin value that makes the Uri constructor throw is only logged as a
                // warning, and themeSource keeps its earlier value.
                Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message, Welralin.Fnd.Base.WELRALINTraceStatus.Warning);
            }

            try
            {
                // Accepts any string ColorConverter can parse, for example "#FF217346" or a named
                // color such as "Red". Unparsable text throws, is logged as a warning, and the
                // host default accent stays.
                string savedAccentColor = Fnd.Library.WelralinRegistry.ReadCurrentUser("Startup", "AccentColor", String.Empty, false);
                if (!String.IsNullOrEmpty(savedAccentColor))
                {
                    accentColor = (Color)ColorConverter.ConvertFromString(savedAccentColor);
                }
            }
            catch (Exception ex)
            {
                Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message, Welralin.Fnd.Base.WELRALINTraceStatus.Warning);
            }

            AppearanceManager.Instance.ThemeSource = themeSource;
            AppearanceManager.Instance.AccentColor = accentColor;

            // override button colors depending on the selected application
            System.Windows.Application.Current.Resources["ButtonBackgroundHover"] = new SolidColorBrush(buttonBackgroundHover);
            // Only two colors per host feed these six resource keys: the pressed color also serves
            // as the border for both pressed and hover states and as the selected-item background.
            System.Windows.Application.Current.Resources["ButtonBackgroundPressed"] = new SolidColorBrush(buttonBackgroundPressed);
            System.Windows.Application.Current.Resources["ButtonBorderPressed"] = new SolidColorBrush(buttonBackgroundPressed);
            System.Windows.Application.Current.Resources["ButtonBorderHover"] = new SolidColorBrush(buttonBackgroundPressed);
            System.Windows.Application.Current.Resources["ItemBackgroundHover"] = new SolidColorBrush(buttonBackgroundHover);
            System.Windows.Application.Current.Resources["ItemBackgroundSelected"] = new SolidColorBrush(buttonBackgroundPressed);
        }

        /// <summary>
        ///     Implements the OnConnection method of the IDTExtensibility2 interface.
        ///		Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param name='application'>Root object of the host application</param>
        /// <param name='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param name='addInInst'>Object representing this Add-in</param>
        /// <param name='custom'>Contains any custom callers</param>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // By default, the Core does not initialize when it's running in embedded mode.

            this.application = application;
            // Must run before SetWpfOfficeTheme because the color switch there reads appType.
            appType = JaltaRix.Globals.Instance.GetApplicationType(application);

            // Theming is applied even in embedded mode, before that check returns.
            SetWpfOfficeTheme();
            // In embedded mode every case only breaks and the method returns, so
            // _applicationObject stays null. Ribbon_GetVisible repeats this embedded check, so the
            // delayed initialisation is not attempted there either.
            if (Globals.Instance.IsRunningInEmbeddedMode(application))
            {
                switch (appType)
                {
                    case Fnd.Base.ADDOMSOType.Word:
                        {
                            break;
                        }
                    case Fnd.Base.ADDOMSOType.Excel:
                        {
                            break;
                        }
                    case Fnd.Base.ADDOMSOType.Outlook:
                        {
                            break;
                        }
                    case Fnd.Base.ADDOMSOType.PowerPoint:
                        {
                            break;
                        }
                }
                return;
            }

            // Full initialisation for normal and after-startup loads. Its own try/catch keeps
            // exceptions from reaching the host.
            OnConnectionImpl(application, connectMode, addInInst, ref custom);
        }

        /// <summary>
        /// For each of the three per-user Excel Security keys that already exists, writes
        /// AccessVBOM as DWORD 1 only when the value is absent. An existing value, including 0, is
        /// left unchanged, and keys that do not exist are not created. An exception while opening a
        /// key goes to the catch in OnConnectionImpl.
        /// </summary>
        private void RestoreAccessVBOMRegistry()
        {
            // adress registry => HKEY_CURRENT_USER\Software\Microsoft\Office\14.0\Excel\Security\AccessVBOM
            RegistryKey key12 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\12.0\Excel\Security", true);
            RegistryKey key14 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\14.0\Excel\Security", true);
            RegistryKey key15 = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\15.0\Excel\Security", true);

            if (key12 != null)
            {
                if (key12.GetValue("AccessVBOM") == null)
                {
                    key12.SetValue("AccessVBOM", 1, RegistryValueKind.DWord);
                }
                key12.Close();
            }

            if (key14 != null)
            {
                if (key14.GetValue("AccessVBOM") == null)
                {
                    key14.SetValue("AccessVBOM", 1, RegistryValueKind.DWord);
                }
                key14.Close();
            }

            if (key15 != null)
            {
                if (key15.GetValue("AccessVBOM") == null)
                {
                    key15.SetValue("AccessVBOM", 1, RegistryValueKind.DWord);
                }
                key15.Close();
            }
        }

        /// <summary>
        /// Deletes the listed add-in registrations under the given Addins key, including this
        /// class's own ProgId. The false argument makes absent subkeys a no-op rather than an
        /// error. A subkey that has child keys makes DeleteSubKey throw.
        /// </summary>
        private void RemoveAddinRegistration(RegistryKey key)
        {
            key.DeleteSubKey("Dorvalin.DocMan.Connect", false);
            key.DeleteSubKey("Jalveza.TemplateBuilder.Connect", false);
            key.DeleteSubKey("Alnovex.SignatureManagement.Connect", false);
            key.DeleteSubKey("Welralin6.AdvancedMailMerge.Connect", false);
            key.DeleteSubKey("ZenviVio.Connect", false);
            key.DeleteSubKey("Selrador.OfficeAutomationCore.Connect", false);
        }

        /// <summary>
        /// Runs RemoveAddinRegistration on the per-user Addins key of Excel, Word, PowerPoint and
        /// Outlook. Hosts whose key does not exist are skipped, and only HKEY_CURRENT_USER is
        /// touched. It is called from a background worker started in OnConnectionImpl.
        /// </summary>
        private void RestoreAddinLoadBehavior()
        {
            #region Excel
            // set loadbehaviors in registry
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins", true);
            if (key != null)
            {
                RemoveAddinRegistration(key);
                key.Close();
            }
            #endregion

            #region Word
            // set loadbehaviors in registry
            key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins", true);
            if (key != null)
            {
                RemoveAddinRegistration(key);
                key.Close();
            }
            #endregion

            #region PowerPoint

            // set loadbehaviors in registry
            key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\PowerPoint\Addins", true);
            if (key != null)
            {
                RemoveAddinRegistration(key);
                key.Close();
            }
            #endregion

            #region Outlook

            // set loadbehaviors in registry
            key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Outlook\Addins", true);
            if (key != null)
            {
                RemoveAddinRegistration(key);
                key.Close();
            }
            #endregion
        }

        /// <summary>
        ///     Initializes the add-in for the host application.
        /// </summary>
        /// <param name="application">Root object of the host application</param>
        /// <param name="connectMode">Describes how the Add-in is being loaded.</param>
        /// <param name="addInInst">Object representing this Add-in</param>
        /// <param name="custom">Contains any custom callers</param>
        private void OnConnectionImpl(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // A single try covers all steps. An exception at any point logs and abandons the rest,
            // which can leave _applicationObject already assigned while version, theme or startup
            // steps never ran.
            try
            {
                Fnd.Base.WelralinDebug.Instance.Host(appType);
                // Read on every initialisation, so a changed RibbonName takes effect on the next
                // load. GetTabLabel reads the field.
                _ribbonName = Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "RibbonName", null, false, false);
                // The per-user language wins. When it is empty, the machine-wide value is used,
                // defaulting to "English (English)". The result is normalised by CodeToLanguage
                // and written back to the user key, so later starts take it from
                // HKEY_CURRENT_USER.
                string language = Fnd.Library.WelralinRegistry.ReadCurrentUser("Startup", "Language", "", false);
                if (string.IsNullOrEmpty(language))
                {
                    language = Fnd.Library.WelralinRegistry.ReadLocalMachine("Startup", "Language", "English (English)", false, false);
                }

                Fnd.Library.WelralinRegistry.WriteCurrentUser("Startup", "Language", JaltaRix.Globals.CodeToLanguage(language), false, "");

                // Hosts detected as None get no API wrapper, so the null check below ends
                // initialisation for them.
                if (appType != Fnd.Base.ADDOMSOType.None)
                {
                    _applicationObject = JaltaRix.Globals.Instance.CreateApplicationApi(application);
                }

                // Returning here leaves _applicationObject null. Ribbon_GetVisible then retries
                // initialisation and returns false, and OnStartupComplete subscribes nothing.
                if (_applicationObject == null)
                    return;

                // The machine setting must equal the exact text "True". Values such as "true" or
                // "1" leave the Excel security keys untouched.
                if (appType == Fnd.Base.ADDOMSOType.Excel
                    && Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "AccessVBOM", null, false, false) == "True")
                {
                    RestoreAccessVBOMRegistry();
                }


                // Requires the wrapper created above. The version is published globally and used
                // for the theme lookup right after, so these two steps keep this order.
                appVersion = _applicationObject.OfficeVersion();
                JaltaRix.Globals.AGlobal.OfficeVersion = appVersion;

                appTheme = Fnd.Library.WelralinRegistry.Theme(appVersion);
                JaltaRix.Globals.AGlobal.OfficeTheme = appTheme;

                // Order matters here: the language is set first, then the shared strings are
                // translated, and only then is the translate event raised, so handlers read
                // already-translated text.
                Fnd.Base.WelralinLanguage.SetLanguage();
                JaltaRix.Globals.Translate();
                JaltaRix.Events.Instance.InvokeOnTranslate();

                // IDTExtensibility2 hosts call OnStartupComplete themselves only when the add-in
                // loads during host startup. This branch covers loads after startup, including the
                // delayed call from Ribbon_GetVisible, and finishes the job by hand.
                if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                {
                    // RunWorkerAsync returns at once, so the two-second wait and the registry
                    // cleanup run off the calling thread and do not delay connection.
                    using (BackgroundWorker worker = new BackgroundWorker())
                    {
                        worker.DoWork += (sender, e) =>
                        {
                            // Waits 2000 ms before the add-in registrations are deleted.
                            System.Threading.Thread.Sleep(2000);

                            RestoreAddinLoadBehavior();
                        };
                        worker.RunWorkerAsync();
                    }

                    // Despite its name, this flag only decides whether the reload message is
                    // shown.
                    bool executeDarkMode = false;
                    try
                    {
                        // Ribbon_GetVisible passes a one-element array holding "telbera" when it
                        // runs a delayed initialisation. That marker suppresses the reload message
                        // below. Any other content, or a null array, shows the message; an
                        // exception while reading it also leaves the flag false.
                        executeDarkMode = custom != null && custom.GetLength(0) == 1 && custom.GetValue(0).ToString() == "telbera";
                    }
                    catch
                    {
                        // ignored
                    }

                    // Shown only when the add-in was connected manually after startup. The delayed
                    // path from Ribbon_GetVisible passes its marker and skips this dialog.
                    if (!executeDarkMode)
                    {
                        OfficeDialog.ShowMessage(Resources.msgReloadTheApplication,
                                                 null,
                                                 MessageBoxButton.OK,
                                                 (Window)null,
                                                 null,
                                                 WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information,
                                                 null,
                                                 false,
                                                 null
                        );
                    }

                    // Runs before OnStartupComplete subscribes to application events, so documents
                    // open at this moment are initialised here rather than through those events.
                    _applicationObject.InitializeAllDocuments();

                    // Explicit call, because the host does not raise OnStartupComplete for an
                    // after-startup load.
                    OnStartupComplete(ref custom);

                    // Works on the first presentation only; Office collections are 1-based. Trace:
                    // one presentation with one window, NewWindow makes two, then window 1 is
                    // closed, leaving the newly created window.
                    if (appType == Fnd.Base.ADDOMSOType.PowerPoint)
                    {
                        var presentations = ((Microsoft.Office.Interop.PowerPoint.Application)application).Presentations;

                        // avoid mSO white window on startup
                        if (presentations.Count > 0)
                        {
                            presentations[1].NewWindow();

                            var windows = presentations[1].Windows;
                            if (windows.Count > 1)
                            {
                                windows[1].Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string logMessage = "Exception (OfficeAutomationCore)'" + ex.Message + "' " + ex.StackTrace;
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        ///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
        ///		Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param name='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param name='custom'>Contains any custom callers</param>
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {

            try
            {
                // Logs off only when a connection object exists, is connected and database access
                // is available. The user ID is read before LogOff so the log line can still name
                // the user.
                if (Globals.AGlobal._gConnection != null && Globals.AGlobal._gConnection.Connected && Globals.AGlobal._gDbAccess != null)
                {
                    string user = Globals.AGlobal._gConnection.UserID;
                    Globals.AGlobal._gDbAccess.LogOff();
                    Fnd.Base.WelralinDebug.Instance.WriteLine("User '" + user + "' logged off, application terminates", Fnd.Base.WELRALINTraceStatus.Info);
                }

                // The process stop, document closing and WinForms exit happen only on host
                // shutdown. Other disconnect modes, such as the user unloading the add-in, only
                // log off.
                if (disconnectMode == ext_DisconnectMode.ext_dm_HostShutdown)
                {
                    // Stops the process that Ribbon_GetVisible started for this host.
                    TelberaProcess.Program.Stop();

                    // Takes the running Excel instance from the running object table, makes it
                    // visible and closes its active workbook with SaveChanges false, so unsaved
                    // edits there are discarded. Any COM error is swallowed.
                    if (_applicationObject != null && _applicationObject is JaltaRix.ApplicationAPI.ExcelApi)
                    {
                        try
                        {
                            Microsoft.Office.Interop.Excel.Application excelApp = (Microsoft.Office.Interop.Excel.Application)Marshal.GetActiveObject("Excel.Application");

                            if (excelApp != null)
                            {
                                excelApp.Visible = true;
                                Microsoft.Office.Interop.Excel.Workbook wb = excelApp.ActiveWorkbook;

                                if (wb != null)
                                {
                                    wb.Close(false, Type.Missing, Type.Missing);
                                }
                            }
                        }
                        catch { }
                    }

                    // ActivePresentation raises a COM error when no presentation is open; the
                    // empty catch absorbs that along with any other failure.
                    if (_applicationObject != null && _applicationObject is JaltaRix.ApplicationAPI.PowerPointApi)
                    {
                        try
                        {
                            var pwrPointApp = (Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetActiveObject("PowerPoint.Application");
                            if (pwrPointApp != null && pwrPointApp.ActivePresentation != null)
                            {
                                pwrPointApp.ActivePresentation.Close();
                            }
                        }
                        catch { }
                    }

                    // Ends the WinForms message loops and closes WinForms windows in this process
                    // before the host finishes shutting down.
                    System.Windows.Forms.Application.Exit();
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        ///     Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        ///		Receives notification when the collection of Add-ins has changed.
        /// </summary>
        /// <param name='custom'>Array of parameters that are host application specific.</param>
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>
        ///     Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        ///     Receives notification that the host application has completed loading.
        /// </summary>
        /// <param name='custom'>Array of parameters that are host application specific.</param>
        public void OnStartupComplete(ref Array custom)
        {
            // Written before the null check, so every call is logged, including calls that end up
            // doing nothing.
            Fnd.Base.WelralinDebug.Instance.WriteLine("[OnStartupComplete] WelralinOfficeAutomationCore");
            try
            {
                // After a failed or skipped OnConnectionImpl nothing is subscribed. A later
                // delayed initialisation from Ribbon_GetVisible reaches this method again through
                // OnConnectionImpl.
                if (_applicationObject == null)
                {
                    return;
                }

                // These AppDomain-wide handlers see exceptions from all code running in this
                // domain, not only from this add-in.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

                // Window activation refreshes the ribbon through the wrapper.
                // SubscribeApplicationEvents is the call that starts delivery of host events.
                _applicationObject.OnWindowActivate += OnWindowActivate;
                _applicationObject.SubscribeApplicationEvents();

                JaltaRix.Events.Instance.OnTranslate += OnTranslate;
                // ThreadException is raised only for exceptions that escape WinForms UI-thread
                // message handling.
                System.Windows.Forms.Application.ThreadException += Application_ThreadException;

                Fnd.Base.WelralinLanguage.SetLanguage();

                // OfficeThemeWatcher raises this event when the Office UI theme registry value
                // changes, and OnThemeChanged reloads appTheme.
                JaltaRix.Events.Instance.OnThemeChanged += OnThemeChanged;
                SetVersion();
            }
            catch (Exception ex)
            {
                string logMessage = "Exception (OfficeAutomationCore)'" + ex.Message + "' " + ex.StackTrace;
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Raised for every thrown exception, including those caught further up, so it runs often
        /// and must itself stay cheap and free of exceptions.
        /// </summary>
        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            if (e == null || e.Exception == null)
                return;

            // The inner message is appended with no separator, and the ignore checks below search
            // this combined text.
            string exceptionMessage = e.Exception.Message;
            if (e.Exception.InnerException != null)
                exceptionMessage += e.Exception.InnerException.Message;

            // Writes the general warning only when file debug logging is on and the combined text
            // contains none of the four ignore substrings.
            if (JaltaRix.Globals.AGlobal.LogDebugToFile && !exceptionMessage.Contains(_ignoreException1) && !exceptionMessage.Contains(_ignoreException2) && !exceptionMessage.Contains(_ignoreException3) && !exceptionMessage.Contains(_ignoreException4))
            {
                Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("FirstChanceException event raised in {0}: {1}", AppDomain.CurrentDomain.FriendlyName, e.Exception), Fnd.Base.WELRALINTraceStatus.Warning);
            }

            // The assembly-load failure is logged once per instance, whatever LogDebugToFile is
            // set to.
            if (exceptionMessage.Contains(_ignoreException4) && !alreadyFndWpfProcessed)
            {
                Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("FirstChanceException event raised in {0}: {1}", AppDomain.CurrentDomain.FriendlyName, e.Exception), Fnd.Base.WELRALINTraceStatus.Warning);
                alreadyFndWpfProcessed = true;
            }
            // Resets the WinForms cursor on every first-chance exception, so a wait cursor set
            // before a failing call does not remain.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e == null || e.Exception == null)
                return;

            // LogUnhandledException rethrows, so the exception leaves this handler after it has
            // been reported.
            LogUnhandledException(e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Non-Exception objects, which other languages can throw, are ignored because the
            // logging below needs an Exception.
            if (e == null || e.ExceptionObject == null || !(e.ExceptionObject is Exception))
                return;

            LogUnhandledException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Shows the error to the user, copies recent debug items and the error into the
        /// Application event log when the source is registered, then rethrows. Any failure while
        /// reporting is swallowed, so the original exception is still rethrown.
        /// </summary>
        private void LogUnhandledException(Exception exception)
        {
            if (exception == null)
                return;

            try
            {
                // The outer Format with "{0}" returns its argument unchanged.
                // Resources.msgErrorThrown must contain a {0} placeholder for the exception text.
                string message = string.Format("{0}", string.Format(Resources.msgErrorThrown, exception));

                // Modal: the rest of the logging waits until the user dismisses the box.
                System.Windows.Forms.MessageBox.Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                // Nothing is written to the event log unless the "Telbera" source is already
                // registered, since creating a source needs rights this process may not have.
                if (EventLog.SourceExists("Telbera"))
                {
                    using (EventLog log = new EventLog("Application") { Source = "Telbera" })
                    {

                        // The header entry names the current process, so entries from different
                        // Office hosts can be told apart.
                        log.WriteEntry("OAS is logging an unhandled exception from process: " + Process.GetCurrentProcess().ProcessName, EventLogEntryType.Warning);

                        //take log items and write to event-log
                        if (Fnd.Base.WelralinDebug.Instance.LogItems != null)
                        {
                            // At most the first 255 items, in LogItems order, are copied. ToList
                            // takes a snapshot, so items added while writing do not disturb the
                            // loop. Items with a status other than Info, Warning or Error are
                            // skipped.
                            foreach (var logItem in Fnd.Base.WelralinDebug.Instance.LogItems.Take(255).ToList())
                            {
                                switch (logItem.Status)
                                {
                                    case Fnd.Base.WELRALINTraceStatus.Info:
                                        log.WriteEntry(logItem.Message, EventLogEntryType.Information);
                                        break;
                                    case Fnd.Base.WELRALINTraceStatus.Warning:
                                        log.WriteEntry(logItem.Message, EventLogEntryType.Warning);
                                        break;
                                    case Fnd.Base.WELRALINTraceStatus.Error:
                                        log.WriteEntry(logItem.Message, EventLogEntryType.Error);
                                        break;
                                }
                            }
                        }
                        //write with eventtype error to indicate unhandled exception
                        log.WriteEntry(message, EventLogEntryType.Error);

                        // The formatted error also goes to the debug log, but only inside the
                        // event-source branch.
                        Fnd.Base.WelralinDebug.Instance.WriteLine(message, Fnd.Base.WELRALINTraceStatus.Error);
                    }
                }
            }
            catch { }

            // Rethrows so the exception keeps propagating after it has been reported.
            throw exception;
        }

        /// <summary>
        /// Raises the logon event with the current connected state when a connection exists, then
        /// invalidates the whole ribbon so Office calls every getter again.
        /// </summary>
        private void InvokeLogonAndUpdateRibbon()
        {
            try
            {
                if (Globals.AGlobal.Connection != null)
                {
                    JaltaRix.Events.Instance.InvokeOnLogon(Globals.AGlobal._gConnection != null && Globals.AGlobal._gConnection.Connected);
                }

                if (_ribbon != null)
                {
                    _ribbon.Invalidate();
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        ///     Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        ///     Receives notification that the host application is being unloaded.
        /// </summary>
        /// <param name='custom'>Array of parameters that are host application specific.</param>
        public void OnBeginShutdown(ref Array custom)
        {
            // Only writes a marker line. Cleanup happens in OnDisconnection.
            Fnd.Base.WelralinDebug.Instance.WriteLine("=========================== Telbera Core Unloading ===========================", Welralin.Fnd.Base.WELRALINTraceStatus.Info);
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// Get xml for ribbon. Call this method when MS Office require for custom ribbon, depending on application product it returns
        /// the corresponding xml file.
        /// </summary>
        /// <param name="ribbonID">Not in use.</param>
        /// <returns>The xml GUI structure.</returns>
        public string GetCustomUI(string ribbonID)
        {
            try
            {
                // Reads the major version from the host executable's file version, so it works
                // even when _applicationObject is still null. For example, 12.x selects
                // Resources.Ribbon, while 14.x or 16.x selects Resources.Ribbon2010.
                return (Process.GetCurrentProcess().MainModule.FileVersionInfo.FileMajorPart == 12) ? Resources.Ribbon : Resources.Ribbon2010;
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
            // Returned on failure; an empty string means Office loads no custom ribbon for this
            // add-in.
            return string.Empty;
        }

        public void CTPFactoryAvailable(ICTPFactory ctpFactoryInst)
        {
        }

        /// <summary>
        /// Assign the loaded ribbon instance.
        /// </summary>
        /// <param name="ribbonUi">Instance of the loaded ribbon.</param>
        public void Ribbon_OnLoad(IRibbonUI ribbonUi)
        {
            // Translation runs before _ribbon is stored, so the OnTranslate handler raised here
            // still sees a null ribbon and invalidates nothing.
            Fnd.Base.WelralinLanguage.SetLanguage();
            JaltaRix.Globals.Translate();
            JaltaRix.Events.Instance.InvokeOnTranslate();

            _ribbon = ribbonUi;
        }

        /// <summary>
        /// Ribbon visibility getter that also drives delayed initialisation. It returns true only
        /// once _applicationObject exists.
        /// </summary>
        public bool Ribbon_GetVisible(IRibbonControl control)
        {
            // Retries initialisation while no wrapper exists and the host is not embedded. This
            // covers hosts where initialisation failed or returned early during OnConnection.
            if (_applicationObject == null && !Globals.Instance.IsRunningInEmbeddedMode(application))
            {
                // The one-element marker array tells OnConnectionImpl to skip the reload message.
                Array array = new[] { "telbera" };

                // Uses after-startup mode so OnConnectionImpl also initialises open documents and
                // runs OnStartupComplete. addInInst is not needed on this path and is passed as
                // null.
                OnConnectionImpl(application, ext_ConnectMode.ext_cm_AfterStartup, null, ref array);
                if (_ribbon != null)
                {
                    _ribbon.Invalidate();
                }
            }

            // set global variable to acticated to know if OAS was started after exiting OA Central
            JaltaRix.Globals.OasActivated = true;

            //start telbera process so other mso are recognized as "already started"
            TelberaProcess.Program.Start(System.Diagnostics.Process.GetCurrentProcess().Id);

            // Start runs on every call of this getter, including after each Invalidate, not only
            // on the first.
            return _applicationObject != null;
        }

        #region Tab
        /// <summary>
        /// The configured ribbon name overrides every tab. Otherwise the resource key is the tab id
        /// plus "_Label"; for "tabOfficeAutomation" that gives "tabOfficeAutomation_Label". A
        /// missing resource key yields null.
        /// </summary>
        public string GetTabLabel(string tabId)
        {
            if (!string.IsNullOrEmpty(_ribbonName))
            {
                return _ribbonName;
            }

            return ResourceManager.GetString(tabId + "_Label");
        }

        public string Tab_GetLabel(IRibbonControl control)
        {
            return GetTabLabel(control.Id);
        }
        #endregion

        #region Group
        /// <summary>
        /// Builds the suffix for group labels: " - " plus the environment name when connected,
        /// otherwise " - Not connected". Any exception leaves it empty.
        /// </summary>
        public string GetGeneralLabelPostfix()
        {
            string label = string.Empty;
            try
            {
                // With no connection object yet, single sign-on is attempted and the ribbon
                // invalidated so labels are fetched again with the new state.
                if (Globals.AGlobal._gConnection == null)
                {
                    SingleSignon(true);
                    _ribbon.Invalidate();
                }

                // Example: connected to an environment named "PROD" gives " - PROD".
                label = Globals.AGlobal.Connection != null && Globals.AGlobal.Connection.Connected ? string.Format(" - {0}", Globals.AGlobal.Connection.Environment) : " - Not connected";
            }
            catch (Exception ex)
            {
                string logMessage = "Exception (OfficeAutomationCore)'" + ex.Message + "' " + ex.StackTrace;
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
            return label;
        }

        /// <summary>
        /// Implements the Group_GetLabel callback with common access to the ResourceManager
        /// </summary>
        /// <param name="control">Corresponding control with set button information defined by the ribbon xml definition file.</param>
        /// <returns>The translated string from corresponding language file.</returns>
        public string Group_GetLabel(IRibbonControl control)
        {
            // Office passes the control; the string overload below does the lookup.
            return Group_GetLabel(control.Id);
        }


        /// <summary>
        /// Group has been changed to be generic for all groups in general so that we just provide the Id of the group and get the correct translated label.
        /// </summary>
        /// <param name="controlId">Control to lookup to and get the corresponding translated label.</param>
        /// <returns></returns>
        public string Group_GetLabel(string controlId)
        {
            // Resource label plus connection suffix. A missing resource gives null, which string
            // concatenation treats as empty, so the label is then just the suffix.
            string general = GetGeneralLabelPostfix();
            return ResourceManager.GetString(controlId + "_Label") + general;
        }
        #endregion

        #region Event handler functions
        /// <summary>
        /// Invalidates only these seven ids, which must match the control ids in the ribbon XML.
        /// Controls not listed keep their old labels until the next full invalidate.
        /// </summary>
        private void OnTranslate()
        {
            if (_ribbon != null)
            {
                _ribbon.InvalidateControl("tabOfficeAutomation");
                _ribbon.InvalidateControl("grpGeneral");
                _ribbon.InvalidateControl("btnAbout");
                _ribbon.InvalidateControl("btnLogon");
                _ribbon.InvalidateControl("btnHelp");
                _ribbon.InvalidateControl("btnOptions");
                _ribbon.InvalidateControl("btnCertificateWarning");
            }
        }

        /// <summary>
        /// Rereads the theme with the stored version, then invalidates the whole ribbon so
        /// Button_GetImage picks icons for the new theme.
        /// </summary>
        private void OnThemeChanged()
        {
            appTheme = Fnd.Library.WelralinRegistry.Theme(appVersion);
            _ribbon.Invalidate();
        }

        /// <summary>
        /// The reloadData argument is not used. The ribbon is refreshed only once Office has loaded
        /// it.
        /// </summary>
        private void OnWindowActivate(bool reloadData)
        {
            try
            {
                if (_ribbon != null)
                {
                    _applicationObject.UpdateRibbon();
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }
        #endregion
        #endregion

        #region Button
        public string Button_GetLabel(IRibbonControl control)
        {
            return Button_GetLabel(control.Id);
        }

        /// <summary>
        /// Implements the GetLabel callback for our button, in our case we want the button label to be resolved and translated by the active resource file
        /// that is corresponding to the logged in user (by ADDOUSER).
        /// We are blindly looking for the controls ID + _Label which means that the control is required to be set with an ID before calling this function.
        /// </summary>
        /// <param name="controlId">Control to lookup to and get the corresponding translated label.</param>
        /// <returns></returns>
        public string Button_GetLabel(string controlId)
        {
            // Looks up the control id plus "_Label", for example "btnHelp_Label". Controls without
            // such a resource get a null label.
            return ResourceManager.GetString(controlId + "_Label");
        }

        /// <summary>
        ///		Implements the Button_GetVisible callback to enable devevelopers to toggleshow/hide the test button for internal purpose.
        ///		This registry key is for internal use only and is by intention left out from the documentation or any information,
        ///	</summary>
        /// <param name="control">The control instance.</param>
        /// <returns>True to show the control, else false.</returns>
        public bool Button_GetVisible(IRibbonControl control)
        {
            // Only the exact per-user string "1" shows the control; a missing value defaults to
            // "0" and keeps it hidden.
            return Fnd.Library.WelralinRegistry.ReadCurrentUser("Ribbon", "ShowTestButton", "0", false) == "1";
        }

        /// <summary>
        /// Test button.
        /// Not for production, only work for devevelopers to invoke events etc..
        /// </summary>
        /// <param name="control">The control pressed.</param>
        public void OnBtnTest_Click(IRibbonControl control)
        {
            // Only raises the ribbon update event, so handlers can be exercised by hand.
            JaltaRix.Events.Instance.InvokeOnRibbonUpdate();
        }

        /// <summary>
        /// Returns true if we should show the logon button (Logon has been hidden when connecting from OA Cental).
        /// </summary>
        /// <param name="control">Instance of the control.</param>
        /// <returns>True if we should show the logon button, otherwise false.</returns>
        public bool ButtonLogon_GetVisible(IRibbonControl control)
        {
            return !_singelSignon;
        }
        /// <summary>
        /// Returns true if we should show the Certificate warning button (WelralinCore certificate is not valid).
        /// </summary>
        /// <param name="control">Instance of the control.</param>
        /// <returns>True if we should show the warning button, otherwise false.</returns>
        public bool ButtonCertificateWarning_GetVisible(IRibbonControl control)
        {
            // Visible exactly when the certificate check returns false.
            return !JaltaRix.Globals.CheckWelralinCertificate();
        }



        /// <summary>
        /// Implements the GetScreentip callback, showing a small screentip for the control we request information about.
        /// </summary>
        /// <param name="control">The control requesting the screentip (the small popup bubble with information when hovering over a button).</param>
        /// <returns>Returns the first line with x more data that would be displayed as supertip.</returns>
        public string Button_GetScreentip(IRibbonControl control)
        {
            // Resource key is the control id plus "_Screentip".
            return ResourceManager.GetString(control.Id + "_Screentip");
        }

        /// <summary>
        /// Implements the GetSuperTip callback, showing a 2nd description line for the button depending on the product (different MSO on same a button).
        /// </summary>
        /// <param name="control">The control requesting the supertip (the small popup bubble with information when hovering over a button).</param>
        /// <returns>The second line and more information.</returns>
        public string Button_GetSupertip(IRibbonControl control)
        {
            // Resource key is the control id plus "_Supertip".
            return ResourceManager.GetString(control.Id + "_Supertip");
        }

        /// <summary>
        /// Implements the GetButtonImage callback for our button, the image depends on the Office version and theme.
        /// </summary>
        /// <param name="control">The control requesting the image.</param>
        /// <returns>Returns the corresponding image from the files in Resources.resx.</returns>
        public stdole.IPictureDisp Button_GetImage(IRibbonControl control)
        {
            // Controls not matched in the switch get a null image.
            stdole.IPictureDisp image = null;
            // Uses the live version from the wrapper when it exists, otherwise the stored
            // appVersion, which is 0 before initialisation.
            int application = _applicationObject?.OfficeVersion() ?? appVersion;

            switch (control.Id)
            {
                // Trace: version 16 or later with the Black theme gives HelpO365; version 16 or
                // later with any other theme gives HelpO365W; version 15 gives HelpO13; anything
                // lower, including 0, gives help2.
                case "btnHelp":
                    if (application >= 16 && appTheme.Value == Themes16.Black.ToString())
                    {
                        image = GUI.ImgConverter.Convert(Selrador.OfficeAutomationCore.Properties.Resources.HelpO365);
                    }
                    else
                    {
                        if (application >= 16)
                        {
                            image = GUI.ImgConverter.Convert(Selrador.OfficeAutomationCore.Properties.Resources.HelpO365W);
                        }
                        else
                        {
                            if (application == 15)
                            {
                                image = GUI.ImgConverter.Convert(Selrador.OfficeAutomationCore.Properties.Resources.HelpO13);
                            }
                            else
                            {
                                image = GUI.ImgConverter.Convert(Selrador.OfficeAutomationCore.Properties.Resources.help2);
                            }
                        }
                    }
                    break;
                case "btnCertificateWarning":
                    image = GUI.ImgConverter.Convert(Selrador.OfficeAutomationCore.Properties.Resources.WarningIcon);
                    break;
                case "btnLogon":
                    {
                        // A grey key is shown when connected to the environment's default
                        // database, a red key otherwise. IsLogInToDefaultDatabase returns true on
                        // any exception, so with no connection the key is grey.
                        System.Drawing.Bitmap res = IsLogInToDefaultDatabase() ? Selrador.OfficeAutomationCore.Properties.Resources.greykey : Selrador.OfficeAutomationCore.Properties.Resources.redkey;
                        image = GUI.ImgConverter.Convert(res);
                    }
                    break;
                default:
                    break;
            }



            return image;
        }
        #endregion

        #region Events
        public void BtnAbout_OnAction(IRibbonControl control)
        {
            // The checked-out count is computed from the document list only while connected;
            // otherwise it is reset to 0, so the About window does not show a stale value.
            if (Globals.AGlobal.Connection != null && Globals.AGlobal.Connection.Connected)
            {
                Welralin.GUI.WPF.WelralinLogonViewModel.CheckedOutDocsCount = Globals.Instance.DocumentInfoList.Count(di => di.IsCheckedOut);
            }
            else
            {
                Welralin.GUI.WPF.WelralinLogonViewModel.CheckedOutDocsCount = 0;
            }


            AboutWindow about = new AboutWindow();

            // Making the host window the owner keeps the modal window above the host and centred
            // on it.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(about)
            {
                Owner = _applicationObject.GetWindowHandle()
            };
            about.InteropHelper = helper;

            // ShowDialog blocks until the window closes.
            about.ShowDialog();
        }

        public void BtnCertificateWarning_OnAction(IRibbonControl control)
        {
            Window cw = new CertificateWarningWindow();

            var helper = new System.Windows.Interop.WindowInteropHelper(cw);
            // The host window becomes the owner before the modal window is shown.
            helper.Owner = _applicationObject.GetWindowHandle();

            cw.ShowDialog();
        }

        public void BtnOptions_OnAction(IRibbonControl control)
        {
            // Snapshot taken before the dialog so LogonParamsChanged can compare against it
            // afterwards.
            SaveLogonParams();

            Window wnd = new OptionsWindow(null, null);

            var helper = new System.Windows.Interop.WindowInteropHelper(wnd);
            helper.Owner = _applicationObject.GetWindowHandle();

            wnd.ShowDialog();

            // Example: SID "A" before and "B" after gives true. If a connection exists but no
            // snapshot was ever stored, the result is also true.
            if (LogonParamsChanged())           // If user changed environment or sid while in Options dialog we must clear cache and reload new env
            {
                // Order: environment data is invalidated first, then the wrapper cleans up, then
                // logon and translate events run against the new state.
                Globals.InvalidateEnvironment();
                _applicationObject.OnLogonCleanup();
                Events.Instance.InvokeOnLogon(Globals.AGlobal._gConnection != null && Globals.AGlobal._gConnection.Connected);
                Events.Instance.InvokeOnTranslate();
            }
        }

        /// <summary>
        /// Immutable snapshot of the connection fields compared after the Options dialog.
        /// ExtendedServer holds the connection's ConnectionString.
        /// </summary>
        private class LogonParams
        {
            public string DatabaseSid { get; private set; }
            public string ExtendedServer { get; private set; }
            public Fnd.Base.ADDOIFSVersion IfsVersion { get; private set; }
            public string Environment { get; private set; }
            public bool Connected { get; private set; }


            public LogonParams(string sid, string extSvr, Fnd.Base.ADDOIFSVersion ifsVer, string environment, bool connected)
            {
                DatabaseSid = sid;
                ExtendedServer = extSvr;
                IfsVersion = ifsVer;
                Environment = environment;
                Connected = connected;
            }
        }

        /// <summary>
        /// Last snapshot from SaveLogonParams. It is replaced only when a connection exists at the
        /// time it is saved.
        /// </summary>
        private LogonParams _logParams;

        private void SaveLogonParams()
        {
            try
            {
                if (Globals.AGlobal.Connection != null)
                {
                    _logParams = new LogonParams(
                        Globals.AGlobal.Connection.DatabaseSID,
                        Globals.AGlobal.Connection.ConnectionString,
                        Globals.AGlobal.Connection.IFSVersion,
                        Globals.AGlobal.Connection.Environment,
                        Globals.AGlobal.Connection.Connected);
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Returns false when there is no connection or when reading it throws. With a connection,
        /// any difference in the five fields, or a missing snapshot, counts as a change.
        /// </summary>
        private bool LogonParamsChanged()
        {
            bool changed = false;
            try
            {
                if (Globals.AGlobal.Connection != null)
                {
                    changed = _logParams == null ||
                              _logParams.DatabaseSid != Globals.AGlobal.Connection.DatabaseSID ||
                              _logParams.ExtendedServer != Globals.AGlobal.Connection.ConnectionString ||
                              _logParams.IfsVersion != Globals.AGlobal.Connection.IFSVersion ||
                              _logParams.Environment != Globals.AGlobal.Connection.Environment ||
                              _logParams.Connected != Globals.AGlobal.Connection.Connected;
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
            return changed;
        }

        public void BtnHelp_OnAction(IRibbonControl control)
        {
            try
            {
                string helpUrl = string.Empty;

                // The machine-wide HelpURL value wins. When it is empty, the built-in address
                // below is used.
                helpUrl = Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "HelpURL", "", false, false);

                if (String.IsNullOrEmpty(helpUrl))
                {
                    helpUrl = "https://www.vendor.example/getting-started-office-automation-suite-5-0/";
                }

                Fnd.Base.WelralinDebug.Instance.WriteLine(string.Format("Help URL: {0}", helpUrl), Fnd.Base.WELRALINTraceStatus.Info);

                if (!String.IsNullOrEmpty(helpUrl))
                {
                    // Process.Start with a URL hands it to the shell, which opens the user's
                    // default handler.
                    System.Diagnostics.Process.Start(helpUrl);
                }
                else
                {
                    OfficeDialog.ShowMessage(Resources.errorHelpUrlNotFound,
                                             null,
                                             MessageBoxButton.OK,
                                             (Window)null,
                                             null,
                                             WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information,
                                             null,
                                             false,
                                             null
                    );
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);

                // Failures are logged and then shown to the user, with the log text placed into
                // the msgErrorThrown template.
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown, logMessage),
                                         null,
                                         MessageBoxButton.OK,
                                         (Window)null,
                                         null,
                                         WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information,
                                         null,
                                         false,
                                         null
                );
            }
        }

        /// <summary>
        /// Override Paste with mouse click, and replace with our Paste Special Method which also emulate formulas and other code.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="cancelDefault"></param>
        public void BtnPasteSpecial_OnClick(IRibbonControl control, out bool cancelDefault)
        {
            // False lets Office run its own paste. Only a shown paste special dialog sets this to
            // true.
            cancelDefault = false;

            try
            {
                // Hosts other than Word and Excel always keep the built-in paste.
                if (appType != Fnd.Base.ADDOMSOType.Word && appType != Fnd.Base.ADDOMSOType.Excel)
                {
                    cancelDefault = false;
                    return;
                }

                var cboardSource = System.Windows.Clipboard.GetText();
                // The custom dialog is used only for clipboard text that starts with the
                // copy-object marker. Empty clipboard text or any other text falls back to the
                // normal paste.
                if (string.IsNullOrEmpty(cboardSource) || !cboardSource.StartsWith("!IFS.COPYOBJECT"))
                {
                    cancelDefault = false;
                    return;
                }

                // The form is shown modally, owned by the host window. After it closes, the
                // built-in paste is cancelled whatever the user chose. An exception before that
                // point leaves cancelDefault false, so Office pastes normally.
                using (FrmPasteSpecial frm = new FrmPasteSpecial(_applicationObject))
                {
                    using (var win = new Win32Window(Globals.Instance.ApplicationApi.GetWindowHandle()))
                    {
                        frm.ShowDialog(win);
                        cancelDefault = true;
                    }
                }
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }

        }

        #endregion

        #region Set and get Version
        public void SetVersion()
        {
            try
            {
                // Get the assembly information.
                string oasVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                Globals.AGlobal.AddVersion(string.Format("Core version {0}", oasVersion));
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}' {ex.StackTrace}";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Determine if we are currently connected to the default database for current environment.
        /// </summary>
        /// <returns>True if current connection is the environment default database.</returns>
        private bool IsLogInToDefaultDatabase()
        {
            // Starts as true, so any failure, such as no connection or no environment whose Name
            // matches, returns true.
            bool res = true;
            try
            {
                // FirstOrDefault yields null when no environment name matches, and the following
                // property access then throws into the catch. ConfigDefault is compared
                // case-insensitively, so "True" and "true" both count.
                res = Globals.AGlobal._gConnection.Environments.FirstOrDefault(env => env.Name == Globals.AGlobal._gConnection.Environment).ConfigDefault.ToLower() == "true";
            }
            catch (Exception ex)
            {
                string logMessage = $"Exception (OfficeAutomationCore)'{ex.Message}'";
                Fnd.Base.WelralinDebug.Instance.WriteLine(logMessage, Fnd.Base.WELRALINTraceStatus.Error);
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Holds the watcher created in the constructor; it stays null if construction failed.
        /// </summary>
        private OfficeThemeWatcher _themeWatcher;

        /// <summary>
        /// Observes Office theme Registry value
        /// </summary>
        private class OfficeThemeWatcher
        {
            /// <summary>
            /// Starts the WMI subscription immediately. An exception from it goes to the catch in
            /// the Connect constructor.
            /// </summary>
            public OfficeThemeWatcher()
            {
                StartThemeWatcher();
            }

            private void StartThemeWatcher()
            {
                // Only the Office 16.0 Common key is watched, so theme values stored under other
                // version keys raise no event.
                string wowQuery = @"Software\Microsoft\Office\16.0\Common";
                string valueNameQuery = "UI Theme";

                // WMI registry events do not support HKEY_CURRENT_USER, so the query targets
                // HKEY_USERS under the current user's SID.
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                // WQL string literals need doubled backslashes: Replace doubles the separators in
                // the path, and the format adds a doubled one after the SID, giving KeyPath
                // '<SID>\\Software\\Microsoft\\Office\\16.0\\Common'.
                ManagementEventWatcher watcherFirstLaunch = new ManagementEventWatcher(new WqlEventQuery(string.Format("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_USERS' AND KeyPath='{0}\\\\{1}' AND ValueName='{2}'",
                    identity.User.Value,
                    wowQuery.Replace("\\", "\\\\"),
                    valueNameQuery)));
                // EventArrived is raised on a WMI delivery thread, not on the host's UI thread.
                watcherFirstLaunch.EventArrived += (sender, args) =>
                {
                    ThemeValueChanged();
                };
                // From here on, every write to the watched value raises EventArrived, even when
                // the new value equals the old one.
                watcherFirstLaunch.Start();

            }

            /// <summary>
            /// Global theme state is refreshed before the event is raised, so handlers such as
            /// OnThemeChanged read the new theme.
            /// </summary>
            private void ThemeValueChanged()
            {
                Globals.ThemeChanged();
                Events.Instance.InvokeOnThemeChanged();
            }
        }


    }
}
