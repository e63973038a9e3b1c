using System;
using Microsoft.Office.Interop.Excel;
using ZenviVio.Properties;

namespace ZenviVio.ExcelTools
{
    public sealed partial class AttachmentsTaskPane
    {
        /// <summary>
        /// Creates an attachments pane for the active window from the factory Office handed the add-in.
        /// </summary>
        internal static AttachmentsTaskPaneControl AddCustomTaskPane()
        {
            var window = ((Application)JaltaRix.Globals.Instance.ApplicationApi.Application()).ActiveWindow;
            var pane = CtpFactory.CreateCTP("ZenviVio.AttachmentsTaskPaneControl", Resources.AttachmentsPanelTitle, window);
            var control = (AttachmentsTaskPaneControl)pane.ContentControl;
            control.AttachmentsTaskPane = pane;
            Connect.TaskPanes.Add(control);
            return control;
        }
    }
}
