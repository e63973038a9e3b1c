/*
 * Runs the document workflow and media-library calls against the database for the partial
 * DataAccess class: approving, starting approval, checking view copies, releasing, setting
 * language and updating a single title or issue field, plus listing object connections and reading
 * or writing user media items. Most methods first call LogOn, then build a DBCommand whose SQL
 * comes from a resource or an inline string with the {APPOWNER} placeholder replaced by the
 * connection's app owner. They bind In and Out attributes and run the command through
 * ExecuteDbCommand or Ada.RunPLSQLCommand. Out values are then read back from dbCommand.Columns.
 * Failures surface as false, 0, -1 or null, sometimes with a dialog or with _errorMessage set for
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic.Properties;

using WelralinFndWPF.WelralinApplication;
using static WelralinFndWPF.Controls.WelralinDialog;

namespace JaltaRix
{
    public partial class DataAccess
    {
        #region DocumentApproval

        /// <summary>
        /// Approve document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Return true if the OV document can be approved</returns>
        public bool ApproveDocument(WelralinDocumentInfo doc)
        {
            // Stays false unless the database reports result 0 or 1. A failed logon, a failed
            // command or an unlisted result code all return false.
            var bRc = false;
            if (LogOn())
            {
                // The resource SQL names its package with the {APPOWNER} placeholder, so the owner
                // schema is spliced in before the command is built.
                var sql = Resources.ApproveDocument.Replace("{APPOWNER}", Globals.AGlobal._gConnection.AppOwner);

                // The four document key attributes are In binds. The three Out attributes are read
                // back after the call by their position in Columns, so the order of these Add
                // calls must not change.
                var dbCommand = new DBCommand { CommandString = sql };
                dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("RESULT", 0, WELRALINAttrType.WELRALINAttrTypeInteger, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                dbCommand.Columns.Add(new DBAttribute("APPROVE_PERSON", string.Empty, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                dbCommand.Columns.Add(new DBAttribute("APPROVE_GROUP", string.Empty, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                if (ExecuteDbCommand(dbCommand))
                {
                    // Index 5 is APPROVE_PERSON and index 6 is APPROVE_GROUP, following the order
                    // they were added. Each holds an approver list that may be empty.
                    var approveUsers = ((DBAttribute)dbCommand.Columns[5]).Value.ToString();
                    var approveGroups = ((DBAttribute)dbCommand.Columns[6]).Value.ToString();

                    // Index 4 is RESULT. int.Parse throws if the returned value is not an integer
                    // text. Codes 0 and 1 count as success, 2 to 4 show an error, and any other
                    // code shows nothing and returns false.
                    switch (int.Parse(((DBAttribute)dbCommand.Columns[4]).Value.ToString()))
                    {
                        // The step was approved. The message depends on which approver lists came
                        // back non-empty: both empty, both filled, only groups, or only users.
                        case 0:
                            bRc = true;
                            // When both lists are empty, no further approvers remain, so the plain
                            // success message is shown.
                            if (approveUsers == string.Empty && approveGroups == string.Empty)
                            {
                                OfficeDialog.ShowMessage(JaltaRix.Properties.Resources.msgApprovalSuccess,
                                    button: MessageBoxButton.OK);
                            }
                            else if (approveUsers != string.Empty && approveGroups != string.Empty)
                            {
                                OfficeDialog.ShowMessage(string.Format(JaltaRix.Properties.Resources.msgApprovalStepSuccessUserGroupList, approveUsers, approveGroups),
                                    button: MessageBoxButton.OK);
                            }
                            else if (approveUsers == string.Empty)
                            {
                                OfficeDialog.ShowMessage(string.Format(JaltaRix.Properties.Resources.msgApprovalStepSuccessGroupList, approveGroups),
                                    button: MessageBoxButton.OK);
                            }
                            else
                            {
                                OfficeDialog.ShowMessage(string.Format(JaltaRix.Properties.Resources.msgApprovalStepSuccessUserList, approveUsers),
                                    button: MessageBoxButton.OK);
                            }

                            break;
                        // The approval process has been started rather than a step approved. This
                        // still counts as success.
                        case 1:
                            OfficeDialog.ShowMessage(JaltaRix.Properties.Resources.msgApprovalStarted, button: MessageBoxButton.OK);
                            bRc = true;
                            break;
                        // The step could not be approved. The message names the users and groups
                        // that may approve it. If both lists are empty, control reaches the group
                        // branch and formats an empty group list.
                        case 2:
                            if (approveUsers != string.Empty && approveGroups != string.Empty)
                            {
                                OfficeDialog.ShowError(string.Format(JaltaRix.Properties.Resources.msgApprovalStepFailUserGroupList, approveUsers, approveGroups));
                            }
                            else if (approveUsers == string.Empty)
                            {
                                OfficeDialog.ShowError(string.Format(JaltaRix.Properties.Resources.msgApprovalStepFailGroupList, approveGroups));
                            }
                            else
                            {
                                OfficeDialog.ShowError(string.Format(JaltaRix.Properties.Resources.msgApprovalStepFailUserList, approveUsers));
                            }

                            break;
                        case 3:
                            OfficeDialog.ShowError(string.Format(JaltaRix.Properties.Resources.msgApprovalFail));
                            break;
                        case 4:
                            OfficeDialog.ShowError(string.Format(JaltaRix.Properties.Resources.msgApprovalNotPossible));
                            break;
                    }
                }
            }

            // The return value only says whether approval went ahead. Every user message has
            // already been shown in the switch.
            return bRc;
        }

        /// <summary>
        /// StartApproval
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public bool StartApprovalOfDocument(WelralinDocumentInfo doc)
        {
            // No LogOn call is made here before the command runs.
            var sql = Resources.StartApproval.Replace("{APPOWNER}", Globals.AGlobal._gConnection.AppOwner);

            var dbCommand = new DBCommand { CommandString = sql };
            dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            // This is the Out attribute that tells whether approvers exist for the document. It is
            // read back as Columns[4].
            dbCommand.Columns.Add(new DBAttribute("IS_APPROVAL_EXIST", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
            if (ExecuteDbCommand(dbCommand))
            {
                // The comparison is exact and case-sensitive. Only the text "FALSE" is treated as
                // missing approvers, and any other returned value returns true.
                if (((DBAttribute)dbCommand.Columns[4]).Value.ToString().Equals("FALSE"))
                {
                    // The message is stored for the caller to show and is not displayed here. The
                    // document number is appended so the user can see which document lacks
                    // approvers.
                    _errorMessage = JaltaRix.Properties.Resources.errApproversDoNotExist + " " + doc.No;
                    return false;
                }

                return true;
            }

            // A failed command returns false without setting _errorMessage.
            return false;
        }
        #endregion

        #region DocumentSigning

        /// <summary>
        /// Asks the database whether a view copy exists for the document issue. With the default
        /// empty fileExt, the empty string is passed as FILE_EXT.
        /// </summary>
        public bool ViewCopyExists(WelralinDocumentInfo doc, string fileExt = "")
        {
            var sql = Resources.CheckViewCopyExists;

            var dbCommand = new DBCommand { CommandString = sql };
            dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("FILE_EXT", fileExt, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
            dbCommand.Columns.Add(new DBAttribute("RESULT", 0, WELRALINAttrType.WELRALINAttrTypeInteger, WELRALINAttrDirection.WELRALINAttrDirectionOut));

            if (ExecuteDbCommand(dbCommand))
            {
                // Index 5 is RESULT. A value of 1 returns true. A value of 0, any other number, or
                // a failed command returns false, and a non-integer text makes int.Parse throw.
                switch (int.Parse(((DBAttribute)dbCommand.Columns[5]).Value.ToString()))
                {
                    case 0:
                        return false;
                    case 1:
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Release the OV document after it has been approved and signed
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>Result of the release: true if successful</returns>
        public bool ReleaseDocument(WelralinDocumentInfo doc)
        {
            if (LogOn())
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                // The release call is written inline rather than loaded from a resource. It is
                // prefixed with the app owner schema and binds only the four document key values.
                var strCmd = $"{appOwner}.DOC_ISSUE_API.Release_Document_(:DOC_CLASS, :DOC_NO, :DOC_SHEET, :DOC_REV)";
                var dbCommand = new DBCommand { CommandString = strCmd };
                dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                // The result is the command's own success flag. No message or _errorMessage is set
                // on failure here.
                return ExecuteDbCommand(dbCommand);
            }

            return false;
        }

        /// <summary>
        /// Sets the language for a document issue
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="languageCode">Language (two-letter language together with an optional two-letter country/subculture)</param>
        /// <returns>false, if the update failed</returns>
        public bool SetLanguage(WelralinDocumentInfo doc, string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                // A null or empty code returns true before any logon or database call.
                return true; // Nothing to do
            }
            if (LogOn())
            {
                // Build the command string
                var dbCommand = new DBCommand { CommandString = "DOC_ISSUE_API.Update_Doc(:CLASS_, :NO_, :SHEET_, :REV_, :ATTR_); " };

                // Build the parameters
                dbCommand.Columns.Add(new DBAttribute("CLASS_", doc.Class, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("NO_", doc.No, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("SHEET_", doc.Sheet, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("REV_", doc.Rev, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                // The attribute string is built from an empty start with the single LANGUAGE_CODE
                // name and value pair, so only the language field is sent in the update.
                dbCommand.Columns.Add(new DBAttribute("ATTR_", WelralinClientSys.AddToAttr(string.Empty, "LANGUAGE_CODE", languageCode), WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionInOut));

                // Run the command!
                if (Ada.RunPLSQLCommand(dbCommand) == false)
                {
                    // The failure is only traced as a warning, using the last error and second
                    // message from the shared result. Control then falls to the final return
                    // false.
                    WelralinDebug.Instance.WriteLine("SetLanguage failed. Reason:\r\n" + Ada.DataAccess._result.LastErrorMessage + "\r\n" + Ada.DataAccess._result.LastMessage2,
                        WELRALINTraceStatus.WELRALINTraceStatusWarning);
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Document Reference
        /// <summary>
        /// Updates one attribute of a document, either on the title or, for LETTER_DATE, on the
        /// original issue reference. Returns false with _errorMessage set when the lookup, date
        /// validation or PL/SQL call fails.
        /// </summary>
        public bool UpdateDocField(WelralinDocumentInfo doc, string attrName, string attrValue)
        {
            if (LogOn())
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;

                // Ada.Parameters is shared state used by RunSQLQuery. It is cleared first so bind
                // values from an earlier query do not carry into this one.
                Ada.Parameters.Clear();
                Ada.Parameters.Add(new DBSQLParameter("DOC_NO_", doc.No));
                Ada.Parameters.Add(new DBSQLParameter("DOC_CLASS_", doc.Class));
                // LETTER_DATE lives on the issue, so it also needs the revision and sheet binds
                // used by the second query below.
                if (attrName == "LETTER_DATE")
                {
                    Ada.Parameters.Add(new DBSQLParameter("DOC_REV_", doc.Rev));
                    Ada.Parameters.Add(new DBSQLParameter("DOC_SHEET_", doc.Sheet));
                }

                // Other attributes are looked up on DOC_TITLE by number and class only.
                // LETTER_DATE is looked up on DOC_ISSUE_REFERENCE, restricted to the row of type
                // ORIGINAL.
                var sql = attrName != "LETTER_DATE"
                    ? "SELECT OBJID, OBJVERSION FROM DOC_TITLE WHERE DOC_NO = :DOC_NO_ AND DOC_CLASS = :DOC_CLASS_"
                    : "SELECT OBJID, OBJVERSION FROM DOC_ISSUE_REFERENCE WHERE DOC_NO = :DOC_NO_ AND DOC_CLASS = :DOC_CLASS_ AND DOC_REV = :DOC_REV_ AND DOC_SHEET = :DOC_SHEET_ AND DOC_TYPE = 'ORIGINAL'";

                using (var dataTable = Ada.RunSQLQuery(sql, true))
                {
                    if (dataTable is null)
                    {
                        // A null table is treated as a hard failure and thrown. An empty table is
                        // a soft failure that returns false.
                        throw new Exception("Cannot obtain OBJID and OBJVERSION to update document.");
                    }

                    if (dataTable.Rows.Count == 0)
                    {
                        _errorMessage = "Cannot obtain OBJID and OBJVERSION to update document.";
                        return false;
                    }

                    // Only the first row is used. The cast to string throws if either column holds
                    // DBNull.
                    var objid = (string)dataTable.Rows[0]["OBJID"];
                    var objver = (string)dataTable.Rows[0]["OBJVERSION"];

                    if (attrName == "LETTER_DATE")
                    {
                        // The date text is parsed with the current culture. If parsing fails, the
                        // method returns false with the parse error message and nothing is logged.
                        if (!DateTime.TryParse(attrValue, out var dateValue))
                        {
                            _errorMessage = JaltaRix.Properties.Resources.errorDateTimeParse;
                            return false;
                        }

                        // dateValue.Date is midnight of the given day, and the limit is today at
                        // 23:59:59. Any day up to and including today passes, while tomorrow's
                        // midnight exceeds the limit and is rejected.
                        if (dateValue.Date > DateTime.Now.Date.AddDays(1).AddSeconds(-1))
                        {
                            _errorMessage = JaltaRix.Properties.Resources.errorLetterDateExceedsMaximum;
                            return false;
                        }

                        // The date is rewritten as four-digit year, month and day separated by
                        // dots before it goes into the attribute string.
                        attrValue = dateValue.ToString("yyyy.MM.dd");
                    }
                    var attr = string.Empty;
                    // An empty or null value leaves attr as an empty string, so the modify call is
                    // sent with no attribute pairs.
                    if (!string.IsNullOrEmpty(attrValue))
                    {
                        attr = WelralinClientSys.AddToAttr("", attrName, attrValue);
                    }

                    var dbCommand = new DBCommand();

                    // The same five binds serve both APIs. The title API is used for ordinary
                    // fields and the issue API for LETTER_DATE.
                    dbCommand.CommandString = attrName != "LETTER_DATE" ? $"{appOwner}.DOC_TITLE_API.Modify__(:INFO_, :OBJID_, :OBJVERSION_, :ATTR_, :ACTION_)" : $"{appOwner}.DOC_ISSUE_API.MODIFY__(:INFO_, :OBJID_, :OBJVERSION_, :ATTR_, :ACTION_)";

                    var info = string.Empty;
                    dbCommand.Columns.Add(new DBAttribute("INFO_", info, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                    dbCommand.Columns.Add(new DBAttribute("OBJID_", objid, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                    // OBJVERSION_ and ATTR_ are InOut, so the call can pass back an updated
                    // version and attribute string. The caller does not read them back.
                    dbCommand.Columns.Add(new DBAttribute("OBJVERSION_", objver, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionInOut));
                    dbCommand.Columns.Add(new DBAttribute("ATTR_", attr, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionInOut));
                    // The action value DO is passed as the fifth argument of the modify call.
                    dbCommand.Columns.Add(new DBAttribute("ACTION_", "DO", WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));

                    if (Ada.RunPLSQLCommand(dbCommand))
                    {
                        return true;
                    }
                    else
                    {
                        // The failure reason is stored rather than returned directly. It then
                        // falls through to the error trace and return false below.
                        _errorMessage = "UpdateDocField failed. Reason:\r\n" + Ada.DataAccess._result.LastErrorMessage + "\r\n" + Ada.DataAccess._result.LastMessage2;
                    }
                }
            }
            // This trace is reached by a failed logon and by a failed PL/SQL call. The early
            // returns for missing rows and bad dates skip it.
            WelralinDebug.Instance.WriteLine(_errorMessage, WELRALINTraceStatus.WELRALINTraceStatusError);
            return false;
        }
        #endregion

        #region Embedded Document
        /// <summary>
        /// Returns an empty list, never null, when the logon fails or no table comes back.
        /// </summary>
        public List<ConnectedView> GetObjectConnectionsList()
        {
            var result = new List<ConnectedView>();

            if (LogOn())
            {
                var dt = LoadObjectConnectionDataTable();

                if (dt != null)
                {
                    // Columns are mapped by position in the SELECT: 0 is lu_name to Value, 1 is
                    // lu_desc to Description and 2 is view_name to ViewName. Changing the query's
                    // column order changes this mapping.
                    result.AddRange(dt.Rows.Cast<DataRow>().Select(row => new ConnectedView
                    {
                        Value = row.ItemArray[0].ToString(),
                        Description = row.ItemArray[1].ToString(),
                        ViewName = row.ItemArray[2].ToString()
                    }));
                }
            }

            return result;
        }

        public DataTable LoadObjectConnectionDataTable()
        {
            if (LogOn())
            {
                Ada.Parameters.Clear();
                // The LIKE pattern matches any service_list that contains the text
                // DocReferenceObject^ anywhere.
                Ada.Parameters.Add(new DBSQLParameter("DOC_REF_", "%DocReferenceObject^%"));
                // Rows with no lu_desc are excluded, and the rest are sorted by description for
                // display.
                var sql =
                    "SELECT lu_name, lu_desc, view_name FROM &AO.object_connection WHERE lu_desc IS NOT NULL AND service_list LIKE :DOC_REF_ ORDER BY lu_desc ASC";
                var dataTable = Ada.RunSQLQuery(sql, true);

                return dataTable;
            }

            // Returns null when not logged on. A logged-on call returns whatever RunSQLQuery
            // gives, which callers here also check for null.
            return null;
        }
        #endregion

        #region Media library

        /// <summary>
        /// Gets the information of the specified media item
        /// </summary>
        /// <param name="user"></param>
        /// <param name="itemName"></param>
        /// <param name="itemDescription"></param>
        /// <returns></returns>
        public UserMediaItemInfo GetMediaItemInfo(string user, string itemName, string itemDescription)
        {
            // All three values are placed into the SQL text, so none may be null or empty. Any
            // missing value throws before logon.
            if (string.IsNullOrEmpty(user)
                || string.IsNullOrEmpty(itemName)
                || string.IsNullOrEmpty(itemDescription))
            {
                throw new ArgumentException("Missing mandatory arguments");
            }

            if (LogOn())
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                var sql = new System.Text.StringBuilder(Resources.GetMediaItemInfo);

                sql.Replace("{APPOWNER}", appOwner);
                // These values go into the SQL as text rather than as binds, so each is passed
                // through EscapeSqlLiteral before substitution.
                sql.Replace("%USERID%", EscapeSqlLiteral(user));
                sql.Replace("%ITEM_DESCRIPTION%", EscapeSqlLiteral(itemDescription));
                sql.Replace("%ITEM_NAME%", EscapeSqlLiteral(itemName));

                var dataTable = RunSqlQuery(sql.ToString());

                // Only the first mapped row is returned. Null comes back when not logged on, when
                // the query returns null, or when it has no rows.
                if (dataTable != null && dataTable.Rows.Count != 0)
                {
                    return dataTable.MapToClass<UserMediaItemInfo>().FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a library and assignes it to the specified user.
        /// Returns the library identifier if success, otherwise 0.
        /// </summary>
        /// <param name="user"></param>
        public int CreateAndConnectMediaLibrary(string user)
        {
            // Every failure path returns 0: logon, command execution, a missing output attribute
            // or a non-integer identifier.
            if (LogOn())
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                var sql = new System.Text.StringBuilder(Resources.CreateAndConnectMediaLibrary);
                // The user is not checked for null or empty here. It is escaped because it is
                // substituted into the SQL text.
                sql.Replace("%USERID%", EscapeSqlLiteral(user));
                sql.Replace("{APPOWNER}", appOwner);

                var bRc = false;
                var dbCommand = new DBCommand { CommandString = sql.ToString() };
                // The library identifier comes back as a string Out attribute and is parsed below.
                dbCommand.Columns.Add(new DBAttribute("library_id", string.Empty, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));

                if (ExecuteDbCommand(dbCommand))
                {
                    bRc = true;
                }

                if (!bRc)
                {
                    return 0;
                }

                // The attribute is found by a case-insensitive name match rather than by index.
                var attr = dbCommand.Columns.OfType<DBAttribute>().FirstOrDefault(w => w.Name.ToLower() == "library_id");
                if (attr == null)
                {
                    return 0;
                }

                // For example, an output of "42" returns 42, while an empty or non-numeric output
                // returns 0.
                if (!int.TryParse(attr.Value.ToString(), out var libraryId))
                {
                    return 0;
                }

                return libraryId;
            }

            return 0;
        }

        /// <summary>
        /// Create or update a media library item.
        /// Returns the item identifier on success, otherwise -1.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="itemName"></param>
        /// <param name="itemDescription"></param>
        /// <param name="mediaObject"></param>
        /// <param name="mediaText"></param>
        /// <returns></returns>
        public int CreateOrUpdateMediaLibraryItem(string user, string itemName, string itemDescription, byte[] mediaObject = null, string mediaText = null)
        {
            // Name, description and user are mandatory and are checked before logon. An empty
            // string counts as missing.
            if (string.IsNullOrEmpty(user)
                || string.IsNullOrEmpty(itemName)
                || string.IsNullOrEmpty(itemDescription))
            {
                throw new ArgumentException("Missing mandatory arguments");
            }
            // At least one payload is required. An empty mediaText or an empty byte array passes
            // because only null is rejected, and both may be supplied together.
            if (mediaObject == null && mediaText == null)
            {
                throw new ArgumentException("At least one argument is required.");
            }

            if (LogOn())
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                // Only the app owner is substituted into the SQL. All item values travel as bind
                // attributes, so no escaping is needed.
                var sql = new System.Text.StringBuilder(Resources.UpdateMediaLibraryItem);
                sql.Replace("{APPOWNER}", appOwner);

                var bRc = false;
                var dbCommand = new DBCommand { CommandString = sql.ToString() };
                dbCommand.Columns.Add(new DBAttribute("media_item_name", itemName, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("MEDIA_ITEM_DESCRIPTION", itemDescription, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("target_user", user, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("target_text", mediaText, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                // Binary content is bound with the raw attribute type. When null is passed, it is
                // still bound as a null value.
                dbCommand.Columns.Add(new DBAttribute("target_object", mediaObject, WELRALINAttrType.WELRALINAttrTypeRaw, WELRALINAttrDirection.WELRALINAttrDirectionIn));
                dbCommand.Columns.Add(new DBAttribute("Objid", null, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                dbCommand.Columns.Add(new DBAttribute("Objver", null, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));
                // Objid and Objver are also returned but not used. Only UPDATED_ITEM_ID is read
                // back.
                dbCommand.Columns.Add(new DBAttribute("UPDATED_ITEM_ID", null, WELRALINAttrType.WELRALINAttrTypeString, WELRALINAttrDirection.WELRALINAttrDirectionOut));

                if (ExecuteDbCommand(dbCommand))
                {
                    bRc = true;
                }

                if (bRc)
                {
                    var attr = dbCommand.Columns.OfType<DBAttribute>().FirstOrDefault(w => w.Name.ToLower() == "UPDATED_ITEM_ID".ToLower());

                    var itemId = -1;
                    if (attr != null)
                    {
                        // The TryParse result is ignored. If the text is not an integer, TryParse
                        // sets itemId to 0, so the method returns 0 rather than -1.
                        int.TryParse(attr.Value.ToString(), out itemId);
                    }

                    return itemId;
                }
            }

            // Returns -1 when not logged on, when the command fails, or when no UPDATED_ITEM_ID
            // attribute is found.
            return -1;
        }
        #endregion
    }
}
