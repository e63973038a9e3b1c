/*
 * Runs an Excel COM add-in that drives a ribbon, per-workbook attachment task panes and two cell
 * context-menu commands. Nearly every ribbon getter builds a key from the control id and reads it
 * through GetPowerToolsConfigParam on _applicationObject, so changing that config and calling
 * Invalidate changes the visible ribbon. Window activation, save and selection-change handlers
 * share the static TaskPanes list and AttTaskPane. Saving writes the pane's attachment list into a
 * workbook custom XML part and stores that part's id, so the next save replaces it. Startup wires
 * window-activation and logon events; each logon then shows or removes the context menus based on
 * the connection version.
 */
using WelralinFnd.Library;
using ZenviVio.ExcelTools;
using ZenviVio.GUI;
using ZenviVio.Utilities;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using WelralinDebug = Welralin.Fnd.Base.WelralinDebug;
using WELRALINLicenseState = Welralin.Fnd.Base.WELRALINLicenseState;
using WELRALINProducts = Welralin.Fnd.Base.WELRALINProducts;
using WELRALINRegistryAccess = Welralin.Fnd.Base.WELRALINRegistryAccess;
using WELRALINTraceStatus = Welralin.Fnd.Base.WELRALINTraceStatus;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using JaltaRix;
using ADDOIFSVersion = Welralin.Fnd.Base.ADDOIFSVersion;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers;
using Welralin.Fnd.Base;

namespace ZenviVio
{
    ///<summary>
    ///  The object for implementing an Add-in.
    ///</summary>
    [ProgId("ZenviVio.Connect")]
    [Guid("8B5AA012-EF61-4636-829C-D5CB842E8E0B")]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Host application wrapper; the ribbon and event code casts it to ExcelApi for config and
        /// custom XML part access, and GetCustomUI and OnStartupComplete do nothing useful while it
        /// is null.
        /// </summary>
        private IApplicationApi _applicationObject;
        private ADDOMSOType _appType;
        private int _appVersion;
        /// <summary>
        /// Set by Ribbon_OnLoad; Invalidate on it makes Office call every getter below again.
        /// </summary>
        private IRibbonUI _ribbon;
        /// <summary>
        /// Pending ribbon states keyed by the text before the first '_' of a config entry, such as
        /// "Button5"; Connect_SheetSelectionChange writes them into the RibbonConfig part and then
        /// clears the dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _ribbonStateCollection;
        /// <summary>
        /// With Office versions above 14 this holds one pane per open document, matched by
        /// DocumentId; older versions use only AttTaskPane.
        /// </summary>
        public static List<AttachmentsTaskPaneControl> TaskPanes = new List<AttachmentsTaskPaneControl>();
        private bool _licenseValid;
        /// <summary>
        /// Static view of the same IRibbonUI as _ribbon, so the static CtpVisibleStateChange can
        /// invalidate it.
        /// </summary>
        public static IRibbonUI Ribbon => _ribbonPt;
        private static IRibbonUI _ribbonPt;
        /// <summary>
        /// Pane for the document that was active when the last handler ran; handlers reassign it
        /// before use.
        /// </summary>
        public static AttachmentsTaskPaneControl AttTaskPane { get; set; }
        /// <summary>
        /// Passed as the second argument to the "WelralinOnLogon" workbook macro.
        /// </summary>
        private string PtVersion="3.2";
        /// <summary>
        /// powerToolsMenu and powerToolsMenuTable are checked together: both null lets
        /// AddPowerToolsMenu add menus, both set lets RemovePowerToolMenu remove them.
        /// </summary>
        private CommandBarPopup powerToolsMenu;
        private CommandBarPopup powerToolsMenuTable;
        private CommandBarButton pasteFromIFSMenuItemTable;
        private CommandBarButton copyToIFSMenuItemTable;
        private CommandBarButton copyToIFSMenuItem;
        private CommandBarButton pasteFromIFSMenuItem;

        public Connect()
        {
            // Turned on here so forms opened later by the add-in use visual styles.
            System.Windows.Forms.Application.EnableVisualStyles();
            _ribbonStateCollection = new Dictionary<string, string>();
        }

        public void ApplicationApi_OnWindowActivate(bool reloadData)
        {
            try
            {
                WelralinDebug.Instance.WriteLine("Updating task pane context");
                // The pane for the active document is reused if one exists; otherwise a new one is
                // created and returned.
                AttTaskPane = TaskPanes.FirstOrDefault(pane => pane.DocumentId == _applicationObject.DocumentId()) ??
                              AddCustomTaskPane();
                AttTaskPane.SetContextId(_applicationObject.DocumentId());
                
                if (AttTaskPane != null)
                {
                    // The contexts are copied first so removing items from ContextList does not
                    // break the enumeration below.
                    List<TaskPaneContext> contextForRemove = new List<TaskPaneContext>();
                    contextForRemove.AddRange(AttTaskPane.ContextList);
                    foreach (var taskPaneContext in contextForRemove)
                    {
                        bool contextIsActive = false;
                        // For each context, every open workbook's document id is compared, so the
                        // cost grows with contexts times workbooks.
                        foreach (Microsoft.Office.Interop.Excel.Workbook excelWorkbook in
                            ((Excel.Application) _applicationObject.Application()).Workbooks)
                        {
                            // A context stays only while some open workbook has a matching
                            // "Welralin_DocID" document property. Contexts of closed workbooks are
                            // dropped.
                            string docId = ((ExcelApi)_applicationObject).ReadDocProperty(excelWorkbook, "Welralin_DocID");
                            if (taskPaneContext.DocumentId == docId)
                            {
                                contextIsActive = true;
                                break;
                            }
                        }

                        if (!contextIsActive)
                        {
                            AttTaskPane.ContextList.Remove(taskPaneContext);
                        }
                    }

                }
                // This repeats the pane lookup, drops at most one pane of a closed document and
                // invalidates the ribbon.
                RefreshCustomTaskPane();
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in ApplicationApi_OnWindowActivate: " + ex.Message);
                // The message is logged and rethrown as a WelralinException that carries only the
                // message text.
                throw new WelralinException(ex.Message);
            }
        }

        /// <summary>
        /// Makes AttTaskPane point at the active document's pane, trims stale panes and refreshes
        /// the ribbon so toggle state and labels follow the new document.
        /// </summary>
        private void RefreshCustomTaskPane()
        {
            try
            {
                string docId = _applicationObject.DocumentId();

                // Above version 14 each document window gets its own pane; at 14 or below one pane
                // is shared and only its context id changes.
                if (_applicationObject.OfficeVersion() > 14)
                {
                    // for new applications we need to keep custom task pane for each document.
                    AttTaskPane = TaskPanes.FirstOrDefault(pane => pane.DocumentId == docId) ?? AddCustomTaskPane();
                    AttTaskPane.SetContextId(docId);

                    // if control (custom task pane) belongs to a closed document or disposed - delete it
                    if (TaskPanes.Count > _applicationObject.DocumentsCount())
                    {
                        var openedDocs = _applicationObject.DocumentsIdList();
                        foreach (AttachmentsTaskPaneControl pane in TaskPanes)
                        {
                            if (!openedDocs.Contains(pane.DocumentId))
                            {
                                var aPane = pane.AttachmentsTaskPane;
                                if (aPane != null)
                                {
                                    // Delete removes the pane from Office and
                                    // FinalReleaseComObject drops the runtime callable wrapper, so
                                    // the COM object is not held after removal.
                                    aPane.Delete();
                                    Marshal.FinalReleaseComObject(aPane);
                                }

                                // The loop breaks right after Remove because changing TaskPanes
                                // while enumerating it would throw; at most one pane is removed
                                // per call.
                                TaskPanes.Remove(pane);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (AttTaskPane == null)
                    {
                        // for old version we need just one task pane        
                        AttTaskPane = AddCustomTaskPane();
                    }
                    AttTaskPane.SetContextId(docId);
                }

                // Invalidation is skipped until Ribbon_OnLoad has run.
                if (Ribbon != null)
                {
                    Ribbon.Invalidate();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in RefreshCustomTaskPane: " + ex.Message, WELRALINTraceStatus.Error);
                throw new WelralinException(ex.Message);
            }

        }

        /// <summary>
        /// Invalidates the whole ribbon so ToggleButton_GetPressed reflects the pane's new
        /// visibility; it needs Ribbon to be set already.
        /// </summary>
        private static void CtpVisibleStateChange(CustomTaskPane customTaskPaneInst)
        {
            Ribbon.Invalidate();
        }

        /// <summary>
        /// Serialises the active pane's attachments into a custom XML part of the saving workbook
        /// and replaces the part written by the previous save.
        /// </summary>
        private void Connect_WorkbookBeforeSave(Workbook wb, bool SaveAsUI, ref bool Cancel)
        {
            try
            {
                // WelralinSwitchCulture is scoped around the Office calls for this save.
                using (new WelralinSwitchCulture())
                {
                    WelralinDebug.Instance.WriteLine("Updating task pane context before save");
                    AttTaskPane = TaskPanes.FirstOrDefault(pane => pane.DocumentId == _applicationObject.DocumentId()) ??
                                  AddCustomTaskPane();
                    AttTaskPane.SetContextId(_applicationObject.DocumentId());

                    StringBuilder atts = new StringBuilder();
                    atts.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
                    atts.Append("<Attachments>");
                    // Each value goes through SecurityElement.Escape, so characters such as & and
                    // < in file names keep the XML well formed; FileObject must be an OLEObject or
                    // the cast throws.
                    foreach (FileAttachment att in AttTaskPane.Context.AttachedFiles)
                    {
                        atts.Append("<File>");
                        atts.AppendFormat("<FullName>{0}</FullName>", SecurityElement.Escape(att.FileName));
                        atts.AppendFormat("<ShortName>{0}</ShortName>", SecurityElement.Escape(Path.GetFileName(att.FileName)));
                        atts.AppendFormat("<OleName>{0}</OleName>", SecurityElement.Escape(((OLEObject)att.FileObject).Name));
                        atts.AppendFormat("<ImageKey>{0}</ImageKey>", SecurityElement.Escape(Path.GetExtension(att.FileName)));
                        // Size is written unescaped with its default string form.
                        atts.AppendFormat("<FileSize>{0}</FileSize>", att.Size);
                        atts.Append("</File>");
                    }
                    atts.Append("</Attachments>");

                    CustomXMLPart attPart;

                    // The id of the part from the last save is stored under
                    // "PowerToolsAttachments"; deleting that part first keeps one attachments part
                    // per workbook instead of one per save.
                    string partID = ((ExcelApi)JaltaRix.Globals.Instance.ApplicationApi).GetCustomXmlPartProperty("PowerToolsAttachments");
                    if (!String.IsNullOrEmpty(partID))
                    {
                        attPart = wb.CustomXMLParts.Cast<CustomXMLPart>().SingleOrDefault(p => p.Id == partID);
                        if (attPart != null)
                            attPart.Delete();
                    }

                    // The new part's id is recorded so the next save can find and delete it.
                    attPart = wb.CustomXMLParts.Add(atts.ToString());
                    ((ExcelApi)JaltaRix.Globals.Instance.ApplicationApi).SetCustomXmlPartProperty("PowerToolsAttachments", attPart.Id);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("Throws an exception in AttachmentsTaskPaneWorkbookBeforeSave: " + ex.Message);
                throw new WelralinException(ex.Message);
            }
        }

        private void _applicationObject_OnDocumentClose(string id)
        {
            // When the last document closes, the ribbon is invalidated so getters re-run with no
            // document; errors from Invalidate are ignored.
            if (_ribbon != null && _applicationObject.DocumentsCount() < 1)
            {
                try
                {
                    _ribbon.Invalidate();
                }
                catch { }
            }
        }

        private void Connect_WorkbookOpen(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            try
            {
                // Workbooks whose VBA project references "ZenviVio" get that reference removed and
                // re-added from the same path. Failures, for example when access to the VBA
                // project is not allowed, are only logged, and opening continues.
                if (wb.HasVBProject)
                {
                    var vbProj = wb.VBProject;
                    var reference = vbProj.References.Cast<Microsoft.Vbe.Interop.Reference>().SingleOrDefault(r => r.Name == "ZenviVio");
                    if (reference != null)
                    {
                        // The path is read before Remove because the Reference object cannot be
                        // used to find it afterwards.
                        string refFilePath = reference.FullPath;
                        vbProj.References.Remove(reference);
                        vbProj.References.AddFromFile(refFilePath);
                    }
                    
                }
            }
            catch (Exception exc)
            {
                WelralinDebug.Instance.WriteLine("Impossible to re-add reference to ZenviVio. Reason: " + exc.Message);
            }
        }

        /// <summary>
        /// Applies pending ribbon states on the next selection change by rewriting the
        /// "PowerToolsRibbonConfig" XML part and the in-memory PowerToolsConfig of the current
        /// document.
        /// </summary>
        private void Connect_SheetSelectionChange(object Sh, Excel.Range Target)
        {
            // With no pending states nothing is read, so ordinary selection changes cost only this
            // check.
            if (_ribbonStateCollection.Count > 0)
            {
                try
                {
                    ExcelApi excelUtil = (ExcelApi)JaltaRix.Globals.Instance.ApplicationApi;

                    string partID = excelUtil.GetCustomXmlPartProperty("PowerToolsRibbonConfig");
                    CustomXMLPart configDocPart = !String.IsNullOrEmpty(partID)
                        ? ((Workbook)_applicationObject.CurrentDocument()).CustomXMLParts.SelectByID(partID)
                        : null;

                    if (configDocPart != null)
                    {
                        XmlDocument configDocument = new XmlDocument();
                        configDocument.LoadXml(configDocPart.XML);
                        foreach (XmlNode configNode in configDocument.GetElementsByTagName("RibbonConfig"))
                        {
                            foreach (XmlNode param in configNode)
                            {
                                // A node such as "Button5_Enabled=false" gives ctrlId "Button5".
                                // With a stored "true", the text becomes "Button5_Enabled=true",
                                // and PowerToolsConfig["Button5_Enabled"] is set to "true".
                                if (param.InnerText.Contains("_Enabled"))
                                {
                                    if (param.InnerText.StartsWith("Toggle") || param.InnerText.StartsWith("Button"))
                                    {
                                        string ctrlId = param.InnerText.Remove(param.InnerText.IndexOf('_'));
                                        if (_ribbonStateCollection.ContainsKey(ctrlId))
                                        {
                                            // Replace changes every "false" in the node text, not
                                            // only the value after '='; entries already "true"
                                            // stay unchanged.
                                            param.InnerText = param.InnerText.Replace("false", _ribbonStateCollection[ctrlId]);
                                            string parName = param.InnerText.Remove(param.InnerText.IndexOf('='));
                                            ((ExcelApi)_applicationObject).CurrentDocumentInfo().PowerToolsConfig[parName] =
                                                _ribbonStateCollection[ctrlId];
                                        }
                                    }
                                }
                            }
                        }

                        // Custom XML parts are rewritten by deleting and adding, so the new part's
                        // id must be stored again for later lookups.
                        configDocPart.Delete();
                        configDocPart = ((Workbook)_applicationObject.CurrentDocument()).CustomXMLParts.Add(configDocument.OuterXml);
                        excelUtil.SetCustomXmlPartProperty("PowerToolsRibbonConfig", configDocPart.Id);

                        // Invalidation makes Button_GetEnabled read the updated values.
                        _ribbon.Invalidate();
                    }
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine(ex.Message);
                }
                // The pending states are cleared even after an error, so each one is applied at
                // most once.
                _ribbonStateCollection.Clear();
            }
        }

        /// <summary>
        /// Treats a disabled "FileNewDefault" command as Excel being in cell edit mode, where
        /// ribbon actions cannot run; any failure counts as not editing.
        /// </summary>
        private static bool IsInEditMode()
        {
            using (new WelralinSwitchCulture())
            {
                CommandBars oCommandBars = null;
                try
                {
                    oCommandBars = ((Excel.Application)Globals.Instance.ApplicationApi.Application()).CommandBars;
                    bool retVal = !oCommandBars.GetEnabledMso("FileNewDefault");
                    // The CommandBars reference is released on both the success and the error
                    // path.
                    Marshal.ReleaseComObject(oCommandBars);
                    return retVal;
                }
                catch
                {
                    if (oCommandBars != null)
                        Marshal.ReleaseComObject(oCommandBars);
                    return false;
                }
            }
        }

        public void OnAddInsUpdate(ref Array custom)
        {
         
        }

        public void OnStartupComplete(ref Array custom)
        {
            // Nothing is wired when there is no application wrapper, so the ribbon stays empty via
            // GetCustomUI.
            if (_applicationObject == null)
                return;
            _applicationObject.OnWindowActivate += OnWindowActivate;

            JaltaRix.Events.Instance.OnLogon += OnLogon;

            // Validation passes an empty string; a valid license in the Demo or Trial state still
            // leaves _licenseValid false.
            _licenseValid = Globals.AGlobal.License.ValidateLicense(string.Empty);
            if (_licenseValid)
            {
                JaltaRix.Globals.AGlobal.License.ActiveProduct = global::Welralin.Fnd.Base.WELRALINProducts.ZenviVio;
                WELRALINLicenseState state = JaltaRix.Globals.AGlobal.License.CheckLicenseState();
                if (state == WELRALINLicenseState.Demo || state == WELRALINLicenseState.Trial)
                {
                    _licenseValid = false;
                }
            }


        }

        /// <summary>
        /// Refreshes the ribbon after a successful logon, runs the optional workbook macro and then
        /// updates the context menus.
        /// </summary>
        private void OnLogon(bool success)
        {
            if (success && _ribbon != null)
            {
                try
                {
                    _ribbon.Invalidate();

                    // The workbook macro "WelralinOnLogon" runs only if it exists. It receives the
                    // database SID, PtVersion and the ERP version. Errors here are logged as notes
                    // and do not stop the menu setup below.
                    if (ZenviVio.Bindings.BindingObject.ExcelHelper.MacroExist("WelralinOnLogon"))
                        _applicationObject.RunMacro("WelralinOnLogon", false, Globals.AGlobal.Connection.DatabaseSID, PtVersion, Globals.AGlobal.Connection.IFSVersion.ToString());
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine("OnLogon: " + ex.Message, WELRALINTraceStatus.Note);
                }
            }
            // This runs for failed logons too, so menus are removed when the connection does not
            // match AddPowerToolsMenu's version rule.
            AddPowerToolsMenu();

        }

        public void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// An empty string gives Office no custom ribbon when no application wrapper exists.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            if (_applicationObject != null)
                return Properties.Resources.Ribbon;
            else
                return string.Empty;
        }

        private void OnWindowActivate(bool reloadData)
        {
            if (_ribbon != null)
            {
                _ribbon.Invalidate();
            }
        }

        /// <summary>
        /// Office calls this once with the loaded ribbon; both fields must be set before any
        /// Invalidate can run.
        /// </summary>
        public void Ribbon_OnLoad(IRibbonUI ribbonUi)
        {
            _ribbon = ribbonUi;
            _ribbonPt = _ribbon;
        }

        /// <summary>
        /// Visibility is a case-insensitive match with "true"; a missing value or any exception
        /// hides the tab.
        /// </summary>
        public bool Tab_GetVisible(IRibbonControl control)
        {
            try
            {
                return string.Compare(((ExcelApi)_applicationObject).GetPowerToolsConfigParam("Tab_Visible"), "true", true) == 0;
            }
            catch
            {
                return false;
            }
        }

        public string Tab_GetLabel(IRibbonControl control)
        {
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam("Tab_Label");
        }

        public bool Group_GetVisible(IRibbonControl control)
        {
            // The first three characters of the id are dropped, so an id such as "grp2" reads
            // "Group2_Visible"; ids shorter than three characters make Substring throw.
            string paramName = String.Format("Group{0}_Visible", control.Id.Substring(3));
            return string.Compare(((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName), "true", true) == 0;
        }

        public string Group_GetLabel(IRibbonControl control)
        {
            string paramName = String.Format("Group{0}_Label", control.Id.Substring(3));
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
        }

        /// <summary>
        /// Ids starting with "btn" map to "Button" keys and ids starting with "toggle_btn" map to
        /// "ToggleButton" keys. For example, "btn7" reads "Button7_Visible" and "toggle_btn3" reads
        /// "ToggleButton3_Visible"; any other id is used whole with no prefix.
        /// </summary>
        public bool Button_GetVisible(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }
            // "btnCheckInNewMailItem" is always visible, whatever the config says.
            if (control.Id == "btnCheckInNewMailItem")
                return true;

            string paramName = String.Format(paramPrefix + "{0}_Visible", control.Id.Substring(startIdx));
            return string.Compare(((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName), "true", true) == 0;
        }

        public bool Button_GetEnabled(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            // Enabled state uses the same id-to-key mapping; anything other than "true" in any
            // case disables the control.
            string paramName = String.Format(paramPrefix + "{0}_Enabled", control.Id.Substring(startIdx));
            return string.Compare(((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName), "true", true) == 0;
        }

        public string Button_GetLabel(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }
            // This control's label is fixed and does not come from config.
            if (control.Id == "btnCheckInNewMailItem")
                return "Power Tools";

            string paramName = String.Format(paramPrefix+"{0}_Label", control.Id.Substring(startIdx));
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
        }

        public string Button_GetImage(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            // The config value is returned unchanged as the image name.
            string paramName = String.Format(paramPrefix + "{0}_Image", control.Id.Substring(startIdx));
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
        }

        public RibbonControlSize Button_GetSize(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            string paramName = String.Format(paramPrefix + "{0}_Size", control.Id.Substring(startIdx));
            // Only "normal" in any case gives regular size; empty, missing or other values give
            // large.
            return string.Compare(((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName), "normal", true) == 0
                        ? RibbonControlSize.RibbonControlSizeRegular
                        : RibbonControlSize.RibbonControlSizeLarge;
        }

        public bool ToggleButton_GetPressed(IRibbonControl control)
        {
            // The pressed state mirrors the active pane's visibility; AttachmentsTaskPane must be
            // non-null once AttTaskPane exists.
            return AttTaskPane != null && AttTaskPane.AttachmentsTaskPane.Visible;
        }

        public void ToggleButton_Action(IRibbonControl control, bool pressed)
        {
            // While a cell is being edited, ESC is sent to leave edit mode and the action is
            // retried on a new STA thread after 100 ms. The retry repeats this check, and its
            // errors are only logged because no caller can catch them.
            if(IsInEditMode())
            {
                SendKeys.Send("{ESC}");
                Thread retry = new Thread(()=>{
                    Thread.Sleep(100);
                    try
                    {
                        ToggleButton_Action(control, pressed);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                    }
                });
                retry.SetApartmentState(ApartmentState.STA);
                retry.Start();
                return;
            }

            // The pressed argument is not used for routing; the same config action runs on press
            // and release.
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            string paramName = String.Format(paramPrefix + "{0}_Action", control.Id.Substring(startIdx));
            string paramValue = ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
            // If the value neither starts with "ZenviVio" nor splits into exactly three
            // dot-separated parts, it is treated as a macro name. Otherwise it is resolved by
            // reflection inside this assembly. An empty value runs nothing.
            if(!paramValue.ToLower().StartsWith("ZenviVio".ToLower()) && paramValue.Split('.').Count() != 3)
            {
                if (!string.IsNullOrEmpty(paramValue))
                    _applicationObject.RunMacro(paramValue);
            }
            else
            {
                // This drops every "ZenviVio" segment, case-insensitively. For example,
                // "ZenviVio.Tools.Run()" becomes ["Tools", "Run()"]. info[0] is then the class
                // name and info[1] is the method name, with "()" removed before matching.
                List<string> info = paramValue.Split('.').Where(i => i.ToLower() != "ZenviVio".ToLower()).ToList();
                Assembly assembly = Assembly.GetAssembly(GetType());
                try
                {
                    // Only classes in the "ZenviVio.dll" module of this assembly are searched, by
                    // simple name and ignoring case. Two classes whose names differ only in case
                    // make SingleOrDefault throw, and the error is logged.
                    Type classType = assembly.GetModule("ZenviVio.dll").GetTypes().
                        SingleOrDefault(t => t.IsClass && t.Name.ToLower() == info[0].ToLower());
                    if (classType != null)
                    {
                        // GetMethods returns public methods only; overloads sharing the name make
                        // SingleOrDefault throw. Invoke passes no arguments, so the method must
                        // take none. If fewer than two names remain, indexing info throws here and
                        // the error is logged.
                        MethodInfo mi = classType.GetMethods().SingleOrDefault(
                            m => m.Name.ToLower() == info[1].Replace("()", string.Empty).ToLower());
                        if (mi != null)
                        {
                            // A fresh instance is created per click, so the class needs a public
                            // parameterless constructor and keeps no state between clicks.
                            object obj = Activator.CreateInstance(classType);
                            mi.Invoke(obj, null);
                        }
                        else
                            JaltaRix.OfficeDialog.ShowMessage("Method wasn't found. Please, check the method's name." );
                    }else
                        JaltaRix.OfficeDialog.ShowMessage("Class wasn't found. Please, check the class' name");
                }
                catch(Exception e)
                {
                    WelralinDebug.Instance.WriteLine(e.Message,WELRALINTraceStatus.Error);
                }
            }
            
        }

        /// <summary>
        /// Runs the configured action of a button with the same edit-mode retry and routing as
        /// ToggleButton_Action, plus an error display setting read per button.
        /// </summary>
        public void Button_Action(IRibbonControl control)
        {
            if (IsInEditMode())
            {
                SendKeys.Send("{ESC}");
                Thread retry = new Thread(() =>{
                    Thread.Sleep(100);
                    try
                    {
                        Button_Action(control);
                    }
                    catch (Exception ex)
                    {
                        WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                    }
                });
                retry.SetApartmentState(ApartmentState.STA);
                retry.Start();
                return;
            }

            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            string paramName = String.Format(paramPrefix + "{0}_Action", control.Id.Substring(startIdx));
            string paramValue = ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);

            // The key is built with the spelling "SupressError", which config entries must match
            // exactly.
            string suppressErrorName = String.Format(paramPrefix + "{0}_SupressError", control.Id.Substring(startIdx));
            string suppressErrorValue = ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(suppressErrorName);

            // This is the same routing rule as in ToggleButton_Action: the value runs as a macro
            // unless it names a ZenviVio class and method.
            if (!paramValue.ToLower().StartsWith("ZenviVio".ToLower()) && paramValue.Split('.').Count() != 3)
            {
                if (!string.IsNullOrEmpty(paramValue))
                {
                    // An empty value or exactly "true" calls RunMacro with silent: false; any
                    // other value uses RunMacro's default for silent.
                    if(string.IsNullOrEmpty(suppressErrorValue) || suppressErrorValue == "true")
                        _applicationObject.RunMacro(paramValue, silent: false);
                    else
                        _applicationObject.RunMacro(paramValue);
                }
            }
            else
            {
                // This strips every "ZenviVio" segment, leaving the class name and then the method
                // name with any "()" removed.
                List<string> info = paramValue.Split('.').Where(i => i.ToLower() != "ZenviVio".ToLower()).ToList();
                Assembly assembly = Assembly.GetAssembly(GetType());
                try
                {
                    Type classType = assembly.GetModule("ZenviVio.dll").GetTypes().
                        SingleOrDefault(t => t.IsClass && t.Name.ToLower() == info[0].ToLower());
                    if (classType != null)
                    {
                        MethodInfo mi = classType.GetMethods().SingleOrDefault(
                            m => m.Name.ToLower() == info[1].Replace("()", string.Empty).ToLower());
                        if (mi != null)
                        {
                            object obj = Activator.CreateInstance(classType);
                            mi.Invoke(obj, null);
                        }
                        else
                            JaltaRix.OfficeDialog.ShowMessage("Method wasn't found. Please, check the method's name.");
                    }
                    else
                        JaltaRix.OfficeDialog.ShowMessage("Class wasn't found. Please, check the class' name");
                }
                catch (Exception e)
                {
                    // For reflection failures, a dialog appears only when the setting is exactly
                    // "false"; the error is logged in every case.
                    if(suppressErrorValue == "false")
                        JaltaRix.OfficeDialog.ShowMessage(e.Message);
                    WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                }
            }
        }

        public string Button_GetSupertip(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            // Supertip and screentip keys use the same id mapping; the config text is returned
            // unchanged.
            string paramName = String.Format(paramPrefix + "{0}_Supertip", control.Id.Substring(startIdx));
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
        }

        public string Button_GetScreentip(IRibbonControl control)
        {
            int startIdx = 0;
            string paramPrefix = string.Empty;
            if (control.Id.StartsWith("btn"))
            {
                startIdx = 3;
                paramPrefix = "Button";
            }
            else if (control.Id.StartsWith("toggle_btn"))
            {
                startIdx = "toggle_btn".Length;
                paramPrefix = "ToggleButton";
            }

            string paramName = String.Format(paramPrefix + "{0}_Screentip", control.Id.Substring(startIdx));
            return ((ExcelApi)_applicationObject).GetPowerToolsConfigParam(paramName);
        }

        public void CTPFactoryAvailable(ICTPFactory ctpFactoryInst)
        {
            // The factory is stored on the AttachmentsTaskPane type, so one factory serves all
            // panes of this add-in.
            AttachmentsTaskPane.CtpFactory = ctpFactoryInst;
        }


        /// <summary>
        /// Copies the active cell's table selection to the clipboard as a string built for the
        /// table's package, provided the user has the migration config item.
        /// </summary>
        private void CopyToIfsMenuItemOnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            // Both clipboard commands require the "WELRALIN_PT_SIMPLE_MIGRATION" config item.
            // Without it, the user sees the NoAccess message.
            if (!Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_PT_SIMPLE_MIGRATION"))
            {
                JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.NoAccess, MessageIcon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information);
                return;
            }

            var selection = ((Excel.Range) ((Workbook)_applicationObject.CurrentDocument()).Application.ActiveCell);

            if (selection.ListObject != null)
            {
                string tableName = selection.ListObject.Name;
                // Only tables whose name contains "!_ID_!" qualify. For example, "Orders!_ID_!42"
                // gives "Orders", and the package name is read from property "IFS_Orders". With no
                // marker or no package, the click does nothing and shows no message.
                int idIndex = tableName.IndexOf("!_ID_!");
                if (idIndex < 0)
                    return;
                string shortTableName = tableName.Substring(0, idIndex);
                string pkgName = ((ExcelApi)_applicationObject).GetCustomXmlPartProperty("IFS_" + shortTableName);

                if (!string.IsNullOrEmpty(pkgName))
                {
                    string stringForIFS = IFSUtilities.GenerateStringForIFS(selection, pkgName);
                    PasteStringToClipBoard(stringForIFS);
                }
            }
        }

        /// <summary>
        /// Turns clipboard text into records and builds a table from them; every failure ends in a
        /// message box instead of reaching Office.
        /// </summary>
        private void PasteFromIfsMenuItemOnClick(CommandBarButton ctrl, ref bool cancelDefault)
        {
            try
            {
                if (!Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_PT_SIMPLE_MIGRATION"))
                {
                    JaltaRix.OfficeDialog.ShowMessage(Properties.Resources.NoAccess, MessageIcon: WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Information);
                    return;
                }

                string ifsString = Clipboard.GetText();
                // Text without "!IFS.COPYOBJECT", or text that parses to zero records, shows the
                // same invalid-data message.
                if (!ifsString.Contains("!IFS.COPYOBJECT"))
                {
                    MessageBox.Show(Properties.Resources.msgInvalidData);
                    return;
                }

                IList<IFSRecord> records = IFSUtilities.ParseIFSString(ifsString);

                if (records.Count == 0)
                {
                    MessageBox.Show(Properties.Resources.msgInvalidData);
                    return;
                }

                IFSUtilities.CreateAndFillTableForExcel(_applicationObject, records);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the clipboard contents with a DataObject holding the generated string; the
        /// earlier clipboard contents are cleared first.
        /// </summary>
        private void PasteStringToClipBoard(string stringForIFS)
        {
            Clipboard.Clear();
            DataObject stringToCopy = new DataObject();
            stringToCopy.SetData(stringForIFS);
            Clipboard.SetDataObject(stringToCopy);
        }

        private void AddPowerToolsMenu()
        {
            // Menus appear only when the connection and URL group agree: IFSC with "IFS_C", or any
            // other version with "IFS_EE"; any mismatch removes them.
            if ((Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFSC && Globals.ReadUrlGroup() == "IFS_C") ||
                (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFSC && Globals.ReadUrlGroup() == "IFS_EE"))
            {
                LanguageService.SetLanguageFromRegistry();

                // Menus are added only when neither field is set, so repeated logons do not add
                // duplicate popups.
                if (powerToolsMenu == null && powerToolsMenuTable == null)
                {
                    AddItemToContextMenu();
                }
            }
            else
            {
                RemovePowerToolMenu();
            }
        }

        private void RemovePowerToolMenu()
        {
            // Removal runs only when both menu fields are set; the controls are found by tag,
            // searching nested controls, on the "Cell" and "List Range Popup" bars.
            if (powerToolsMenu != null && powerToolsMenuTable != null)
            {
                Excel.Application excelApp = _applicationObject.Application() as Excel.Application;

                CommandBarControl powerToolsMenuCtr = excelApp.CommandBars["Cell"].FindControl(Microsoft.Office.Core.MsoControlType.msoControlPopup, Type.Missing, "PowerTools", Type.Missing, true);
                if (powerToolsMenuCtr != null)
                {
                    powerToolsMenuCtr.Delete(Type.Missing);
                }

                powerToolsMenuCtr = excelApp.CommandBars["List Range Popup"].FindControl(Microsoft.Office.Core.MsoControlType.msoControlPopup, Type.Missing, "PowerToolsTable", Type.Missing, true);
                if (powerToolsMenuCtr != null)
                {
                    powerToolsMenuCtr.Delete(Type.Missing);
                }

                // Clearing both fields lets a later matching logon add the menus again.
                powerToolsMenu = null;
                powerToolsMenuTable = null;
              
            }
        }


    }
}
