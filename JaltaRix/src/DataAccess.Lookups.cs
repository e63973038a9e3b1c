using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;

namespace JaltaRix
{
    /// <summary>
    /// The look-ups of the connected-object search and the document search (WelveVia): statement
    /// variables, LOV columns of a view or logical unit, key references, the user's default company
    /// and site, and the stored file of a revision.
    /// </summary>
    public partial class DataAccess
    {
        private const string RecentlyUsedSection = "User/Telbera/UserSettings/RecentlyUsed";

        public bool IsConnected => Globals.AGlobal._gConnection?.Connected == true;

        /// <summary>
        /// The statement with its owner placeholder and its client variables (#USER_ID#, #PERSON_ID#,
        /// #COMPANY#, #CONTRACT#, #TODAY#, ...) turned into the server expressions that give their values.
        /// </summary>
        public string Replace_Stmt_Value(string statement)
        {
            if (string.IsNullOrEmpty(statement)) return statement;
            string ao = AppOwner;
            string user = ao + ".Fnd_Session_API.Get_Fnd_User()";
            var values = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                ["USER_ID"] = user,
                ["USER"] = user,
                ["PERSON_ID"] = ao + ".Person_Info_API.Get_Id_For_User(" + user + ")",
                ["COMPANY"] = ao + ".User_Finance_API.Get_Default_Company_Func()",
                ["CONTRACT"] = ao + ".User_Allowed_Site_API.Get_Default_Site()",
                ["SITE"] = ao + ".User_Allowed_Site_API.Get_Default_Site()",
                ["TODAY"] = "TRUNC(SYSDATE)",
                ["SYSDATE"] = "SYSDATE",
                ["NOW"] = "SYSDATE",
            };
            statement = statement.Replace("&AO", ao).Replace("{APPOWNER}", ao);
            // Text in quotes stays as written.
            return Regex.Replace(statement, @"'(?:[^']|'')*'|#(\w+)#", m => m.Groups[1].Success && values.TryGetValue(m.Groups[1].Value, out var value) ? value : m.Value);
        }

        /// <summary>The LOV columns of a view; null with the error kept when they cannot be read.</summary>
        public ConnectedObjectProperties LoadViewColumns(string viewName) => LoadColumns(viewName, null);

        /// <summary>The LOV columns of a logical unit's view; it must have OBJKEY to be picked and remembered.</summary>
        public ConnectedObjectProperties LoadObjectConnectionColumns(string luName)
        {
            string viewName = GetViewName(luName);
            if (string.IsNullOrEmpty(viewName))
            {
                if (string.IsNullOrEmpty(_errorMessage)) _errorMessage = "No view found for " + luName;
                return null;
            }
            if (!ColumnAvailable(viewName, "OBJKEY"))
            {
                _errorMessage = "View missing OBJKEY: " + viewName;
                return null;
            }
            return LoadColumns(viewName, luName);
        }

        private static bool HasValidityMode => Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersion422 &&
                                               Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersion5 &&
                                               Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersionApps9;

        private ConnectedObjectProperties LoadColumns(string viewName, string luName)
        {
            var cmd = new DBCommand
            {
                CommandString = "begin reference_sys.get_lov_properties_(view_name_ => :view_name_, key_names_ => :key_names_, col_names_ => :col_names_, " +
                                "col_prompts_ => :col_prompts_, col_types_ => :col_types_, col_refs_ => :col_refs_, col_db_names_ => :col_db_names_, sort_info_ => :sort_info_" +
                                // Versions 422, 5 and Apps9 have no validity mode (as in SetLovProperties).
                                (HasValidityMode ? ", validity_mode_ => :validity_mode_); end;" : "); end;")
            };
            cmd.Columns.Add(In("view_name_", viewName));
            foreach (string name in new[] { "key_names_", "col_names_", "col_prompts_", "col_types_", "col_refs_", "col_db_names_", "sort_info_", "validity_mode_" }.Take(HasValidityMode ? 8 : 7))
                cmd.Columns.Add(new DBAttribute(name, string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput));
            if (!ExecuteDbCommand(cmd)) return null;
            string Out(int i) => ((DBAttribute)cmd.Columns[i]).Value?.ToString() ?? string.Empty;
            string List(int i) => string.Join(",", Out(i).Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries));
            string Trimmed(int i) => Out(i).TrimEnd('^');
            var properties = new ConnectedObjectProperties
            {
                ViewName = viewName, BaseViewName = viewName, MruViewName = viewName,
                KeyNames = List(1), ColNames = List(2), ColPromts = Trimmed(3), ColTypes = Trimmed(4),
                ColRefs = Trimmed(5), ColDbNames = Trimmed(6), SortInfo = Trimmed(7),
            };
            properties.MruKeyNames = properties.KeyNames;
            properties.MruColNames = properties.ColNames;
            properties.MruColPromts = properties.ColPromts;
            properties.MruColTypes = properties.ColTypes;
            properties.MruColRefs = properties.ColRefs;
            properties.MruColDbNames = properties.ColDbNames;
            properties.MruSortInfo = properties.SortInfo;
            properties.MruObjIds = luName == null ? string.Empty : GetRecentlyUsedObjectIds(luName);
            return properties;
        }

        /// <summary>The object ids the user last picked for a logical unit (profile entry of the recently used list).</summary>
        private string GetRecentlyUsedObjectIds(string luName)
        {
            var table = Query($"select profile_value from {AppOwner}.fndrr_user_client_profile cp, {AppOwner}.fndrr_client_profile_value cpv " +
                              "where identity = :IDENTITY and ordinal = 0 and cp.profile_id = cpv.profile_id and profile_section = :SECTION and profile_entry = :LU_NAME",
                              ("IDENTITY", Globals.AGlobal._gConnection.UserID), ("SECTION", RecentlyUsedSection), ("LU_NAME", luName));
            return table?.Rows[0]["PROFILE_VALUE"].ToString() ?? string.Empty;
        }

        /// <summary>The key reference (KEY=value^...) of the row of a logical unit with the given OBJID or OBJKEY.</summary>
        public string GetKeyReference(string luName, string objId, string objKey)
        {
            var properties = LoadObjectConnectionColumns(luName);
            if (properties == null) return null;
            string[] keys = properties.KeyNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (keys.Length == 0) return null;
            var table = Query($"select {string.Join(", ", keys)} from {AppOwner}.{properties.ViewName} where objid = :OBJID or objkey = :OBJKEY",
                              ("OBJID", objId), ("OBJKEY", objKey));
            if (table == null) return null;
            return string.Concat(keys.Select(k => k + "=" + table.Rows[0][k] + "^"));
        }

        public string GetObjectConnectionDescription(string luName, string keyRef)
        {
            var table = Query($"select {AppOwner}.object_connection_sys.get_instance_description(:LU_NAME, null, :KEY_REF) description from dual",
                              ("LU_NAME", luName), ("KEY_REF", keyRef));
            return table?.Rows[0]["DESCRIPTION"].ToString() ?? string.Empty;
        }

        public void GetDefaultCompanyAndSite(out string company, out string site)
        {
            var table = Query($"select {AppOwner}.user_finance_api.get_default_company_func() company, {AppOwner}.user_allowed_site_api.get_default_site() site from dual");
            company = table?.Rows[0]["COMPANY"].ToString() ?? string.Empty;
            site = table?.Rows[0]["SITE"].ToString() ?? string.Empty;
        }

        /// <summary>A copy of a document revision (doc.Type: ORIGINAL or VIEW; from the template file when useTemplate).</summary>
        public bool GetDocument(ref WelralinDocumentInfo doc, out byte[] data, bool useTemplate = false)
        {
            data = null;
            if (!CheckInAndOutDocument(doc, "GET_COPY", string.Empty, false, false, useTemplate)) return false;
            data = doc.Type == "VIEW" && doc.BinaryDataView != null ? doc.BinaryDataView : doc.BinaryDataOriginal;
            return true;
        }

        /// <summary>The copy written to doc.LocalPath (the temp folder when none is set).</summary>
        public bool GetDocument(ref WelralinDocumentInfo doc)
        {
            if (!GetDocument(ref doc, out byte[] data)) return false;
            if (data == null) { _errorMessage = "No file in document " + doc.No + " revision " + doc.Rev; return false; }
            if (string.IsNullOrEmpty(doc.LocalPath)) doc.LocalPath = System.IO.Path.GetTempPath();
            System.IO.Directory.CreateDirectory(doc.LocalPath);
            System.IO.File.WriteAllBytes(doc.FullFileName, data);
            return true;
        }

        /// <summary>Whether the caller shows toast notifications while this layer works for it.</summary>
        public bool ToastNotificationsEnabled { get; set; }

        /// <summary>
        /// A value of a client profile, the profile given by its name or id; empty when it is not there (a
        /// required one is then logged as missing).
        /// </summary>
        public string GetProfileEntry(string profile, string section, string entry, bool required)
        {
            var table = Query($"select v.profile_value from {AppOwner}.fndrr_client_profile p, {AppOwner}.fndrr_client_profile_value v " +
                              "where (p.description = :PROFILE or p.profile_id = :PROFILE) and v.profile_id = p.profile_id and v.profile_section = :SECTION and v.profile_entry = :ENTRY",
                              ("PROFILE", profile), ("SECTION", section), ("ENTRY", entry));
            string value = table?.Rows[0]["PROFILE_VALUE"].ToString() ?? string.Empty;
            if (value.Length == 0 && required)
                WelralinDebug.Instance.WriteLine($"Profile entry {section}/{entry} is missing in profile {profile}", WELRALINTraceStatus.TraceWarning);
            return value;
        }

        /// <summary>The template document for new documents of a class (optionally of a format and language); null when there is none.</summary>
        public WelralinDocumentInfo GetEdmFileTemplate(string docClass, string docFormat, string language)
        {
            string sql = $"select doc_class, doc_no, doc_sheet, doc_rev, file_extension from {AppOwner}.edm_file_template where nvl(template_class, doc_class) = :DOC_CLASS";
            if (!string.IsNullOrEmpty(docFormat)) sql += " and format_size = :FORMAT_SIZE";
            if (!string.IsNullOrEmpty(language)) sql += " and language_code = :LANGUAGE_CODE";
            var table = Query(sql + " order by doc_no", ("DOC_CLASS", docClass), ("FORMAT_SIZE", docFormat), ("LANGUAGE_CODE", language));
            if (table == null) return null;
            DataRow row = table.Rows[0];
            return new WelralinDocumentInfo
            {
                Class = row["DOC_CLASS"].ToString(), No = row["DOC_NO"].ToString(), Sheet = row["DOC_SHEET"].ToString(), Rev = row["DOC_REV"].ToString(),
                Type = "ORIGINAL", FileExt = row["FILE_EXTENSION"].ToString(), FormatSize = docFormat, Language = language,
            };
        }

        /// <summary>The formats of every document class (DocFormat.DocClass names the class).</summary>
        public List<DocFormat> GetDocFormats()
        {
            var table = Query($"select cf.doc_class, cf.format_size, {AppOwner}.doc_format_api.get_description(cf.format_size) description " +
                              $"from {AppOwner}.doc_class_format cf order by cf.doc_class, cf.format_size");
            return table == null ? new List<DocFormat>() : table.Rows.Cast<DataRow>()
                .Select(r => new DocFormat(r["FORMAT_SIZE"].ToString(), r["DESCRIPTION"].ToString(), r["DOC_CLASS"].ToString())).ToList();
        }

        /// <summary>The documents checked in from a mail (its Message-ID), one a row: the mail itself and its attachments; empty when none is.</summary>
        public List<MailItemProperties> GetMailItems(string messageId) => ReadMailItems(messageId, null) ?? new List<MailItemProperties>();

        /// <summary>The document checked in from a mail (attachment empty) or from one of its attachments; null when there is none.</summary>
        public MailItemProperties GetMailItem(string messageId, string attachment = "") => ReadMailItems(messageId, attachment ?? string.Empty)?.FirstOrDefault();

        private List<MailItemProperties> ReadMailItems(string messageId, string attachment)
        {
            if (string.IsNullOrEmpty(messageId)) return null;
            // The Message-ID is stored in DESCRIPTION5 (its first 100 characters) and DESCRIPTION4, the attachment name in DESCRIPTION6.
            string id5 = messageId.Length > 100 ? messageId.Substring(0, 100) : messageId;
            string id4 = messageId.Length > 100 ? messageId.Substring(100) : null;
            string sql = "select di.description5 || nvl(di.description4, '') entry_id, di.description6 attach_name, " +
                         $"{AppOwner}.doc_format_api.get_description(di.format_size) format_description, {AppOwner}.doc_class_api.get_name(di.doc_class) class_description, " +
                         "di.doc_no, di.doc_class, di.doc_rev, di.doc_sheet, di.state, f.doc_type, di.title doc_title, f.user_file_name, f.checked_in_sign checked_in_by, " +
                         $"f.checked_in_date, (select count(*) from {AppOwner}.doc_reference_object o where o.doc_class = di.doc_class and o.doc_no = di.doc_no " +
                         "and o.doc_sheet = di.doc_sheet and o.doc_rev = di.doc_rev) connections_number, di.format_size " +
                         $"from {AppOwner}.doc_issue_reference di left join {AppOwner}.edm_file f on f.doc_class = di.doc_class and f.doc_no = di.doc_no " +
                         "and f.doc_sheet = di.doc_sheet and f.doc_rev = di.doc_rev and f.doc_type = 'ORIGINAL' where di.description5 = :ID5 " +
                         (id4 == null ? "and di.description4 is null" : "and di.description4 = :ID4");
            if (attachment != null)
                sql += attachment.Length == 0 ? " and di.description6 is null" : " and di.description6 = :ATTACH";
            var table = Query(sql + " order by di.doc_no", ("ID5", id5), ("ID4", id4), ("ATTACH", attachment));
            if (table == null) return null;
            table.Columns.Add("FILE_EXTENSION", typeof(string));
            foreach (DataRow row in table.Rows)
            {
                row["FILE_EXTENSION"] = System.IO.Path.GetExtension(row["USER_FILE_NAME"].ToString()).TrimStart('.').ToUpperInvariant();
                foreach (DataColumn column in table.Columns)
                    if (column.DataType == typeof(string) && row.IsNull(column)) row[column] = string.Empty;
            }
            return table.Rows.Cast<DataRow>().Select(r => new MailItemProperties(r)).ToList();
        }

        /// <summary>Whether the ERP takes files of the extension (with or without its dot).</summary>
        public bool IsValidExtension(string extension)
        {
            string ext = (extension ?? string.Empty).TrimStart('.').ToUpperInvariant();
            return ext.Length > 0 && Query($"select file_extension from {AppOwner}.edm_application where upper(file_extension) = :EXT", ("EXT", ext)) != null;
        }

        public List<string> GetValidExtensions()
        {
            var table = Query($"select upper(file_extension) file_extension from {AppOwner}.edm_application order by 1");
            return table == null ? new List<string>() : table.Rows.Cast<DataRow>().Select(r => r["FILE_EXTENSION"].ToString()).ToList();
        }

        public bool IsEditAllowed(string docNo, string docClass, string docRev, string docSheet)
        {
            var table = Query($"select {AppOwner}.doc_issue_api.get_edit_access_(:DOC_CLASS, :DOC_NO, :DOC_SHEET, :DOC_REV) edit_access from dual",
                              ("DOC_CLASS", docClass), ("DOC_NO", docNo), ("DOC_SHEET", docSheet), ("DOC_REV", docRev));
            return table?.Rows[0]["EDIT_ACCESS"].ToString() == "TRUE";
        }

        /// <summary>The file state (OBJSTATE) and check-out holder (CHECKED_OUT_BY) of a revision's original file.</summary>
        public DataTable LoadEdmInformation(WelralinDocumentInfo doc)
        {
            return Query($"select state objstate, checked_out_sign checked_out_by from {AppOwner}.edm_file " +
                         "where doc_class = :DOC_CLASS and doc_no = :DOC_NO and doc_sheet = :DOC_SHEET and doc_rev = :DOC_REV and doc_type = 'ORIGINAL'",
                         ("DOC_CLASS", doc.Class), ("DOC_NO", doc.No), ("DOC_SHEET", doc.Sheet), ("DOC_REV", doc.Rev));
        }

        public void LoadClassAndFormat(ref List<DocClass> classes, ref List<DocFormat> formats)
        {
            classes = LoadDocClassList();
            formats = GetDocFormats();
        }

        /// <summary>The documents checked in from the mail and its attachments.</summary>
        public IList<MailItemProperties> GetMailWithAttachments(Microsoft.Office.Interop.Outlook.MailItem mail) =>
            GetMailItems(Globals.GetMessageId(mail));

        /// <summary>Puts the document of a mail's attachment under the mail's document in the document structure.</summary>
        public bool CheckInSub(WelralinDocumentInfo parent, WelralinDocumentInfo child)
        {
            return Execute($"begin insert into {AppOwner}.doc_structure_tab (doc_class, doc_no, doc_sheet, doc_rev, sub_doc_class, sub_doc_no, sub_doc_sheet, sub_doc_rev) " +
                           "values (:DOC_CLASS, :DOC_NO, :DOC_SHEET, :DOC_REV, :SUB_DOC_CLASS, :SUB_DOC_NO, :SUB_DOC_SHEET, :SUB_DOC_REV); end;",
                In("DOC_CLASS", parent.Class), In("DOC_NO", parent.No), In("DOC_SHEET", parent.Sheet), In("DOC_REV", parent.Rev),
                In("SUB_DOC_CLASS", child.Class), In("SUB_DOC_NO", child.No), In("SUB_DOC_SHEET", child.Sheet), In("SUB_DOC_REV", child.Rev));
        }

        /// <summary>Writes a quick report's new SQL (keeping the version the server gives back) and its comments.</summary>
        public bool ModifyQuickReport(QuickReport report, string sqlExpression, string comments)
        {
            if (!LogOn()) return false;
            Ada.Parameters.Clear();
            Ada.Parameters.Add(new DBSQLParameter("CATEGORY", report.OriginalCategoryName));
            Ada.Parameters.Add(new DBSQLParameter("REPORT", report.OriginalReportName));
            return WriteQuickReport(report, $"select objid, objversion from {AppOwner}.quick_report where category_description = :CATEGORY and description = :REPORT", sqlExpression)
                && Execute($"begin update {AppOwner}.quick_report set comments = :COMMENTS where category_description = :CATEGORY and description = :REPORT; end;",
                           In("COMMENTS", comments), In("CATEGORY", report.OriginalCategoryName), In("REPORT", report.OriginalReportName));
        }

        /// <summary>Whether documents of the class need a view copy (PDF) beside the original.</summary>
        public bool GetViewCopyRequired(string docClass)
        {
            var table = Query($"select view_file_req from {AppOwner}.doc_class where doc_class = :DOC_CLASS", ("DOC_CLASS", docClass));
            return string.Equals(table?.Rows[0]["VIEW_FILE_REQ"].ToString(), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The size in bytes of the stored file of a revision; 0 when it cannot be read.</summary>
        public long GetFileSize(string docClass, string docNo, string docSheet, string docRev, string docType)
        {
            var table = Query($"select nvl(sum(dbms_lob.getlength(file_data)), 0) file_size from {AppOwner}.edm_file_storage " +
                              "where doc_class = :DOC_CLASS and doc_no = :DOC_NO and doc_sheet = :DOC_SHEET and doc_rev = :DOC_REV and doc_type = :DOC_TYPE",
                              ("DOC_CLASS", docClass), ("DOC_NO", docNo), ("DOC_SHEET", docSheet), ("DOC_REV", docRev), ("DOC_TYPE", docType));
            return table == null ? 0 : Convert.ToInt64(table.Rows[0]["FILE_SIZE"]);
        }
    }
}
