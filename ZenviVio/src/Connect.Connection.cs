/*
 * Connection hooks of the add-in. OnConnection finds the host type and does nothing unless the
 * host is Excel and the workbook is not embedded. It then creates the application API and
 * subscribes to its window and document events and to Excel's workbook events. When the add-in is
 * loaded after Office has started, it calls OnStartupComplete itself. The helpers further down
 * build the PowerTools popups on Excel's cell and table context menus.
 */
using System;
using System.Linq;
using Extensibility;
using JaltaRix;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using ZenviVio.ExcelTools;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZenviVio.Tests")]

namespace ZenviVio
{
    public partial class Connect
    {
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                // Stored before the host check, so it is set even when the add-in stays inactive.
                _appType = Globals.Instance.GetApplicationType(application);
                // The add-in works in Excel only, and stays inactive in a workbook embedded in another document.
                if (_appType != ADDOMSOType.Excel || Globals.Instance.IsRunningInEmbeddedMode(application))
                    return;
                // Set only after the host checks pass. While it stays null, OnDisconnection skips
                // menu removal.
                _applicationObject = Globals.Instance.CreateApplicationApi(application);
                _appVersion = _applicationObject.OfficeVersion();
                _applicationObject.OnWindowActivate += ApplicationApi_OnWindowActivate;
                _applicationObject.OnDocumentClose += _applicationObject_OnDocumentClose;
                // The cast is valid here because the host is known to be Excel.
                var events = (Excel.AppEvents_Event)application;
                events.WorkbookBeforeSave += Connect_WorkbookBeforeSave;
                events.WorkbookOpen += Connect_WorkbookOpen;
                events.SheetSelectionChange += Connect_SheetSelectionChange;
                // Office calls OnStartupComplete only for add-ins loaded at its start.
                if (connectMode == ext_ConnectMode.ext_cm_AfterStartup)
                    OnStartupComplete(ref custom);
            }
            catch (Exception ex)
            {
                // Errors are logged and kept from reaching the host. Any subscriptions made before
                // the error stay in place.
                WelralinDebug.Instance.WriteLine("ZenviVio OnConnection: " + ex.Message, WELRALINTraceStatus.Error);
            }
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            // Null when the host was not Excel, the workbook was embedded, or connection failed
            // early.
            if (_applicationObject != null)
                RemovePowerToolMenu();
        }

        private AttachmentsTaskPaneControl AddCustomTaskPane()
        {
            // The visibility handler is attached before the pane is returned.
            var pane = AttachmentsTaskPane.AddCustomTaskPane();
            pane.AttachmentsTaskPane.VisibleStateChange += CtpVisibleStateChange;
            return pane;
        }

        /// <summary>
        /// Adds the PowerTools popup with the ERP copy and paste commands to the cell and table context menus.
        /// </summary>
        private void AddItemToContextMenu()
        {
            // Both popups get the same copy and paste handlers. The tags PowerTools and
            // PowerToolsTable tell them apart.
            var commandBars = ((Excel.Application)_applicationObject.Application()).CommandBars;
            powerToolsMenu = AddContextMenu(commandBars["Cell"], "PowerTools", out copyToIFSMenuItem, out pasteFromIFSMenuItem);
            powerToolsMenuTable = AddContextMenu(commandBars["List Range Popup"], "PowerToolsTable", out copyToIFSMenuItemTable, out pasteFromIFSMenuItemTable);
        }

        /// <summary>
        /// The last argument of each Add call marks the control as temporary, so Office does not
        /// keep it in the saved command bar layout. The out parameters give the caller the two
        /// buttons.
        /// </summary>
        private CommandBarPopup AddContextMenu(CommandBar bar, string tag, out CommandBarButton copy, out CommandBarButton paste)
        {
            var menu = (CommandBarPopup)bar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
            menu.Caption = Properties.Resources.cptPowerToolsMenu;
            menu.Tag = tag;
            copy = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            copy.Caption = Properties.Resources.cptCopy;
            copy.Click += CopyToIfsMenuItemOnClick;
            paste = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            paste.Caption = Properties.Resources.cptPaste;
            paste.Click += PasteFromIfsMenuItemOnClick;
            return menu;
        }
    }
}
