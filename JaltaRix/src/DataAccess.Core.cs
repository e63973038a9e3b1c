using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;

namespace JaltaRix
{
    /// <summary>
    /// The core of the document-management data layer: the logon to the ERP database, the last error, and the
    /// small look-ups the other pieces and the merge, Outlook and media jobs call.
    /// </summary>
    public partial class DataAccess
    {
        private const string OutlookSyncSection = "User/Telbera/OutlookSyncFolders/";

        private string _errorMessage = string.Empty;

        /// <summary>The framework's data access that runs this layer's SQL and PL/SQL.</summary>
        public WelralinDataAccess Ada { get; private set; }

        /// <summary>Set while a check-in sends its file by streaming; continueStream when the server asks for the second step.</summary>
        public bool Stream { get; set; }
        private bool continueStream;

        /// <summary>The recently used object ids last saved to the user's profile.</summary>
        private string _recentlyUsedobjectids;

        /// <summary>Whether the attention field is shown, so a mail's attention goes to ATTENTION instead of its sender address.</summary>
        private static bool _attentionFieldEnabled => Globals.AGlobal.FieldVisibleAttention;

        private static bool? _extendedFieldsUsed;

        /// <summary>Whether the ERP's document revisions have the extended fields (attention, reference, archive, responsible person); read once.</summary>
        public static bool ExtendedFieldsUsed => _extendedFieldsUsed ??= new DataAccess().ColumnAvailable("DOC_ISSUE", "ATTENTION");
        internal static void InvalidateCaches() => _extendedFieldsUsed = null;

        /// <summary>How often a logon dialog has been shown in this process.</summary>
        public static int CountLoginDlgPopup { get; set; }

        public DataAccess()
        {
            Ada = Globals.AGlobal._gDbAccess;
        }

        private static string AppOwner => Globals.AGlobal._gConnection.AppOwner;

        /// <summary>Uses the open connection, or logs on (with the logon dialog when allowed).</summary>
        public bool LogOn(bool showDialog)
        {
            WelralinGlobals global = Globals.AGlobal;
            if (global._gConnection == null)
                global._gConnection = new WelralinConnection(true, false);
            if (global._gDbAccess == null)
                global._gDbAccess = new WelralinDataAccess(global._gConnection, 0);
            Ada = global._gDbAccess;
            if (global._gConnection.Connected)
                return true;
            if (showDialog) CountLoginDlgPopup++;
            if (Ada.LogOn(showDialog))
                return true;
            _errorMessage = Ada.DataAccess._result.LastErrorMessage;
            return false;
        }

        private DataTable Query(string sql, params (string Name, string Value)[] parameters)
        {
            if (!LogOn(false)) return null;
            lock (Ada.Parameters)
            {
                Ada.Parameters.Clear();
                foreach (var parameter in parameters)
                    Ada.Parameters.Add(new DBSQLParameter(parameter.Name, parameter.Value));
                return RunSqlQuery(sql);
            }
        }

        private bool Execute(string plsql, params DBAttribute[] attributes)
        {
            var cmd = new DBCommand { CommandString = plsql };
            foreach (var attribute in attributes) cmd.Columns.Add(attribute);
            return ExecuteDbCommand(cmd);
        }

        private static DBAttribute In(string name, string value) => new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input);

        /// <summary>The stored file of a document revision (type ORIGINAL or VIEW). False when the file is unknown; data is null when it has no content.</summary>
        public bool GetFileNameAndData(string docClass, string docNo, string docSheet, string docRev, out byte[] data, out string fileName, string docType)
        {
            data = null;
            fileName = null;
            var table = Query($"select f.file_name, s.file_data from {AppOwner}.edm_file f left join {AppOwner}.edm_file_storage s " +
                              "on s.doc_class = f.doc_class and s.doc_no = f.doc_no and s.doc_sheet = f.doc_sheet and s.doc_rev = f.doc_rev and s.doc_type = f.doc_type and s.file_no = f.file_no " +
                              "where f.doc_class = :DOC_CLASS and f.doc_no = :DOC_NO and f.doc_sheet = :DOC_SHEET and f.doc_rev = :DOC_REV and f.doc_type = :DOC_TYPE",
                              ("DOC_CLASS", docClass), ("DOC_NO", docNo), ("DOC_SHEET", docSheet), ("DOC_REV", docRev), ("DOC_TYPE", docType));
            if (table == null) return false;
            fileName = table.Rows[0]["FILE_NAME"].ToString();
            data = table.Rows[0]["FILE_DATA"] as byte[];
            return true;
        }

        /// <summary>The original file of a document revision, as the export writes it to disk; false when it has no content.</summary>
        public bool ExportDocuments(string docClass, string docNo, string docSheet, string docRev, out byte[] data, out string fileName, string docType) =>
            GetFileNameAndData(docClass, docNo, docSheet, docRev, out data, out fileName, docType) && data != null;

        public bool SetDocumentSentToPrinter(string massComId, string lineNo)
        {
            return Execute($"begin update {AppOwner}.c_mass_com_line_tab set sent_to_printer = 'TRUE' where mass_com_id = :MASS_COM_ID and line_no = :LINE_NO; end;",
                In("MASS_COM_ID", massComId), In("LINE_NO", lineNo));
        }

        public bool SetAttachmentSentToPrinter(string massComId, string docClass, string docNo, string docSheet, string docRev, bool sent)
        {
            return Execute($"begin update {AppOwner}.c_mass_com_attachment_tab set sent_to_printer = :SENT where mass_com_id = :MASS_COM_ID " +
                           "and doc_class = :DOC_CLASS and doc_no = :DOC_NO and doc_sheet = :DOC_SHEET and doc_rev = :DOC_REV; end;",
                In("SENT", sent ? "TRUE" : "FALSE"), In("MASS_COM_ID", massComId), In("DOC_CLASS", docClass), In("DOC_NO", docNo), In("DOC_SHEET", docSheet), In("DOC_REV", docRev));
        }

        public string GetLuNameByViewName(string viewName)
        {
            var table = Query($"select lu_name from {AppOwner}.dictionary_sys_view_tab where view_name = :VIEW_NAME", ("VIEW_NAME", viewName?.ToUpperInvariant()));
            return table?.Rows[0]["LU_NAME"].ToString();
        }

        public string GetViewName(string luName)
        {
            var table = Query($"select view_name from {AppOwner}.dictionary_sys_view_tab where lu_name = :LU_NAME order by view_name", ("LU_NAME", luName));
            return table?.Rows[0]["VIEW_NAME"].ToString();
        }

        /// <summary>The default media item, full size or thumbnail, of the object that the current document is connected to under luName,
        /// of the user's default company for Pers_Default_Company_Media_Id, or the item of the id in Media_Item_&lt;id&gt;.</summary>
        public MediaLibraryItem GetMediaLibraryItem(string luName, IApplicationApi api, bool fullSize)
        {
            if (luName.StartsWith("Media_Item_"))
                return GetMediaLibraryItem(MediaSource.ItemID, luName.Substring("Media_Item_".Length), fullSize);
            bool company = luName.Equals("Pers_Default_Company_Media_Id", StringComparison.OrdinalIgnoreCase);
            string keyRef = company ? "COMPANY=" + GetDefaultCompanyFromUser() + "^" : api?.GetConnectedObjectValue(luName);
            if (string.IsNullOrEmpty(keyRef)) return null;
            var table = Query($"select i.item_id, i.name, i.media_file, {MediaColumn(fullSize)} from {AppOwner}.media_library_join j, {AppOwner}.media_item i " +
                              "where j.lu_name = :LU_NAME and j.key_ref = :KEY_REF and i.item_id = j.media_item_id and j.default_media = 'TRUE'",
                              ("LU_NAME", company ? "Company" : luName), ("KEY_REF", keyRef));
            return table == null ? null : ToMediaLibraryItem(table.Rows[0], fullSize);
        }

        public enum MediaSource { ItemID }

        /// <summary>The media item found by id, where source says what the id is.</summary>
        public MediaLibraryItem GetMediaLibraryItem(MediaSource source, string id, bool fullSize = true)
        {
            var table = Query($"select i.item_id, i.name, i.media_file, {MediaColumn(fullSize)} from {AppOwner}.media_item i where i.item_id = :ITEM_ID",
                              ("ITEM_ID", id));
            return table == null ? null : ToMediaLibraryItem(table.Rows[0], fullSize);
        }

        private static string MediaColumn(bool fullSize) => fullSize ? "i.media_object" : "i.media_thumb media_object";

        private static MediaLibraryItem ToMediaLibraryItem(DataRow row, bool fullSize)
        {
            var bytes = row["MEDIA_OBJECT"] as byte[];
            return new MediaLibraryItem
            {
                ItemId = Convert.ToInt32(row["ITEM_ID"]),
                DisplayText = row["NAME"].ToString(),
                FileFormat = Path.GetExtension(row["MEDIA_FILE"].ToString()).TrimStart('.').ToUpperInvariant(),
                ImageBytes = bytes,
                BlobSize = bytes?.Length ?? 0,
                IsThumbnail = !fullSize
            };
        }

        /// <summary>The profile sections of the user's Outlook sync folders.</summary>
        public List<string> ReadOutlooksyncFolders()
        {
            return GetOutlookSyncFolderProperties().Select(p => p.PROFILE_SECTION).Distinct().ToList();
        }

        public List<OutlookSyncFolderProperties> GetOutlookSyncFolderProperties()
        {
            var table = Query($"select cp.profile_id, profile_section, profile_entry, profile_value from {AppOwner}.fndrr_user_client_profile cp, {AppOwner}.fndrr_client_profile_value cpv " +
                              "where identity = :IDENTITY and ordinal = 0 and cp.profile_id = cpv.profile_id and profile_section like :SECTION",
                              ("IDENTITY", Globals.AGlobal._gConnection.UserID), ("SECTION", OutlookSyncSection + "%"));
            return table == null ? new List<OutlookSyncFolderProperties>() : table.Rows.Cast<DataRow>()
                .Select(r => new OutlookSyncFolderProperties(r["PROFILE_ID"].ToString(), r["PROFILE_SECTION"].ToString(), r["PROFILE_ENTRY"].ToString(), r["PROFILE_VALUE"].ToString()))
                .ToList();
        }

        /// <summary>The client text of a document state stored in its database form (for example Released).</summary>
        public string DecodeDocumentState(string dbState)
        {
            var table = Query($"select {AppOwner}.doc_issue_api.finite_state_decode__(:DB_STATE) state from dual", ("DB_STATE", dbState));
            return table?.Rows[0]["STATE"].ToString() ?? dbState;
        }

        /// <summary>The ERP file type (WORD, EXCEL, PDF, …) of a file, from its extension.</summary>
        public string GetFileFormat(string fileName) => ReadEdmApplication(fileName, "FILE_TYPE");

        /// <summary>The ERP document type (ORIGINAL, VIEW, …) of a file, from its extension.</summary>
        public string GetDocTypeFromExt(string fileName) => ReadEdmApplication(fileName, "DOC_TYPE");

        private string ReadEdmApplication(string fileName, string column)
        {
            string ext = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToUpperInvariant();
            if (ext.Length == 0) return string.Empty;
            var table = Query($"select document_type doc_type, file_type from {AppOwner}.edm_application where upper(file_extension) = :EXT", ("EXT", ext));
            return table?.Rows[0][column].ToString() ?? string.Empty;
        }

        /// <summary>
        /// State, access, format, class and the ORIGINAL file's check-in state of a document revision, with its latest
        /// history line (name^date^category^note); null when it is not found.
        /// </summary>
        public DataRow GetExtendedProperties(string docNo, string docClass, string docRev, string docSheet)
        {
            var table = Query($"select di.state, {AppOwner}.doc_issue_api.get_document_access(di.doc_class, di.doc_no, di.doc_sheet, di.doc_rev) doc_action_status, " +
                              $"nvl(di.format_size, '') format_size, nvl((select description from {AppOwner}.doc_format f where f.format_size = di.format_size), '') format_description, " +
                              $"nvl((select doc_name from {AppOwner}.doc_class c where c.doc_class = di.doc_class), '') class_description, nvl(ef.state, '') edm_status, " +
                              "nvl(ef.checked_out_sign, '') checked_out_by, nvl(ef.checked_in_sign, '') checked_in_by, ef.checked_out_date, ef.checked_in_date, " +
                              $"(select {AppOwner}.person_info_api.get_name(h.created_by) || '^' || h.date_created || '^' || h.info_category || '^' || h.note from {AppOwner}.document_issue_history h " +
                              "where h.doc_class = di.doc_class and h.doc_no = di.doc_no and h.doc_sheet = di.doc_sheet and h.doc_rev = di.doc_rev and h.line_no = " +
                              $"(select max(line_no) from {AppOwner}.document_issue_history where doc_class = di.doc_class and doc_no = di.doc_no and doc_sheet = di.doc_sheet and doc_rev = di.doc_rev)) hi_created_by " +
                              $"from {AppOwner}.doc_issue di left join {AppOwner}.edm_file ef on ef.doc_class = di.doc_class and ef.doc_no = di.doc_no and ef.doc_sheet = di.doc_sheet " +
                              "and ef.doc_rev = di.doc_rev and ef.doc_type = 'ORIGINAL' and ef.file_no = 1 " +
                              "where di.doc_class = :DOC_CLASS and di.doc_no = :DOC_NO and di.doc_sheet = :DOC_SHEET and di.doc_rev = :DOC_REV",
                              ("DOC_CLASS", docClass), ("DOC_NO", docNo), ("DOC_SHEET", docSheet), ("DOC_REV", docRev));
            return table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public string GetDefaultCompanyFromUser()
        {
            var table = Query($"select {AppOwner}.user_finance_api.get_default_company_func company from dual");
            return table?.Rows[0]["COMPANY"].ToString() ?? string.Empty;
        }

        /// <summary>Whether documents of the class need an object connection to be released; false when the class cannot be read.</summary>
        public bool ObjectConnectionRequired(string docClass, ref bool required)
        {
            var table = Query($"select obj_conn_req_db from {AppOwner}.doc_class where doc_class = :DOC_CLASS", ("DOC_CLASS", docClass));
            if (table == null) return false;
            required = string.Equals(table.Rows[0]["OBJ_CONN_REQ_DB"].ToString(), "TRUE", StringComparison.OrdinalIgnoreCase);
            return true;
        }
    }
}
