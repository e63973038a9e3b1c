/*
 * This is the process entry point. It rewrites the arguments when the process was activated
 * through a custom URL protocol, sets the language, and starts a background message loop for toast
 * notifications. It then routes on CMD: SEND_EMAIL, CREATE_MEETING and CREATE_EMAIL are parsed
 * here into positional arrays for the Outlook helpers, and every other command goes to
 * FrmCreateDoc. Only the three mail commands force the process to exit at the end. Other commands
 * leave their worker threads to finish on their own.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Oas.Helpers;
using WelralinFndWPF.Controls;
using Oas.Properties;

namespace Oas
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // This flag is set only for the mail commands; it decides whether the process is ended
            // explicitly at the end of Main.
            bool closeApp = false;
            // Defaults to a meeting, and is cleared only on the CREATE_EMAIL path.
            bool isMeeting = true;
            // Set by reference during protocol activation and then passed on, so that later
            // parsing reads the arguments the same way.
            bool fromCustomProtocol = false;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // protocol activation
                args = ArgumentsService.ArgsFromCustomUrl(args, ref fromCustomProtocol);
                
                WelralinLanguage.SetLanguage();
                // The toast loop is started before any command runs, so notifications raised by
                // commands have a message loop to use.
                ToastThread();

                WelralinDebug.Instance.WriteLine("=========================== Telbera OAS.exe Start ===========================", WELRALINTraceStatus.Always);
                var parameters = ArgumentsService.GetParametersFromArgs(args, fromCustomProtocol);

                // A null dictionary returns at once, which also skips the exit log line and
                // Environment.Exit.
                if (parameters == null) return;

                if (parameters.ContainsKey("CMD"))
                {
                    WelralinDebug.Instance.WriteLine(String.Format("=== CMD={0} ===", parameters["CMD"]), WELRALINTraceStatus.Always);

                    if (parameters["CMD"] == "SEND_EMAIL")
                    {
                        closeApp = true;
                        SendEmailCommandParser(args);
                    }
                    else if (parameters["CMD"] == "CREATE_MEETING")
                    {
                        closeApp = true;
                        CreateCommandParser(args, isMeeting);
                    }
                    else if (parameters["CMD"] == "CREATE_EMAIL")
                    {
                        isMeeting = false;
                        closeApp = true;
                        CreateCommandParser(args, isMeeting);
                    }
                    else
                    {
                        // ExecuteCommand only starts a worker thread and returns, so the using
                        // block ends while the command may still be running.
                        FrmCreateDoc frm = new FrmCreateDoc(args);
                        using (frm)
                        {
                            frm.ExecuteCommand(fromCustomProtocol);
                        }
                    }
                }
                else
                {
                    ShowWarning("OAS.exe: Invalid command line, check for missing command arguments.");
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown to the user and also written to the trace listener.
                ShowWarning(String.Format("Error occured in OAS.exe: \n{0}", ex.ToString()));
                ((System.Diagnostics.TraceListener)WelralinDebug.Instance).WriteLine(String.Format("Error occured in OAS.exe: \n{0}", ex.ToString()));
            }
            WelralinDebug.Instance.WriteLine("=========== Telbera OAS.exe Exit (threads might still be running) ===========", WELRALINTraceStatus.Always);

            // Environment.Exit ends the process even if foreground threads are still running after
            // the mail command.
            if (closeApp)
                Environment.Exit(0);
        }

        // Main's own body names no WPF type (WelralinDialog's methods return MessageBoxResult), so Main compiles without WPF.
        static void ShowWarning(string message)
        {
            WelralinDialog.ShowWarning(message);
        }

        /// <summary>
        /// Optional parameters are read through the dictionary indexer; a missing key or null
        /// dictionary throws, and the catch applies that value's default. Defaults: UPDATEHISTORY
        /// becomes "TRUE", FORM_VIEW_STATUS becomes false, and the rest become empty. The parser is
        /// always called with true, whatever the activation source.
        /// </summary>
        static void SendEmailCommandParser(string[] args)
        {
            bool isFormView = true;
            bool isOrderAndBodyProvided = true;
            string orderNumber = String.Empty;
            string templateName = String.Empty;
            string profileName = String.Empty;
            string subject = string.Empty;
            string targetEnv = string.Empty;
            string updateHistory = string.Empty;
            string bcc = string.Empty;

            var parameters = ArgumentsService.GetParametersFromArgs(args, true);

            try
            {
                // If ORDER_NO is found but BODY is missing, orderNumber is already set when the
                // exception occurs, and that decides which warning appears later.
                orderNumber = parameters["ORDER_NO"];
                templateName = parameters["BODY"];
            }
            catch
            {
                isOrderAndBodyProvided = false;
            }

            try
            {
                profileName = parameters["PROFILE"];
            }
            catch (Exception) { }

            try
            {
                subject = parameters["SUBJECT"];
            }
            catch (Exception) { }

            try
            {
                // The value is upper-cased, so "true" becomes "TRUE"; a missing key gives "TRUE".
                updateHistory = parameters["UPDATEHISTORY"].ToUpper(); ;
            }
            catch
            {
                updateHistory = "TRUE";
            }

            try
            {
                // The comparison ignores case, so "True" opens the form. A missing key or any
                // other value sends the mail directly without a form.
                isFormView = parameters["FORM_VIEW_STATUS"].ToUpper() == "TRUE";
            }
            catch
            {
                isFormView = false;
            }

            try
            {
                targetEnv = parameters["TARGET_ENV"];
            }
            catch
            {                
            }

            try
            {
                bcc = parameters["BCC"];
            }
            catch
            {
            }

            if (isOrderAndBodyProvided)
            {
                if (isFormView)
                {
                    // Both branches pass the same seven values in the same order. An array carries
                    // no names, so the receiving code depends entirely on this order.
                    CreateOutlookMail mailForm = new CreateOutlookMail(new String[] { orderNumber, templateName, targetEnv, profileName, subject, updateHistory, bcc});
                    mailForm.ShowDialog();
                }
                else
                {                    
                    CreateOutlookMailDirectly mailDirect = new CreateOutlookMailDirectly();
                    mailDirect.CreateMail(new String[] { orderNumber, templateName , targetEnv, profileName, subject, updateHistory, bcc});
                }
            }
            else
            {
                // An empty orderNumber means ORDER_NO was missing; otherwise ORDER_NO was present
                // and BODY was the missing one.
                if (String.IsNullOrEmpty(orderNumber))
                {
                    WelralinDialog.ShowWarning(Resources.warningMissingPONumber);
                }
                else
                {
                    WelralinDialog.ShowWarning(Resources.warningMissingCommandlineArgs);
                }
            }
        }

        /// <summary>
        /// Parameters are read in the same catch-for-default way. Defaults: POST_RUN_UPDATE becomes
        /// "FALSE", ATTACHMENTS becomes "TRUE", and the rest become empty.
        /// </summary>
        static void CreateCommandParser(string[] args, bool meeting)
        {
            bool isKeyNo = true;
            string postRun = String.Empty;
            string keyNumber = String.Empty;
            string profileName = String.Empty;
            string attachments = string.Empty;
            string bcc = string.Empty;
            string targetEnv = string.Empty;
            
            var parameters = ArgumentsService.GetParametersFromArgs(args, true);

            try
            {
                postRun = parameters["POST_RUN_UPDATE"].ToUpper();
            }
            catch
            {
                postRun = "FALSE";
            }

            try
            {
                attachments = parameters["ATTACHMENTS"].ToUpper();
            }
            catch
            {
                attachments = "TRUE";
            }

            try
            {
                profileName = parameters["PROFILE"];
            }
            catch (Exception) { }

            try
            {
                bcc = parameters["BCC"];
            }
            catch
            {               
            }

            try
            {
                keyNumber = parameters["KEY_NO"];
            }
            catch
            {
                // A missing KEY_NO blocks only an e-mail; a meeting is still created, with an
                // empty key number.
                if (!meeting)
                {
                    isKeyNo = false;                    
                }
            }

            try
            {
                // The EXCHANGE parameter fills the targetEnv slot.
                targetEnv = parameters["EXCHANGE"];
            }
            catch
            {
            }

            if (isKeyNo)
            {
                CreateOutlookItem outCreate = new CreateOutlookItem(meeting);
                // This order (postRun, profile, key, bcc, attachments, exchange) differs from the
                // SEND_EMAIL array and must match what EmailModel expects by position.
                outCreate.CreateItem(new String[] { postRun, profileName, keyNumber, bcc, attachments, targetEnv });
            }
            else
            {
                WelralinDialog.ShowWarning(Resources.warningMissingCommandlineArgs);
            }
        }

        /// <summary>
        /// Application.Run without a form gives this thread a WinForms message loop for toast
        /// notifications. IsBackground keeps the thread from holding the process open.
        /// </summary>
        static void ToastThread()
        {
            Thread thread = new Thread(() =>
            {
                // start the Application.Run for toast notifications
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
