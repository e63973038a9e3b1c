/*
 * Supplies the check-in pane's value lists and single-row lookups of a document's title, issue
 * keys, the revision behind a server file and a class's archiving type. Value lists and the title
 * go through LogOn and the shared Ada access with cleared parameters. They catch exceptions into
 * _errorMessage and return an empty result. The other lookups go through Query with named
 * parameters. A missing row gives an empty string, null or error text rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;

namespace JaltaRix
{
    /// <summary>The value lists of the check-in pane's extra fields (code → text) and a document's title.</summary>
    public partial class DataAccess
    {
        public List<DocClass> GetDocClasses() => LoadDocClassList();

        /// <summary>
        /// Each list maps the first selected column to the second; the ORDER BY only sets the order
        /// in which rows are added.
        /// </summary>
        public Dictionary<string, string> LoadPostType() =>
            LoadValueList("SELECT POST_TYPE_DB, DESCRIPTION FROM &AO.DOC_POST_TYPE_LOV ORDER BY DESCRIPTION");

        public Dictionary<string, string> LoadArchiveNo() =>
            LoadValueList("SELECT DOC_ARCH_NO, DESCRIPTION FROM &AO.DOC_ARCHIVE_LOV ORDER BY DOC_ARCH_NO");

        public Dictionary<string, string> LoadArchiveStatus() =>
            LoadValueList("SELECT DOC_ARCH_STATUS, DESCRIPTION FROM &AO.DOC_ARCHIVE_STATUS_LOV ORDER BY DOC_ARCH_STATUS");

        public Dictionary<string, string> LoadResponsiblePersonList() =>
            LoadValueList("SELECT PERSON_ID, NAME FROM &AO.PERSON_INFO ORDER BY NAME");

        public Dictionary<string, string> LoadSecurityClasses() =>
            LoadValueList("SELECT SECURITY_CLASS, DESCRIPTION FROM &AO.DOC_SECURITY_CLASS_LOV ORDER BY SECURITY_CLASS");

        /// <summary>The title of the document, or an empty string when it is not found.</summary>
        public string GetFileTitle(string docClass, string docNo)
        {
            // When LogOn fails the title is empty and _errorMessage is left unchanged.
            if (!LogOn()) return string.Empty;
            try
            {
                Ada.Parameters.Clear();
                Ada.Parameters.Add(new DBSQLParameter("DOC_CLASS", docClass));
                Ada.Parameters.Add(new DBSQLParameter("DOC_NO", docNo));
                // Only the first row's TITLE is read; a database null converts to an empty string.
                using (DataTable table = Ada.RunSQLQuery("SELECT TITLE FROM &AO.DOC_TITLE WHERE DOC_CLASS = :DOC_CLASS AND DOC_NO = :DOC_NO", true))
                    return table != null && table.Rows.Count > 0 ? Convert.ToString(table.Rows[0][0]) : string.Empty;
            }
            catch (Exception exception)
            {
                _errorMessage = "[GetFileTitle] exception: " + exception.Message;
                return string.Empty;
            }
        }

        /// <summary>"OBJID=…&amp;OBJVERSION=…" of the revision, or the error text when it is not found.</summary>
        public string GetIssueObjectKeys(string docClass, string docNo, string docSheet, string docRev)
        {
            // A row with objid X and objversion 3 gives OBJID=X&OBJVERSION=3. Callers can tell the
            // not-found case only by its text, which ends with GetLastError's message.
            DataTable table = Query($"select objid, objversion from {AppOwner}.doc_issue where doc_class = :DOC_CLASS and doc_no = :DOC_NO and doc_sheet = :DOC_SHEET and doc_rev = :DOC_REV",
                ("DOC_CLASS", docClass), ("DOC_NO", docNo), ("DOC_SHEET", docSheet), ("DOC_REV", docRev));
            return table != null && table.Rows.Count > 0
                ? $"OBJID={table.Rows[0]["OBJID"]}&OBJVERSION={table.Rows[0]["OBJVERSION"]}"
                : "Document not found: " + GetLastError();
        }

        /// <summary>The revision whose stored file has the given server file name; null when none has.</summary>
        public WelralinDocumentInfo GetDocumentOfFile(string fileName)
        {
            DataTable table = Query($"select doc_class, doc_no, doc_sheet, doc_rev, doc_type from {AppOwner}.edm_file where file_name = :FILE_NAME", ("FILE_NAME", fileName));
            // If several stored files share the name, the first row returned decides the revision.
            if (table == null || table.Rows.Count == 0) return null;
            DataRow row = table.Rows[0];
            return new WelralinDocumentInfo { Class = row["DOC_CLASS"].ToString(), No = row["DOC_NO"].ToString(), Sheet = row["DOC_SHEET"].ToString(), Rev = row["DOC_REV"].ToString(), Type = row["DOC_TYPE"].ToString() };
        }

        /// <summary>The archiving type of a document class (ARCHIVING_TYPE); empty when it cannot be read.</summary>
        public string GetArchivingType(string docClass)
        {
            DataTable table = Query($"select archiving_type from {AppOwner}.doc_class where doc_class = :DOC_CLASS", ("DOC_CLASS", docClass));
            return table != null && table.Rows.Count > 0 ? Convert.ToString(table.Rows[0][0]) : string.Empty;
        }

        /// <summary>First column → second column of the query's rows; empty when the list cannot be read.</summary>
        private Dictionary<string, string> LoadValueList(string sql)
        {
            var list = new Dictionary<string, string>();
            // An empty dictionary comes back both on a failed logon and on a failed query, so only
            // _errorMessage can tell an empty list from an error.
            if (!LogOn()) return list;
            try
            {
                Ada.Parameters.Clear();
                using (DataTable table = Ada.RunSQLQuery(sql))
                {
                    // A failed query leaves its message in _errorMessage, yet any table it
                    // returned is still read.
                    if (!Ada.DataAccess._result.Success) _errorMessage = Ada.DataAccess._result.LastMessage2;
                    if (table != null)
                        foreach (DataRow row in table.Rows)
                            list[Convert.ToString(row[0])] = Convert.ToString(row[1]);
                }
            }
            catch (Exception exception)
            {
                _errorMessage = "[LoadValueList] exception: " + exception.Message;
            }
            return list;
        }
    }
}
