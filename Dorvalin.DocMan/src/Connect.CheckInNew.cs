/*
 * Ribbon command handlers for checking documents in from an Office host.
 * ShowCheckInNewRevisionPane logs on and puts the task pane into CheckInNewRevision mode.
 * CheckInNewRevision runs its work on the UI synchronization context and either reports quick
 * delivery as unavailable or resets the check-in state and opens a blank copy of the current
 * document. CheckInNew sends Outlook to a modal window built from the selected mails; for other
 * hosts it logs on, checks the connection, and then either shows a generated dynamic dialog or
 * toggles the task pane in CheckInNew mode. The handlers share TaskPaneControl, which may have to
 * be created through RefreshCustomTaskPane before use, and _ribbon, which is invalidated after
 * pane or connection changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Extensibility;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ObdeTra.Controls;
using WelralinFndWPF.Controls;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers.Functional;
using Dorvalin.DocMan.GUI;
using Dorvalin.DocMan.Properties;
using Telbera.DynamicDialog.Models;
using Microsoft.CSharp.RuntimeBinder;
using Dorvalin.DocMan.GUI.CustomPropertyList.ViewModels;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ObdeTra;
using WelveVia.Library;
using WelveVia.UI;
using WelveVia.UI.Abstractions;
using Image = System.Drawing.Image;
using System.Xml.Linq;
using Telbera.DynamicDialog.UI.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Welralin.Fnd.Library;
using Window = System.Windows.Window;

namespace Dorvalin.DocMan
{
    public partial class Connect : IDTExtensibility2, Office.IRibbonExtensibility, Office.ICustomTaskPaneConsumer
    {
        /// <summary>
        /// Shows the task pane in CheckInNewRevision mode after a successful logon. If the pane
        /// does not exist yet it is built with RefreshCustomTaskPane(false); the second null check
        /// is still needed because the pane can remain null after that refresh.
        /// </summary>
        private async Task ShowCheckInNewRevisionPane()
        {
            // A new DataAccess is created for each call, and a failed LogOn ends the command here
            // with no change to the pane.
            if (!new DataAccess().LogOn())
            {
                return;
            }

            // The cursor switcher is disposed when the block exits, whether it ends normally or an
            // exception comes out of the awaited refresh.
            using (new WelralinSwitchGlobalCursor(false))
            {
                if (TaskPaneControl == null)
                {
                    await RefreshCustomTaskPane(false);
                }

                if (TaskPaneControl != null)
                {
                    // A pane that is already visible only changes mode, and the ribbon is
                    // invalidated so its controls are redrawn against the new mode.
                    if (TaskPaneControl.Visible)
                    {
                        TaskPaneControl.Mode = TaskPaneMode.CheckInNewRevision;
                        _ribbon.Invalidate();
                    }
                    else
                    {
                        // A hidden pane is shown and given its mode in a single SetVisible call;
                        // this path does not invalidate the ribbon itself.
                        TaskPaneControl.SetVisible(true, TaskPaneMode.CheckInNewRevision);
                    }
                }
            }
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local"), SuppressMessage("ReSharper", "UnusedMember.Local")]
        private async void CheckInNewRevision(bool createViewCopy)
        {
            // QuitEnterMode runs before any other work, the same way CheckInNew begins.
            QuitEnterMode();

            try
            {
                // TaskScheduler.FromCurrentSynchronizationContext queues the delegate on the
                // caller's synchronization context, so the registry, ribbon and document calls
                // inside run on the UI thread and not on the thread pool. Awaiting the task
                // rethrows any exception from the delegate into the catch below.
                // FromCurrentSynchronizationContext itself throws if the caller has no context,
                // and that exception is caught there too.
                await Task.Factory.StartNew(() =>
                {

                    // The current user's Application/DefaultQuickDelivery value is read with an
                    // empty default, so a missing value does not equal "true" and takes the else
                    // branch. ToLower makes the match case-insensitive, so "True" or "TRUE" also
                    // selects quick delivery.
                    if (RegistryAPI.WelralinReadCurrentUser("Application", "DefaultQuickDelivery", string.Empty, true)
                        .ToLower().Equals("true"))
                    {
                        //get the version of the doc management host that is running
                        var dbVersionInfo = Globals.AGlobal.DbApi.CheckVersion(0, ref DocManRegistry.DocManHostVersionToCompareTo);
                        // With the flag on, the host version check runs first and then a message
                        // reports quick delivery as unavailable. No document is opened on this
                        // path.
                        OfficeDialog.ShowMessage("Quick delivery is not currently available.");
                    }
                    else
                    {
                        // If the pressed ribbon item's text contains "_quick", the user is told to
                        // switch quick delivery on. The code then carries on with the normal path
                        // below regardless of that message.
                        if (_ribbon.GetPressedItemControlText().Contains("_quick"))
                            OfficeDialog.ShowMessage(
                                "Quick delivery is currently turned off, please switch quick delivery on and repeat.");
                        //To ensure that the correct manner is used to deliver the document
                        _ribbon.SetPressedItemControlText("btnCheckInNewRevision");
                        //Remove any Quick Delivery properties that might have been assigned
                        Globals.AGlobal.DocProperties.ClearCheckInMode();
                        // The configuration is read again only after the pressed item has been
                        // reset to btnCheckInNewRevision and the check-in mode properties have
                        // been cleared, and it is read before the blank copy is opened.
                        Globals.AGlobal.WelralinConfiguration.ReadConfigSettings();
                        // When the application object is not an OutlookApi, the null-conditional
                        // gives null and OpenBlankCopyOfCurrent receives null for the mail item.
                        OfficeDocumentHelper.OpenBlankCopyOfCurrent((_applicationObject as OutlookApi)?.GetMailItem());
                    }
                }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                // The text holds the original file name from the application API, the exception
                // message and the stack trace. It is logged at Verbose, passed through
                // TrapSpecificErrorMessage, and then formatted into msgErrorThrown for the user.
                var errorMessage =
                    $"Error checking in existing document: \nPath and filename: '{Globals.Instance.ApplicationApi.OriginalFileName}', \nException (DocMan)'{ex.Message}' \nStac trace: {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Verbose);
                OfficeDialog.ShowMessage(string.Format(Resources.msgErrorThrown,
                    TrapSpecificErrorMessage(errorMessage)));
            }
            finally
            {
                await Task.Run(() => { });
            }
        }

        /// <summary>
        ///     Called from ribbon button to invoke the CheckInNew operation
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        public async Task CheckInNew(Office.IRibbonControl control, bool pressed)
        {
            // In Outlook the check-in goes through ObdeTra.MainWindow, with one DocumentViewModel
            // per mail item. The method returns before the logon, the connection check and any
            // task pane handling.
            if (_appType == ADDOMSOType.OLApp)
            {
                var mailitems = new List<DocumentViewModel>();
                // When the ribbon context is not an Outlook.Selection, the current document is
                // cast to MailItem and becomes the only entry. If that cast fails, SetMailItem
                // receives null.
                if (!(control.Context is Outlook.Selection controlContexts))
                {
                    var currentViewModel = new DocumentViewModel();
                    currentViewModel.SetMailItem(_applicationObject.CurrentDocument() as Outlook.MailItem);
                    mailitems.Add(currentViewModel);
                }
                else
                {
                    // Each selected MailItem becomes its own view model, in selection order. A
                    // selection that holds no mail items leaves the list empty, and the window is
                    // still shown.
                    foreach (var item in controlContexts)
                    {
                        // Selected items that are not a MailItem are skipped.
                        if (!(item is Outlook.MailItem selectedMail))
                            continue;
                        DocumentViewModel viewModel = new DocumentViewModel();
                        viewModel.SetMailItem(selectedMail);
                        mailitems.Add(viewModel);
                    }
                }
                
                var window = new ObdeTra.MainWindow(mailitems, ADDOMSOType.OLApp);
                // ShowDialog blocks until the window closes, so the return that follows runs only
                // after the user has finished with the window.
                window.ShowDialog();
                return;
            }

            QuitEnterMode();

            // Pane visibility is taken before logon, so later code knows whether the pane was
            // already open when the command started.
            _isTaskPaneControlVisible = TaskPaneControl != null && TaskPaneControl.Visible;

            var obdeTra = false;
            var da = new DataAccess();
            var checkMode = true;

            var isLogOn = false;
            // The logon is wrapped in an action so that it runs through Dispatcher.Invoke when a
            // Dispatcher exists; Invoke is synchronous, so isLogOn has been set when it returns.
            // Without a Dispatcher the action runs on the calling thread.
            var actionLogon = new Action(() => isLogOn = da.LogOn());

            if (Dispatcher != null)
            {
                Dispatcher.Invoke(actionLogon);
            }
            else
            {
                actionLogon();
            }

            // The connection counts as valid only if the logon succeeded and an internet
            // connection is present; the connection check is skipped when the logon fails, because
            // && short-circuits. On failure the ribbon is invalidated so its controls reflect the
            // state, and the command ends.
            _connectionValid = isLogOn && Globals.ConnectedToInternet();
            

            if (!_connectionValid)
            {
                _ribbon.Invalidate();

                return;
            }

            try
            {
                var isOutlookApp = _appType == ADDOMSOType.OLApp;

                // The dynamic dialog branch runs only when checkMode is false and the pane was
                // hidden at the start. Otherwise control goes straight to the task pane handling
                // below, with obdeTra still false.
                if (!checkMode && !_isTaskPaneControlVisible)
                {
                    using (new WelralinSwitchGlobalCursor())
                    {

                        //Check if flag in Welralin.ini deems it as necessary to go to dynamic designer
                        var openDesigner =
                            Welralin.Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "DynamicDialogDesigner",
                                null, false);

                        // When the local machine Configuration/DynamicDialogDesigner value is
                        // "true" in any letter case, the designer is shown modally in place of the
                        // check-in dialog and the method ends.
                        if (!string.IsNullOrEmpty(openDesigner) && openDesigner.ToLower().Equals("true"))
                        {
                            var designer = new Designer();
                            designer.ShowDialog();
                            _ribbon.Invalidate();
                            return;
                        }

                        // dynamicdialog.xml is looked for in the folder of the executing assembly.
                        // CodeBase is a URI, so it is parsed and unescaped; for example, a folder
                        // written as My%20Addin becomes My Addin. A null directory becomes "",
                        // which leaves only the bare file name.
                        var xmlFullPath = Path.Combine(
                            Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) ?? "",
                            "dynamicdialog.xml");

                        // Startup conditions are fetched once and cached in _dynamicConditions for
                        // later calls. A null result is fetched again on the next call.
                        if (_dynamicConditions == null)
                        {
                            _dynamicConditions = GetDynamicDialogStartupConditions(da);
                        }

                        //if flag on for flexible numbering
                        obdeTra = _dynamicConditions != null && _dynamicConditions.FLEXIBLE_NUMBERING;

                        // The dialog is attempted when flexible numbering is on or the local XML
                        // file exists. If the file loads, its text replaces the text from the
                        // startup conditions; if loading fails, the error is logged and the
                        // conditions text is kept.
                        if (obdeTra || File.Exists(xmlFullPath))
                        {

                            var dynamicDialogText = _dynamicConditions != null
                                ? _dynamicConditions.DYNAMIC_DIALOG_XML
                                : string.Empty;

                            if (File.Exists(xmlFullPath))
                            {
                                try
                                {
                                    dynamicDialogText = XDocument.Load(xmlFullPath).ToString();
                                }
                                catch (Exception ex)
                                {
                                    WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                                }
                            }

                            // Empty dialog text drops obdeTra back to false so the task pane
                            // flow below runs instead.
                            if (!string.IsNullOrEmpty(dynamicDialogText))
                            {
                                DynamicDialog dynamicDialogModel;
                                // The dialog text is encoded as UTF-8 into a memory stream,
                                // because DynamicDialog.Deserialize reads from a stream; the
                                // stream is disposed once the model has been read.
                                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(dynamicDialogText)))
                                {
                                    dynamicDialogModel = DynamicDialog.Deserialize(stream);
                                }

                                // A null model skips the dialog, and obdeTra keeps its value. When
                                // obdeTra is true, the task pane block below is skipped as well
                                // and the command ends without showing anything.
                                if (dynamicDialogModel != null)
                                {
                                    var ui = new UIGenerator();

                                    // EnsureSaved runs before both FileName calls, so both names
                                    // are taken after any save it performs.
                                    _applicationObject.EnsureSaved();

                                    var fileName = _applicationObject.FileName();
                                    var filenameToAutofill = _applicationObject.FileName(null, true);
                                    // ext is the extension without its dot, in upper case. For
                                    // example, report.docx gives ".docx" and then "DOCX"; a name
                                    // with no extension leaves ext empty.
                                    var ext = Path.GetExtension(fileName) ?? string.Empty;

                                    if (!string.IsNullOrEmpty(ext))
                                    {
                                        ext = ext.Substring(1).ToUpper();
                                    }

                                    IList<int> excludeControls = null;

                                    // Outside Outlook, the Id of the first group labelled "Items
                                    // list" is passed to Generate as a control to exclude. In
                                    // Outlook, excludeControls stays null.
                                    if (!isOutlookApp)
                                    {
                                        excludeControls = new List<int>();

                                        var dialogGroup =
                                            dynamicDialogModel.Controls.OfType<UIGroup>()
                                                .FirstOrDefault(w => w.Label == "Items list");

                                        if (dialogGroup != null)
                                        {
                                            var id = dialogGroup.Id;

                                            excludeControls.Add(id);
                                        }
                                    }

                                    var isSenderFieldAvailable = da.IsSenderFieldAvailable(string.Empty);

                                    IList<string> excludeProperties = null;

                                    // When the sender field is not available, "letter_date" is
                                    // excluded from the generated dialog; otherwise
                                    // excludeProperties stays null.
                                    if (!isSenderFieldAvailable)
                                    {
                                        excludeProperties = new List<string>();

                                        var controlName = "letter_date";

                                        excludeProperties.Add(controlName);
                                    }

                                    // Generate builds the dialog from the model minus the excluded
                                    // items. The parameters added below fill DynamicParameters
                                    // before ShowDialog is called.
                                    var generatedUi = ui.Generate(dynamicDialogModel, excludeControls,
                                        excludeProperties);

                                    if (isOutlookApp)
                                    {
                                        // For Outlook, the mails come from the ribbon selection
                                        // when there is one; otherwise the single current mail is
                                        // used. The list and the application name are passed as
                                        // parameters.
                                        var mails = new List<Outlook.MailItem>();

                                        var contextSelection = control.Context as Outlook.Selection;
                                        if (contextSelection == null)
                                        {
                                            var mail = ((OutlookApi)_applicationObject).GetMailItem();

                                            mails.Add(mail);
                                        }
                                        else
                                        {
                                            contextSelection.ForEach<Outlook.MailItem>(mails.Add);
                                        }

                                        generatedUi.DynamicParameters.Add("mails", mails);
                                        generatedUi.DynamicParameters.Add("Application", "OUTLOOK");
                                    }

                                    #region Mapping of parameters

                                    // defaultText is the enter-new-title resource when the name is
                                    // detected as a copy or already parses as a document ID, and
                                    // it is the file name otherwise. The out values of that parse
                                    // are discarded. It fills both dynamic_title and
                                    // default_text_filename, while "filename" gets the autofill
                                    // form of the name.
                                    var defaultText = Globals.CopyOfDetected(fileName) ||
                                                      BaseFunctions.GetDocIDFromFileName(fileName, out _, out _, out _,
                                                          out _, out _)
                                        ? Resources.msgEnterNewTitle
                                        : fileName;

                                    generatedUi.DynamicParameters.Add("filename", filenameToAutofill);
                                    generatedUi.DynamicParameters.Add("ext", ext);
                                    generatedUi.DynamicParameters.Add("dynamic_title", defaultText);
                                    generatedUi.DynamicParameters.Add("default_text_filename", defaultText);

                                    #region Project

                                    // The project display text and project value come from the
                                    // current user's DynamicDialog registry values, with empty
                                    // defaults.
                                    generatedUi.DynamicParameters.Add("project_display",
                                        Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser(
                                            "DynamicDialog", "ProjectDisplay",
                                            string.Empty, false));
                                    generatedUi.DynamicParameters.Add("project_value",
                                        Welralin.Fnd.Library.WelralinRegistry.ReadCurrentUser(
                                            "DynamicDialog", "ProjectValue",
                                            string.Empty, false));

                                    #endregion

                                    #region Add previous metadata 

                                    // Earlier metadata is added only when the document properties
                                    // and their collection exist. Welralin_DocClass and
                                    // Welralin_DocFormatSize are each added only when they have a
                                    // value, and they are passed as strings.
                                    if (Globals.AGlobal != null && Globals.AGlobal.DocProperties != null &&
                                        Globals.AGlobal.DocProperties.PropertyCollection != null)
                                    {
                                        var docClass =
                                            Globals.AGlobal.DocProperties.PropertyCollection.Value("Welralin_DocClass");
                                        if (docClass != null)
                                        {
                                            generatedUi.DynamicParameters.Add("dynamic_doc_class",
                                                docClass.ToString());
                                        }

                                        var formatSize =
                                            Globals.AGlobal.DocProperties.PropertyCollection.Value("Welralin_DocFormatSize");
                                        if (formatSize != null)
                                        {
                                            generatedUi.DynamicParameters.Add("dynamic_doc_format",
                                                formatSize.ToString());
                                        }
                                    }

                                    #endregion

                                    #endregion

                                    // The dialog is modal. After it closes the ribbon is
                                    // invalidated and the method returns, so the task pane
                                    // handling below does not run.
                                    generatedUi.ShowDialog();
                                    _ribbon.Invalidate();
                                    return;
                                }
                            }
                            else
                            {
                                //If dynamic dialog conditions invalidate then fallback to normal flow
                                obdeTra = false;
                            }
                        }
                    }
                }

                // When no dynamic dialog took over, the command toggles the task pane instead.
                if (!obdeTra)
                {
                    if (isOutlookApp)
                    {
                        var contextSelection = control.Context as Outlook.Selection;

                        if (contextSelection == null)
                        {
                            if (TaskPaneControl == null)
                            {
                                await RefreshCustomTaskPane();
                            }

                            // A pane already open in MailCheckInNewRevision mode is hidden, the
                            // ribbon is invalidated, and the pane is shown again in Mail mode. In
                            // every other case, pressed decides whether the pane is visible in
                            // Mail mode.
                            if (TaskPaneControl.Visible &&
                                TaskPaneControl.Mode == TaskPaneMode.MailCheckInNewRevision)
                            {
                                TaskPaneControl.SetVisible(false, false);
                                _ribbon.Invalidate();

                                TaskPaneControl.SetVisible(true, TaskPaneMode.Mail);
                            }
                            else
                            {
                                TaskPaneControl.SetVisible(pressed, TaskPaneMode.Mail);
                            }
                        }
                        else
                        {
                            // With a selection, only a single item that is a MailItem is handled;
                            // Outlook collections are 1-based, hence index 1. The mail is opened
                            // with Display before the pane is shown in Mail mode and the tab is
                            // activated.
                            if (contextSelection.Count != 1)
                                return;

                            if (!(contextSelection[1] is Outlook.MailItem mailItem))
                                return;

                            mailItem.Display();

                            if (TaskPaneControl == null)
                            {
                                await RefreshCustomTaskPane();
                            }

                            TaskPaneControl.SetVisible(true, TaskPaneMode.Mail);
                            ActivateTab();
                        }
                    }
                    else
                    {
                        // In other hosts the pane is refreshed on every call, not only when it is
                        // missing.
                        await RefreshCustomTaskPane();

                        if (TaskPaneControl != null)
                        {
                            // A visible pane in CheckInNew mode is hidden when pressed is false; a
                            // visible pane in any other mode is switched to CheckInNew. For
                            // example, with pressed false and the pane in CheckInNewRevision mode,
                            // the pane stays visible and becomes CheckInNew. A hidden pane is
                            // shown only when pressed is true.
                            if (TaskPaneControl.Visible)
                            {
                                if (!pressed &&
                                    TaskPaneControl.Mode == TaskPaneMode.CheckInNew)
                                {
                                    TaskPaneControl.SetVisible(false, false);
                                }
                                else
                                {
                                    TaskPaneControl.Mode = TaskPaneMode.CheckInNew;
                                }
                            }
                            else
                            {
                                TaskPaneControl.SetVisible(pressed, TaskPaneMode.CheckInNew);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged at Verbose and then shown inside
                // msgErrorThrown. Unlike CheckInNewRevision, the text is not passed through
                // TrapSpecificErrorMessage.
                var exceptionMessage =
                    $"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
                WelralinDebug.Instance.WriteLine(
                    exceptionMessage,
                    WELRALINTraceStatus.Verbose);
                OfficeDialog.ShowMessage(
                    string.Format(
                        Resources.msgErrorThrown,
                        exceptionMessage));
            }
        }

        /// <summary>
        /// Shows the custom property list as a modal window over a view model built from the host
        /// application. Any exception during construction, or while the window is open, is logged
        /// at Verbose and reported to the user with its stack trace.
        /// </summary>
        public async Task OpenCustomPropertyList()
        {
            try
            {
                var window = new CustomPropertyList(new PropListViewModel(_applicationObject.Application()));
                window.ShowDialog();
            }
            catch (Exception ex)
            {

                WelralinDebug.Instance.WriteLine($"Exception (Custom property list) - '{ex.Message}' {ex.StackTrace}",
                    WELRALINTraceStatus.Verbose);
                OfficeDialog.ShowMessage(
                    string.Format(Resources.msgErrorThrown,
                        $"Exception (Custom property list) - '{ex.Message}' {ex.StackTrace}"));
            }
        }
   

    }
}
