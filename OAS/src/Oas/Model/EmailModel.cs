/*
 * Builds Outlook e-mails and meeting appointments from SQL held in profile entries, and attaches
 * documents whose bytes come back from those queries. Two call paths exist: GetDocListDetails and
 * then GenerateOutlookMail, which ends in OutlookCreteMail; or GetAttachmentsListDetails and then
 * CreateOutlookItem. The details methods log on once and cache the document query in
 * _PODocListSQL. They also keep the first document result in save_Dt, guarded by _docExecuted, so
 * later calls on the same instance reuse it. DocGenerate writes each document row to a temp file
 * named "Copy of " plus the cleaned name, and every attach loop rebuilds that same path. Keys are
 * spliced into the SQL text as quoted literals through SqlLiteral.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using JaltaRix;
using Welralin.Fnd.DataAccess;
using Microsoft.Office.Interop.Outlook;
using Welralin.Fnd.Base;
using Oas.Helpers;
using WelralinFndWPF.Controls;
using Oas.Properties;
using WelralinFndWPF.Notifications;
using MarkupConverter;
using System.Diagnostics;
using System.Windows.Documents;
using System.Text.RegularExpressions;

namespace Oas.Model
{
    /// <summary>
    /// State lives in instance fields across calls, so the details call and the later generate or
    /// create call must be made on the same instance.
    /// </summary>
    public class EmailModel
    {
        #region model declarations & constructors
        /// <summary>
        /// Current document table; column 0 is read as the file name and column 1 as the file bytes
        /// by DocGenerate and the attach loops. It is replaced by query results, by copies of
        /// save_Dt, or by the filtered selection in GenerateOutlookMail.
        /// </summary>
        public DataTable Dt = new DataTable();
        public string purchaseOrdernumber = "";

        /// <summary>
        /// Document-list query text with the key already substituted. Once it is set, both details
        /// methods take it as it stands, so a later call with another key on this instance still
        /// uses the text built for the first key.
        /// </summary>
        string _PODocListSQL = string.Empty;
        /// <summary>
        /// Contacts query text, built only on the first pass that fills _PODocListSQL.
        /// </summary>
        string _contactsSQL = string.Empty;
        /// <summary>
        /// Loaded only when the history flag is true on that first pass; GenerateOutlookMail
        /// executes it with the order_no_ and doc_list_ parameters.
        /// </summary>
        string _updatePOHistorySQL = string.Empty;
        /// <summary>
        /// Loaded under the same condition as _updatePOHistorySQL; GenerateOutlookMail executes it
        /// with order_no_ and doc_id_list_.
        /// </summary>
        string _DocHistorySQL = string.Empty;
        /// <summary>
        /// Names of the selected documents (column 3), joined with "; ", e.g. "Invoice.pdf;
        /// Terms.pdf".
        /// </summary>
        string _docList = string.Empty;
        /// <summary>
        /// Columns 4 to 7 of each selected row, separated by field_separator, with each row ended
        /// by record_separator; two rows give
        /// A1&lt;31&gt;B1&lt;31&gt;C1&lt;31&gt;D1&lt;30&gt;A2&lt;31&gt;B2&lt;31&gt;C2&lt;31&gt;D2&lt;30&gt;.
        /// </summary>
        string _docIdList = string.Empty;

        /// <summary>
        /// Filled from the global connection after a successful logon; it is also passed into the
        /// profile-missing warning.
        /// </summary>
        private string _user = string.Empty;
        private string _environment = string.Empty;
        /// <summary>
        /// Substituted for every {APPOWNER} placeholder in profile SQL.
        /// </summary>
        private string _appowner = string.Empty;
        private string _docClass = string.Empty;
        private string _docNumber = string.Empty;
        private string _doc = string.Empty;
        /// <summary>
        /// Taken from args[2]; when it is non-empty and differs from the logged-on environment, the
        /// user must confirm before anything is queried.
        /// </summary>
        private string _targetEnvironment = string.Empty;

        /// <summary>
        /// Profile "Greetings" text after {TITLE}, {NAME} and the %key% placeholders are replaced;
        /// it opens the body in OutlookCreteMail.
        /// </summary>
        private string _greetings = string.Empty;
        /// <summary>
        /// Contact addresses from column 2 joined with "; ", e.g. three rows give "a; b; c"; it
        /// goes into one To or BCC field as a whole.
        /// </summary>
        private string _emailAddress = string.Empty;
        private string _BCC = string.Empty;
        /// <summary>
        /// With exactly one contact row, name and title come from columns 1 and 0; with several,
        /// the name becomes "valued customer" and the title stays empty.
        /// </summary>
        private string _emailReceiverName = string.Empty;
        private string _emailReceiverTitle = string.Empty;

        private bool _getAttachments = true;

        /// <summary>
        /// Master copy of the first document query result. GenerateOutlookMail removes deselected
        /// rows from this table itself, so those rows stay gone for later copies.
        /// </summary>
        DataTable save_Dt = new DataTable();

        /// <summary>
        /// Profile text compared without case to "low", "high" or "normal"; each builder maps
        /// values it does not know differently.
        /// </summary>
        string _mailItemImportance = string.Empty;

        public string UserName
        {
            get { return _user; }
        }
        public string Environment
        {
            get { return _environment; }
        }
        public string TargetEnvironment
        {
            get { return _targetEnvironment; }
            set { _targetEnvironment = value; }
        }
        public string Version
        {
            get { return Welralin.Fnd.Library.WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "Unknown"); }
        }

        /// <summary>
        /// Section passed to every profile lookup in this class.
        /// </summary>
        const string _profileSection = "User/Telbera/OAS";
        /// <summary>
        /// Used whenever the caller passes a blank profile name.
        /// </summary>
        const string _welralinStandardProfile = "Telbera Standard Profile";
        /// <summary>
        /// Set only after a document query returns a table with columns; until then each details
        /// call tries the query again.
        /// </summary>
        bool _docExecuted = false;
        /// <summary>
        /// Once a logon succeeds, it is not attempted again on this instance.
        /// </summary>
        bool _loggedOn = false;
        bool _PurchaseOrder = false;
        /// <summary>
        /// Set from caller arguments. OutlookCreteMail puts the joined addresses in BCC instead of
        /// To, and the mail path of CreateOutlookItem makes every recipient BCC; the meeting path
        /// does not read it.
        /// </summary>
        bool _useBCC = false;

        /// <summary>
        /// Created on the first logon attempt by either details method. GenerateOutlookMail and
        /// CreateOutlookItem use it without creating it, so a details call must come first on the
        /// same instance.
        /// </summary>
        protected JaltaRix.DataAccess da;
        /// <summary>
        /// ASCII unit separator (31) between fields and record separator (30) after each row of
        /// _docIdList.
        /// </summary>
        const char field_separator = (char)31;
        const char record_separator = (char)30;
        #endregion model declarations & constructors

        private string globalmessage;
        /// <summary>
        /// Created and shown on the first logged-on details call, and never created again for this
        /// instance.
        /// </summary>
        private WelralinFndWPF.Notifications.Notification simpleNotification;

        /// <summary>
        /// Reads args[0] as the order number, args[1] as greeting pairs, args[2] as target
        /// environment, args[3] as profile, args[5] as history flag and args[6] as BCC flag, so at
        /// least seven elements are needed. It returns Dt in every case, which may hold a previous
        /// result or no rows when a step stops early.
        /// </summary>
        public DataTable GetDocListDetails(string[] args)
        {
            string sqlCommand = string.Empty;
            _targetEnvironment = args[2];

            string _customProfile = _welralinStandardProfile;
            // A blank or whitespace-only profile argument keeps the standard profile.
            if (!string.IsNullOrEmpty(args[3]) && !string.IsNullOrWhiteSpace(args[3]))
                _customProfile = args[3];

            bool addEntryToPOHistory = true;
            // These parses run before the try block, so text other than true or false (in any
            // case) throws FormatException to the caller.
            if (!string.IsNullOrEmpty(args[5]) && !string.IsNullOrWhiteSpace(args[5]))
                addEntryToPOHistory = bool.Parse(args[5]);

            if (!string.IsNullOrEmpty(args[6]) && !string.IsNullOrWhiteSpace(args[6]))
                _useBCC = bool.Parse(args[6]);

            #region logon
            try
            {
                // The logon is attempted only until it succeeds; later calls skip it.
                if (!_loggedOn)
                {
                    if (da == null)
                        da = new JaltaRix.DataAccess();
                    _loggedOn = LoginService.LogOn(da);
                }
                if (_loggedOn)
                {
                    _user = Globals.AGlobal._gConnection.UserID;
                    _environment = Globals.AGlobal._gConnection.Environment;
                    _appowner = Globals.AGlobal._gConnection.AppOwner;

                    if (simpleNotification == null)
                    {
                        simpleNotification = new WelralinFndWPF.Notifications.Notification(Properties.Resources.toastMailInProgress, Properties.Resources.toastDetailsLoading, Properties.Resources.toastPleaseWait);
                        simpleNotification.Show(-1);
                    }

                    // Declining the environment question returns Dt before any query runs.
                    if (!string.IsNullOrEmpty(_targetEnvironment) && _targetEnvironment != _environment)
                    {
                        if (WelralinDialog.ShowQuestion(string.Format(Properties.Resources.warningTargetEnvironment, _targetEnvironment, _environment), 0) != MessageBoxResult.Yes)
                        {
                            return Dt;
                        }
                    }
                    #region PV_PODocList
                    // Only the first pass reads the profile SQL and the contacts. Later passes
                    // reuse the cached document query, and the receiver and history fields keep
                    // their first values.
                    if (string.IsNullOrEmpty(_PODocListSQL))
                    {
                        sqlCommand = da.GetProfileEntry(_customProfile, _profileSection, "PODocList", true);
                        // Both placeholders receive the order number as a quoted literal, e.g.
                        // PO-1'2 becomes 'PO-1''2'.
                        sqlCommand = sqlCommand.Replace(":order_no_", SqlLiteral(args[0]));
                        sqlCommand = sqlCommand.Replace(":key_no_", SqlLiteral(args[0]));
                        sqlCommand = sqlCommand.Replace("{APPOWNER}", _appowner);

                        // On an empty entry, _PODocListSQL stays empty, so the next call reads the
                        // profile again.
                        if (string.IsNullOrEmpty(sqlCommand))
                        {
                            WelralinDialog.ShowWarning(string.Format(Properties.Resources.warningProfileDefinitionMissing, _user), 0);
                            return Dt;
                        }
                        _PODocListSQL = sqlCommand;

                        _contactsSQL = da.GetProfileEntry(_customProfile, _profileSection, "POemailaddress", true);
                        _contactsSQL = _contactsSQL.Replace(":order_no_", SqlLiteral(args[0]));
                        _contactsSQL = _contactsSQL.Replace(":key_no_", SqlLiteral(args[0]));
                        _contactsSQL = _contactsSQL.Replace("{APPOWNER}", _appowner);

                        // _PODocListSQL is already stored at this point, so when this returns
                        // early, a later call takes the cached branch and does not run the
                        // contacts query again.
                        DataTable Contacts = da.RunSqlQuery(_contactsSQL);
                        if (Contacts == null)
                        {
                            WelralinDialog.ShowWarning(string.Format(Properties.Resources.warningNoMailRecepientFound, args[0]), 0);
                            return Dt;
                        }
                        // With zero contact rows, the address and receiver fields keep their
                        // earlier values, which are empty on a first run.
                        if (Contacts.Rows.Count > 0)
                        {
                            for (int i = 0; i < Contacts.Rows.Count; i++)
                            {
                                if (i == 0)
                                    _emailAddress = Contacts.Rows[i][2].ToString();
                                else
                                    _emailAddress = _emailAddress + "; " + Contacts.Rows[i][2].ToString();
                            }
                            if (Contacts.Rows.Count == 1)
                            {
                                _emailReceiverName = Contacts.Rows[0][1].ToString();
                                _emailReceiverTitle = Contacts.Rows[0][0].ToString();
                            }
                            else
                            {
                                _emailReceiverName = "valued customer";
                                _emailReceiverTitle = "";
                            }
                        }
                        // Loads the history SQL only when the flag is true. GenerateOutlookMail
                        // reads args[5] again on its own, so both calls need the same value for
                        // the statements to be filled.
                        if (addEntryToPOHistory)
                        {
                            _updatePOHistorySQL = da.GetProfileEntry(_customProfile, _profileSection, "UpdatePOHistory", true);
                            _updatePOHistorySQL = _updatePOHistorySQL.Replace("{APPOWNER}", _appowner);

                            _DocHistorySQL = da.GetProfileEntry(_customProfile, _profileSection, "DocHistory", true);
                            _DocHistorySQL = _DocHistorySQL.Replace("{APPOWNER}", _appowner);
                        }
                    }
                    else
                    {
                        sqlCommand = _PODocListSQL;
                    }
                    #endregion PV_PODocList
                    #region PV_Greeting
                    // The first query result is kept in save_Dt. A null table or one without
                    // columns is only logged, and _docExecuted stays false so the query is retried
                    // next time.
                    if (!_docExecuted)
                    {
                        Dt = da.RunSqlQuery(sqlCommand);

                        if (Dt == null || Dt.Columns.Count == 0)
                        {
                            string _genMsg = string.Format(Properties.Resources.CreateOutlookMail_DocumentTextError, args[0], _user);
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(_genMsg);
                            return Dt;
                        }
                        save_Dt = Dt.Copy();
                        _docExecuted = true;
                    }
                    else
                        Dt = save_Dt.Copy();

                    // Read on every call, not cached, so each call rebuilds the greeting from the
                    // current receiver title and name.
                    _greetings = da.GetProfileEntry(_customProfile, _profileSection, "Greetings", false);
                    _greetings = _greetings.Replace("{TITLE}", _emailReceiverTitle);
                    _greetings = _greetings.Replace("{NAME}", _emailReceiverName);

                    // args[1] holds comma-separated key=value pairs. Curly quotes become spaces
                    // before trimming, so “ref=42”, site=North replaces %ref% with 42 and %site%
                    // with North. For a=b=c only b is used.
                    if (!string.IsNullOrEmpty(_greetings))
                    {
                        Regex re = new Regex(",");
                        string[] keyValue = re.Split(args[1].Replace('“', ' ').Replace('”', ' '));
                        for (int i = 0; i <= keyValue.Length - 1; i++)
                        {
                            string primary = keyValue[i].Trim();
                            if (primary.Contains("="))
                            {
                                string[] primary2 = primary.Split(new char[] { '=' });
                                _greetings = _greetings.Replace("%" + primary2[0] + "%", primary2[1]);
                            }
                            else
                            {
                                // A token without "=" stops here, and so does an empty args[1]
                                // whenever a greeting is set, because it splits into one empty
                                // token. Dt is already filled, but the importance is not read.
                                WelralinDialog.ShowWarning(Properties.Resources.CreateOutlookMail_ErrorGreetingsParameters, 0);
                                return Dt;
                            }
                        }
                    }
                    _mailItemImportance = da.GetProfileEntry(_customProfile, _profileSection, "MailItemImportance", false);
                }
                else
                {
                    // Clear removes rows but keeps the columns of any earlier result.
                    Dt.Clear();
                    return Dt;
                }

                #endregion PV_Greeting
            }
            catch (System.Exception e)
            {
                // Any exception is only logged, and Dt is returned in whatever state it reached.
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(e);
            }
            #endregion logon

            return Dt;
        }

        /// <summary>
        /// docList is the user's selection. A row whose column 0 reads "False" removes every
        /// save_Dt row whose column 2 equals that row's column 1. The method then writes the
        /// history entries, points Dt at the result and creates the mail only if rows remain. It
        /// needs a prior GetDocListDetails call on this instance.
        /// </summary>
        public bool GenerateOutlookMail(DataTable docList, string[] args)
        {
            string poNumber = args[0];
            bool addEntryToPOHistory = true;
            // Parsed outside any try block, so text that is not true or false throws to the
            // caller.
            if (!string.IsNullOrEmpty(args[5]) && !string.IsNullOrWhiteSpace(args[5]))
                addEntryToPOHistory = bool.Parse(args[5]);
            // An empty selection shows a warning and returns false before anything is filtered.
            if (docList.Rows.Count <= 0)
            {
                WelralinDialog.ShowWarning(Properties.Resources.CreateOutlookMail_HvntAttch, 0);
                return false;
            }
            // A reference to save_Dt, not a copy, so the removals below also change what later
            // details calls copy.
            DataTable dtDocList = save_Dt;
            _docIdList = string.Empty;
            _docList = string.Empty;

            if (dtDocList != null)
            {
                for (int i = 0; i < docList.Rows.Count; i++)
                {
                    // Only the exact text "False" counts as deselected; any other value, including
                    // an empty one, keeps the document.
                    if (docList.Rows[i].ItemArray[0].ToString() == "False")
                    {
                        // Walks backwards so RemoveAt does not shift rows that are not yet
                        // visited. Every row with a matching id is removed, not only the first.
                        for (int j = dtDocList.Rows.Count - 1; j >= 0; j--)
                        {
                            if (docList.Rows[i].ItemArray[1].ToString() == dtDocList.Rows[j].ItemArray[2].ToString())
                                dtDocList.Rows.RemoveAt(j);
                        }
                    }
                }

                for (int k = 0; k < dtDocList.Rows.Count; k++)
                {
                    _docIdList = _docIdList + dtDocList.Rows[k].ItemArray[4] + field_separator + dtDocList.Rows[k].ItemArray[5] + field_separator + dtDocList.Rows[k].ItemArray[6] + field_separator + dtDocList.Rows[k].ItemArray[7] + record_separator;
                    _docList = _docList + (k > 0 ? "; " : string.Empty) + dtDocList.Rows[k].ItemArray[3];
                }
            }
            else
                return false;

            // A failed history statement shows a warning and logs it, but the mail is still
            // created.
            if (dtDocList.Rows.Count > 0)
            {
                //Append item to PO History
                if (addEntryToPOHistory)
                {
                    DBCommand update = new DBCommand();
                    update.CommandString = _updatePOHistorySQL;
                    // Values are bound as input parameters named order_no_ and doc_list_, not
                    // spliced into the SQL text.
                    update.Columns.Add(new DBAttribute("order_no_", poNumber, WELRALINAttrType.STRING, WELRALINAttrDirection.INPUT_PARAMETER));
                    update.Columns.Add(new DBAttribute("doc_list_", _docList, WELRALINAttrType.STRING, WELRALINAttrDirection.INPUT_PARAMETER));
                    if (!da.ExecuteDbCommand(update))
                    {
                        WelralinDialog.ShowWarning(Properties.Resources.warningUpdatePOHistoryFailed, 0);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(Properties.Resources.warningUpdatePOHistoryFailed);
                    }

                    DBCommand Insert = new DBCommand();
                    Insert.CommandString = _DocHistorySQL;
                    Insert.Columns.Add(new DBAttribute("order_no_", poNumber, WELRALINAttrType.STRING, WELRALINAttrDirection.INPUT_PARAMETER));
                    Insert.Columns.Add(new DBAttribute("doc_id_list_", _docIdList, WELRALINAttrType.STRING, WELRALINAttrDirection.INPUT_PARAMETER));
                    if (!da.ExecuteDbCommand(Insert))
                    {
                        WelralinDialog.ShowWarning(Properties.Resources.warningUpdateDocHistoryFailed, 0);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(Properties.Resources.warningUpdateDocHistoryFailed);
                    }
                }
            }
            else
            {
                WelralinDialog.ShowWarning(Properties.Resources.warningNoDocumentsSelected, 0);
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(Properties.Resources.warningNoDocumentsSelected);
            }

            // Dt now holds only the selected rows, so DocGenerate and the attach loop use the same
            // set.
            Dt = dtDocList;

            // The && skips OutlookCreteMail when no rows remain, so nothing is written to disk in
            // that case.
            return dtDocList.Rows.Count > 0 && OutlookCreteMail(args);
        }
        /// <summary>
        /// Writes column 1 of each Dt row as bytes to the temp folder under "Copy of " plus the
        /// cleaned column 0; e.g. "Q3/plan?.pdf" becomes "Copy of Q3plan.pdf". A null Dt returns
        /// true so the item is built without attachments.
        /// </summary>
        public bool DocGenerate()
        {
            string file = string.Empty;
            try
            {
                if (Dt == null)
                {
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("No documents found to be added to the message/appointment.  Continuing without attachments.");
                    return true;
                }
                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    Object obj = Dt.Rows[i].ItemArray[1];
                    byte[] fileContent = new byte[0];
                    // A value whose text is empty, such as DBNull, gives a zero-length file; any
                    // other non-byte[] value makes the cast throw into the catch below.
                    if (obj.ToString().Length > 0)
                        fileContent = (byte[])obj;

                    // create new file name and store it in a temp location
                    file = Path.Combine(Path.GetTempPath(), CleanFileName("Copy of " + Dt.Rows[i].ItemArray[0]));
                    // File.Create overwrites an existing file, so two rows that clean to the same
                    // name leave one file with the later row's bytes, and both attachments point
                    // at it.
                    using (BinaryWriter Writer = new BinaryWriter(File.Create(file)))
                    {
                        Writer.Write(fileContent);
                        Writer.Flush();
                        Writer.Close();
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                // Files written before the failure stay in the temp folder; the dialog names the
                // path being written when the exception was thrown.
                string msg = string.Format("OAS.exe - Error writing attachment files to temporary local storage, reason: \n{0}", e.Message);
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(msg);
                WelralinDialog.ShowWarning(string.Format("OAS.exe - Error writing attachment file '{0}' to temporary local storage", file), 0);
                return false;
            }
        }
        /// <summary>
        /// Builds the purchase-order mail from the fields GetDocListDetails and GenerateOutlookMail
        /// prepared. args[4] is a format string with {0} for the order number, e.g. "Order {0}
        /// documents" with 4711 gives "Order 4711 documents". It returns true once the modal window
        /// is closed.
        /// </summary>
        bool OutlookCreteMail(string[] args)
        {
            string poNumber = args[0];

            string _mailSubject = "Purchase Order number: {0}";
            if (!string.IsNullOrEmpty(args[4]))
                _mailSubject = args[4];

            // This runs before the try block, so a subject with placeholders other than {0} makes
            // string.Format throw to the caller.
            string subject = string.Format(_mailSubject, poNumber);

            // Attachment files must exist before Outlook adds them by path; a write failure
            // returns false before Outlook is touched.
            if (!DocGenerate())
                return false;
            try
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Creating Outlook message");

                Microsoft.Office.Interop.Outlook.Application oApp;

                try
                {
                    // When an OUTLOOK process is found, the running instance is fetched; otherwise
                    // a new one is started. Any failure warns and returns false.
                    if (System.Diagnostics.Process.GetProcessesByName("OUTLOOK").Any())
                    {
                        oApp = (Microsoft.Office.Interop.Outlook.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application");
                    }
                    else
                    {
                        oApp = new Microsoft.Office.Interop.Outlook.Application();
                    }
                }
                catch (System.Exception e)
                {
                    string warning = "Could not get instance of Outlook application" + System.Environment.NewLine + e.Message;
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(warning);
                    WelralinDialog.ShowWarning(warning, 0);
                    return false;
                }

                MailItem oMsg = (MailItem)oApp.CreateItem(OlItemType.olMailItem);

                oMsg.Subject = subject;
                if (_useBCC)
                {
                    oMsg.BCC = _emailAddress;
                }
                else
                {
                    oMsg.To = _emailAddress;
                }

                String strBody = "";
                // The HTML lists the greeting, a blank line, the subject and then one "Copy of"
                // line per attachment, matching the files added.
                strBody = "<font size='3'>" + _greetings + " <br> <br>";
                strBody = strBody + subject.Trim() + " <br> ";

                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    string fileName = Path.Combine(Path.GetTempPath(), CleanFileName("Copy of " + Dt.Rows[i].ItemArray[0]));
                    // Rebuilds the path exactly as DocGenerate did; if the two differ,
                    // Attachments.Add cannot find the file.
                    oMsg.Attachments.Add(fileName, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                    strBody = strBody + "Copy of " + Dt.Rows[i].ItemArray[0] + " <br> ";
                }

                strBody += "</font></BODY>";

                // The inspector is activated before HTMLBody is read, so whatever Outlook has
                // already put into the new item stays after the generated HTML.
                oMsg.GetInspector.Activate();
                string HTMLBody = oMsg.HTMLBody;
                oMsg.HTMLBody = "<HTML>" + strBody + "</HTML>" + HTMLBody;

                // Here an empty or unknown value sets low importance, whereas CreateOutlookItem
                // falls back to normal.
                switch (_mailItemImportance.ToLower())
                {
                    case "low":
                        oMsg.Importance = OlImportance.olImportanceLow;
                        break;
                    case "high":
                        oMsg.Importance = OlImportance.olImportanceHigh;
                        break;
                    case "normal":
                        oMsg.Importance = OlImportance.olImportanceNormal;
                        break;
                    default:
                        oMsg.Importance = OlImportance.olImportanceLow;
                        break;
                }

                // Display(true) is modal, so this returns only after the user closes the window,
                // whether or not the mail was sent.
                oMsg.Display(true);


                return true;
            }
            catch (System.Exception e)
            {
                string warning = "Could not create a new E-mail message, reason:" + System.Environment.NewLine + e.Message;
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(warning);
                WelralinDialog.ShowWarning(Properties.Resources.warningCreateEMailFailed, 0);
            }

            return false;
        }

        /// <summary>
        /// Reads meetingArgs[0] as the attachments flag, [1] as profile, [2] as key, [3] as BCC
        /// flag and [4] as fetch-first flag, so at least five elements are needed. It reads the
        /// "DocList" entry and shares _PODocListSQL, save_Dt and _docExecuted with
        /// GetDocListDetails.
        /// </summary>
        public DataTable GetAttachmentsListDetails(string[] meetingArgs)
        {
            string sqlCommand = string.Empty;
            string key = string.Empty;

            string _customProfile = _welralinStandardProfile;
            bool retrieveAttachmentsFirst = true;
            // Only "true" in any case sets the flag to true; any other non-blank text sets it to
            // false.
            if (!string.IsNullOrWhiteSpace(meetingArgs[0]))
                _getAttachments = (meetingArgs[0].ToUpper() == "TRUE");
            if (!string.IsNullOrEmpty(meetingArgs[1]) && !string.IsNullOrWhiteSpace(meetingArgs[1]))
                _customProfile = meetingArgs[1];
            if (!string.IsNullOrWhiteSpace(meetingArgs[2]))
                key = meetingArgs[2];
            if (!string.IsNullOrWhiteSpace(meetingArgs[3]))
                _useBCC = (meetingArgs[3].ToUpper() == "TRUE");

            if (!string.IsNullOrWhiteSpace(meetingArgs[4]))
                retrieveAttachmentsFirst = Convert.ToBoolean(meetingArgs[4]);

            #region logon

            try
            {
                if (!_loggedOn)
                {
                    if (da == null)
                        da = new JaltaRix.DataAccess();
                    _loggedOn = LoginService.LogOn(da);
                }
                if (_loggedOn)
                {
                    _user = Globals.AGlobal._gConnection.UserID;
                    _environment = Globals.AGlobal._gConnection.Environment;
                    _appowner = Globals.AGlobal._gConnection.AppOwner;

                    if (simpleNotification == null)
                    {
                        simpleNotification = new WelralinFndWPF.Notifications.Notification("Creating Outlook item", Properties.Resources.toastDetailsLoading, Properties.Resources.toastPleaseWait);
                        simpleNotification.Show(-1);
                    }

                    #region PV_Greeting

                    // If GetDocListDetails already filled _PODocListSQL on this instance, its
                    // query is used and the DocList entry is never read.
                    if (string.IsNullOrEmpty(_PODocListSQL))
                    {
                        sqlCommand = da.GetProfileEntry(_customProfile, _profileSection, "DocList", true);
                        sqlCommand = sqlCommand.Replace("{APPOWNER}", _appowner);

                        // With a blank key, the placeholders stay in the query text unchanged.
                        if (!string.IsNullOrWhiteSpace(key))
                        {
                            sqlCommand = sqlCommand.Replace(":order_no_", SqlLiteral(key));
                            sqlCommand = sqlCommand.Replace(":key_no_", SqlLiteral(key));
                        }

                        // Unlike GetDocListDetails, a missing entry is only logged here and no
                        // dialog is shown.
                        if (string.IsNullOrEmpty(sqlCommand))
                        {
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("DocList: no query found (PODocListSQL). Old message: " + string.Format(Properties.Resources.warningProfileDefinitionMissing, _user));
                            return Dt;
                        }
                        _PODocListSQL = sqlCommand;
                    }
                    else
                    {
                        sqlCommand = _PODocListSQL;
                    }

                    if (!_docExecuted)
                    {
                        // When fetching first is off and nothing ran yet, no query runs and Dt
                        // keeps its earlier content, which is an empty table on a fresh instance.
                        if (retrieveAttachmentsFirst)
                        {
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Getting attachments.");
                            Dt = da.RunSqlQuery(sqlCommand);

                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Attachments query:" + sqlCommand);
                            if (Dt == null || Dt.Columns.Count == 0)
                            {
                                string _genMsg = string.Format(Properties.Resources.CreateOutlookMail_DocumentTextError, key, _user);
                                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(_genMsg);
                                return Dt;
                            }
                            save_Dt = Dt.Copy();
                            _docExecuted = true;
                        }
                    }
                    else
                    {
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Else Got attachments.");
                        Dt = save_Dt.Copy();
                    }

                    _mailItemImportance = da.GetProfileEntry(_customProfile, _profileSection, "MailItemImportance", false);
                }
                else
                {
                    // A failed logon clears the rows and returns the same table.
                    Dt.Clear();
                    return Dt;
                }

                #endregion PV_Greeting
            }
            catch (System.Exception e)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(e);
            }
            #endregion logon

            return Dt;
        }

        /// <summary>
        /// Reads args[0] as send flag, [1] as profile, [2] as key, [3] as BCC flag, [4] as
        /// attachments flag and [5] as custom-key flag, so at least six elements are needed. It
        /// needs da from a prior details call; without it, the first use throws into the catch,
        /// which warns and returns false.
        /// </summary>
        public bool CreateOutlookItem(string[] args, bool meeting = true)
        {
            bool sendImmediately = false;

            string _customProfile = _welralinStandardProfile;
            string key = string.Empty;
            string subject = string.Empty;
            string greeting = string.Empty;
            string locationName = string.Empty;
            string senderAccountName = string.Empty;
            string _customKey = string.Empty;
            string bodyText = string.Empty;
            string location = string.Empty;
            string optContactsQuery = string.Empty;
            string contactsQuery = string.Empty;
            string postRunUpdate = string.Empty;
            string subjectQuery = string.Empty;
            string dateTime = string.Empty;
            string customKeyQuery = string.Empty;

            string _senderEmailAccount = string.Empty;
            bool useCustomProfileKeyValue = true;

            if (!string.IsNullOrWhiteSpace(args[0]))
            {
                // Only "true" in any case turns these flags on, except useCustomProfileKeyValue,
                // which only "false" in any case turns off.
                sendImmediately = (args[0].ToUpper() == "TRUE");
            }
            if (!string.IsNullOrEmpty(args[1]) && !string.IsNullOrWhiteSpace(args[1]))
            {
                _customProfile = args[1];
            }
            if (!string.IsNullOrWhiteSpace(args[2]))
            {
                key = args[2];
            }
            if (!string.IsNullOrWhiteSpace(args[3]))
            {
                _useBCC = (args[3].ToUpper() == "TRUE");
            }
            if (!string.IsNullOrWhiteSpace(args[4]))
            {
                _getAttachments = (args[4].ToUpper() == "TRUE");
            }
            if (!string.IsNullOrWhiteSpace(args[5]))
            {
                useCustomProfileKeyValue = !(args[5].ToUpper() == "FALSE");
            }

            // Attachment files are written first; if that fails, the method returns false without
            // creating any item.
            if (DocGenerate())
            {
                try
                {
                    if (meeting)
                    {
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Creating Outlook meeting appointment");
                    }
                    else
                    {
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Creating Outlook mail item");
                    }

                    Microsoft.Office.Interop.Outlook.Application oApp;
                    
                    try
                    {
                        if (Process.GetProcessesByName("OUTLOOK").Any())
                        {
                            oApp = (Microsoft.Office.Interop.Outlook.Application)System.Runtime.InteropServices.Marshal.GetActiveObject("Outlook.Application");
                        }
                        else
                        {
                            oApp = new Microsoft.Office.Interop.Outlook.Application();
                        }
                    }
                    catch (System.Exception e)
                    {
                        string warning = "Could not get instance of Outlook application" + System.Environment.NewLine + e.Message;
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(warning);
                        WelralinDialog.ShowWarning(warning, 0);
                        return false;
                    }

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Started " + DateTime.Now.ToLongTimeString());
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("----------------------------------");

                    // These entries are read on every call, not cached like the document query.
                    bodyText = da.GetProfileEntry(_customProfile, _profileSection, "Body", true);
                    contactsQuery = da.GetProfileEntry(_customProfile, _profileSection, "Contacts", true);
                    optContactsQuery = da.GetProfileEntry(_customProfile, _profileSection, "ContactsOptional", true);
                    postRunUpdate = da.GetProfileEntry(_customProfile, _profileSection, "PostRunUpdate", true);
                    subjectQuery = da.GetProfileEntry(_customProfile, _profileSection, "Subject", true);

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_Body query:" + bodyText);
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_Contacts query:" + contactsQuery);
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_ContactsOptional query:" + optContactsQuery);
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_PostRunUpdate query:" + postRunUpdate);
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_Subject query:" + subjectQuery);

                    if (meeting)
                    {
                        dateTime = da.GetProfileEntry(_customProfile, _profileSection, "DateTime", true);
                        location = da.GetProfileEntry(_customProfile, _profileSection, "Location", true);

                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_DateTime query:" + dateTime);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_Location query:" + location);
                    }

                    // INSTITUTION SPECIFIC EXTENSION FOR SENDER E-MAIL
                    DataTable dtOFrom = new DataTable();

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Using alternative Outlook email account for sending e-mail: '" + _senderEmailAccount + "' (Yes/No)");
                    if (!string.IsNullOrEmpty(_senderEmailAccount) && !string.IsNullOrWhiteSpace(_senderEmailAccount))
                    {
                        _senderEmailAccount = _senderEmailAccount.Replace(":key_no_", SqlLiteral(key));
                        dtOFrom = da.RunSqlQuery(_senderEmailAccount);

                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("FromSender row count:" + dtOFrom.Rows.Count.ToString());
                        if (dtOFrom.Rows.Count > 0)
                        {
                            senderAccountName = dtOFrom.Rows[0][0].ToString();
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("FromSender account: '" + senderAccountName + "'");
                        }
                    }

                    subjectQuery = subjectQuery.Replace(":key_no_", SqlLiteral(key));

                    // The first cell of the first row becomes the subject; a null or empty result
                    // leaves it empty.
                    DataTable dtSubject = da.RunSqlQuery(subjectQuery);

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Subject rows found:" + (dtSubject?.Rows.Count ?? 0));
                    if (dtSubject != null && dtSubject.Rows.Count > 0)
                    {
                        subject = dtSubject.Rows[0][0].ToString();
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Subject result:" + subject);
                    }
                    bodyText = bodyText.Replace(":key_no_", SqlLiteral(key));

                    // The first cell of the first row is Markdown text, converted later to HTML or
                    // RTF depending on the item type.
                    DataTable dtbodyText = da.RunSqlQuery(bodyText);

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("bodyText row count:" + (dtbodyText?.Rows.Count ?? 0));
                    if (dtbodyText != null && dtbodyText.Rows.Count > 0)
                    {
                        greeting = dtbodyText.Rows[0][0].ToString();
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("E-mail body:" + greeting);
                    }

                    optContactsQuery = optContactsQuery.Replace(":key_no_", SqlLiteral(key));
                    contactsQuery = contactsQuery.Replace(":key_no_", SqlLiteral(key));
                    // Both contact queries run before any item is created. Only a null
                    // required-contacts result stops the method; a null optional result is
                    // ignored.
                    DataTable dtContacts = da.RunSqlQuery(contactsQuery);
                    DataTable dtOptContacts = da.RunSqlQuery(optContactsQuery);

                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_Contacts row count:" + (dtContacts == null ? "0" : dtContacts.Rows.Count.ToString()));
                    if (dtContacts == null)
                    {
                        WelralinDialog.ShowWarning(Properties.Resources.warningNoReceipientsFound, 0);
                        return false;
                    }

                    if (meeting)
                    {
                        AppointmentItem oAppointmentItem = (AppointmentItem)oApp.CreateItem(OlItemType.olAppointmentItem);

                        oAppointmentItem.MeetingStatus = OlMeetingStatus.olMeeting;

                        DateTime startDateTime;
                        DateTime endDateTime;
                        // Default slot is tomorrow from 10:00 to 11:30 local time; e.g. called on
                        // a Monday, it gives Tuesday 10:00–11:30.
                        startDateTime = DateTime.Today.AddDays(1).AddHours(10.0);
                        endDateTime = DateTime.Today.AddDays(1).AddHours(11.0).AddMinutes(30.0);

                        dateTime = dateTime.Replace(":key_no_", SqlLiteral(key));

                        DataTable testDT = da.RunSqlQuery(dateTime);
                        // Only the column count is checked. A result with columns but no rows
                        // makes Rows[0] throw into the catch, and the cell text is parsed with the
                        // current culture.
                        if (testDT != null && testDT.Columns.Count > 0)
                        {
                            startDateTime = DateTime.Parse(testDT.Rows[0].ItemArray[0].ToString());
                            endDateTime = DateTime.Parse(testDT.Rows[0].ItemArray[1].ToString());
                        }
                        oAppointmentItem.Start = startDateTime;
                        oAppointmentItem.End = endDateTime;
                        oAppointmentItem.Subject = subject;

                        DataTable dtlocation;
             

                        // Markdown becomes HTML, then RTF, and is stored as bytes of
                        // Encoding.Default because RTFBody takes a byte array.
                        string header = Markdig.Markdown.ToHtml(greeting);

                        string rtf = new MarkupConverter.MarkupConverter().ConvertHtmlToRtf(header);

                        oAppointmentItem.RTFBody = Encoding.Default.GetBytes(rtf);

                        location = location.Replace(":key_no_", SqlLiteral(key));

                        dtlocation = da.RunSqlQuery(location);

                        if (dtlocation != null)
                        {
                            if (dtlocation.Rows.Count > 0)
                            {
                                locationName = dtlocation.Rows[0][0].ToString();
                            }
                        }

                        oAppointmentItem.Location = locationName;
                        // Uses the same path rule as DocGenerate so each attachment finds its temp
                        // file.
                        if (Dt != null)
                        {
                            for (int i = 0; i < Dt.Rows.Count; i++)
                            {
                                string fileName = Path.Combine(Path.GetTempPath(), CleanFileName("Copy of " + Dt.Rows[i].ItemArray[0]));
                                oAppointmentItem.Attachments.Add(fileName, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                            }
                        }
                        // An empty value leaves Outlook's default importance; an unknown value
                        // sets normal.
                        if (!string.IsNullOrEmpty(_mailItemImportance))
                        {
                            switch (_mailItemImportance.ToLower())
                            {
                                case "low":
                                    oAppointmentItem.Importance = OlImportance.olImportanceLow;
                                    break;
                                case "high":
                                    oAppointmentItem.Importance = OlImportance.olImportanceHigh;
                                    break;
                                default:
                                    oAppointmentItem.Importance = OlImportance.olImportanceNormal;
                                    break;
                            }
                        }

                        if (dtContacts != null && dtContacts.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtContacts.Rows.Count; i++)
                            {
                                // Column 2 of each row is the address. Required contacts become
                                // required attendees, and optional contacts become optional
                                // attendees below.
                                Recipient oRecipOrganizer = oAppointmentItem.Recipients.Add(dtContacts.Rows[i][2].ToString());
                                oRecipOrganizer.Type = (int)OlMeetingRecipientType.olRequired;
                            }
                            // The receiver fields are cleared, so a later OutlookCreteMail on this
                            // instance cannot reuse a name from GetDocListDetails.
                            _emailReceiverName = string.Empty;
                            _emailReceiverTitle = string.Empty;
                        }

                        if (dtOptContacts != null && dtOptContacts.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtOptContacts.Rows.Count; i++)
                            {
                                Recipient oRecipOrganizer = oAppointmentItem.Recipients.Add(dtOptContacts.Rows[i][2].ToString());
                                oRecipOrganizer.Type = (int)OlMeetingRecipientType.olOptional;
                            }
                        }

                        #region Custom appointment key
                        // optional: replace the key with the value returned by the "CustomKeyQuery" profile entry
                        customKeyQuery = da.GetProfileEntry(_customProfile, _profileSection, "CustomKeyQuery", true);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Starting Custom Query check: " + customKeyQuery);

                        // An empty entry skips the query. A non-empty first cell replaces key,
                        // e.g. key A-17 with result M-903 makes both the stored property and the
                        // post-run update use 'M-903'.
                        if (!string.IsNullOrEmpty(customKeyQuery))
                        {
                            // build the custom query and execute it
                            customKeyQuery = customKeyQuery.Replace(":key_no_", SqlLiteral(key));
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Found Custom Query: " + customKeyQuery);

                            DataTable dtCustomKey = da.RunSqlQuery(customKeyQuery);
                            if (dtCustomKey != null)
                            {
                                if (dtCustomKey.Rows.Count > 0)
                                {
                                    _customKey = dtCustomKey.Rows[0][0].ToString();
                                }
                            }
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Custom Key value: <" + _customKey + ">");
                        }
                        if (!string.IsNullOrEmpty(_customKey) && _customKey != key)
                        {
                            key = _customKey;
                        }
                        if (useCustomProfileKeyValue)
                        {
                            // store the key in the custom business activity property of the appointment
                            oAppointmentItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/string/{66f5a359-4659-4830-9070-00040ec6ac6e}/X-BusinessActivity", key);
                        }
                        #endregion Custom appointment key

                        oAppointmentItem.GetInspector.Activate();
                        // Modal display: execution continues only after the user closes the
                        // appointment window.
                        oAppointmentItem.Display(true);
                    }
                    else
                    {
                        MailItem oMsg = (MailItem)oApp.CreateItem(OlItemType.olMailItem);

                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("subject is: '" + subject + "', len: " + subject.Length.ToString());

                        oMsg.Subject = subject;

                        #region INSTITUTION SPECIFIC SENDER E-MAIL ACCOUNT for SENDING E-MAIL
                        // When the sender query returned a row, its first cell chooses the sending
                        // account. GetAccountForEmailAddress throws when no account matches, which
                        // ends in the catch and shows no mail.
                        if (senderAccountName != null && dtOFrom.Rows.Count > 0)
                        {
                            string account = dtOFrom.Rows[0][0].ToString();

                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Looking for Outlook sender email account:" + account);
                            if (!string.IsNullOrEmpty(account) && !string.IsNullOrWhiteSpace(account))
                            {
                                Microsoft.Office.Interop.Outlook.Account outlookSendingUsingAccount = GetAccountForEmailAddress(oApp, account);
                                oMsg.SendUsingAccount = outlookSendingUsingAccount;
                            }
                        }
                        #endregion INSTITUTION SPECIFIC SENDER E-MAIL ACCOUNT for SENDING E-MAIL

                        if (dtContacts != null && dtContacts.Rows.Count > 0)
                        {
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Trying to add recipients. Count:" + dtContacts.Rows.Count.ToString());
                            for (int i = 0; i < dtContacts.Rows.Count; i++)
                            {
                                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Adding recipients:" + dtContacts.Rows[i][2].ToString());
                                // Each address is added as its own recipient. Required contacts go
                                // to To and optional ones to CC, or all of them to BCC when
                                // _useBCC is set.
                                Recipient oRecipient = (Recipient)oMsg.Recipients.Add(dtContacts.Rows[i][2].ToString());


                                if (_useBCC)
                                {
                                    oRecipient.Type = (int)OlMailRecipientType.olBCC;
                                }
                                else
                                {
                                    oRecipient.Type = (int)OlMailRecipientType.olTo;
                                }
                            }
                        }
                        if (dtOptContacts != null && dtOptContacts.Rows.Count > 0)
                        {
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Trying to add optional recipients. Count:" + dtOptContacts.Rows.Count.ToString());
                            for (int i = 0; i < dtOptContacts.Rows.Count; i++)
                            {
                                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Adding optional recipients:" + dtOptContacts.Rows[i][2].ToString());
                                Recipient oRecipient = (Recipient)oMsg.Recipients.Add(dtOptContacts.Rows[i][2].ToString());
                                if (_useBCC)
                                {
                                    oRecipient.Type = (int)OlMailRecipientType.olBCC;
                                }
                                else
                                {
                                    oRecipient.Type = (int)OlMailRecipientType.olCC;
                                }
                            }
                        }
                        if (Dt != null)
                        {
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("documents row count:" + Dt.Rows.Count.ToString());
                        }
                        if (Dt != null && Dt.Rows.Count > 0)
                        {
                            for (int i = 0; i < Dt.Rows.Count; i++)
                            {
                                string fileName = Path.Combine(Path.GetTempPath(), CleanFileName("Copy of " + Dt.Rows[i].ItemArray[0]));
                                oMsg.Attachments.Add(fileName, OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Adding attachment: " + fileName);
                            }
                        }

                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("mailItemImportance value:'" + _mailItemImportance + "'");
                        if (!string.IsNullOrEmpty(_mailItemImportance))
                        {
                            switch (_mailItemImportance.ToLower())
                            {
                                case "low":
                                    oMsg.Importance = OlImportance.olImportanceLow;
                                    break;
                                case "high":
                                    oMsg.Importance = OlImportance.olImportanceHigh;
                                    break;
                                default:
                                    oMsg.Importance = OlImportance.olImportanceNormal;
                                    break;
                            }
                        }

                        string strBody = greeting;

                        // The Markdown greeting becomes HTML and is put in front of the body
                        // Outlook already holds after the inspector is activated.
                        greeting = Markdig.Markdown.ToHtml(greeting);

                        oMsg.GetInspector.Activate();
                        string HTMLBody = oMsg.HTMLBody;
                        oMsg.HTMLBody = "<HTML>" + greeting + "</HTML>" + HTMLBody;
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("Body created: " + greeting);

                        oMsg.Display(true);
                    }
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_PostRunUpdate setting:" + postRunUpdate);
                    // Runs only when the send flag is set and the entry is non-empty, and only
                    // after the modal window closes, whether or not the user sent the item. For
                    // meetings, key may already be the custom key.
                    if (sendImmediately && !string.IsNullOrEmpty(postRunUpdate))
                    {
                        postRunUpdate = postRunUpdate.Replace(":key_no_", SqlLiteral(key));
                        DataTable testUpdate = da.RunSqlQuery(postRunUpdate);
                        Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("PV_PostRunUpdate query:" + postRunUpdate + ", result: " + testUpdate);

                        // A null result is logged only, and the method still returns true.
                        if (testUpdate == null)
                        {
                            string errorMessage = "Executing the Post Run Update command failed, inspect your SQL query to find the reason why:\n\"" + postRunUpdate + "\"";
                            Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(errorMessage);
                        }
                    }
                    return true;
                }
                catch (System.Exception e)
                {
                    // The log gets the full exception detail; the dialog shows only the resource
                    // text for the item type.
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine("EmailModel.Exception: " + e.Message + "; " + e.StackTrace + "; " + e.Source + "; " + e.InnerException);
                    string warning = string.Empty;
                    string alert = string.Empty;
                    if (meeting)
                    {
                        warning = "Could not create a new Outlook meeting appointment, reason:" + System.Environment.NewLine + e.Message;
                        alert = Properties.Resources.warningCreateMeetingFailed;
                    }
                    else
                    {
                        warning = "Could not create a new Outlook mail item, reason:" + System.Environment.NewLine + e.Message;
                        alert = Properties.Resources.warningCreateEMailFailed;
                    }
                    Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(warning);
                    WelralinDialog.ShowWarning(alert, 0);
                }
            }
            // Reached when DocGenerate failed or an exception was caught.
            return false;
        }
            
       
        /// <summary>
        /// Helper function to get the Account object from an account SMTP address - used for determining the sending user's e-mail account.
        /// If no account corresponds to that e-mail address an exception is thrown.
        /// </summary>
        /// <param name="application">The Outlook.Application instance.</param>
        /// <param name="smtpAddress">The primary SMTP email address of the account.</param>
        /// <returns>Microsoft.Office.Interop.Outlook.Account corresponding to the passed in account's SMTP email address.</returns>
        /// <exception>If the account with that SMTP email does not exist in the Outlook application.</exception>
        public static Account GetAccountForEmailAddress(Microsoft.Office.Interop.Outlook.Application application, string smtpAddress)
        {

            // Loop over the Accounts collection of the current Outlook session.
            Microsoft.Office.Interop.Outlook.Accounts accounts = application.Session.Accounts;
            // The comparison is an exact, case-sensitive string match, so an address differing
            // only in letter case falls through to the exception.
            foreach (Microsoft.Office.Interop.Outlook.Account account in accounts)
            {
                // When the email address matches, return the account.
                if (account.SmtpAddress == smtpAddress)
                {
                    return account;
                }
            }
            // Callers that do not catch this lose the item; in CreateOutlookItem it lands in the
            // general catch.
            throw new System.Exception(string.Format("No Account with SmtpAddress: {0} exists!", smtpAddress));
        }

        /// <summary>
        /// remove invalid characters from file name and set favourable from file/email attachment
        /// </summary>
        /// <param name="fileName">attachment file name</param>
        /// <returns>cleaned file name</returns>
        string CleanFileName(string fileName)
        {
            // Removes each invalid character in turn. The caller adds the "Copy of " prefix first,
            // so the result is never empty.
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
        }

        /// <summary>
        /// quote a value as an SQL string literal
        /// </summary>
        static string SqlLiteral(string value)
        {
            // Null becomes '' and each single quote is doubled, e.g. O'Brien becomes 'O''Brien',
            // so the value stays one string literal inside the spliced SQL.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
