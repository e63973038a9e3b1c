/*
 * Keeps each user's recently used objects in server-side client profile entries, and builds
 * attribute strings, mailing queries and quick report updates for the rest of the partial class. A
 * document is recorded by looking up its object id, moving that id to the end of the DocIssue
 * entry and passing the list to UpdateMostRecentlyUsedFor. That method trims the oldest ids,
 * writes the list through a PL/SQL command and replaces the caller's list with the text the server
 * returns. Reading goes the other way: BuildSelectForRecentlyUsed and
 * GetRecentlyUsedWithProfileEntries parse "id|keyref;" profile text into SQL conditions. Nearly
 * every server call needs LogOn() to succeed first and uses the connection state held in Globals.
 * Failures are reported through the shared _errorMessage field rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Welralin.Fnd.Base;
using System.Collections;
using System.Windows.Forms;
using Welralin.Fnd.DataAccess;
using System.Xml.Linq;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Logic.Properties;
using Welralin.Fnd.Library;
using Welralin.Fnd.IniFile;
using Welralin.Fnd.Script;
using Welralin.Fnd.DataAccess.SavedQueryManager;
using Welralin.Fnd.XmlParser;
using SavedQueryManager = Welralin.Fnd.DataAccess.SavedQueryManager;
using System.Web;

namespace JaltaRix
{


    public partial class DataAccess
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// O'Brien becomes O''Brien. A null value is returned as null.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Moves the document to the newest end of the DocIssue recently used list. Any exception
        /// is caught and written to the debug trace, so a failure here never reaches the caller.
        /// </summary>
        private void UpdateRecentlyUsed(WelralinDocumentInfo doc)
        {
            try
            {
                // The key column depends on the server version: OBJID when IsIFSVersion7or8 is
                // set, otherwise OBJKEY. BuildSelectForRecentlyUsed makes the same choice, so
                // stored ids match the column they are later queried by.
                string objIdColumn = Globals.AGlobal._gConnection.IsIFSVersion7or8 ? "OBJID" : "OBJKEY";
                // Format argument {4} is the key column, placed after the three document keys.
                // Only the first column of the first row is used.
                string select = string.Format("select {4} from {0}.Doc_Issue where Doc_No = '{1}' and Doc_Rev = '{2}' and Doc_Sheet = '{3}'", Globals.AGlobal._gConnection.AppOwner, SqlLiteral(doc.No), SqlLiteral(doc.Rev), SqlLiteral(doc.Sheet), objIdColumn);
                string objId = string.Empty;
                using (var dt = RunSqlQuery(select))
                {
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        objId = dt.Rows[0][0].ToString();
                    }
                }

                // When no Doc_Issue row matches, objId stays empty and the profile is left
                // unchanged.
                if (!string.IsNullOrEmpty(objId))
                {
                    select = "select profile_value from &AO.Fndrr_User_Client_Profile cp, &AO.fndrr_client_profile_value cpv where Identity = '" + SqlLiteral(Globals.AGlobal._gConnection.UserID) + "' and Ordinal = 0 and cp.profile_id = cpv.profile_id and profile_section like 'User/Telbera/UserSettings/RecentlyUsed' and profile_entry = 'DocIssue'";

                    string profileValue = string.Empty;
                    using (var dt = RunSqlQuery(select))
                    {
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            profileValue = dt.Rows[0][0].ToString();
                        }
                    }

                    // The profile value is a ';'-separated list with empty pieces dropped. For
                    // example "A||;B||;" becomes ["A||", "B||"], and an empty value gives an empty
                    // list.
                    var profileValues = profileValue.Split(new string[] {
                    ";"
                }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // Every entry that begins with this id is removed, so the id appears only once
                    // after the append below.
                    if (profileValues.Any(s => s.StartsWith(objId)))
                    {
                        profileValues.RemoveAll(s => s.StartsWith(objId));
                    }
                    // Appending puts the newest id last. CountToLimit removes from index 0, so
                    // trimming drops the oldest ids first.
                    profileValues.Add(objId + "||");

                    // The list is passed by ref because UpdateMostRecentlyUsedFor trims it and
                    // replaces it with the server's result. That result is not used again here.
                    UpdateMostRecentlyUsedFor("DocIssue", ref profileValues);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(string.Format("Error adding document '{0}' to RecentlyUsed in profile: {1}", doc.No, ex.Message), WELRALINTraceStatus.WELRALIN_TRACE_ERROR);
            }
        }

        /// <summary>
        /// Progress callback: the percentage is cast to int for the progress bar and shown as text,
        /// so 42 gives "42%".
        /// </summary>
        private void OnDocumentStreaming(long percent)
        {
            Globals.Instance.CheckinNotification.ProgressInfo.Progress = (int)percent;
            Globals.Instance.CheckinNotification.Message = percent.ToString() + "%";
        }
        /// <summary>
        /// Builds the document attribute string by chaining AddToAttr calls. In SPP mode only
        /// LETTER_DATE is set, to today's date in the form yyyy-MM-dd-00.00.00, and extraAttributes
        /// is ignored. Otherwise the string starts from extraAttributes. The extended fields block
        /// below is added in both modes.
        /// </summary>
        private static string CreateDocExtraAttributes(WelralinDocumentInfo doc, string userId,bool sppMode, string extraAttributes = "")
        {
            string attr = string.Empty;
            if (!sppMode)
            {
                attr = extraAttributes;
                // SenderId takes precedence over Sender for CORRESPONDENT. PARTY_TYPE_DB is only
                // added together with SenderId.
                if (!string.IsNullOrEmpty(doc.SenderId))
                {
                    if (!string.IsNullOrEmpty(doc.PartyTypeDB))
                    {
                        attr = WelralinClientSys.AddToAttr(attr, "PARTY_TYPE_DB", doc.PartyTypeDB);
                    }
                    attr = WelralinClientSys.AddToAttr(attr, "CORRESPONDENT", doc.SenderId);
                }
                else if (!string.IsNullOrEmpty(doc.Sender))
                {
                    attr = WelralinClientSys.AddToAttr(attr, "CORRESPONDENT", doc.Sender);
                }

                //Letter Date
                if (!attr.Contains("LETTER_DATE"))
                {
                    // The check above is a plain substring test on the whole string, so a
                    // LETTER_DATE already supplied through extraAttributes is kept and not added
                    // twice.
                    attr = WelralinClientSys.AddToAttr(attr, "LETTER_DATE", doc.LetterDate);
                }
               
                //Security Class
                if (Globals.AGlobal.SecurityClassEnabled && !string.IsNullOrEmpty(doc.SecurityClass))
                {
                    attr = WelralinClientSys.AddToAttr(attr, "SECURITY_CLASS", doc.SecurityClass);
                }
            }
            else
            {
                attr = WelralinClientSys.AddToAttr(attr, "LETTER_DATE", DateTime.Now.ToString(@"yyyy-MM-dd") + "-00.00.00");
            }


            // These fields are added only when the static ExtendedFieldsUsed flag is true.
            // DOC_RESP_SIGN also needs a non-empty ResponsiblePerson and
            // FieldVisibleResponsiblePerson to be set.
            if (ExtendedFieldsUsed == true)
            {
                attr = WelralinClientSys.AddToAttr(attr, "ATTENTION", doc.Attention);
                attr = WelralinClientSys.AddToAttr(attr, "REFERENCE", doc.Reference);
                attr = WelralinClientSys.AddToAttr(attr, "CLOSE_BY", doc.LastResponseDate);

                attr = WelralinClientSys.AddToAttr(attr, "DOC_ARCH_NO", doc.ArchiveNo);
                attr = WelralinClientSys.AddToAttr(attr, "DOC_ARCH_STATUS", doc.ArchiveStatus);
                if (!string.IsNullOrEmpty(doc.ResponsiblePerson) && Globals.AGlobal.FieldVisibleResponsiblePerson)
                    attr = WelralinClientSys.AddToAttr(attr, "DOC_RESP_SIGN", doc.ResponsiblePerson);
            }

            return attr;
        }

        /// <summary>
        /// Builds attributes for an email document. DESCRIPTION6 is always present and is written
        /// as an empty value when missing, while DESCRIPTION4, DESCRIPTION5 and DOC_POST_TYPE_DB
        /// are added only when set. This method changes doc.FromAddress and doc.ToAddress in place
        /// when they are too long.
        /// </summary>
        private static string CreateEmailAttributes(WelralinDocumentInfo doc, bool sppMode)
        {
            string attr = string.Empty;
            if (!string.IsNullOrEmpty(doc.Description4))
                attr = WelralinClientSys.AddToAttr(attr, "DESCRIPTION4", doc.Description4);
            if (!string.IsNullOrEmpty(doc.Description5))
                attr = WelralinClientSys.AddToAttr(attr, "DESCRIPTION5", doc.Description5);
            if (!string.IsNullOrEmpty(doc.Description6))
                attr = WelralinClientSys.AddToAttr(attr, "DESCRIPTION6", doc.Description6);
            else
                attr = WelralinClientSys.AddToAttrEmptyValue(attr, "DESCRIPTION6");

            if (!string.IsNullOrEmpty(doc.PostTypeDb))
                attr = WelralinClientSys.AddToAttr(attr, "DOC_POST_TYPE_DB", doc.PostTypeDb);

            if (!sppMode)
            {
                //attention field
                if (!string.IsNullOrEmpty(doc.FromAddress))
                {
                    // A sender address longer than 97 characters is cut to 97 and followed by
                    // "...", giving at most 100 characters. A 120-character address becomes 97
                    // characters plus "...". The shortened value is written back to doc even when
                    // Attention is used instead.
                    if (doc.FromAddress.Length > 97)
                    {
                        string temp = doc.FromAddress.Substring(0, 97);
                        doc.FromAddress = temp + @"...";
                    }
                    // When _attentionFieldEnabled is set, ATTENTION takes doc.Attention. This
                    // branch is still only reached when FromAddress is non-empty.
                    if (_attentionFieldEnabled)
                        attr = WelralinClientSys.AddToAttr(attr, "ATTENTION", doc.Attention);
                    else
                        attr = WelralinClientSys.AddToAttr(attr, "ATTENTION", doc.FromAddress);
                }

                //reference field
                if (!string.IsNullOrEmpty(doc.ToAddress) && string.IsNullOrEmpty(doc.Reference))
                {
                    // ToAddress becomes REFERENCE only while doc.Reference is empty, and an
                    // existing Reference takes its place otherwise. Addresses longer than 100
                    // characters are shortened before use.
                    if (doc.ToAddress.Length > 100)
                    {
                        // LastIndexOf searches backwards from index 99, so the cut keeps only
                        // whole recipients that fit in the first 100 characters. A 150-character
                        // list with its last ';' before that point at index 80 becomes 81
                        // characters ending in ';'. With no ';' there, the text is cut at exactly
                        // 100.
                        int lastIndex = doc.ToAddress.LastIndexOf(';', 99);
                        if (lastIndex < 0)
                            doc.ToAddress = doc.ToAddress.Substring(0, 100);
                        else
                            doc.ToAddress = doc.ToAddress.Substring(0, lastIndex + 1);
                    }
                    attr = WelralinClientSys.AddToAttr(attr, "REFERENCE", doc.ToAddress);
                }
                else if (!string.IsNullOrEmpty(doc.Reference))
                    attr = WelralinClientSys.AddToAttr(attr, "REFERENCE", doc.Reference);
            }
            return attr;
        }

        /// <summary>
        /// Returns DOC_RESP_SIGN only when ExtendedFieldsUsed is true, and an empty string
        /// otherwise.
        /// </summary>
        private static string CreatePostExtraAttributes(WelralinDocumentInfo doc)
        {
            string attr = string.Empty;

            if (ExtendedFieldsUsed == true)
            {
                attr = WelralinClientSys.AddToAttr(attr, "DOC_RESP_SIGN", doc.ResponsiblePerson);
            }

            return attr;
        }

        /// <summary>
        /// Numbers the attributes by list position starting at 1, so ObjectConnections[0] gives
        /// LU_NAME_1 and KEY_REF_1. Empty values are skipped without renumbering, which can leave
        /// gaps such as LU_NAME_1 followed by LU_NAME_3.
        /// </summary>
        private static string CreateConnectionsAttributes(WelralinDocumentInfo doc)
        {
            string attr = string.Empty;

            for (int i = 0; i < doc.ObjectConnections.Count; i++)
            {
                if (!string.IsNullOrEmpty(doc.ObjectConnections[i].ObjectNameValue))
                {
                    attr = WelralinClientSys.AddToAttr(attr, string.Format(@"LU_NAME_{0}", i + 1), doc.ObjectConnections[i].ObjectNameValue);
                }

                if (!string.IsNullOrEmpty(doc.ObjectConnections[i].ObjectKeyValue))
                {
                    attr = WelralinClientSys.AddToAttr(attr, string.Format(@"KEY_REF_{0}", i + 1), doc.ObjectConnections[i].ObjectKeyValue);
                }
            }

            return attr;
        }

        /// <summary>
        /// Returns an empty string when LogOn fails. The last two arguments to the server call are
        /// always empty.
        /// </summary>
        public string GetDynamicDialogXML(string user_id, string profile_id)
        {
            string xml = string.Empty;

            if (LogOn())
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                xml = Ada.GetDynamicDialogXML(user_id, profile_id, string.Empty, string.Empty);
            }

            return xml;
        }

        /// <summary>
        /// Picks the customer template by server version. The single-customer filter is then
        /// swapped for a ROWNUM cap of 10000, which turns the lookup into a list query. The swap
        /// depends on the template holding exactly "where Customer_Id = '{CUSTOMER_ID}'". Despite
        /// their names, select holds the app owner and connection holds the query.
        /// </summary>
        public static string GetCustomerInfoMailingsQuery
        {
            get
            {
                string select = Globals.AGlobal._gConnection.AppOwner;
                string connection = string.Empty;
                string rowNumber = string.Format("WHERE ROWNUM <= {0}", 10000);

                if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS70)
                {
                    connection = Resources.SelectCustomerInfo70
                                    .Replace("{APPOWNER}", select)
                                    .Replace("where Customer_Id = '{CUSTOMER_ID}'", rowNumber);
                }
                else if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS80)
                {
                    connection = Resources.SelectCustomerInfo.Replace("{APPOWNER}", select)
                    .Replace("where Customer_Id = '{CUSTOMER_ID}'", rowNumber);
                }
                else
                {
                    connection = Resources.SelectCustomerInfoIfs9.Replace("{APPOWNER}", select)
                    .Replace("where Customer_Id = '{CUSTOMER_ID}'", rowNumber);
                }


                return connection;
            }
        }

        /// <summary>
        /// The IFS10 version has its own template, and every other version uses the general one.
        /// Both fill {APPOWNER} and cap rows at 10000 through {ROWNUMBER}.
        /// </summary>
        public static string GetSupplierInfoMailingsQuery
        {
            get
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS10)
                    return Resources.SelectSupplierInfoForLabelsAndMailingIFS10
                        .Replace("{APPOWNER}", appOwner)
                        .Replace("{ROWNUMBER}", 10000.ToString());
                return Resources.SelectSupplierInfoForLabelsAndMailing
                .Replace("{APPOWNER}", appOwner)
                .Replace("{ROWNUMBER}", 10000.ToString());
            }
        }

        /// <summary>
        /// IFS70 and IFS80 share one template and IFS90 has its own. Any other version falls
        /// through to the IFS10 template.
        /// </summary>
        public static string GetEmployeeInfoMailingsQuery
        {
            get
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS70 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS80)
                    return Resources.SelectEmployeeInfo
                        .Replace("{APPOWNER}", appOwner)
                        .Replace("{ROWNUMBER}", 10000.ToString());
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS90)
                {

                    return Resources.SelectEmployeeInfoIfs9
                       .Replace("{APPOWNER}", appOwner)
                       .Replace("{ROWNUMBER}", 10000.ToString());
                }
                return Resources.SelectEmployeeInfoIFS10
                           .Replace("{APPOWNER}", appOwner)
                           .Replace("{ROWNUMBER}", 10000.ToString());
            }

        }

        /// <summary>
        /// Returns null when LogOn fails or when no saved query manager exists for the current
        /// profile id. The subItem and baseViewName filters are passed through unchanged.
        /// </summary>
        public List<SavedQueryManager.SavedQuery> GetSavedQueries(string subItem = null, string baseViewName = null)
        {
            if (LogOn())
            {
                return Ada.DataAccess.GetSavedQueryManager(Globals.AGlobal._gConnection.ProfileID)
                    ?.GetSavedQueries(subItem, baseViewName);
            }

            return null;
        }

        /// <summary>
        /// Shows the dynamic dialog XML fetched with all arguments empty in a message box, and only
        /// when LogOn succeeds.
        /// </summary>
        public void TestInvoke()
        {
            if (LogOn())
            {
                MessageBox.Show(Ada.GetDynamicDialogXML(string.Empty, string.Empty, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// Returns the view rows for the given ids in list order, or null when LogOn fails.
        /// _errorMessage is cleared first so it describes only this call. The caller's
        /// recentlyObjectsIds list may be cleared and refilled, both by BuildSelectForRecentlyUsed
        /// and by the retry path below.
        /// </summary>
        public DataTable GetRecentlyUsedDataTableFor(string luName, string viewName, List<string> columns, List<string> recentlyObjectsIds)
        {
            if (string.IsNullOrEmpty(luName))
            {
                throw new ArgumentNullException(nameof(luName));
            }

            if (string.IsNullOrEmpty(viewName))
            {
                throw new ArgumentNullException(nameof(viewName));
            }

            if (recentlyObjectsIds == null)
            {
                throw new ArgumentNullException(nameof(recentlyObjectsIds));
            }

            if (!recentlyObjectsIds.Any())
            {
                throw new ArgumentException($"{nameof(recentlyObjectsIds)} contains 0 elements");
            }

            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            if (!columns.Any())
            {
                throw new ArgumentException($"{nameof(columns)} contains 0 elements");
            }
            _errorMessage = string.Empty;
            DataTable result = null;
            if (LogOn())
            {
                var builderResult = BuildSelectForRecentlyUsed(recentlyObjectsIds, viewName, columns);

                result = Ada.RunSQLQuery(builderResult);
                // Success and the error text are read from Ada.DataAccess._result right after each
                // RunSQLQuery, so they always describe the query just run.
                if (!Ada.DataAccess._result.Success)
                {
                    if (!string.IsNullOrEmpty(Ada.DataAccess._result.LastMessage) && Ada.DataAccess._result.LastMessage.Contains("ORA-01410: invalid ROWID"))
                    {
                        // An invalid ROWID means a stored id no longer exists. The profile is
                        // rewritten from the list, and the query is retried once with the list the
                        // server sends back. The retry happens only when the rewrite succeeds.
                        if (UpdateMostRecentlyUsedFor(luName, ref recentlyObjectsIds))
                        {
                            // The retry rebuilds the select from the list rewritten by
                            // UpdateMostRecentlyUsedFor, which BuildSelectForRecentlyUsed may
                            // again replace with profile ids.
                            result = Ada.RunSQLQuery(BuildSelectForRecentlyUsed(recentlyObjectsIds, viewName, columns));
                            if (!Ada.DataAccess._result.Success)
                            {
                                _errorMessage = Ada.DataAccess._result.LastMessage;
                            }
                        }
                    }
                    else
                    {
                        _errorMessage = Ada.DataAccess._result.LastMessage;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Before building the query this clears the caller's list and refills it with the ids from
        /// every non-DocIssue RecentlyUsed profile entry, so the ids passed in are used only when
        /// the profile yields no usable id. Entries have the form "id|keyref;", and only entries with
        /// at least two non-empty parts are kept.
        /// </summary>
        private string BuildSelectForRecentlyUsed(List<string> recentlyObjectsIds,
            string viewName, IEnumerable<string> columns)
        {
            DataTable result = null;
            // Reads every RecentlyUsed entry of the user except DocIssue; column 0 is the entry
            // name and column 1 its ';'-separated value.
            string queryClient = "select profile_entry, profile_value from &AO.Fndrr_User_Client_Profile cp, &AO.fndrr_client_profile_value cpv where Identity = '" + SqlLiteral(Globals.AGlobal._gConnection.UserID) + "' and Ordinal = 0 and cp.profile_id = cpv.profile_id and profile_section like 'User/Telbera/UserSettings/RecentlyUsed' and profile_entry <> 'DocIssue'";

            result = Ada.RunSQLQuery(queryClient);

            if (result != null && result.Rows.Count > 0)
            {
                var profileIds = new List<string>();
                foreach (DataRow row in result.Rows)
                {
                    // Each entry is split on '|' with empty parts dropped, and only entries with
                    // two or more parts survive. For "A|K1;B|;C|K2", "B|" yields ["B"] and is
                    // dropped, so the ids are A and C.
                    var profileRowValues = row.ItemArray[1].ToString().Split(new char[] {';'},
                            StringSplitOptions.RemoveEmptyEntries)
                        .Select(entry => entry.Split(new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries))
                        .Where(values => values.Length > 1)
                        .Select(values => values[0]).ToList();

                    if (profileRowValues.Count > 0)
                    {
                        profileIds.AddRange(profileRowValues);
                    }
                }

                if (profileIds.Count > 0)
                {
                    recentlyObjectsIds.Clear();
                    recentlyObjectsIds.AddRange(profileIds);
                }
            }

            // Same key column choice as UpdateRecentlyUsed, so the ids compare against the column
            // they were read from.
            string objIdColumn = Globals.AGlobal._gConnection.IsIFSVersion7or8 ? "OBJID" : "OBJKEY";
            // Builds an OR chain, so ids A and B with OBJKEY give "OBJKEY = 'A' or OBJKEY = 'B'".
            string andSelect = objIdColumn + @" = " + string.Join(@" or " + objIdColumn + @" = ", recentlyObjectsIds.Select(s => string.Format("'{0}'", SqlLiteral(s))));

            // Pairs each id with its 1-based position for Decode: A and B give "'A', 1, 'B', 2, ",
            // and the trailing ", " is removed below. Ordering by the Decode result returns rows
            // in list order, oldest id first.
            var bCases = new StringBuilder();
            int count = 0;
            foreach (var objId in recentlyObjectsIds)
            {
                bCases.AppendFormat(@"'{0}', {1}, ", SqlLiteral(objId), ++count);
            }

            // Removing the last two characters expects at least one id, which
            // GetRecentlyUsedDataTableFor checks before its first call.
            bCases.Remove(bCases.Length - 2, 2);
            string selectCols = string.Join(" , ", columns);
            // For columns C1 and C2 the result reads "select C1 , C2 from OWNER.VIEW where (OBJKEY
            // = 'A' or OBJKEY = 'B') order by Decode(OBJKEY, 'A', 1, 'B', 2)".
            return string.Format("select {0} from {1}.{2} where ({3}) order by Decode({5}, {4})", selectCols, Globals.AGlobal._gConnection.AppOwner, viewName, andSelect, bCases, (objIdColumn));
        }

        /// <summary>
        /// Trims the list in place and returns the same instance, or a new empty list for null. The
        /// limit comes from the current user's RecentlyUsedMaxCountTotal setting under
        /// Configuration. It falls back to 20 when that setting is missing or not an integer.
        /// </summary>
        private List<string> CountToLimit(List<string> savedObjectsIds)
        {
            if (savedObjectsIds == null)
            {
                return new List<string>();
            }

            int limit;

            string limitCount = WelralinRegistry.ReadCurrentUser("Configuration", "RecentlyUsedMaxCountTotal", false);
            if (string.IsNullOrEmpty(limitCount) || !int.TryParse(limitCount, out limit))
            {
                limit = 20;
            }

            if (savedObjectsIds.Count > limit)
            {
                // Removes from index 0, the oldest end, so 23 ids with limit 20 lose their first
                // 3.
                while (savedObjectsIds.Count > limit)
                {
                    savedObjectsIds.RemoveAt(0);
                }
            }

            return savedObjectsIds;
        }

        /// <summary>
        /// Writes the trimmed list to the profile entry for luName and returns true only when the
        /// final command succeeds. On success the caller's list is replaced by the server's RETURN
        /// value split on ';', and the same text is kept in _recentlyUsedobjectids. On failure the
        /// list stays trimmed but is otherwise unchanged.
        /// </summary>
        public bool UpdateMostRecentlyUsedFor(string luName, ref List<string> savedObjectsIds)
        {
            savedObjectsIds = CountToLimit(savedObjectsIds);

            if (LogOn())
            {
                string attr = string.Join(";", savedObjectsIds);

                string result = string.Empty;

                DBCommand dbCommand = new DBCommand();

                // Servers with IsIFSVersion7or8 set use the fixed template directly. Other
                // versions first look up how luName is keyed and build part of the command from
                // that answer.
                if (Globals.AGlobal._gConnection.IsIFSVersion7or8)
                {
                    dbCommand.CommandString = Resources.ManageMostRecentlyUsed
                                                       .Replace("{APPOWNER}", Globals.AGlobal._gConnection.AppOwner);
                }
                else
                {
                    // The lookup binds lu_name_ as input and returns view_, objkey_col_ and
                    // sql_column_ at indexes 1, 2 and 3, which the code below reads by position.
                    dbCommand.CommandString = Resources.GetSelectForObjkey;

                    dbCommand.Columns.Add(new DBAttribute("lu_name_", luName, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                    dbCommand.Columns.Add(new DBAttribute("view_", string.Empty, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBOutput));
                    dbCommand.Columns.Add(new DBAttribute("objkey_col_", string.Empty, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBOutput));
                    dbCommand.Columns.Add(new DBAttribute("sql_column_", string.Empty, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBOutput));

                    if (!ExecuteDbCommand(dbCommand))
                    {
                        return false;
                    }

                    // Only business objects whose key column is reported as OBJKEY can be stored.
                    // Any other answer logs a warning and returns false.
                    if (((DBAttribute)dbCommand.Columns[2]).Value.ToString() == @"OBJKEY")
                    {
                        // Builds a SELECT ... INTO key_ref_ statement from the lookup's key-ref
                        // expression, view and key column, and inserts it at
                        // {OBJKEY_KEYREF_SELECT} in the template.
                        string objKeyKeyRefSelect = string.Format(@"SELECT {0}' INTO key_ref_ FROM &AO.{1} WHERE {2} = objkey_;", ((DBAttribute)dbCommand.Columns[3]).Value, ((DBAttribute)dbCommand.Columns[1]).Value, ((DBAttribute)dbCommand.Columns[2]).Value);
                        dbCommand.CommandString = Resources.ManageMostRecentlyUsedIfs9.Replace(@"{OBJKEY_KEYREF_SELECT}", objKeyKeyRefSelect);
                        // The lookup parameters are cleared so the six parameters added below are
                        // the only bindings of the second command, matching the version 7/8 path
                        // where the command starts empty.
                        dbCommand.Columns.Clear();

                    }
                    else
                    {
                        WelralinDebug.Instance.WriteLine(string.Format("Business object '{0}' cannot be saved as MRU to profile as it doesnt contain an objkey column", luName), WELRALINTraceStatus.WELRALIN_TRACE_WARNING);
                        return false;
                    }
                }

                dbCommand.Columns.Add(new DBAttribute(@"USER_ID", Globals.AGlobal._gConnection.UserID, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                dbCommand.Columns.Add(new DBAttribute(@"LU_NAME", luName, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                dbCommand.Columns.Add(new DBAttribute(@"PROFILE_ID", Globals.AGlobal._gConnection.ProfileID, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                // MRU_DETAILS carries the ids joined with ';', so ["A|K1", "B|K2"] is sent as
                // "A|K1;B|K2".
                dbCommand.Columns.Add(new DBAttribute(@"MRU_DETAILS", attr, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                dbCommand.Columns.Add(new DBAttribute(@"VERIFY", @"ON", WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                dbCommand.Columns.Add(new DBAttribute(@"RETURN", string.Empty, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBOutput));


                if (ExecuteDbCommand(dbCommand))
                {
                    // The RETURN output is found by name, compared case-insensitively, instead of
                    // by position.
                    result = ((DBAttribute)dbCommand.Columns.OfType<DBAttribute>().FirstOrDefault(w => w.Name.ToLower() == "RETURN".ToLower()))?.Value.ToString();
                    WelralinDebug.Instance.WriteLine(
                        string.Format("Recently Used Objects. The following objIds string was added to profile: {0}",
                            string.IsNullOrEmpty(result) ? "No result" : result));

                    // The returned text is split on ';' with empty pieces dropped, so "A|K1;B|K2;"
                    // becomes ["A|K1", "B|K2"].
                    savedObjectsIds = result.Split(new char[]
                    {
                        ';'
                    }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    _recentlyUsedobjectids = string.Join(";", savedObjectsIds);

                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Loads descriptions for all recently used objects across every non-DocIssue profile
        /// entry. Returns an empty list when LogOn fails, when no profile entry has a usable
        /// "id|keyref" pair, or when the final query returns no rows.
        /// </summary>
        public List<WelralinConnectionObject> GetRecentlyUsedWithProfileEntries()
        {
            List<WelralinConnectionObject> recentlyUsedObjects = new List<WelralinConnectionObject>();

            if (LogOn())
            {
                var profileEntries = new List<string>();

                string queryClient = "select profile_entry, profile_value from &AO.Fndrr_User_Client_Profile cp, &AO.fndrr_client_profile_value cpv where Identity = '" + SqlLiteral(Globals.AGlobal._gConnection.UserID) + "' and Ordinal = 0 and cp.profile_id = cpv.profile_id and profile_section like 'User/Telbera/UserSettings/RecentlyUsed' and profile_entry <> 'DocIssue'";

                var recentlyUsedFromProfile = RunSqlQuery(queryClient);

                if (recentlyUsedFromProfile != null && recentlyUsedFromProfile.Rows.Count > 0)
                {
                    foreach (DataRow row in recentlyUsedFromProfile.Rows)
                    {
                        // Same parsing as BuildSelectForRecentlyUsed, but it keeps the key ref
                        // part (index 1) instead of the id, so "A|K1;B|" yields only K1.
                        var profileRowValues = row.ItemArray[1].ToString().Split(new char[] { ';' },
                                StringSplitOptions.RemoveEmptyEntries)
                            .Select(entry => entry.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                            .Where(values => values.Length > 1)
                            .Select(values => values[1]).ToList();

                        if (profileRowValues.Count > 0)
                        {
                            string entry = row.ItemArray[0].ToString();

                            // On versions other than IFS70 the ActiveSeparate entry is matched as
                            // the WorkOrder LU name.
                            if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS70 && entry.Equals(@"ActiveSeparate"))
                            {
                                entry = @"WorkOrder";
                            }

                            // Entry Project with key refs K1 and K2 gives "(dro.LU_NAME='Project'
                            // and (dro.KEY_REF='K1' or dro.KEY_REF='K2'))". The conditions of all
                            // entries are later joined with " or ".
                            profileEntries.Add(@"(dro.LU_NAME='" + SqlLiteral(entry) + @"' and (" + string.Join(" or ", profileRowValues.Select<string, string>((kr => "dro.KEY_REF='" + SqlLiteral(kr) + "'"))) + "))");
                        }
                    }
                }

                if (profileEntries.Count > 0)
                {
                    string query = string.Empty;

                    if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS70)
                    {
                        // The joined conditions replace {CONDITIONS}; IFS70 uses its own template
                        // and every other version uses the general one.
                        query = Resources.SelectAllMru.Replace(@"{CONDITIONS}", string.Join(@" or ", profileEntries));
                    }
                    else
                    {
                        query = Resources.SelectAllMruIfs7.Replace(@"{CONDITIONS}", string.Join(@" or ", profileEntries));
                    }

                    var recentlyUsedResult = RunSqlQuery(query);

                    if (recentlyUsedResult != null && recentlyUsedResult.Rows.Count > 0)
                    {
                        foreach (DataRow row in recentlyUsedResult.Rows)
                        {
                            // Columns are read by position, so both templates must return, in this
                            // order: LU name, its description, key ref, key description, document
                            // description and view name.
                            recentlyUsedObjects.Add(new WelralinConnectionObject()
                            {
                                ObjectNameValue = row.ItemArray[0].ToString(),
                                ObjectNameDescription = row.ItemArray[1].ToString(),
                                ObjectKeyValue = row.ItemArray[2].ToString(),
                                ObjectKeyDescription = row.ItemArray[3].ToString(),
                                DocumentDescription = row.ItemArray[4].ToString(),
                                ViewName = row.ItemArray[5].ToString()
                            });
                        }
                    }
                }
            }

            return recentlyUsedObjects;
        }

        /// <summary>
        /// Replaces a quick report's SQL text on the server and refreshes report.Version.
        /// versionSelect must return the row id in column 0 and the object version in column 1 of
        /// its first row. Returns false and sets _errorMessage when the read, the write or any step
        /// throws.
        /// </summary>
        public bool WriteQuickReport(QuickReport report, string versionSelect, string sqlExpression)
        {
            var result = false;
            //Update the clob field containing the new SQL Select Command and then return the updated "version".
            try
            {
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                var data = Globals.AGlobal._gDbAccess.RunSQLQuery(versionSelect);
                // Success needs both a successful query status and at least one row.
                result = Globals.AGlobal._gDbAccess.DataAccess.QueryStatus.Success && data != null && data.Rows.Count > 0;

                if (data != null & result && data.Rows.Count > 0)
                {
                    var rowId = data.Rows[0][0].ToString();
                    var version = data.Rows[0][1].ToString();
                    var sql = sqlExpression;

                    var dbCommand = new DBCommand();

                    // OBJVERSION_ and LOB_LOC_ are input-output parameters, and the value returned
                    // in OBJVERSION_ is taken as the new version.
                    dbCommand.Columns.Add(new DBAttribute("OBJVERSION_", version, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInputOutput));
                    dbCommand.Columns.Add(new DBAttribute("ROWID_", rowId, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInput));
                    dbCommand.Columns.Add(new DBAttribute("LOB_LOC_", sql, WELRALINAttrType.WELRALIN_STRING, WELRALINAttrDirection.DBInputOutput));

                    dbCommand.CommandString = $"{appOwner}.quick_report_api.write_sql_expression__(:OBJVERSION_,:ROWID_, :LOB_LOC_)";

                    // The version from the row read above is sent in OBJVERSION_, so the write
                    // uses the row's current version.
                    result = Globals.AGlobal._gDbAccess.RunPLSQLCommand(dbCommand);

                    if (result)
                    {
                        // Column 0 is OBJVERSION_, the first parameter added. Its returned value
                        // is taken first and then overwritten by the re-read below when that read
                        // succeeds.
                        report.Version = ((DBAttribute)dbCommand.Columns[0]).Value.ToString();
                    }
                }
                if (result)
                {
                    // Re-running versionSelect picks up the stored version after the write. If
                    // this read fails, the version from the command output is kept and the method
                    // still returns true.
                    data = Globals.AGlobal._gDbAccess.RunSQLQuery(versionSelect);
                    if (Globals.AGlobal._gDbAccess.DataAccess.QueryStatus.Success && data != null && data.Rows.Count > 0)
                        report.Version = data.Rows[0][1].ToString();
                }
                else
                {
                    // Reached when the first read found no row or the PL/SQL call failed. The
                    // server's error message and second message are put on separate lines.
                    _errorMessage = string.Format("ModifyQuickReport failed. Reason:\r\n{0}\r\n{1}",
                        Globals.AGlobal._gDbAccess.DataAccess.QueryStatus.LastErrorMessage,
                        Globals.AGlobal._gDbAccess.DataAccess.QueryStatus.LastMessage2);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are turned into an error message instead of being thrown, and result
                // keeps its value from the last step that completed.
                _errorMessage = string.Format("ModifyQuickReport failed. Reason:\r\n{0}", ex.Message);
            }

            return result;
        }
    }
}
