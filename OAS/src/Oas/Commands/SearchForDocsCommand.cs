/*
 * Starts a document search from command-line parameters, either by opening a new search dialog or
 * by passing settings to one that is already listening on named pipes. Run first tries the
 * "ValidationPipes" pipe for 500 ms; a connection marks a dialog as open, otherwise the command
 * logs on and uses the DocsManager singleton. The boolean, query and application-type parameters
 * are parsed and checked next. After that the object type and release level are validated either
 * locally against connected objects or over the validation pipe. Finally the settings are written
 * as lines to "SettingViewModelPipes", or a fresh dialog is opened when that pipe is unavailable.
 * Every rejected parameter shows the raw arguments and a usage example, then ends Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using static JaltaRix.Globals;
using WelveVia.Library.Entities;
using WelveVia.UI;
using WelveVia.UI.SearchDialogLogic.SearchDocumentLogic;
using Oas.Helpers;
using Oas.Properties;

// ReSharper disable once CheckNamespace
namespace Oas.Commands
{
    public class SearchForDocsCommand : ICommand
    {
        private readonly Dictionary<string, string> parameters;
        private readonly JaltaRix.DataAccess da;
        /// <summary>
        /// Set only on the path where no validation pipe answered; ValidAndSetObjTypeInVm runs only
        /// on that same path, so it never sees this as null.
        /// </summary>
        private DocsManager _docsManager;
        private readonly string[] _args;

        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);

        /// <summary>
        /// Replaced by DocsManager's list during object-type validation.
        /// </summary>
        private IList<ConnectedObject> connectedObjects = new List<ConnectedObject>();
        private ConnectedObject connectedObject;

        /// <summary>
        /// True only when the validation pipe connected; it decides whether the settings pipe is
        /// tried at all.
        /// </summary>
        private bool isFindDialogOpened = false;

        public SearchForDocsCommand(Dictionary<string, string> parameters, JaltaRix.DataAccess da, string[] _args)
        {
            this.parameters = parameters;
            this.da = da;
            this._args = _args;
        }

        public void Run() // ReSharper disable once InconsistentNaming
        {
            // Created before the try so the finally block can set its timeout on every exit,
            // including the early returns.
            Notification n = new Notification(Resources.msgOfficeAutomationSuite_Text, Resources.toastHeaderValidate,
                Resources.toastDetailsValidate);
            try
            {
                NamedPipeClientStream validationPipesClient =
                    new NamedPipeClientStream(".", "ValidationPipes", PipeDirection.InOut);

                try
                {
                    // Waits at most 500 ms; a timeout or other connection failure is swallowed and
                    // simply leaves the pipe unconnected.
                    validationPipesClient.Connect(500);
                } // time to search Find dialog
                catch
                {
                    //don't worry
                }

                if (validationPipesClient.IsConnected)
                {
                    isFindDialogOpened = true;
                }
                else
                {
                    LoginService.LogOn(this.da);
                    _docsManager = DocsManager.Instance;
                }

                n.Show();
                string search = string.Empty;
                string standardQuery = string.Empty;
                // Defaults when a parameter is absent or empty: key attributes and defaults on,
                // the other scopes off, and the enum's default application type.
                ADDOMSOType appType = default(ADDOMSOType);
                bool keyAttribs = true;
                bool attribs = false;
                bool objects = false;
                bool contents = false;
                bool defaults = true;

                //Parameters checker
                if (this.parameters.ContainsKey("SEARCH") && !string.IsNullOrEmpty(this.parameters["SEARCH"]))
                {
                    search = this.parameters["SEARCH"];
                }

                // bool.TryParse accepts only "true"/"false" in any case; any other non-empty text
                // shows an error and ends Run.
                if (this.parameters.ContainsKey("KEY_ATTRIB") && !string.IsNullOrEmpty(this.parameters["KEY_ATTRIB"])
                    && !bool.TryParse(this.parameters["KEY_ATTRIB"], out keyAttribs))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nKEY_ATTRIB=" + this.parameters["KEY_ATTRIB"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                if (this.parameters.ContainsKey("ATTRIB") && !string.IsNullOrEmpty(this.parameters["ATTRIB"])
                    && !bool.TryParse(this.parameters["ATTRIB"], out attribs))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nATTRIB=" + this.parameters["ATTRIB"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                if (this.parameters.ContainsKey("OBJECTS") && !string.IsNullOrEmpty(this.parameters["OBJECTS"])
                    && !bool.TryParse(this.parameters["OBJECTS"], out objects))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nOBJECTS=" + this.parameters["OBJECTS"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                if (this.parameters.ContainsKey("CONTENTS") && !string.IsNullOrEmpty(this.parameters["CONTENTS"])
                    && !bool.TryParse(this.parameters["CONTENTS"], out contents))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nCONTENTS=" + this.parameters["CONTENTS"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                if (this.parameters.ContainsKey("DEFAULT") && !string.IsNullOrEmpty(this.parameters["DEFAULT"])
                    && !bool.TryParse(this.parameters["DEFAULT"], out defaults))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nDEFAULT=" + this.parameters["DEFAULT"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                // STD_QUERY codes map to query names; an unknown code maps to empty text and is
                // rejected here.
                if (this.parameters.ContainsKey("STD_QUERY") && !string.IsNullOrEmpty(this.parameters["STD_QUERY"]))
                {
                    standardQuery = GetStrandardQuery(this.parameters["STD_QUERY"]);
                    if (string.IsNullOrEmpty(standardQuery))
                    {
                        WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nSTD_QUERY=" + this.parameters["STD_QUERY"] + "\nPassed args:\n" +
                                               this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                                   .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                            icon: WelralinDialog.MessageBoxIcon.Error);
                        return;
                    }
                }

                // APP_TYPE must parse as an ADDOMSOType name; a failed parse is rejected.
                if (this.parameters.ContainsKey("APP_TYPE") && !string.IsNullOrEmpty(this.parameters["APP_TYPE"])
                    && !Enum.TryParse(this.parameters["APP_TYPE"], out appType))
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nAPP_TYPE=" + this.parameters["APP_TYPE"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                // Searching attributes, objects or contents needs search text; key-attribute and
                // default searches may run with none.
                if (string.IsNullOrEmpty(search) && (attribs | objects | contents))
                {
                    WelralinDialog.ShowMessage(Resources.msgOracleEnterText, icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                // At least one scope must be on; since key attributes and defaults start true,
                // this fails only when both are set false and no other scope is chosen.
                if (!(attribs | objects | contents | defaults | keyAttribs))
                {
                    WelralinDialog.ShowMessage(Resources.msgChooseCondition, icon: WelralinDialog.MessageBoxIcon.Error);
                    return;
                }

                if (!validationPipesClient.IsConnected)
                {
                    // Without a listening dialog, the object type is checked against the locally
                    // loaded connected objects.
                    if (!this.ValidAndSetObjTypeInVm())
                    {
                        return;
                    }
                }
                else
                {
                    // With a dialog listening, the release level line is written first and the
                    // object type line second; only the object type gets a reply.
                    if (!ValidAndSetReleaseLevellInPipe(validationPipesClient))
                    {
                        return;
                    }

                    if (!ValidAndSetObjTypeInPipe(validationPipesClient))
                    {
                        return;
                    }
                }

                n.Subheading = Resources.toastHeaderLoading;
                n.Message = Resources.toastDetailsLoading;
                // The progress notification is closed before the dialog opens or the settings are
                // sent.
                n.Close();

                NamedPipeClientStream settingViewModelPipesClient = new NamedPipeClientStream(".",
                    "SettingViewModelPipes", PipeDirection.Out);


                // Connect() without a timeout waits until the server side is available; it is
                // attempted only after a dialog answered on the validation pipe.
                if (isFindDialogOpened)
                {
                    try
                    {
                        settingViewModelPipesClient.Connect();
                    }
                    catch (Exception)
                    {
                    }
                }

                if (!settingViewModelPipesClient.IsConnected)
                {
                    n.Subheading = Resources.toastHeaderFinished;
                    n.Message = string.Empty;
                    // Fallback: a new search dialog receives only the application type and search
                    // text, so the scope flags and standard query are not applied.
                    SearchDialog.SearchDocuments(false, appType, search);
                }
                else
                {
                    // Eight lines in fixed order: five flags as True/False, the search text, the
                    // enum name and the mapped standard query; disposing the writer also closes
                    // the pipe.
                    using (StreamWriter stream = new StreamWriter(settingViewModelPipesClient))
                    {
                        stream.WriteLine(attribs);
                        stream.WriteLine(objects);
                        stream.WriteLine(contents);
                        stream.WriteLine(defaults);
                        stream.WriteLine(keyAttribs);
                        stream.WriteLine(search);
                        stream.WriteLine(appType);
                        stream.WriteLine(standardQuery);
                        stream.Flush();
                    }
                }
            }
            catch (NotImplementedException)
            {
                WelralinDialog.ShowMessage(Resources.notImplementedException + "\nPassed args:\n" +
                                       this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                           .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                    icon: WelralinDialog.MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                WelralinDialog.ShowMessage(ex + "\nPassed args:\n" +
                                       this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                           .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                    icon: WelralinDialog.MessageBoxIcon.Error);
            }
            finally
            {
                n.Timeout = 1000;
            }
        }

        /// <summary>
        /// Always one request line and one reply line, so the exchange stays in step: the object
        /// type is written and a boolean read back, or an empty line is written and its reply
        /// discarded.
        /// </summary>
        private bool ValidAndSetObjTypeInPipe(NamedPipeClientStream validationPipesClient)
        {
            if (this.parameters.ContainsKey("OBJ_TYPE") && !string.IsNullOrEmpty(this.parameters["OBJ_TYPE"]))
            {
                StreamWriter writer = new StreamWriter(validationPipesClient) { AutoFlush = true };
                StreamReader reader = new StreamReader(validationPipesClient);
                writer.WriteLine(this.parameters["OBJ_TYPE"]);
                // A reply that is not "True" or "False", or a closed stream, makes bool.Parse
                // throw; Run's generic handler reports it.
                bool isValid = bool.Parse(reader.ReadLine());
                if (!isValid)
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nOBJ_TYPE=" + this.parameters["OBJ_TYPE"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return false;
                }
            }
            else
            {
                StreamWriter writer = new StreamWriter(validationPipesClient) { AutoFlush = true };
                StreamReader reader = new StreamReader(validationPipesClient);
                writer.WriteLine(string.Empty);
                reader.ReadLine();
            }

            return true;
        }

        /// <summary>
        /// Writes one line and reads nothing back: the mapped release level, or "Latest" when
        /// RLS_LVL is absent; an unknown code writes nothing and fails.
        /// </summary>
        private bool ValidAndSetReleaseLevellInPipe(NamedPipeClientStream validationPipesClient)
        {
            if (this.parameters.ContainsKey("RLS_LVL") && !string.IsNullOrEmpty(this.parameters["RLS_LVL"]))
            {
                StreamWriter writer = new StreamWriter(validationPipesClient) { AutoFlush = true };
                StreamReader reader = new StreamReader(validationPipesClient);

                string releaseLevelValue = GetReleaseLevelValue(this.parameters["RLS_LVL"]);
                if (releaseLevelValue == null)
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nRLS_LVL=" + this.parameters["RLS_LVL"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return false;
                }

                writer.WriteLine(releaseLevelValue);
            }
            else
            {
                StreamWriter writer = new StreamWriter(validationPipesClient) { AutoFlush = true };
                writer.WriteLine("Latest");
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive match of OBJ_TYPE against each connected object's name, with null names
        /// treated as empty; an absent OBJ_TYPE passes without loading the list.
        /// </summary>
        bool ValidAndSetObjTypeInVm()
        {
            if (this.parameters.ContainsKey("OBJ_TYPE") && !string.IsNullOrEmpty(this.parameters["OBJ_TYPE"]))
            {
                this.connectedObjects = this._docsManager.ConnectedObjects;
                this.connectedObject =
                    this.connectedObjects.FirstOrDefault(o =>
                        (string.IsNullOrEmpty(o.ObjectNameValue) ? string.Empty : o.ObjectNameValue).Equals(
                            this.parameters["OBJ_TYPE"],
                            StringComparison.OrdinalIgnoreCase));
                if (this.connectedObject == null)
                {
                    WelralinDialog.ShowMessage(Resources.warningCheckInputParams + "\nOBJ_TYPE=" + this.parameters["OBJ_TYPE"] + "\nPassed args:\n" +
                                           this._args.Aggregate(string.Empty, (current, s) => current + " " + s)
                                               .Trim() + "\nExample:\n" + Resources.exampleSearchCommand,
                        icon: WelralinDialog.MessageBoxIcon.Error);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a code case-insensitively to a query name, for example "prelim" to "Preliminary";
        /// unknown codes give empty text, which Run rejects.
        /// </summary>
        string GetStrandardQuery(string standardQueryCode)
        {
            if (standardQueryCode.Equals("CHECKOUT", StringComparison.OrdinalIgnoreCase))
            {
                return "CheckedOut";
            }
            else if (standardQueryCode.Equals("PRELIM", StringComparison.OrdinalIgnoreCase))
            {
                return "Preliminary";
            }
            else if (standardQueryCode.Equals("APPROVE", StringComparison.OrdinalIgnoreCase))
            {
                return "Approval";
            }
            else if (standardQueryCode.Equals("DISTR", StringComparison.OrdinalIgnoreCase))
            {
                return "Distributed";
            }
            else if (standardQueryCode.Equals("RELEASED", StringComparison.OrdinalIgnoreCase))
            {
                return "Released";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Case-insensitive, with "latest_released" giving "Latest_released"; null rather than
        /// empty marks an unknown code for the caller.
        /// </summary>
        string GetReleaseLevelValue(string releaseLevelCode)
        {
            if (releaseLevelCode.Equals("LATEST", StringComparison.OrdinalIgnoreCase))
            {
                return "Latest";
            }
            else if (releaseLevelCode.Equals("LATEST_RELEASED", StringComparison.OrdinalIgnoreCase))
            {
                return "Latest_released";
            }
            else
            {
                return null;
            }
        }
    }
}
