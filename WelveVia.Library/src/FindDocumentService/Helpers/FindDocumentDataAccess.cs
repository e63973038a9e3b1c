/*
 * Runs document searches against the database. Each query method first calls LogOn, which raises
 * OnDatabaseOwnerChanged after a successful log-on. The method then binds named parameters on a
 * fresh WelralinDataAccess and runs the SQL text given by the caller. A failed run throws an
 * exception carrying the database message; otherwise the rows are mapped by column name into
 * DocInfo or DocInfoRevision objects. GetDocumentLocalFileName works differently: it does not call
 * LogOn. It builds a PL/SQL block against the application owner's schema and reads the generated
 * name from an output attribute.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using JaltaRix;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.Library.Properties;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;

namespace WelveVia.Library.FindDocumentService.Helpers
{
    internal static class FindDocumentDataAccess
    {
        public static readonly WelralinGlobals AGlobal = WelralinGlobals.Instance(false);
        public delegate void DatabaseOwnerChanged();
        /// <summary>
        /// Raised after every successful LogOn, so subscribers hear it once per query call.
        /// </summary>
        public static event DatabaseOwnerChanged OnDatabaseOwnerChanged;

        /// <summary>
        /// Passes true to the singleton log-on. On failure it returns false and raises no event.
        /// </summary>
        public static bool LogOn()
        {

            if (!DataAccessSingelton.Instance.LogOn(true))
                return false;

            InvokeOnDatabaseOwnerChanged();

            return true;
        }

        /// <summary>
        /// Returns null when log-on fails, an empty list when the query returns no rows, and throws
        /// when the query run reports failure.
        /// </summary>
        public static List<DocInfo> GetDocuments(string query, string personId, string userId, SearchOptions searchOptions)
        {
            if (!LogOn())
                return null;

            List<DocInfo> docs = new List<DocInfo>();

            using (WelralinDataAccess da = new WelralinDataAccess(FindDocumentService.AGlobal.Connection))
            {
                da.Parameters.Clear();
                // Every parameter is bound, and null strings become empty strings, so the caller's
                // SQL may use any of these names. USERID_INVOLVED and USER_ID both get userId.
                da.Parameters.Add(new DBSQLParameter(@"PERSON_ID", personId ?? string.Empty));
                // The enum is bound by its member name, not its numeric value.
                da.Parameters.Add(new DBSQLParameter(@"FILE_TYPE", searchOptions.ApplicationType.ToString()));
                da.Parameters.Add(new DBSQLParameter(@"USERID_INVOLVED", userId ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"USER_ID", userId ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"KEY_ATTRIB_TEXT", searchOptions.SearchKeyAttribText ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"ORA_CONTENT_TEXT", searchOptions.SearchOraContentText ?? string.Empty));
                // Dates are bound as they are; an unset DateTime is DateTime.MinValue.
                da.Parameters.Add(new DBSQLParameter(@"FROM_DATE", searchOptions.FromDate));
                da.Parameters.Add(new DBSQLParameter(@"TO_DATE", searchOptions.ToDate));
                da.Parameters.Add(new DBSQLParameter(@"LU_NAME", searchOptions.LuName ?? string.Empty));

                da.Parameters.Add(new DBSQLParameter(@"KEY_REF", searchOptions.SearchKeyRef ?? string.Empty));

                // MaxRows above zero uses the overload that also takes SkipLines, e.g. MaxRows 50
                // and SkipLines 100. Any other value runs the plain overload.
                DataTable result = searchOptions.MaxRows > 0 ? da.RunSQLQuery(query, searchOptions.MaxRows, searchOptions.SkipLines, true) : da.RunSQLQuery(query, true);

                // Success is checked before the table is used, and failure throws a plain
                // Exception with the database's last error text.
                if (!da.DataAccess._result.Success)
                    throw new Exception(da.DataAccess._result.LastErrorMessage);

                if (result != null && result.Rows.Count > 0)
                    FillDocuments(docs, result);
            }

            return docs;
        }
        /// <summary>
        /// Runs the count query without paging, whatever MaxRows is set to. Reads the first column
        /// of the first row. If log-on fails, no row comes back, or the value does not parse as an
        /// int, the result is 0. A database null becomes "" through ToString and also gives 0.
        /// </summary>
        public static int GetSelectRecordsCount(string query, string personId, string userId, SearchOptions searchOptions)
        {
            int retVal = 0;

            if (!LogOn())
                return retVal;

            using (WelralinDataAccess da = new WelralinDataAccess(FindDocumentService.AGlobal.Connection))
            {
                da.Parameters.Clear();
                da.Parameters.Add(new DBSQLParameter(@"PERSON_ID", personId ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"FILE_TYPE", searchOptions.ApplicationType.ToString()));
                da.Parameters.Add(new DBSQLParameter(@"USERID_INVOLVED", userId ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"USER_ID", userId ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"KEY_ATTRIB_TEXT", searchOptions.SearchKeyAttribText ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"ORA_CONTENT_TEXT", searchOptions.SearchOraContentText ?? string.Empty));
                da.Parameters.Add(new DBSQLParameter(@"FROM_DATE", searchOptions.FromDate));
                da.Parameters.Add(new DBSQLParameter(@"TO_DATE", searchOptions.ToDate));
                da.Parameters.Add(new DBSQLParameter(@"LU_NAME", searchOptions.LuName ?? string.Empty));

                da.Parameters.Add(new DBSQLParameter(@"KEY_REF", searchOptions.SearchKeyRef ?? string.Empty));

                DataTable result = da.RunSQLQuery(query, true);

                if (!da.DataAccess._result.Success)
                    throw new Exception(da.DataAccess._result.LastErrorMessage);

                if (result != null && result.Rows.Count > 0)
                    int.TryParse(result.Rows[0][0].ToString(), out retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Does not call LogOn and uses the JaltaRix global connection's owner. On success it
        /// returns the name produced by the database function; on failure it throws with the
        /// singleton's last error.
        /// </summary>
        public static string GetDocumentLocalFileName(WelralinDocumentInfo doc)
        {
            string suffix = string.Empty;

            string owner = JaltaRix.Globals.AGlobal._gConnection.AppOwner;

            StringBuilder sb = new StringBuilder();
            sb.Append(@"begin ");
            // Only the owner is written into the SQL text, as a schema prefix; the document values
            // are passed as bind attributes.
            sb.AppendFormat(@":SUFFIX := {0}.Edm_file_Util_API.Generate_Docman_File_Name_(:DOC_CLASS_,:DOC_NO_,:DOC_SHEET_,:DOC_REV_, :DOC_TYPE_);", owner);
            sb.Append("end;");

            DBCommand command = new DBCommand() { CommandString = sb.ToString() };
            command.Columns.Add(new DBAttribute("DOC_CLASS_", doc.Class, WELRALINAttrType.varchar2, WELRALINAttrDirection.Input));
            command.Columns.Add(new DBAttribute("DOC_NO_", doc.No, WELRALINAttrType.varchar2, WELRALINAttrDirection.Input));
            command.Columns.Add(new DBAttribute("DOC_SHEET_", doc.Sheet, WELRALINAttrType.varchar2, WELRALINAttrDirection.Input));
            command.Columns.Add(new DBAttribute("DOC_REV_", doc.Rev, WELRALINAttrType.varchar2, WELRALINAttrDirection.Input));
            command.Columns.Add(new DBAttribute("DOC_TYPE_", doc.Type, WELRALINAttrType.varchar2, WELRALINAttrDirection.Input));
            // Must stay the sixth attribute added, because the result is read back as Columns[5].
            command.Columns.Add(new DBAttribute("SUFFIX", "", WELRALINAttrType.varchar2, WELRALINAttrDirection.Output));

            if (DataAccessSingelton.Instance.ExecuteDbCommand(command))
                suffix = ((DBAttribute)command.Columns[5]).Value.ToString();
            else
                throw new Exception(DataAccessSingelton.Instance.GetLastError());

            return suffix;
        }
        /// <summary>
        /// Returns null when logon fails. On query failure it throws a resource message with the
        /// database error.
        /// </summary>
        public static List<DocInfoRevision> GetDocumentRevisions(string query, string docnum)
        {
            if (!LogOn())
                return null;

            List<DocInfoRevision> docs = new List<DocInfoRevision>();

            using (WelralinDataAccess da = new WelralinDataAccess(FindDocumentService.AGlobal.Connection))
            {
                da.Parameters.Clear();

                // The parameter name is lowercase docnum, and a null value is bound as an empty
                // string.
                da.Parameters.Add(new DBSQLParameter(@"docnum", docnum ?? string.Empty));

                // Always runs without paging.
                DataTable result = da.RunSQLQuery(query, true);

                if (!da.DataAccess._result.Success)
                    throw new Exception(string.Format(Resources.msgErrorDocumentsLoading, da.DataAccess._result.LastErrorMessage));

                // An empty or null table leaves the returned list empty.
                if (result != null && result.Rows.Count > 0)
                    FillDocumentRevisionsList(docs, result);
            }

            return docs;
        }
        /// <summary>
        /// Fills docs from every row. If any column named here is absent from the table, the
        /// DataRow lookup throws, and the error is passed on as a plain message.
        /// </summary>
        private static void FillDocuments(List<DocInfo> docs, DataTable result)
        {
            try
            {
                // ToList builds every object before AddRange, so an error on any row leaves docs
                // unchanged. Database nulls in text columns become empty strings through ToString.
                // APPLICATION is matched without regard to case, and text that names no member
                // falls back to unknown. A LAST_CHANGE that is not a DateTime becomes
                // DateTime.MinValue. HIT_RATE is optional and stays null when the column is
                // missing.
                docs.AddRange(
                  result.Rows.Cast<DataRow>().Select(
                    row => new DocInfo
                    {
                        ObjId = row["OBJID"].ToString(),
                        ObjKey = row["OBJKEY"].ToString(),
                        Class = row["DOC_CLASS"].ToString(),
                        ClassDescription = row["DOC_CLASS_DESC"].ToString(),
                        No = row["DOC_NO"].ToString(),
                        Sheet = row["DOC_SHEET"].ToString(),
                        Rev = row["DOC_REV"].ToString(),
                        Format = row["DOC_FORMAT"].ToString(),
                        FormatDescription = row["DOC_FORMAT_DESC"].ToString(),
                        DocumentState = row["DOCUMENT_STATE"].ToString(),
                        ObjectState = row["OBJSTATE"].ToString(),
                        Title = row["TITLE"].ToString(),
                        ResponsibleSign = row["DOC_RESP_SIGN"].ToString(),
                        Responsible = row["DOC_RESP_NAME"].ToString(),
                        ApplicationType = Enum.TryParse(row["APPLICATION"].ToString(),true, out ADDOMSOType tempType) ? tempType : ADDOMSOType.unknown,
                        FileState = row["FILE_STATE"].ToString(),
                        CheckedOutSign = row["CHECKED_OUT_SIGN"].ToString(),
                        FileExtension = row["FILE_EXTENTION"].ToString(),
                        DocumentType = row["DOC_TYPE"].ToString(),
                        Language = row["LANGUAGE_CODE"].ToString(),
                        CreatedBy = row["HI_CREATED_BY"].ToString(),
                        FileName = row["FILE_NAME"].ToString(),
                        ViewFile = row["VIEW_FILE"].ToString(),
                        LastHandled = row["LAST_CHANGE"] as DateTime? ?? DateTime.MinValue,
                        ObjectConnections = row["OBJECT_CONNECTIONS"] == null ? string.Empty : row["OBJECT_CONNECTIONS"].ToString(),
                        ActionStatus = JaltaRix.Globals.DocAccessFromActionStatus(row["DOC_ACTION_STATUS"].ToString()),
                        HitRate = result.Columns.Contains("HIT_RATE") ? row["HIT_RATE"].ToString() : null
                    }).ToList());
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception's type and stack are not passed
                // on.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Maps revision rows. ObjId and ObjKey are not read here, so they stay null on revision
        /// objects.
        /// </summary>
        private static void FillDocumentRevisionsList(List<DocInfoRevision> docs, DataTable result)
        {
            try
            {
                docs.AddRange(
                  result.Rows.Cast<DataRow>().Select(
                    row => new DocInfoRevision
                    {
                        Class = row["DOC_CLASS"].ToString(),
                        ClassDescription = row["DOC_CLASS_DESC"].ToString(),
                        No = row["DOC_NO"].ToString(),
                        Sheet = row["DOC_SHEET"].ToString(),
                        Format = row["DOC_FORMAT"].ToString(),
                        FormatDescription = row["DOC_FORMAT_DESC"].ToString(),
                        Rev = row["DOC_REV"].ToString(),
                        RevisionComments = row["DOC_REV_TEXT"].ToString(),
                        ReasonForIssue = row["REASON_FOR_ISSUE"].ToString(),
                        ReasonForIssueDescription = row["REASON_FOR_ISSUE_DESCR"].ToString(),
                        RevisionDate = (DateTime)row["REVISION_DATE"],
                        DocumentState = row["DOCUMENT_STATE"].ToString(),
                        ObjectState = row["Objstate_State"].ToString(),
                        ActionStatus = JaltaRix.Globals.DocAccessFromActionStatus(row["DOC_ACTION_STATUS"].ToString()),
                        Title = row["TITLE"].ToString(),
                        ApplicationType = Enum.TryParse(row["APPLICATION"].ToString(),true, out ADDOMSOType tempType) ? tempType : ADDOMSOType.unknown,
                        FileState = row["FILE_STATE"].ToString(),
                        FileExtension = row["FILE_EXTENTION"].ToString(),
                        DocumentType = row["DOC_TYPE"].ToString(),
                        LanguageCode = row["LANGUAGE_CODE"].ToString(),
                        ViewAccess = row["VIEW_ACCESS"].ToString(),
                        FileName = row["FILE_NAME"].ToString(),
                        ViewFile = row["VIEW_FILE"].ToString()
                    }).ToList());
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        private static void InvokeOnDatabaseOwnerChanged()
        {
            // Does nothing when no handler is attached.
            if (OnDatabaseOwnerChanged != null)
                OnDatabaseOwnerChanged();
        }
    }
}
