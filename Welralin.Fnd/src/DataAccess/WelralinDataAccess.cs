/*
 * Runs the session's queries, PL/SQL calls, logon and document file transfers through one
 * DataAccess created from a WelralinConnection. LogOn opens that DataAccess, either directly or
 * through a logon dialog loaded at run time, and stores the user's ids on the connection. The
 * other methods expect it open; they report failure as false, null or an empty string and leave
 * details in DataAccess._result. Queries bind DBSQLParameter lists, either the shared Parameters
 * list or lists built per call by DocParameters. Document files are read and written whole, and
 * each successful transfer raises the streaming event with 100.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Welralin.Fnd.Base;

namespace Welralin.Fnd.DataAccess
{
    /// <summary>
    /// Owns one DataAccess built on the given connection and disposes it with itself. Connected
    /// needs both the connection's flag and DataAccess.IsOpen, so a flag left true after the handle
    /// closed still counts as not connected.
    /// </summary>
    public abstract class WelralinDataAccessBase : IDisposable
    {
        protected WelralinDataAccessBase(WelralinConnection connection)
        {
            DataAccess = new DataAccess(connection);
        }

        public DataAccess DataAccess { get; }

        public bool Connected() => DataAccess._oConnection.Connected && DataAccess.IsOpen;

        public void Dispose() => DataAccess.Dispose();
    }

    // The framework's data access on the connection that the settings name: SQL queries with bound
    // parameters, PL/SQL commands with in/out attributes, logon and the document files.
    public class WelralinDataAccess : WelralinDataAccessBase
    {
        public WelralinDataAccess(WelralinConnection connection) : base(connection) { }

        public WelralinDataAccess(WelralinConnection connection, int traceLevel) : base(connection) { }

        /// <summary>
        /// The list lives as long as this object and every binding overload binds all of it, so
        /// entries a caller leaves in it also reach the next query.
        /// </summary>
        public List<DBSQLParameter> Parameters { get; } = new List<DBSQLParameter>();

        private WelralinConnection Connection => DataAccess._oConnection;

        /// <summary>The connected ERP's release and patch as text; versionToCompareTo takes it while it is still empty.</summary>
        public string CheckVersion(int component, ref string versionToCompareTo)
        {
            // Builds the text from the enum name and the patch number, so IFS10 with patch 7 gives
            // "IFS10.7". versionToCompareTo is filled only while it is empty, and the same text is
            // returned either way.
            string version = $"{Connection.IFSVersion}.{Connection.PatchVersionNumber}";
            if (string.IsNullOrEmpty(versionToCompareTo)) versionToCompareTo = version;
            return version;
        }

        public bool LogOn() => LogOn(true);

        // Opens the session with the connection's user and reads who that user is in the ERP. Without a password
        // (given or stored) the logon dialog (006's WelralinLogon, WPF, found by name) logs on the shared connection.
        public bool LogOn(bool showDialog)
        {
            // An open session returns true at once, so calling LogOn again does not query the user
            // again.
            if (Connected())
                return true;
            try
            {
                // The dialog path runs only with showDialog, no password, no single sign-on and no
                // logon already running. LogonInProgress is set before the dialog shows, so a
                // LogOn call made while it is open takes the direct path below instead. The result
                // is true only when ShowDialog returns true. Because Type.GetType is told to
                // throw, a missing dialog assembly ends in the catch and returns false.
                if (showDialog && string.IsNullOrEmpty(Connection.Password) && !Connection.SingleSignon && !Connection.LogonInProgress)
                {
                    Connection.LogonInProgress = true;
                    return ((dynamic)Activator.CreateInstance(Type.GetType("Welralin.GUI.WPF.WelralinLogon, Welralin.GUI.WPF", true))).ShowDialog() == true;
                }
                Connection.LogonInProgress = true;
                DataAccess.Open();
                // The query returns one row from dual with the session's user and two scalar
                // subqueries. A user without a person or an ordinal-0 profile still gives a row
                // with those columns null, which ToString turns into empty strings below.
                var session = DataAccess.Query("SELECT u USER_ID, (SELECT person_id FROM &AO.PERSON_INFO WHERE user_id = u) PERSON_ID, " +
                                               "(SELECT profile_id FROM &AO.FNDRR_USER_CLIENT_PROFILE WHERE identity = u AND ordinal = 0) PROFILE_ID " +
                                               "FROM (SELECT &AO.Fnd_Session_API.Get_Fnd_User() u FROM dual)", null);
                // No row means the session named no user, so the DataAccess just opened is closed
                // again and the logon counts as failed.
                if (session == null || session.Rows.Count == 0)
                {
                    DataAccess.Close();
                    Connection.Connected = false;
                    return false;
                }
                Connection.UserID = session.Rows[0]["USER_ID"].ToString();
                Connection.PersonID = session.Rows[0]["PERSON_ID"].ToString();
                Connection.ProfileID = session.Rows[0]["PROFILE_ID"].ToString();
                Connection.Connected = true;
                return true;
            }
            catch (Exception ex)
            {
                // Failures are kept in DataAccess._result: the short message in LastErrorMessage
                // and the full exception text, stack included, in LastMessage2.
                DataAccess._result.Success = false;
                DataAccess._result.LastErrorMessage = ex.Message;
                DataAccess._result.LastMessage2 = ex.ToString();
                Connection.Connected = false;
                return false;
            }
            finally
            {
                // This runs on every exit, including after the dialog closes, so the next LogOn
                // can show the dialog again.
                Connection.LogonInProgress = false;
            }
        }

        // True once the session is closed.
        public bool LogOff()
        {
            DataAccess.Close();
            Connection.Connected = false;
            // Close is followed by the IsOpen check, so true means the handle really reports
            // closed.
            return !DataAccess.IsOpen;
        }

        public DataTable RunSQLQuery(string query) => DataAccess.Query(query, Parameters);

        /// <summary>
        /// With bindParameters false the query gets no parameters at all; in the next overload,
        /// maxRows and skipRows go straight to DataAccess.Query for paging.
        /// </summary>
        public DataTable RunSQLQuery(string query, bool bindParameters) => DataAccess.Query(query, bindParameters ? Parameters : null);

        public DataTable RunSQLQuery(string query, int maxRows, int skipRows, bool bindParameters) =>
            DataAccess.Query(query, bindParameters ? Parameters : null, maxRows, skipRows);

        public bool RunPLSQLCommand(DBCommand command) => DataAccess.Execute(command);

        // New__/Modify__/Remove__ of the command's package with its columns as the attribute string;
        // OBJID, OBJVERSION and the columns get what the server returns.
        public bool RunPLSQLBaseCommand(DBCommand command)
        {
            // Each column becomes one fragment from AddToAttr, and the fragments are joined in
            // column order. Values are converted with the invariant culture, so 1.5 is sent as
            // "1.5" whatever the user's locale.
            string attr = string.Concat(command.Columns.Cast<DBAttribute>().Select(a => Library.WelralinClientSys.AddToAttr(null, a.Name, Convert.ToString(a.Value, System.Globalization.CultureInfo.InvariantCulture))));
            // An empty AppOwner on the command falls back to the &AO token that the other
            // statements in this class use.
            string owner = string.IsNullOrEmpty(command.AppOwner) ? "&AO" : command.AppOwner;
            var baseCommand = new DBCommand
            {
                CommandString = command.OperationType == WELRALINOperationType.Remove
                    ? string.Format("{0}.{1}.Remove__(:INFO_, :OBJID_, :OBJVERSION_, :ACTION_)", owner, command.PackageName)
                    : string.Format("{0}.{1}.{2}(:INFO_, :OBJID_, :OBJVERSION_, :ATTR_, :ACTION_)", owner, command.PackageName, command.OperationType == WELRALINOperationType.New ? "New__" : "Modify__"),
            };
            // The order of these attributes is fixed: INFO_ at 0, OBJID_ at 1, OBJVERSION_ at 2,
            // then ATTR_ at 3 except for Remove, and ACTION_ last. The read-back below relies on
            // these indexes, so adding or moving one breaks it.
            baseCommand.Columns.Add(new DBAttribute("INFO_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
            baseCommand.Columns.Add(new DBAttribute("OBJID_", command.OBJID, WELRALINAttrType.String, WELRALINAttrDirection.InputOutput));
            baseCommand.Columns.Add(new DBAttribute("OBJVERSION_", command.OBJVERSION, WELRALINAttrType.String, WELRALINAttrDirection.InputOutput));
            if (command.OperationType != WELRALINOperationType.Remove)
                baseCommand.Columns.Add(new DBAttribute("ATTR_", attr, WELRALINAttrType.String, WELRALINAttrDirection.InputOutput));
            // The action is sent as its enum name in upper case.
            baseCommand.Columns.Add(new DBAttribute("ACTION_", command.Action.ToString().ToUpperInvariant(), WELRALINAttrType.String));
            // On failure, the command's OBJID, OBJVERSION and columns keep their old values.
            if (!DataAccess.Execute(baseCommand))
                return false;
            command.OBJID = ((DBAttribute)baseCommand.Columns[1]).Value.ToString();
            command.OBJVERSION = ((DBAttribute)baseCommand.Columns[2]).Value.ToString();
            DataAccess._result.LastMessage = ((DBAttribute)baseCommand.Columns[0]).Value.ToString();
            if (command.OperationType != WELRALINOperationType.Remove)
            {
                string returned = ((DBAttribute)baseCommand.Columns[3]).Value.ToString();
                // The returned attribute text is split into records and then into fields, and only
                // records of exactly two fields are used. A record NAME, value sets the column
                // whose name equals NAME exactly, with case counting; names the command does not
                // hold are skipped. Values come back as strings, whatever type the column had
                // before.
                foreach (var item in returned.Split(Library.WelralinClientSys.RecordSeparator).Select(i => i.Split(Library.WelralinClientSys.FieldSeparator)).Where(i => i.Length == 2))
                {
                    var column = command.Columns.Cast<DBAttribute>().FirstOrDefault(a => a.Name == item[0]);
                    if (column != null)
                        column.Value = item[1];
                }
            }
            return true;
        }

        // A query that tells whether the session answers; LastMessage names the session.
        public bool TestQuery()
        {
            var table = DataAccess.Query("SELECT &AO.Fnd_Session_API.Get_Fnd_User() FROM dual", null);
            if (table == null)
                return false;
            // The message reads "Connected to <DatabaseSID> as <user>", with the user taken from
            // the query's first cell.
            DataAccess._result.LastMessage = string.Format("Connected to {0} as {1}", Connection.DatabaseSID, table.Rows[0][0]);
            return true;
        }

        /// <summary>
        /// Any table counts as an answer, even an empty one; only a null result gives false.
        /// </summary>
        public bool Ping() => DataAccess.Query("SELECT 1 FROM dual", null) != null;

        public bool IsCheckedOutToMe(WelralinDocumentInfo doc)
        {
            // True only when the ORIGINAL file of that document revision is in state 'Checked Out'
            // and signed by the UserID that LogOn stored; a failed query reads as not checked out.
            var table = DataAccess.Query("SELECT 1 FROM &AO.EDM_FILE WHERE doc_class = :DOC_CLASS AND doc_no = :DOC_NO AND doc_sheet = :DOC_SHEET AND doc_rev = :DOC_REV " +
                                         "AND doc_type = 'ORIGINAL' AND state = 'Checked Out' AND checked_out_sign = :USER_ID", DocParameters(doc, "USER_ID", Connection.UserID));
            return table != null && table.Rows.Count > 0;
        }

        // The presentation objects the ERP grants the logged-on user through the roles the user holds; null when the query fails.
        public List<string> GetPresentationObjects()
        {
            // DISTINCT folds an object granted through several roles into one entry; the filter
            // uses the UserID that LogOn stored.
            var table = DataAccess.Query("SELECT DISTINCT g.po_id FROM &AO.PRES_OBJECT_GRANT g, &AO.FND_USER_ROLE r WHERE g.role = r.role AND r.identity = :IDENTITY",
                                         new[] { new DBSQLParameter("IDENTITY", Connection.UserID) });
            return table?.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        // The dialog XML kept in the user's profile (section User/Telbera/DynamicDialog).
        public string GetDynamicDialogXML(string userId, string profileId, string section, string entry)
        {
            // An empty userId, section or entry falls back to the logged-on user or to the section
            // and entry named here. A null profileId makes NVL pick the user's profile with
            // ordinal 0.
            var parameters = new List<DBSQLParameter>
            {
                new DBSQLParameter("IDENTITY", string.IsNullOrEmpty(userId) ? Connection.UserID : userId),
                new DBSQLParameter("PROFILE_ID", profileId),
                new DBSQLParameter("SECTION", string.IsNullOrEmpty(section) ? "User/Telbera/DynamicDialog" : section),
                new DBSQLParameter("ENTRY", string.IsNullOrEmpty(entry) ? "DYNAMIC_DIALOG_XML" : entry),
            };
            var table = DataAccess.Query("SELECT cpv.profile_value FROM &AO.FNDRR_CLIENT_PROFILE_VALUE cpv WHERE cpv.profile_section = :SECTION AND cpv.profile_entry = :ENTRY " +
                                         "AND cpv.profile_id = NVL(:PROFILE_ID, (SELECT cp.profile_id FROM &AO.FNDRR_USER_CLIENT_PROFILE cp WHERE cp.identity = :IDENTITY AND cp.ordinal = 0))", parameters);
            // No row and a failed query both give an empty string.
            return table != null && table.Rows.Count > 0 ? table.Rows[0][0].ToString() : string.Empty;
        }

        // Sends the original (and the view file, when there is one) to the server's file storage.
        public bool UploadFileByStreaming(string docClass, string docNo, string docSheet, string docRev, string docType, string fileName, string viewFileName)
        {
            var doc = new WelralinDocumentInfo { Class = docClass, No = docNo, Sheet = docSheet, Rev = docRev };
            // The original is written first, and a failure there stops before the view file. A
            // view name that is empty, or that names no existing file, counts as success.
            if (!WriteFile(doc, "ORIGINAL", fileName))
                return false;
            return string.IsNullOrEmpty(viewFileName) || !File.Exists(viewFileName) || WriteFile(doc, "VIEW", viewFileName);
        }

        // Fetches the original from the file storage into the document's local file.
        public bool CheckOutDocumentStream(ref WelralinDocumentInfo doc, bool checkOut, bool useTemplate) => ReadFile(doc, "ORIGINAL");

        /// <summary>
        /// The view file is tried first and the original serves as fallback, so doc may end with
        /// only BinaryDataOriginal filled.
        /// </summary>
        public bool OpenViewDocumentStream(ref WelralinDocumentInfo doc) => ReadFile(doc, "VIEW") || ReadFile(doc, "ORIGINAL");

        private bool WriteFile(WelralinDocumentInfo doc, string docType, string fileName)
        {
            var command = new DBCommand { CommandString = "&AO.Edm_File_Storage_API.Write_File_Data(:DOC_CLASS, :DOC_NO, :DOC_SHEET, :DOC_REV, :DOC_TYPE, :FILE_DATA)" };
            foreach (var p in DocParameters(doc, "DOC_TYPE", docType))
                command.Columns.Add(new DBAttribute(p.Name, p.Value, WELRALINAttrType.String));
            // The whole file is read into memory and sent as one binary value; File.ReadAllBytes
            // throws on a missing file, and that exception reaches the caller.
            command.Columns.Add(new DBAttribute("FILE_DATA", File.ReadAllBytes(fileName), WELRALINAttrType.Binary));
            bool ok = DataAccess.Execute(command);
            // The streaming event gets 100 only after a successful write, since the file goes in
            // one piece.
            if (ok)
                WelralinEvents.Instance.InvokeOnDocumentStreaming(100);
            return ok;
        }

        private bool ReadFile(WelralinDocumentInfo doc, string docType)
        {
            var table = DataAccess.Query("SELECT file_data FROM &AO.EDM_FILE WHERE doc_class = :DOC_CLASS AND doc_no = :DOC_NO AND doc_sheet = :DOC_SHEET AND doc_rev = :DOC_REV " +
                                         "AND doc_type = :DOC_TYPE AND file_data IS NOT NULL", DocParameters(doc, "DOC_TYPE", docType));
            if (table == null || table.Rows.Count == 0)
                return false;
            // The cell is cast straight to byte[]; the query already excludes rows whose file_data
            // is null.
            var data = (byte[])table.Rows[0][0];
            if (docType == "ORIGINAL")
                doc.BinaryDataOriginal = data;
            else
                doc.BinaryDataView = data;
            if (!string.IsNullOrEmpty(doc.LocalFileName))
            {
                // Trailing backslashes are trimmed before the paths are combined. CreateDirectory
                // leaves an existing folder alone, and an existing file of the same name is
                // overwritten.
                string folder = (doc.LocalPath ?? string.Empty).TrimEnd('\\');
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, doc.LocalFileName), data);
            }
            WelralinEvents.Instance.InvokeOnDocumentStreaming(100);
            return true;
        }

        /// <summary>
        /// The four columns that name a document revision, plus one more named parameter such as
        /// DOC_TYPE or USER_ID.
        /// </summary>
        private static List<DBSQLParameter> DocParameters(WelralinDocumentInfo doc, string name, string value) => new List<DBSQLParameter>
        {
            new DBSQLParameter("DOC_CLASS", doc.Class),
            new DBSQLParameter("DOC_NO", doc.No),
            new DBSQLParameter("DOC_SHEET", doc.Sheet),
            new DBSQLParameter("DOC_REV", doc.Rev),
            new DBSQLParameter(name, value),
        };
    }
}
