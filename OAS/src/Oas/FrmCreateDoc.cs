/*
 * A WinForms form that stays minimized and serves as a host that dispatches the CMD parameter to a
 * command class. Each command runs on its own STA thread that carries the caller's UI culture, and
 * the form closes when the command's Run returns. All commands share the single DataAccess created
 * in the constructor, with toast notifications enabled on it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using WelralinFndWPF.Controls;
using System.Windows;
using System.Globalization;
using Welralin.Fnd.Base;
using Oas.Commands;
using Oas.Helpers;
using Oas.Properties;
using JaltaRix;

namespace Oas
{    
    public partial class FrmCreateDoc : Form
    {
        /// <summary>
        /// The raw arguments are kept so that each command receives them alongside the parsed
        /// dictionary.
        /// </summary>
        readonly string[] _args;
        /// <summary>
        /// One DataAccess instance is shared by whichever command runs.
        /// </summary>
        readonly DataAccess da;

        public FrmCreateDoc(string[] args)
        {
            InitializeComponent();
            // The form is only a host, so it starts minimized rather than showing an empty window.
            this.WindowState = FormWindowState.Minimized;
            _args = args;
            da = new DataAccess();
            da.ToastNotificationsEnabled = true;

        }

        /// <summary>
        /// fromCustomUrl is passed to the parser so that arguments from a protocol activation are
        /// read the same way Program read them.
        /// </summary>
        public void ExecuteCommand(bool fromCustomUrl = false)
        {
            Dictionary<string, string> parameters = ArgumentsService.GetParametersFromArgs(_args, fromCustomUrl);

            // A null dictionary ends the call silently, with no warning shown.
            if (parameters == null) return;

            if (parameters.ContainsKey("CMD"))
            {
                // Each TEST_ command takes the same path as its plain counterpart; SEARCH_DOC has
                // no test variant.
                switch (parameters["CMD"])
                {
                    case "TEST_CREATE_DOC":
                    case "CREATE_DOC":
                        CreateDoc(parameters);
                        break;

                    case "TEST_CREATE_PDF":
                    case "CREATE_PDF":
                        CreatePdf(parameters);
                        break;

                    case "SEARCH_DOC":
                        SearchForDocs(parameters);
                        break;

                    case "TEST_GET_TEMPLATE":
                    case "GET_TEMPLATE":
                        GetTemplate(parameters);
                        break;

                    // Any unrecognised CMD value, like a missing CMD key, only shows the
                    // input-parameters warning.
                    default:
                        WelralinDialog.ShowMessage(Resources.warningCheckInputParams, null, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Warning);
                        break;
                }
            }
            else
            {
                WelralinDialog.ShowMessage(Resources.warningCheckInputParams, null, MessageBoxButton.OK, null, WelralinDialog.MessageBoxIcon.Warning);
            }
        }
       
        private void SearchForDocs(Dictionary<string, string> parameters)
        {
            // A new thread starts with the default UI culture, so the caller's culture is captured
            // here and reapplied as the first step inside the thread, keeping localized text
            // consistent.
            CultureInfo logonUiTargetCulture = Thread.CurrentThread.CurrentUICulture;

            Thread thread = new Thread((prms) =>
            {
                Thread.CurrentThread.CurrentUICulture = logonUiTargetCulture;

                SearchForDocsCommand sCmd = new SearchForDocsCommand(parameters, da, _args);
                sCmd.Run();
                this.Close();
            });
            // The apartment state must be set before Start; STA lets the command use UI or COM
            // objects that require a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(parameters);
        }

        /// <summary>
        /// Same pattern as SearchForDocs, running CreateDocCommand instead.
        /// </summary>
        private void CreateDoc(Dictionary<string, string> parameters)
        {
            CultureInfo logonUiTargetCulture = Thread.CurrentThread.CurrentUICulture;

            Thread thread = new Thread((prms) =>
            {
                Thread.CurrentThread.CurrentUICulture = logonUiTargetCulture;

                CreateDocCommand cCmd = new CreateDocCommand(parameters, da, _args);
                cCmd.Run();
                this.Close();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(parameters);
             
        }

        /// <summary>
        /// Same pattern as SearchForDocs, running CreatePdfCommand instead.
        /// </summary>
        private void CreatePdf(Dictionary<string, string> parameters)
        {
            CultureInfo logonUiTargetCulture = Thread.CurrentThread.CurrentUICulture;

            Thread thread = new Thread((prms) =>
            {
                Thread.CurrentThread.CurrentUICulture = logonUiTargetCulture;

                CreatePdfCommand pCmd = new CreatePdfCommand(parameters, da, _args);
                pCmd.Run();
                this.Close();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(parameters);
        }

        /// <summary>
        /// Same pattern as SearchForDocs, running GetTemplateCommand instead.
        /// </summary>
        private void GetTemplate(Dictionary<string, string> parameters)
        {
            CultureInfo logonUiTargetCulture = Thread.CurrentThread.CurrentUICulture;

            Thread thread = new Thread((prms) =>
            {
                Thread.CurrentThread.CurrentUICulture = logonUiTargetCulture;

                GetTemplateCommand tCmd = new GetTemplateCommand(parameters, da, _args);
                tCmd.Run();
                this.Close();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start(parameters);
        }
    }
}
