using System.Threading.Tasks;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// Creates one Office custom task pane with the add-in's pane in it: the WinForms mail pane in Outlook,
    /// the WPF pane host in Word, Excel and PowerPoint.
    /// </summary>
    public class TaskPaneDocMan
    {
        /// <summary>The host's task pane factory, handed to Connect.CTPFactoryAvailable.</summary>
        public static ICTPFactory Factory { get; set; }

        public CustomTaskPane Ctp { get; private set; }
        public IDocManTaskPane TaskPaneControl { get; private set; }

        public async Task CreateCtp(IApplicationApi application)
        {
            await Task.Yield();
            var outlook = application.ApplicationType == ADDOMSOType.acOutlook;
            Ctp = Factory.CreateCTP(outlook ? "Dorvalin.DocMan.GUI.WelralinTaskPane" : "Dorvalin.DocMan.GUI.DocManTaskPane.DocManTaskPane",
                Properties.Resources.grpDocumentManagement_Label);
            if (outlook)
                ((WelralinTaskPane)Ctp.ContentControl).Initialize(Ctp, application);
            else
                ((DocManTaskPane.DocManTaskPane)Ctp.ContentControl).Initialize(Ctp, application);
            TaskPaneControl = (IDocManTaskPane)Ctp.ContentControl;
        }
    }
}
