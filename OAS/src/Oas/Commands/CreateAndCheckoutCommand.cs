/*
 * Abstract base for commands that create a document from a stored template and open it, driven by
 * a parameter dictionary. Run first handles the TEST_ form of the command, which only echoes the
 * parameters. Otherwise it checks the parameters, logs on and confirms the target environment. It
 * then fetches the template and the file copy, overwrites the metadata and attaches object
 * connections built from LU_NAME and KEY_REF_n pairs. Only then does it hand the document to the
 * subclass's ProcessTemplate and open the result. Every failure ends in a dialog; exceptions are
 * caught and shown with the original command-line arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using static JaltaRix.Globals;
using Oas.Helpers;
using Oas.Properties;
using Path = System.IO.Path;

// ReSharper disable once CheckNamespace
namespace Oas.Commands
{
    public abstract class CreateAndCheckoutCommand : ICommand
    {
        /// <summary>
        /// Data access shared by every step of Run: template lookup, file fetch, connection checks
        /// and the last-error text shown in dialogs.
        /// </summary>
        protected JaltaRix.DataAccess da;
        public string[] Args { get; set; }
        public string CommandName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        /// <summary>
        /// Value of CMD; Run compares it against CommandName, against "TEST_" + CommandName, and
        /// against GET_TEMPLATE or CREATE_DOC.
        /// </summary>
        public string CommandParameter => Functions.GetValue(this.Parameters, "CMD");
        public string DocClass => Functions.GetValue(this.Parameters, "DOC_CLASS");
        public string DocFormat => Functions.GetValue(this.Parameters, "DOC_FORMAT");
        public string DocLanguage => Functions.GetValue(this.Parameters, "DOC_LANGUAGE");
        public string DocTitle => Functions.GetValue(this.Parameters, "DOC_TITLE");
        /// <summary>
        /// Subclass step that produces the working file; Run opens Path.Combine(doc.LocalPath,
        /// doc.LocalFileName) only when this returns true, so a true result must leave both of
        /// those set.
        /// </summary>
        protected abstract bool ProcessTemplate(ref WelralinDocumentInfo doc, Notification notification,
            bool unsafeMode = false);

        /// <summary>
        /// CMD must equal this command's name, and class, format and language must all be present;
        /// DOC_TITLE stays optional.
        /// </summary>
        protected virtual bool IsValidCommandParameters()
        {
            return (CommandParameter == this.CommandName && this.DocClass != null && this.DocFormat != null &&
                    this.DocLanguage != null);
        }

        protected CreateAndCheckoutCommand(string commandName, Dictionary<string, string> parameters, JaltaRix.DataAccess da,
            string[] args)
        {
            this.da = da;
            this.Args = args;
            this.CommandName = commandName;
            this.Parameters = parameters;
        }
        
        // ReSharper disable once InconsistentNaming
        public void Run()
        {
            try
            {
                // Diagnostic form: CMD=TEST_CREATE_DOC with CommandName CREATE_DOC only lists
                // every key/value pair, without logging on or touching data.
                if (this.CommandParameter == "TEST_" + this.CommandName)
                {
                    string message = this.Parameters.Aggregate(string.Empty,
                        (current, pair) => current + string.Format("{0}: {1}\n", pair.Key, pair.Value));
                    WelralinDialog.ShowMessage("Command line parameters:\n" + message,
                        icon: WelralinDialog.MessageBoxIcon.Information);
                }
                else
                {
                    // The && short-circuits, so LogOn is never attempted with invalid parameters,
                    // and invalid parameters end Run without any message.
                    if (this.IsValidCommandParameters() && LoginService.LogOn(this.da))
                    {
                        //Targeting environment
                        string targetEnv = Functions.GetValue(this.Parameters, "TARGET_ENV");
                        // An absent or empty TARGET_ENV skips the check; a different environment
                        // needs an explicit Yes, and any other answer returns before the
                        // notification is shown.
                        if (!string.IsNullOrEmpty(targetEnv) &&
                            targetEnv != AGlobal._gConnection.Environment)
                        {
                            if (WelralinDialog.ShowQuestion(string.Format(Resources.warningTargetEnvironment, targetEnv,
                                AGlobal._gConnection.Environment)) != System.Windows.MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }

                        Notification n = new Notification(Resources.msgOfficeAutomationSuite_Text,
                            Resources.toastProgressDetailsConnected);
                        n.Show();

                        // Looks up the template by class, format and language; null is handled
                        // further down as "template not found".
                        WelralinDocumentInfo doc = this.da.GetEdmFileTemplate(this.DocClass, this.DocFormat,
                            this.DocLanguage);

                        // The local folder is chosen only for GET_TEMPLATE and CREATE_DOC; other
                        // command names keep whatever LocalPath the lookup returned.
                        if (doc != null && (this.CommandParameter == "GET_TEMPLATE" || this.CommandParameter == "CREATE_DOC"))
                        {
                            // The current-user value takes priority; only an empty one falls back
                            // to the machine-wide setting, whose default is "False".
                            var useDocCheckoutPathAlways =
                                WelralinRegistry.ReadCurrentUser("Configuration", "UseDocCheckoutPathAlways", "", false);
                            if (string.IsNullOrEmpty(useDocCheckoutPathAlways))
                            {
                                useDocCheckoutPathAlways = WelralinRegistry.ReadLocalMachine("Configuration",
                                    "UseDocCheckoutPathAlways", "False", false);
                            }

                            // ToLower makes the test case-insensitive, so "True" or "TRUE" both
                            // select the configured checkout folder.
                            if (useDocCheckoutPathAlways.ToLower() == "true")
                            {
                                //Read from regestry
                                doc.LocalPath = WelralinRegistry.IFSCheckOutFolder();
                            }
                            else
                            {
                                // Otherwise the file goes to the user's Personal (Documents)
                                // folder.
                                doc.LocalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                        }

                        // Checked after the lookup even when a document came back; a failed query
                        // throws with the last error, and the generic catch below reports it.
                        if (!AGlobal._gDbAccess.DataAccess.QueryStatus.Success)
                        {
                            throw new Exception(this.da.GetLastError());
                        }

                        if (doc != null)
                        {
                            n.Subheading = Resources.toastHeaderTemplate;
                            n.Message = Resources.toastDetailsFoundTemplate;


                            // GetDocument fills doc in place; false routes to the access-denied or
                            // generic error branches.
                            if (this.da.GetDocument(ref doc))
                            {
                                // Each caller-supplied attribute overrides the template's value
                                // only when it is non-empty.
                                if (!string.IsNullOrEmpty(this.DocTitle))
                                {
                                    doc.Title = this.DocTitle;
                                }

                                if (!string.IsNullOrEmpty(this.DocFormat))
                                {
                                    doc.FormatSize = this.DocFormat;
                                }

                                if (!string.IsNullOrEmpty(this.DocLanguage))
                                {
                                    doc.Language = this.DocLanguage;
                                }

                                if (!string.IsNullOrEmpty(this.DocClass))
                                {
                                    doc.Class = this.DocClass;
                                }

                                n.Message = Resources.toastDetailsGetFileCopy;
                                // Number, revision and sheet are cleared and type and LU name
                                // fixed before ProcessTemplate receives the document.
                                doc.No = string.Empty;
                                doc.Rev = string.Empty;
                                doc.Sheet = string.Empty;
                                doc.Type = "ORIGINAL";
                                doc.LuName = "DocTitle";
                                // counter pairs the n-th LU_NAME entry, in dictionary enumeration
                                // order, with the key containing KEY_REF_n.
                                int counter = 1;
                                bool connectionExist = true;
                                string failedObjectConnection = string.Empty;
                                // MODE=UNSAFE (any case) skips the existence check for each
                                // connection and is also passed on to ProcessTemplate.
                                var unsafeMode = this.Parameters.ContainsKey("MODE") && string.Compare(this.Parameters["MODE"], "UNSAFE", StringComparison.InvariantCultureIgnoreCase) == 0;
                                foreach (var sourceKeyValue in this.Parameters.Where(o => o.Key.Contains("LU_NAME")))
                                {
                                    // First throws if no key contains KEY_REF_n; the generic catch
                                    // then reports it.
                                    string targetKeyValue = this.Parameters.First(o => o.Key.Contains("KEY_REF_" + counter)).Value;
                                    // Example: LU_NAME_1=X with KEY_REF_1=Y adds connection (X, Y)
                                    // when it exists or when unsafe mode is on.
                                    if (unsafeMode || this.da.IsObjectConnectionExists(sourceKeyValue.Value, targetKeyValue))
                                    {
                                        doc.ObjectConnections.Add(
                                            new WelralinConnectionObject() { ObjectNameValue = sourceKeyValue.Value, ObjectKeyValue = targetKeyValue, ObjectKeyDescription = string.Empty, ObjectNameDescription = string.Empty });
                                    }
                                    else
                                    {
                                        // Failures are collected rather than ending the loop, so
                                        // one dialog can list every missing pair.
                                        failedObjectConnection += string.Format("{0}LuName: {1} KeyRef: {2}", Environment.NewLine, sourceKeyValue.Value, targetKeyValue);
                                        connectionExist = false;
                                    }

                                    counter++;
                                }

                                // A single missing connection stops the whole command before
                                // ProcessTemplate runs.
                                if (!connectionExist)
                                {
                                    WelralinDialog.ShowMessage(Resources.warningConnectionObject + failedObjectConnection);
                                }
                                else
                                {
                                    if (this.ProcessTemplate(ref doc, n, unsafeMode))
                                    {
                                        // Opens the produced file through the shell, so its
                                        // associated application starts.
                                        System.Diagnostics.Process.Start(Path.Combine(doc.LocalPath, doc.LocalFileName));
                                        n.Subheading = Resources.toastHeaderFinished;
                                        n.Message = Resources.toastDetailsFinished;
                                    }
                                }
                            }
                            else if (this.da.GetLastError().Contains("NO_VIEW_ACCESS"))
                            {
                                //Show no view access error message
                                WelralinDialog.ShowMessage(Resources.warningNoViewAccess);
                            }
                            else
                            {
                                //Show Error message on not get document
                                WelralinDialog.ShowMessage(Resources.warningCouldNotGetFileCopy + Environment.NewLine +
                                                       this.da.GetLastError());
                            }
                        }
                        else
                        {
                            // Template not found: the message repeats the raw arguments joined by
                            // spaces.
                            WelralinDialog.ShowMessage(Resources.warningTemplateNotFound + "\nPassed args:\n" +
                                                   this.Args.Aggregate(string.Empty,
                                                           (current, s) => current + " " + s)
                                                       .Trim());
                        }

                        // Shortens the notification's display once any non-throwing branch has
                        // finished; the early return at the environment prompt never reaches this.
                        n.Timeout = 1000;
                    }
                }
            }
            catch (NotImplementedException)
            {
                // Reports NotImplementedException with the arguments and a usage example instead
                // of the exception text.
                WelralinDialog.ShowMessage(Resources.notImplementedException + "\nPassed args:\n" +
                                       this.Args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                           .Trim() + "\nExample:\n" + Resources.exampleCommand,
                    icon: WelralinDialog.MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                // Any other exception, including the query failure thrown above, is shown in full
                // with the arguments and example.
                WelralinDialog.ShowMessage(ex + "\nPassed args:\n" +
                                       this.Args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                           .Trim() + "\nExample:\n" + Resources.exampleCommand,
                    icon: WelralinDialog.MessageBoxIcon.Error);
            }
        }
    }
}
