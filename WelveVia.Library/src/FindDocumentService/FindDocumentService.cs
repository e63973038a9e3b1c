/*
 * Runs document searches and document file operations against the connected document database for
 * a client UI. Most public methods first call LogOn through FindDocumentDataAccess and, when it
 * fails, set IsLoggedOn to false and return null, zero or an unfilled result. The search methods
 * build SQL text with BuildQuery or BuildCountQuery, which assemble select, from, where and
 * order-by parts from one SearchOptions object, and hand that text with PersonId and UserId to
 * FindDocumentDataAccess. Check-out, undo and check-in calls go to DataAccessSingelton.Instance
 * and turn its last error into a result object. State shared between calls is the static
 * connection globals, a static locale and a per-instance cache of connected object types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Text;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.DataAccess.Constants.Enums;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.Gui.Wpf.Base;
using WelveVia.Library.ConnectedObjectsServices;
using WelveVia.Library.Entities;
using WelveVia.Library.FindDocumentService.Entities;
using WelveVia.Library.FindDocumentService.Helpers;
using JaltaRix;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
namespace WelveVia.Library.FindDocumentService
{
    /// <summary>
    /// Each instance keeps its own connected-objects cache and EnvironmentName, while the
    /// connection, the schema owner and Locale are static and shared by every instance.
    /// </summary>
    public class FindDocumentService
    {
        /// <summary>
        /// Shared globals object whose Connection supplies the schema owner, locale, version flags
        /// and environment list that every query builder here reads; it is obtained once, when the
        /// type is first initialised.
        /// </summary>
        public static readonly WelralinGlobals AGlobal = WelralinGlobals.Instance(false);

        /// <summary>
        /// Compared with the current database locale to decide whether the cached list is stale;
        /// being static, it holds whatever locale was last loaded by any instance.
        /// </summary>
        private static string Locale;
        /// <summary>
        /// Cache filled by GetConnectedObjectsList; null until the first successful load.
        /// </summary>
        private IList<ConnectedObject> _connectedObjects;
        private string _personId = string.Empty;

        /// <summary>
        /// Logs on once up front. Only on success does it subscribe to owner changes and warm the
        /// connected-objects cache, so an instance built while the database is unreachable has
        /// neither and reports IsLoggedOn false.
        /// </summary>
        public FindDocumentService()
        {
            if (LogOn())
            {
                IsLoggedOn = true;
                // Static event from the data access class; the handler keeps EnvironmentName in
                // step when the database owner changes.
                FindDocumentDataAccess.OnDatabaseOwnerChanged += OnOwnerChanged;
                GetConnectedObjectsList();
            }
            else
            {
                IsLoggedOn = false;
            }
        }

        #region Properties

        /// <summary>
        /// Empty when AGlobal.Connection is null, otherwise read from Globals.AGlobal._gConnection.
        /// The search queries contain :USER_ID placeholders, and this is the value the search
        /// methods pass along with the query text.
        /// </summary>
        private string UserId => AGlobal.Connection == null ? string.Empty : Globals.AGlobal._gConnection.UserID;

        /// <summary>
        /// Same null rule as UserId; this is the value passed alongside queries that contain
        /// :PERSON_ID placeholders.
        /// </summary>
        private string PersonId => AGlobal.Connection == null ? string.Empty : Globals.AGlobal._gConnection.PersonID;

        /// <summary>
        /// Schema prefix put in front of every table, view and package name in the SQL built here;
        /// empty when there is no connection.
        /// </summary>
        private static string AppOwner => AGlobal.Connection == null ? string.Empty : AGlobal.Connection.AppOwner;

        /// <summary>
        /// Updated from the connection's Environment each time the owner-changed event fires.
        /// </summary>
        public string EnvironmentName { get; set; }

        /// <summary>
        /// Set to true only by the constructor; every later call that fails LogOn sets it to false,
        /// and nothing in this class sets it back.
        /// </summary>
        public bool IsLoggedOn { get; set; }

        #endregion

        #region Document methods
        /// <summary>
        /// Fetches a document's file through DataAccessSingelton. The document info goes by ref, so
        /// LocalFileName and DataStreamed are read from whatever object the call leaves in it, and
        /// the bytes come back through the out parameter.
        /// </summary>
        public DocInfoOpenForView GetDocument(WelralinDocumentInfo doc)
        {

            DataAccessSingelton.Instance.GetDocument(ref doc, out byte[] fileBytes, false);
            return new DocInfoOpenForView() { LocalFileName = doc.LocalFileName, FileBytes = fileBytes, FileStreamed = doc.DataStreamed };
        }

        /// <summary>
        /// Resolves only the local file name without fetching content, so FileBytes stays unset in
        /// the returned object.
        /// </summary>
        public DocInfoOpenForView GetLocalFileName(WelralinDocumentInfo doc)
        {
            var localFileName = FindDocumentDataAccess.GetDocumentLocalFileName(doc);
            return new DocInfoOpenForView() { LocalFileName = localFileName };
        }
        /// <summary>
        /// Builds the address and process name used to open the document screen of the web client.
        /// Returns null when logon fails or the data access layer is not connected. The URL form
        /// depends on which Globals group check is true first; when none is, the server URL comes
        /// back as read with an empty process name.
        /// </summary>
        public IfsWebSettings GetIfsWebSettins()
        {

            //The system could  de disconected
            if (!LogOn())
            {
                IsLoggedOn = false;
                return null;
            }

            if (!DataAccessSingelton.Instance.IsConnected)
            {
                return null;
            }

            // Base server URL; each branch below appends to it only when it is non-empty and
            // otherwise replaces it with an empty string.
            string url = Globals.ReadServerUrl();
            string processName = string.Empty;
            if (Globals.IsIfsCenturaUrlGroup())
            {
                url = !string.IsNullOrEmpty(url) ? url + "frmDocumentContainer?%5F%5FSTARTUP=8" : string.Empty;
            }
            else if (Globals.IsIfsEeGroup())
            {
                if (!string.IsNullOrEmpty(url))
                {
                    // Ensures exactly one slash sits between the server URL and the appended
                    // client path; a URL ending in '/app' becomes '/app/' before the path is
                    // added.
                    if (!url.EndsWith("/"))
                    {
                        url = url + "/";
                    }
                    url = url + "client/runtime/Ifs.Fnd.Explorer.application?url=ifsapf:tbwDocTitles";
                }
                else
                {
                    url = string.Empty;
                }
            }
            else if (Globals.IsIfsWebUrlGroup())
            {
                // Search URL part from configuration; both it and the server URL must be present,
                // otherwise the URL is cleared and the process name stays empty.
                var IfsWebOpenType = Globals.ReadSearchUrl();
                if (!string.IsNullOrEmpty(IfsWebOpenType) && !string.IsNullOrEmpty(url))
                {
                    // Only this branch names a process to launch; the other branches leave
                    // ProcessName empty.
                    processName = "Iexplore.exe";
                    url = url + IfsWebOpenType;
                }
                else
                {
                    url = string.Empty;
                }
            }
            return new IfsWebSettings() { ProcessName = processName, URL = url };
        }

        /// <summary>
        /// Runs a search and returns its rows, or null when logon fails. The SQL comes from
        /// BuildQuery and then passes through Replace_Stmt_Value before being traced and executed
        /// with the current PersonId and UserId. The stopwatch value is traced only after the logon
        /// step.
        /// </summary>
        public IList<DocInfo> LoadDocuments(SearchOptions searchOptions)
        {
            var stopwatch = Stopwatch.StartNew();
            if (!LogOn())
            {
                IsLoggedOn = false;
                return null;
            }

            ((TraceListener)WelralinDebug.Instance).WriteLine("LogOn: " + stopwatch.ElapsedMilliseconds);
            // Returns an empty string when not connected; that empty text still goes on to
            // Replace_Stmt_Value and the data access call.
            string query = BuildQuery(searchOptions);
            // Applied before tracing, so the traced text is the same text that is then executed.
            query = DataAccessSingelton.Instance.Replace_Stmt_Value(query);
            ((TraceListener)WelralinDebug.Instance).WriteLine("Find document query: " + query);
            return FindDocumentDataAccess.GetDocuments(query, PersonId, UserId, searchOptions);
        }

        /// <summary>
        /// Counts the rows a search would match, using the same from and where parts as
        /// LoadDocuments but no select list or ordering. Returns 0 when logon fails, which a caller
        /// cannot tell apart from an empty result.
        /// </summary>
        public int GetSelectRecordsCount(SearchOptions searchOptions)
        {
            if (!LogOn())
            {
                IsLoggedOn = false;
                return 0;
            }

            string query = BuildCountQuery(searchOptions);
            query = DataAccessSingelton.Instance.Replace_Stmt_Value(query);
            ((TraceListener)WelralinDebug.Instance).WriteLine("Count document query: " + query);
            return FindDocumentDataAccess.GetSelectRecordsCount(query, PersonId, UserId, searchOptions);
        }

        /// <summary>
        /// Returns the cached list of connected object types used for the document list, reloading
        /// it through ConnectedObjectsService when this instance has none yet or the database
        /// locale differs from the static Locale. Returns null on failed logon without touching the
        /// cache.
        /// </summary>
        public IList<ConnectedObject> GetConnectedObjectsList()
        {
            if (!LogOn())
            {
                IsLoggedOn = false;
                return null;
            }

            // Example: the first call with locale 'en' loads the list and stores 'en'; calls while
            // the locale stays 'en' return the same list object; after the database locale turns
            // to 'de', the next call reloads and stores 'de'.
            if (_connectedObjects == null || Locale != AGlobal.Connection.DBLocale)
            {
                Locale = AGlobal.Connection.DBLocale;
                _connectedObjects = ConnectedObjectsService.GetConnectedObjectsUsedForDocumentList();
            }

            return _connectedObjects;
        }

        /// <summary>
        /// Lists every revision of one document number with its file and access details, newest
        /// first by Rev_No. Only the ORIGINAL file row of each revision is joined; the VIEW file
        /// name comes from a sub-select and is null when there is none. The document number is
        /// bound as :docnum, while the user id is written into the text.
        /// </summary>
        public IList<DocInfoRevision> GetDocumentRevisions(string documentNumber)
        {
            // Single quotes are doubled so the user id can sit inside the SQL string literals
            // below; for example ab'c becomes ab''c.
            var userId = UserId?.Replace("'", "''");
            // DOC_ACTION_STATUS is a caret-separated list of tokens such as VIEW, EDIT, CHECK_IN,
            // NO_ACCESS or UNDEFINED, with optional CHECKED_OUT_SIGN:<sign> and COMMENT:<text>
            // entries, chosen from the revision state, the file state, Dir.Approval_Update and the
            // edit and view access functions. Example: a Preliminary revision whose file is
            // Checked Out to the current user gets 'VIEW^EDIT^CHECK_IN^COMMENT:Checked Out to
            // current user^'. Extensions are upper-cased before the Application mapping, and PDF
            // maps to ACROBAT in this query.
            string query = $@"


select Dir.Doc_Class,
       {AppOwner}.Doc_Class_Api.Get_Name(Dir.Doc_Class) Doc_Class_Desc,
       Dir.Doc_No,
       Dir.Doc_Sheet,
       Dir.Format_Size Doc_Format,
       {AppOwner}.Doc_Format_Api.Get_Description(Dir.Format_Size) Doc_Format_Desc,
       Dir.Doc_Rev,
       Doc_Rev_Text,
       Dir.Reason_For_Issue,
       {AppOwner}.Document_Reason_For_Issue_Api.Get_Description(Dir.Reason_For_Issue) Reason_For_Issue_Descr,
       dir.dt_doc_rev revision_date, 
       Dir.state Document_State,
       Dir.Objstate Objstate_State,
       Title,
       case
         when Upper(Ea.File_Extention) in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM') then
          'WORD'
         when Upper(Ea.File_Extention) in ('XLXS', 'XLS', 'XLSM', 'XLSX', 'XLSB', 'XLTM') then
          'EXCEL'
         when Upper(Ea.File_Extention) = 'MSG' then
          'OUTLOOK'
         when Upper(Ea.File_Extention) in ('PPTX', 'PPT', 'PPTM', 'POTX') then
          'POWERPOINT'
         when Upper(Ea.File_Extention) in ('PDF') then
          'ACROBAT'
         else
          Ea.File_Type
       end as Application,
       Ef.Objstate File_State,
       Ea.File_Extention,
       Ef.Doc_Type,
       Dir.Language_Code,
       {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) View_Access,
       Ef.File_Name,
       (select File_Name
          from {AppOwner}.Edm_File Ef2
         where Ef2.Doc_Class = Dir.Doc_Class
           and Ef2.Doc_No = Dir.Doc_No
           and Ef2.Doc_Rev = Dir.Doc_Rev
           and Ef2.Doc_Sheet = Dir.Doc_Sheet
           and Ef2.Doc_Type = 'VIEW') View_File,

        case
            when Dir.Objstate = 'Preliminary' then
                case
                    when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^EDIT^'
                    when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^'
                    when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
                        'NO_ACCESS^'
                    when Ef.Objstate = 'Checked Out' and Ef.Checked_Out_Sign = '{userId}' then
                        'VIEW^EDIT^CHECK_IN^COMMENT:Checked Out to current user^'
                    when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^'
                    when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
                        'NO_ACCESS^'
                    else
                        'UNDEFINED^'
                end
            when Dir.Objstate = 'Released' then
                case
                    when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^'
                    else
                        'NO_ACCESS^'
                end
            when Dir.Objstate = 'Approved' then
                case
                    when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^'
                    else
                        'NO_ACCESS^'
                end
            when Dir.Objstate = 'Approval In Progress' then
                case
                    when Dir.Approval_Update = 'TRUE' then
                        case
                            when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                                'VIEW^EDIT^COMMENT:Update allowed during approval^'
                            when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                                'VIEW^COMMENT:Update allowed during approval, user has only view access^'
                            when Ef.Objstate = 'Checked Out' and Ef.Checked_Out_Sign = '{userId}' then
                                'VIEW^EDIT^CHECK_IN^CHECKED_OUT_SIGN:' || '{userId}' || '^COMMENT:Update allowed during approval, and checked out to current user^'
                            when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                                'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^COMMENT:Update allowed during approval, checked out by other user^'
                            when Ef.Objstate = 'Operation In Progress' then
                                'UNDEFINED^'
                            else
                                'NO_ACCESS^COMMENT:Update allowed during approval, user has no access'
                        end
                    else
                        case
                            when Ef.Objstate = 'Operation In Progress' then
                                'UNDEFINED'
                            when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                                'VIEW^COMMENT:Update not allowed during approval^'
                            else
                                'NO_ACCESS^COMMENT:Update not allowed during approval^'
                        end
                end
            when Dir.Objstate = 'Obsolete' then
                case
                    when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                        'VIEW^COMMENT:Obsolete document^'
                    else
                        'NO_ACCESS^COMMENT:Obsolete document^'
                end
            else
                'UNDEFINED'
        end DOC_ACTION_STATUS

    from {AppOwner}.Doc_Issue_Reference Dir, {AppOwner}.Edm_File Ef, {AppOwner}.Edm_Application Ea
    where Dir.Doc_Class = Ef.Doc_Class
   and Dir.Doc_No = Ef.Doc_No
   and Dir.Doc_Sheet = Ef.Doc_Sheet
   and Dir.Doc_Rev = Ef.Doc_Rev
   and Ef.File_Type = Ea.File_Type
   and Ef.Doc_Type = 'ORIGINAL'
   and Dir.Doc_No = :docnum
 order by Dir.Rev_No desc
";
            // documentNumber is handed over for the :docnum placeholder.
            return FindDocumentDataAccess.GetDocumentRevisions(query, documentNumber);
        }

        #endregion

        #region CheckIn/CheckOut

        /// <summary>
        /// Checks out a document and returns its local file name and original bytes. Returns an
        /// empty CheckedOutDocInfo with no error text when logon fails. On a refused check-out,
        /// ErrorMessage holds the user-facing text, the raw error goes to the trace, and
        /// IsCheckedOutByYou is set when the raw error contains ALREADY_CHECKED_OUT. An exception
        /// yields only a generic message.
        /// </summary>
        public CheckedOutDocInfo CheckOut(WelralinDocumentInfo doc)
        {
            var result = new CheckedOutDocInfo();
            if (LogOn())
            {
                try
                {
                    // doc is passed by ref, so LocalFileName and BinaryDataOriginal are read from
                    // whatever object the call leaves in it.
                    if (DataAccessSingelton.Instance.CheckOut(ref doc, true))
                    {
                        result.LocalFileName = doc.LocalFileName;
                        result.FileBytes = doc.BinaryDataOriginal;
                    }
                    else
                    {
                        string error = DataAccessSingelton.Instance.GetLastErrorAsInfoMessage();

                        result.ErrorMessage = error;

                        WelralinDebug.Instance.WriteLine($"CheckOut failed. Reason: {DataAccessSingelton.Instance.GetLastError()}", WELRALINTraceStatus.Error);

                        // The token is looked for in the raw error text, not in the formatted
                        // message stored in ErrorMessage.
                        if (DataAccessSingelton.Instance.GetLastError().Contains("ALREADY_CHECKED_OUT"))
                        {
                            result.IsCheckedOutByYou = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception text goes only to the trace; callers see this fixed message.
                    result.ErrorMessage = "CheckOut failed.";
                    WelralinDebug.Instance.WriteLine("CheckOut failed. Reason: " + ex.Message, WELRALINTraceStatus.Error);
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses a check-out. A null doc is reported in ErrorMessage before any logon attempt; a
        /// failed logon returns the result untouched, with no message. A refusal from the data
        /// layer puts its last error into ErrorMessage, and an exception puts its message there.
        /// </summary>
        public OperationResult UndoCheckOut(WelralinDocumentInfo doc)
        {
            var result = new OperationResult();
            if (doc == null)
            {
                result.ErrorMessage = "Passed WelralinDocumentInfo argument is null";
                return result;
            }
            if (LogOn())
            {
                try
                {
                    result.Succeed = DataAccessSingelton.Instance.UndoCheckOut(ref doc);
                    if (!result.Succeed)
                    {
                        result.ErrorMessage = DataAccessSingelton.Instance.GetLastError();

                        WelralinDebug.Instance.WriteLine($"UndoCheckOut failed. Reason: {DataAccessSingelton.Instance.GetLastError()}", WELRALINTraceStatus.Error);
                    }
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = ex.Message;
                    WelralinDebug.Instance.WriteLine($"UndoCheckOut failed. Reason: {ex.Message}", WELRALINTraceStatus.Error);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks a checked-out document back in, passing an empty string and false as the extra
        /// arguments. Error handling matches UndoCheckOut: a null doc, a refusal and an exception
        /// each fill ErrorMessage, and a failed logon returns the result untouched.
        /// </summary>
        public OperationResult CheckInExisting(WelralinDocumentInfo doc)
        {
            var result = new OperationResult();
            if (doc == null)
            {
                result.ErrorMessage = "Passed WelralinDocumentInfo argument is null";
                return result;
            }
            if (LogOn())
            {
                try
                {
                    bool isCheckedOut;
                    result.Succeed = DataAccessSingelton.Instance.CheckInExisting(doc, string.Empty, false, out isCheckedOut);
                    if (!result.Succeed)
                    {
                        result.ErrorMessage = DataAccessSingelton.Instance.GetLastError();

                        WelralinDebug.Instance.WriteLine($"CheckInExisting operation failed. Reason: {DataAccessSingelton.Instance.GetLastError()}",
                                WELRALINTraceStatus.Error);
                    }
                }
                catch (Exception ex)
                {
                    result.ErrorMessage = ex.Message;
                    WelralinDebug.Instance.WriteLine($"CheckInExisting failed. Reason: {ex.Message}", WELRALINTraceStatus.Error);
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Fetches the extended property row for one revision, or null when logon fails or the call
        /// throws; exceptions are traced, not rethrown.
        /// </summary>
        public DataRow GetExtendedProperties(string docClass, string docNo, string docSheet, string docRev)
        {
            if (LogOn())
            {
                try
                {
                    // The callee takes the key in the order number, class, revision, sheet, which
                    // differs from this method's parameter order; keep that mapping when changing
                    // either signature.
                    return DataAccessSingelton.Instance.GetExtendedProperties(docNo, docClass, docRev, docSheet);
                }
                catch (Exception ex)
                {
                    WelralinDebug.Instance.WriteLine($"GetExtendedProperties failed. Reason: {ex.Message}", WELRALINTraceStatus.Error);
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the documents whose object ids are in recentlyDocumentsIds and trims the result to
        /// a count read from the current user's registry. Throws on a null or empty list. The
        /// caller's list is reversed in place, so its order has changed when this returns.
        /// </summary>
        public List<DocInfo> LoadRecentlyUsedDocumentFor(List<string> recentlyDocumentsIds)
        {
            if (recentlyDocumentsIds == null)
            {
                throw new ArgumentNullException(nameof(recentlyDocumentsIds));
            }

            if (!recentlyDocumentsIds.Any())
            {
                throw new ArgumentException("recentlyDocumentsIds contains 0 elements");
            }

            // Same select text as a normal search, built from a SearchOptions carrying only the
            // application type.
            string query = BuildSelectForRecentlyUsed(recentlyDocumentsIds);
            // Connections where IsIFSVersion7or8 is true match ids against OBJID, others against
            // OBJKEY; this only changes which Doc_Issue column the id list is tested on.
            var objIdProperty = Globals.AGlobal._gConnection.IsIFSVersion7or8 ? "OBJID" : "OBJKEY";
            // Builds an OR chain with quotes doubled in each id. Example: ids a and b with OBJKEY
            // give OBJKEY = 'a' or OBJKEY = 'b'. A null id becomes the empty literal ''.
            string documentIdList = objIdProperty + " = " + string.Join(" or " + objIdProperty + " = ", recentlyDocumentsIds.Select((s) => "'" + s?.Replace("'", "''") + "'"));

            StringBuilder caseWhenThenStatement = new StringBuilder();
            int indexWhenThenStat = 0;
            recentlyDocumentsIds.Reverse();
            foreach (var docKey in recentlyDocumentsIds)
            {
                caseWhenThenStatement.AppendFormat("'{0}', {1}, ", docKey, ++indexWhenThenStat);
            }
            // remove extra comma and space
            caseWhenThenStatement.Remove(caseWhenThenStatement.Length - 2, 2);
            // Appended directly after the where clause built by BuildQuery, so it starts with
            // 'and'. It restricts rows to the given ids through a sub-select on Doc_Issue and
            // orders newest Last_Change first, which the trimming below relies on to keep the most
            // recent documents.
            string orderBy = $" \n and Dir.objid in (select objid from {Globals.AGlobal._gConnection.AppOwner}.Doc_Issue where ({documentIdList})) order by Last_Change DESC";

            // A new SearchOptions is passed here, separate from the one used to build the text.
            List<DocInfo> result = FindDocumentDataAccess.GetDocuments(query + orderBy, PersonId, UserId, new SearchOptions());

            // Without an application API, documents are balanced across types by Countdocuments
            // and capped by RecentlyUsedMaxCountTotal; with one, the list is only capped by
            // RecentlyUsedMaxCount.
            var queryIsNotApi = Globals.Instance.ApplicationApi == null;

            if (queryIsNotApi)
            {
                var respStr = WelralinRegistry.ReadCurrentUser("Configuration", "RecentlyUsedMaxCountTotal", false);
                int limit;
                // A missing or non-numeric registry value falls back to 20. A value of 0 or less
                // ends with an empty list, because Countdocuments then picks nothing and does no
                // top-up.
                if (string.IsNullOrEmpty(respStr) || !int.TryParse(respStr, out limit))
                {
                    limit = 20;
                }

                // Example: limit 20 with only Word and Excel rows gives each type 10 places;
                // remaining rows are then appended, and the block below cuts the list back to 20.
                result = Countdocuments(limit, result);
                // Reversing, removing from the front and reversing back drops items from the end,
                // keeping the first limit entries of the balanced list, so per-type picks survive
                // and top-up rows are cut first. Example: 26 rows and limit 20 lose the last 6.
                if (result.Count > limit)
                {
                    result.Reverse();
                    while (result.Count > limit)
                    {
                        result.RemoveAt(0);
                    }

                    result.Reverse();
                }
            }
            else
            {
                // Same trimming done with reversals: the first limit rows in Last_Change order are
                // kept. Example: 14 rows and limit 10 keep the first 10.
                result.Reverse();

                // A missing or non-numeric registry value falls back to 10.
                var respStr = WelralinRegistry.ReadCurrentUser("Configuration", "RecentlyUsedMaxCount", false);
                int limit;
                if (string.IsNullOrEmpty(respStr) || !int.TryParse(respStr, out limit))
                {
                    limit = 10;
                }

                if (result.Count > limit)
                {
                    while (result.Count > limit)
                    {
                        result.RemoveAt(0);
                    }
                }

                result.Reverse();
            }

            return result;
        }

        #region Private
        /// <summary>
        /// Every logon check in this class goes through this one static call to
        /// FindDocumentDataAccess.
        /// </summary>
        private static bool LogOn()
        {
            return FindDocumentDataAccess.LogOn();
        }

        /// <summary>
        /// Assembles the full search SQL: the select list with its version-dependent parts, then
        /// BuildSelectFrom, BuildSelectWhere and BuildSelectOrderBy in that order, since all append
        /// to one builder. Returns an empty string when not connected. The select list ends with
        /// Doc_Action_Status, or Hit_Rate when content search applies, and the from part begins
        /// with 'from', so no comma is needed between them.
        /// </summary>
        private string BuildQuery(SearchOptions searchOptions)
        {
            if (!DataAccessSingelton.Instance.IsConnected)
            {
                return string.Empty;
            }

            // Content search applies only when text is given; on ADDOIFSVersion.IFS7 connections
            // it is ignored by all the builder methods.
            bool useSearchForContent = !string.IsNullOrEmpty(searchOptions.SearchOraContentText);
            StringBuilder query = new StringBuilder();
            query.Append($@"  select 
                Dir.Doc_Class,
                {AppOwner}.Doc_Class_Api.Get_Name(Dir.Doc_Class) Doc_Class_Desc,
                Dir.Doc_No,
                Dir.Doc_Sheet,
                Dir.Doc_Rev,
                Dir.Format_Size Doc_Format,
                {AppOwner}.Doc_Format_Api.Get_Description(Dir.Format_Size) Doc_Format_Desc,
                DIR.STATE DOCUMENT_STATE,
                Dir.Objstate Objstate,
                {AppOwner}.Doc_Title_Api.Get_Title(Dir.Doc_Class, Dir.Doc_No) Title,
                Dir.Doc_Resp_Sign,
                {AppOwner}.Person_Info_Api.Get_Name(Dir.Doc_Resp_Sign) Doc_Resp_Name,
                case
                    when Ea.File_Extention in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM') then
                    'WORD'
                    when Ea.File_Extention in ('XLSX', 'XLS', 'XLSM', 'XLTX', 'XLSB', 'XLTM') then
                    'EXCEL'
                    when Ea.File_Extention = 'MSG' then
                    'OUTLOOK'
                    when Ea.File_Extention in ('PPTX', 'PPT', 'PPTM', 'POTX') then
                    'POWERPOINT'
                    when Ea.File_Extention in ('PDF') then
                    'PDF'
                    else
                    Ea.File_Type
                end as Application,
                Ef.Objstate File_State,
                case
                    when Ef.Objstate = 'Checked Out' then
                    Ef.Checked_Out_Sign
                end Checked_Out_Sign,
                Ea.File_Extention,
                Ef.Doc_Type,
                Dir.Language_Code,
                (select {AppOwner}.Person_Info_Api.Get_Name(Created_By) || '^' || Date_Created || '^' || Info_Category || '^' || Note
                    from {AppOwner}.Document_Issue_History Dh3
                    where Dh3.Doc_Class = Dir.Doc_Class
                    and Dh3.Doc_No = Dir.Doc_No
                    and Dh3.Doc_Sheet = Dir.Doc_Sheet
                    and Dh3.Doc_Rev = Dir.Doc_Rev
                    and Dh3.Line_No = (select Nvl(max(Line_No), 0)
                                        from {AppOwner}.Document_Issue_History
                                        where Doc_Class = Dir.Doc_Class
                                            and Doc_No = Dir.Doc_No
                                            and Doc_Rev = Dir.Doc_Rev
                                            and Doc_Sheet = Dir.Doc_Sheet)) Hi_Created_By,
                    (select Date_Created
                    from {AppOwner}.Document_Issue_History Dh4
                    where Dh4.Doc_Class = Dir.Doc_Class
                    and Dh4.Doc_No = Dir.Doc_No
                    and Dh4.Doc_Sheet = Dir.Doc_Sheet
                    and Dh4.Doc_Rev = Dir.Doc_Rev
                    and Dh4.Line_No = (select Nvl(max(Line_No), 0)
                                        from {AppOwner}.Document_Issue_History
                                        where Doc_Class = Dir.Doc_Class
                                            and Doc_No = Dir.Doc_No
                                            and Doc_Rev = Dir.Doc_Rev
                                            and Doc_Sheet = Dir.Doc_Sheet)) Last_Change,
                Ef.File_Name,
                (select File_Name
                    from {AppOwner}.Edm_File Ef2
                    where Ef2.Doc_Class = Dir.Doc_Class
                    and Ef2.Doc_No = Dir.Doc_No
                    and Ef2.Doc_Rev = Dir.Doc_Rev
                    and Ef2.Doc_Sheet = Dir.Doc_Sheet
                    and Ef2.Doc_Type = 'VIEW') View_File, 
Dir.objid, 
");

            // The objkey column is always present so the column list has the same shape on every
            // version; connections where IsIFSVersion7or8 is true get an empty string in it.
            if (AGlobal.Connection.IsIFSVersion7or8)
                query.Append(" '' as objkey, ");
            else
                query.Append(" Dir.objkey, ");


            // Both branches build Object_Connections from at most 9 connected objects (Rownum <
            // 10), each as the logical unit name, two tabs and the instance description.
            // ADDOIFSVersion.IFS7 joins them with wm_concat; other versions use Listagg with a
            // newline between entries, sorted by Lu_Name.
            if (AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS7)
            {
                query.Append($@"
         /* IFS 7  Start*/
       (select wm_concat(Lu_Name || Chr(9) || Chr(9) || {AppOwner}.Object_Connection_Sys.Get_Instance_Description(Lu_Name, null, Key_Ref)) 
                from {AppOwner}.Doc_Reference_Object
                where Doc_Class = Dir.Doc_Class
                and Doc_No = Dir.Doc_No
                and Doc_Sheet = Dir.Doc_Sheet
                and Doc_Rev = Dir.Doc_Rev
                and Rownum < 10) Object_Connections, 
        /* IFS 7  End*/
  ");
            }
            else
            {
                query.Append($@"
        /* IFS 8 and 9 only Start*/      
          (select Listagg(Lu_Name || Chr(9) || Chr(9) || {AppOwner}.Object_Connection_Sys.Get_Instance_Description(Lu_Name, null, Key_Ref), Chr(10)) Within group(order by Lu_Name)
            from {AppOwner}.Doc_Reference_Object
                where Doc_Class = Dir.Doc_Class
                and Doc_No = Dir.Doc_No
                and Doc_Sheet = Dir.Doc_Sheet
                and Doc_Rev = Dir.Doc_Rev
                and Rownum < 10) Object_Connections, 
       /* IFS 8 and 9 only  End*/
        ");
            }

            // Same token format as in GetDocumentRevisions, but here the current user is bound
            // through :USER_ID and :PERSON_ID rather than written into the text.
            query.Append($@"
        case
         when Dir.Objstate = 'Preliminary' then
          case
            when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^EDIT^'
            when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
             'NO_ACCESS^'
            when Ef.Objstate = 'Checked Out' and Checked_Out_Sign = :USER_ID then
             'VIEW^EDIT^CHECK_IN^COMMENT:Checked Out to current user^'
            when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^'
            when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'FALSE' then
             'NO_ACCESS^'
            else
             'UNDEFINED^'
          end
         when Dir.Objstate = 'Released' then
          case
            when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            else
             'NO_ACCESS^'
          end
         when Dir.Objstate = 'Approved' then
          case
            when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^'
            else
             'NO_ACCESS^'
          end
         when Dir.Objstate = 'Approval In Progress' then
          case
            when Dir.Approval_Update = 'TRUE' then
             case
               when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_Edit_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^EDIT^COMMENT:Update allowed during approval^'
               when Ef.Objstate = 'Checked In' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^COMMENT:Update allowed during approval, user has only view access^'
               when Ef.Objstate = 'Checked Out' and Checked_Out_Sign = :PERSON_ID then
                'VIEW^EDIT^CHECK_IN^CHECKED_OUT_SIGN:' || :PERSON_ID || '^COMMENT:Update allowed during approval, and checked out to current user^'
               when Ef.Objstate = 'Checked Out' and {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^CHECKED_OUT_SIGN:' || Ef.Checked_Out_Sign || '^COMMENT:Update allowed during approval, checked out by other user^'
               when Ef.Objstate = 'Operation In Progress' then
                'UNDEFINED^'
               else
                'NO_ACCESS^COMMENT:Update allowed during approval, user has no access'
             end
            else
             case
               when Ef.Objstate = 'Operation In Progress' then
                'UNDEFINED'
               when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
                'VIEW^COMMENT:Update not allowed during approval^'
               else
                'NO_ACCESS^COMMENT:Update not allowed during approval^'
             end
          end
         when Dir.Objstate = 'Obsolete' then
          case
            when {AppOwner}.Doc_Issue_Api.Get_View_Access_(Dir.Doc_Class, Dir.Doc_No, Dir.Doc_Sheet, Dir.Doc_Rev) = 'TRUE' then
             'VIEW^COMMENT:Obsolete document^'
            else
             'NO_ACCESS^COMMENT:Obsolete document^'
          end
         else
          'UNDEFINED'
       end Doc_Action_Status");

            // Adds the rank column only where BuildSelectFrom also adds the Doc_Content source,
            // which it does for every version except ADDOIFSVersion.IFS7; the two checks have to
            // stay in step.
            if (useSearchForContent && AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFS7)
            {
                query.Append($@"
        /* CONTENTS query 1 Start */
              ,  Doc_Content.Rank Hit_Rate
        /* CONTENTS query  1 End */");
            }
            // A condition naming a CF$_ column needs the Doc_Issue_Cfv view, so finding one
            // switches the from part to that view; the scan stops at the first match.
            var containsCustomViewCondition = false;
            if (searchOptions?.ExtraWhereConditions != null && searchOptions?.ExtraWhereConditions.Count > 0)
            {
                foreach (var con in searchOptions?.ExtraWhereConditions)
                {
                    if (con.Contains("CF$_"))
                    {
                        containsCustomViewCondition = true;
                        break;
                    }
                }
            }


            // Order matters: each call appends to query, and the where part refers to the aliases
            // Dh, Doc_Content, Doc_Attrib, Doc_Seq and APPR that the from part introduced under
            // the same option checks.
            BuildSelectFrom(searchOptions, query, containsCustomViewCondition);
            BuildSelectWhere(searchOptions, query);
            BuildSelectOrderBy(searchOptions, query);


            return query.ToString();
        }

        /// <summary>
        /// Builds the select for recently used documents from a SearchOptions that sets only
        /// ApplicationType, taken from the application API or Undefined when there is none;
        /// Undefined adds no file-type filter. The id filter is added by
        /// LoadRecentlyUsedDocumentFor after this returns.
        /// </summary>
        private string BuildSelectForRecentlyUsed(List<string> recentlyDocumentsIds)
        {
            var useQuery = new SearchOptions()
            {
                ApplicationType = (Globals.Instance.ApplicationApi != null)
                    ? Globals.Instance.ApplicationApi.ApplicationType : ADDOMSOType.Undefined
            };
            return BuildQuery(useQuery);
        }

        /// <summary>
        /// Builds 'select count(*)' over the same from and where parts as BuildQuery, without the
        /// select list and ordering. Returns an empty string when not connected.
        /// </summary>
        private string BuildCountQuery(SearchOptions searchOptions)
        {
            if (!DataAccessSingelton.Instance.IsConnected)
            {
                return string.Empty;
            }

            StringBuilder query = new StringBuilder();
            query.Append("select count(*) ");

            // Same CF$_ scan as BuildQuery, so both queries read from the same view.
            var containsCustomViewCondition = false;
            if (searchOptions?.ExtraWhereConditions != null && searchOptions?.ExtraWhereConditions.Count > 0)
            {
                foreach (var con in searchOptions?.ExtraWhereConditions)
                {
                    if (con.Contains("CF$_"))
                    {
                        containsCustomViewCondition = true;
                        break;
                    }
                }
            }

            BuildSelectFrom(searchOptions, query, containsCustomViewCondition);
            BuildSelectWhere(searchOptions, query);

            return query.ToString();
        }

        /// <summary>
        /// Appends the from list. The document source comes first: Doc_Issue_Cfv when IscustomView
        /// is set, else searchOptions.ViewName when given, else Doc_Issue, always aliased Dir and
        /// paired with Edm_File and Edm_Application. Optional sources follow, each ending in a
        /// comma, and the access source Doc_Seq always comes last without one, which keeps the list
        /// valid whatever options are set.
        /// </summary>
        private void BuildSelectFrom(SearchOptions searchOptions, StringBuilder query, bool IscustomView)
        {
            bool useSearchForContent = !string.IsNullOrEmpty(searchOptions.SearchOraContentText);
            bool useTimeSpan = searchOptions.UseTimeSpan;
            bool useAnytime = searchOptions.UseAnyTime;
            bool insvolveUser = searchOptions.UserInvolved;
            bool dateRefer = searchOptions.DateRefer;
            bool useSearchForAttribute = !string.IsNullOrEmpty(searchOptions.SearchKeyAttribText);

            if (!IscustomView)
            {
                string viewName = searchOptions.ViewName;

                if (!string.IsNullOrEmpty(viewName))
                {
                    // Swaps the Doc_Issue text of this fragment for the view name, so the view
                    // takes the Dir alias. Example: ViewName My_View yields from <owner>.My_View
                    // Dir.
                    query.Append($@"
          from {AppOwner}.Doc_Issue       Dir,
               {AppOwner}.Edm_File        Ef,
               {AppOwner}.Edm_Application Ea, ".Replace("Doc_Issue", viewName));
                }
                else
                {
                    query.Append($@"
          from {AppOwner}.Doc_Issue       Dir,
               {AppOwner}.Edm_File        Ef,
               {AppOwner}.Edm_Application Ea, ");
                }
            }
            else
            {
                query.Append($@"
          from {AppOwner}.Doc_Issue_Cfv   Dir,
               {AppOwner}.Edm_File        Ef,
               {AppOwner}.Edm_Application Ea, ");
            }
            // The Approval preset adds APPR: logical unit and key of DocIssue approval steps at
            // their current step, with no approval status or status REJ, routed to the person
            // directly or to a document group the person belongs to. BuildSelectWhere joins APPR
            // for the same preset.
            if(searchOptions.PreDefinedCondition == "Approval")
            { query.AppendLine($@"/*---------------------------------------------------*/      
       /*  My documents for approval I START */
       (select LU_NAME, KEY_REF
          from (select LU_NAME, KEY_REF
                  from &AO.APPROVAL_ROUTING AR
                 where CURRENT_STEP_NO = STEP_NO
                   and LU_NAME = 'DocIssue'
                   and (APPROVAL_STATUS is null or APPROVAL_STATUS = 'REJ')
                   and PERSON_ID = :PERSON_ID
                union
                select LU_NAME, KEY_REF
                  from &AO.APPROVAL_ROUTING AR
                 where CURRENT_STEP_NO = STEP_NO
                   and LU_NAME = 'DocIssue'
                   and (APPROVAL_STATUS is null or APPROVAL_STATUS = 'REJ')
                   and GROUP_ID = (select max(GROUP_ID)
                                     from &AO.DOCUMENT_GROUP_MEMBERS DGM
                                    where PERSON_ID = :PERSON_ID
                                      and AR.GROUP_ID = DGM.GROUP_ID))) APPR,  

          /*  My documents for approval I END */
          /*---------------------------------------------------*/
"); }

            // Dh is a per-revision summary carrying the latest handling date, used for joining and
            // for ordering by Dh.Latest_Handling. UseTimeSpan takes precedence over UseAnyTime.
            // DateRefer selects revisions by creation date (Dt_Cre) instead of history entry date,
            // and UserInvolved adds a filter on the user bound as :USERID_INVOLVED.
            if (useTimeSpan)
            {
                if (insvolveUser)
                {
                    if (dateRefer)
                    {
                        // The window is widened by one day on each side: from and to values on the
                        // same day match anything from the day before to the day after. History
                        // rows are joined on Doc_No only, so Latest_Handling is the newest history
                        // date across all revisions of that number.
                        query.Append($@"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev, max(dhist.Date_Created) Latest_Handling
          from {AppOwner}.Doc_Issue Dh, {AppOwner}.Document_Issue_History dhist
         where Dh.Dt_Cre between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and USER_CREATED = :USERID_INVOLVED
         and Dh.Doc_No = dhist.doc_no
         group by Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                    }
                    else
                    {
                        // The date filter applies to history entries here, so a revision qualifies
                        // when any of its history lines in the window was created by the involved
                        // user.
                        query.Append($@"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {AppOwner}.Document_Issue_History Dh
         where Dh.Date_Created between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and Created_By = :USERID_INVOLVED
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                    }
                }
                else
                {
                    if (dateRefer)
                    {
                        // Same as the creation-date variant above, without the user filter.
                        query.Append($@"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev, max(dhist.Date_Created) Latest_Handling
          from {AppOwner}.Doc_Issue Dh, {AppOwner}.Document_Issue_History dhist
         where Dh.Dt_Cre between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         and Dh.Doc_No = dhist.doc_no
         group by Dh.Doc_Class, Dh.Doc_No, Dh.Doc_Sheet, Dh.Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                    }
                    else
                    {
                        query.Append($@"
       /*-----------------------------------------------------*/
       /* TIMESPAN query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {AppOwner}.Document_Issue_History Dh
         where Dh.Date_Created between To_Date(:FROM_DATE, 'YYYY-MM-DD-HH24.MI.SS') - 1 and To_Date(:TO_DATE, 'YYYY-MM-DD-HH24.MI.SS') + 1
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* TIMESPAN query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                    }
                }
            }
            else if (useAnytime)
            {
                // No date limits: Dh covers every revision with history, or only those with a
                // history line created by the involved user.
                if (insvolveUser)
                {
                    query.Append($@"
       /*-----------------------------------------------------*/
       /* ANYTIME query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {AppOwner}.Document_Issue_History Dh
         where Created_By = :USERID_INVOLVED
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* ANYTIME query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                }
                else
                {
                    query.Append($@"
       /*-----------------------------------------------------*/
       /* ANYTIME query 1 - Start                            */
       (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Dh.Line_No) Max_Line_No, max(Dh.Date_Created) Latest_Handling
          from {AppOwner}.Document_Issue_History Dh
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev) Dh, 
       /* ANYTIME query 1 - end                              */
       /*-----------------------------------------------------*/
        ");
                }
            }

            // Adds the Doc_Content source for content search. ADDOIFSVersion.IFS7 adds nothing;
            // ADDOIFSVersion.IFS8 scores file text with Contains and Score and groups by revision;
            // every other version reads the application search result table, which carries a text
            // Doc_Key.
            if (useSearchForContent)
            {
                switch (AGlobal.Connection.IFSVersion)
                {
                    case ADDOIFSVersion.IFS7:
                        break;

                    case ADDOIFSVersion.IFS8:
                        query.Append($@"
       /* IFS 8 CONTENTS query 2 - Start                             */
       
      (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev, max(Score(1)) Rank
          from {AppOwner}.Edm_File_Storage_Sd --'DocumentContent'
         where Contains(Text_Id$, {AppOwner}.Application_Search_Sys.Convert_Search_Criteria__(:ORA_CONTENT_TEXT), 1) > 0
         group by Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
         order by max(Score(1)) desc) Doc_Content,
       
       /* IFS 8 CONTENTS query 2 - End      */                      
      ");
                        break;

                    default:
                        query.Append($@"
       /*-----------------------------------------------------*/
       /* IFS 9 CONTENTS query 2 - Start                         */       
       
             (select Title Doc_Key, Rank, Hits
        from table({AppOwner}.Application_Search_Sys.Get_Search_Result__('DocumentContent', :ORA_CONTENT_TEXT, '1000', 'FALSE'))
       order by Rank desc) Doc_Content,
       
       /* IFS 9 CONTENTS query 2 End                               */
      ");
                        break;
                }
            }

            // Doc_Attrib holds class and number of documents whose title, class-user-info
            // concatenation, number, correspondent, reference or customer or supplier
            // correspondent name contains :KEY_ATTRIB_TEXT, case-insensitive except for the number
            // match. Grouping removes the duplicates produced by the union all branches. The join
            // in BuildSelectWhere uses class and number only, so every sheet and revision of a
            // matching document qualifies.
            if (useSearchForAttribute)
            {
                query.Append($@"
       /* ---------------------------------------------------*/
       /* ATTRIBUTE Query 1 Start                            */
       
       (select Doc_Class, Doc_No
          from (select Dt2.Doc_Class, Dt2.Doc_No
                  from {AppOwner}.Doc_Title Dt2
                 where (Upper(Dt2.Title) like '%' || Upper(:KEY_ATTRIB_TEXT) || '%')
                union all
                select Dt2.Doc_Class, Dt2.Doc_No
                  from {AppOwner}.Doc_Title Dt2
                 where Upper(Dt2.Doc_Class || Dt2.User_Created || Dt2.Info) like '%' || Upper(:KEY_ATTRIB_TEXT) || '%'
                union all
                select Dt2.Doc_Class, Dt2.Doc_No from {AppOwner}.Doc_Title Dt2 where Dt2.Doc_No like '%' || :KEY_ATTRIB_TEXT || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM {AppOwner}.Doc_Issue DI
                WHERE UPPER(DI.CORRESPONDENT) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM {AppOwner}.Doc_Issue DI
                WHERE UPPER(DI.REFERENCE) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM {AppOwner}.Doc_Issue DI
                WHERE UPPER({AppOwner}.Doc_Issue_Api.Get_Correspondent_Name(
                    CASE WHEN UPPER(DI.CORRESPONDENT) NOT LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%' 
                         THEN DI.CORRESPONDENT 
                         ELSE '' 
                    END, 'CUSTOMER')) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%'
                UNION ALL
                SELECT DI.Doc_Class, DI.Doc_No
                FROM {AppOwner}.Doc_Issue DI
                WHERE UPPER({AppOwner}.Doc_Issue_Api.Get_Correspondent_Name(
                    CASE WHEN UPPER(DI.CORRESPONDENT) NOT LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%' 
                         THEN DI.CORRESPONDENT 
                         ELSE '' 
                    END, 'SUPPLIER')) LIKE '%' || UPPER(:KEY_ATTRIB_TEXT) || '%')
         group by Doc_Class, Doc_No) Doc_Attrib,
       
       /* ATTRIBUTE Query End                                */
       /* ---------------------------------------------------*/
        ");
            }

            // When the current environment's UseDocSearchAccessGroup is 'false' in any case,
            // Doc_Seq is a one-row placeholder and BuildSelectWhere leaves out the access join, so
            // no access filter applies. Otherwise, including when the environment is not found,
            // Doc_Seq lists revisions with view access for the person directly or through a group,
            // and a group member '*' grants it to everyone. BuildSelectWhere repeats this test and
            // both must agree.
            var useEnvitornment = AGlobal.Connection.Environments.FirstOrDefault(o => o.Name == AGlobal.Connection.Environment);
            if (useEnvitornment != null && useEnvitornment.UseDocSearchAccessGroup.ToLower() == "false")
            {
                query.Append(@"(select :PERSON_ID from dual) Doc_Seq");
            }
            else
            {
                query.Append($@"
        (select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
                  from {AppOwner}.Document_Issue_Access Da
                 where View_Access = 1
                   and Person_Id = :PERSON_ID
                union
                select Doc_Class, Doc_No, Doc_Sheet, Doc_Rev
                  from {AppOwner}.Document_Issue_Access Da, {AppOwner}.Document_Group_Members Dgm
                 where View_Access = 1
                   and (Dgm.Person_Id = :PERSON_ID or dgm.person_id = '*')
                   and Da.Group_Id = Dgm.Group_Id) Doc_Seq ");
            }
        }

        /// <summary>
        /// Appends the where clause: base joins of revision, file and application on the ORIGINAL
        /// file, the access join unless switched off, then one block for each active option. Every
        /// block after the first starts with 'and', so blocks can be added or removed
        /// independently.
        /// </summary>
        private void BuildSelectWhere(SearchOptions searchOptions, StringBuilder query)
        {
            bool useSearchForContent = !string.IsNullOrEmpty(searchOptions.SearchOraContentText);
            bool useTimeSpan = searchOptions.UseTimeSpan;
            bool useAnytime = searchOptions.UseAnyTime;

            bool useSearchForAttribute = !string.IsNullOrEmpty(searchOptions.SearchKeyAttribText);
            bool lunameRef = !string.IsNullOrEmpty(searchOptions.LuName);
            bool keyRef = !string.IsNullOrEmpty(searchOptions.SearchKeyRef);

            bool useApplicationFilter = searchOptions.ApplicationType != ADDOMSOType.Undefined;

            var useEnvitornment = AGlobal.Connection.Environments.FirstOrDefault(o => o.Name == AGlobal.Connection.Environment);
            if (useEnvitornment != null && useEnvitornment.UseDocSearchAccessGroup.ToLower() == "false")
            {
                // No Doc_Seq join here; the placeholder Doc_Seq in the from list yields a single
                // row, so it does not multiply results.
                query.Append(@"
         where Dir.Doc_Class = Ef.Doc_Class
           and Dir.Doc_No = Ef.Doc_No
           and Dir.Doc_Sheet = Ef.Doc_Sheet
           and Dir.Doc_Rev = Ef.Doc_Rev
           and Ef.File_Type = Ea.File_Type
           and Ef.Doc_Type = 'ORIGINAL'");
            }
            else
            {
                // Joins Doc_Seq on all four key columns, so only revisions the person may view
                // remain; Doc_Seq is built with union, so a revision granted both directly and
                // through a group still appears once.
                query.Append(@"
         where Dir.Doc_Class = Ef.Doc_Class
           and Dir.Doc_No = Ef.Doc_No
           and Dir.Doc_Sheet = Ef.Doc_Sheet
           and Dir.Doc_Rev = Ef.Doc_Rev
           and Ef.File_Type = Ea.File_Type
           and Ef.Doc_Type = 'ORIGINAL'
           and Dir.Doc_Class = Doc_Seq.Doc_Class
           and Dir.Doc_No = Doc_Seq.Doc_No
           and Dir.Doc_Rev = Doc_Seq.Doc_Rev
           and Dir.Doc_Sheet = Doc_Seq.Doc_Sheet");
            }

            // Joins Dh, which BuildSelectFrom adds whenever either flag is set.
            if (useTimeSpan | useAnytime)
            {
                query.Append($@"
      /*---------------------------------------------------*/
      /* TIMESPAN query 2 - Start                            */
      
       and Dir.Doc_Class = Dh.Doc_Class
       and Dir.Doc_No = Dh.Doc_No
       and Dir.Doc_Rev = Dh.Doc_Rev
       and Dir.Doc_Sheet = Dh.Doc_Sheet
   
      /* TIMESPAN query 2 - End                            */
      /*---------------------------------------------------*/
        ");
            }

            // Filter by applicatinType
            if (useApplicationFilter)
            {
                // Adds an extension filter for the chosen application; LNK and URL extensions are
                // part of every list.
                query.Append(GetSqlPartForFileType(searchOptions.ApplicationType));
            }

            // Preset filters. CheckedOut, Preliminary and Released bind the current user as
            // :USER_ID; Distributed keeps revisions on a Pending or Distributed distribution list
            // for :PERSON_ID; Approval matches APPR.KEY_REF, which works only because
            // BuildSelectFrom added APPR for the same preset. Any other value adds nothing.
            switch (searchOptions.PreDefinedCondition)
            {
                case "CheckedOut":
                    query.Append(" and ef.objstate = 'Checked Out' ");
                    query.Append(" and ef.checked_out_sign = :USER_ID ");
                    break;

                case "Preliminary":
                    query.Append(" and dir.objstate = 'Preliminary' ");
                    query.Append(" and dir.Doc_Resp_Sign = :USER_ID ");
                    break;

                case "Released":
                    query.Append(" and dir.objstate = 'Released' ");
                    query.Append(" and dir.Doc_Resp_Sign = :USER_ID ");
                    break;
                case "Distributed":
                    {
                        query.AppendLine($@"      /*---------------------------------------------------*/
      /* Distributed to me START */
       and exists (select 'x'
       from &AO.DOC_DIST_LIST DLH
       where DLH.RECEIVER_PERSON = :PERSON_ID
       and DLH.OBJSTATE IN ('Pending','Distributed')     
       and DIR.DOC_CLASS = DLH.DOC_CLASS
       and DIR.DOC_NO = DLH.DOC_NO
       and DIR.DOC_REV = DLH.DOC_REV
       and DIR.DOC_SHEET = DLH.DOC_SHEET)
      /* Distributed to me  END */
      /*---------------------------------------------------*/

"); }
                    break;
                case "Approval":
                    {
                        // The key is concatenated as
                        // DOC_CLASS=<class>^DOC_NO=<no>^DOC_REV=<rev>^DOC_SHEET=<sheet>^ so that
                        // it equals KEY_REF exactly.
                        query.AppendLine($@"/*---------------------------------------------------*/
      /*  My documents for approval 2 START */    
      and 'DOC_CLASS=' || DIR.DOC_CLASS || '^DOC_NO=' || DIR.DOC_NO || '^DOC_REV=' || DIR.DOC_REV || '^DOC_SHEET=' ||
           DIR.DOC_SHEET || '^' = APPR.KEY_REF
      and APPR.LU_NAME = 'DocIssue'
      /*  My documents for approval 2 END */
      /*---------------------------------------------------*/
"); }
                    break;
            }

            // Content search on ADDOIFSVersion.IFS7 adds no condition, matching the select and
            // from parts.
            if (useSearchForContent && AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS7)
            {
                // not in this release
            }
            else if (useSearchForContent && AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS8)
            {
                // This Doc_Content carries the four key columns, so it is joined column by column.
                query.Append($@"
       /* IFS 8 CONTENTS query 3 - Start                             */
       
            and Dir.Doc_Class = Doc_Content.Doc_Class
            and Dir.Doc_No = Doc_Content.Doc_No
            and Dir.Doc_Sheet = Doc_Content.Doc_Sheet
            and Dir.Doc_Rev = Doc_Content.Doc_Rev
       
       /* IFS 8 CONTENTS query 3 - End                            */
      ");
            }
            else if (useSearchForContent)
            {
                // Other versions return one Doc_Key text, so the revision key is concatenated with
                // ' - ' for the comparison. Example: class A, number 100, sheet 1, revision 2 give
                // 'A - 100 - 1 - 2'.
                query.Append($@"
       /*-----------------------------------------------------*/
       /* IFS 9 CONTENTS query 3 - Start                        */       
       
            and Dir.Doc_Class || ' - ' || Dir.Doc_No || ' - ' || Dir.Doc_Sheet || ' - ' || Dir.Doc_Rev = Doc_Content.Doc_Key
       
       /* IFS 9 CONTENTS query 3 End                               */
      ");
            }

            if (useSearchForAttribute)
            {
                query.Append($@"
      /* ATTRIBUTE query 2 Start                             */
      
       and Dir.Doc_Class = Doc_Attrib.Doc_Class
       and Dir.Doc_No = Doc_Attrib.Doc_No

        /* ATTRIBUTE query 2 End                               */
        ");
            }

            // Limits results to documents connected to an object of logical unit :LU_NAME; with
            // SearchKeyRef set, the connection key must also match :KEY_REF by LIKE, so the bound
            // value may carry wildcards.
            if (lunameRef)
            {
                var keyRefCondition = keyRef ? @"
        /*  Search for object  identity start */
             and Dro.Key_Ref LIKE :KEY_REF" : string.Empty;

                query.Append($@"
        /*---------------------------------------------------*/
        /*Search for object types 1  START         */
        and exists (select 'x' from      
               {AppOwner}.Doc_Reference_Object Dro
               where Lu_Name = :LU_NAME

               {keyRefCondition}
                            
             and Dro.Doc_Class = dir.Doc_Class
             and Dro.Doc_No = dir.Doc_No
             and Dro.Doc_Rev = dir.Doc_Rev
             and Dro.Doc_Sheet = dir.Doc_Sheet)
            /*  Search for object  identity end */

        /*  Search for object types 1  END
        ---------------------------------------------------*/
");
            }

            // Latest keeps the revision with the highest Rev_No among non-obsolete revisions of
            // the same class, number and sheet; Latest_released does the same among Released
            // revisions. A document with no qualifying revision drops out, and any other value
            // keeps all revisions.
            if (searchOptions.ReleaseLevel == "Latest")
            {
                query.Append($@"
        /* Search for latest revision*/

          and Dir.Rev_No = (select max(Rev_No) Rev_No
                               from {AppOwner}.Doc_Issue Di4
                              where Di4.Doc_Class = Dir.Doc_Class
                                and Di4.Doc_No = Dir.Doc_No
                                and Di4.Doc_Sheet = Dir.Doc_Sheet
                                and Di4.Objstate <> 'Obsolete' 
                              group by Di4.Doc_Class, Di4.Doc_No, Di4.Doc_Sheet)

        /*Search for Latest Revision END */
");
            }
            else if (searchOptions.ReleaseLevel == "Latest_released")
            {
                query.Append($@"
        /*  Search for latest RELEASED revision START */
 
         and Dir.Rev_No = (select max(Rev_No) Rev_No
                               from {AppOwner}.Doc_Issue Di4
                              where Di4.Doc_Class = Dir.Doc_Class
                                and Di4.Doc_No = Dir.Doc_No
                                and Di4.Doc_Sheet = Dir.Doc_Sheet
                                and Objstate = 'Released'
                              group by Di4.Doc_Class, Di4.Doc_No, Di4.Doc_Sheet, Objstate)

        /*  Search for latest RELEASED revision END       */   
        /*---------------------------------------------------*/
");
            }

            // Extra conditions from the query tab are inserted as written and joined with AND.
            if (searchOptions.ExtraWhereConditions != null && searchOptions.ExtraWhereConditions.Any())
            {
                query.AppendLine("\n/*  Additional Where Conditions from query tab      */ ");
                query.Append("and ");

                // if there is no Advanced search for Searched string.
                if (!searchOptions.ExtraWhereConditions.Any((line) => line.Contains("Dir.CORRESPONDENT")))
                {
                    query.Append(string.Join(" AND ", searchOptions.ExtraWhereConditions));
                }
                else
                {
                    // Build a condition without "Dir.CORRESPONDENT". As we'll add our custom one.
                    var queryFilters = searchOptions.ExtraWhereConditions.Where((condition) => !condition.Contains("Dir.CORRESPONDENT"));
                    // When other conditions exist they come first, followed by AND before the
                    // grouped correspondent test.
                    if (queryFilters.Count() > 0)
                    {
                        query.Append(string.Join(" AND ", queryFilters));
                        query.Append(" AND ");
                    }

                    // Build a new query based on the search text field.
                    query.Append("(");
                    // Only the first condition mentioning Dir.CORRESPONDENT is expanded, into an
                    // OR group that repeats the same test on the reference and on the customer and
                    // supplier correspondent names; other conditions with Dir.CORRESPONDENT were
                    // filtered out above and are not added. Example: Dir.CORRESPONDENT like '%X%'
                    // becomes that test OR Dir.REFERENCE like '%X%' OR the two name lookups like
                    // '%X%', all in brackets.
                    var conditionsWithCorrespondent = searchOptions.ExtraWhereConditions.Find((line) => line.Contains("Dir.CORRESPONDENT"));
                    query.Append(conditionsWithCorrespondent);
                    query.Append(" OR " + conditionsWithCorrespondent.Replace("Dir.CORRESPONDENT", "Dir.REFERENCE"));
                    query.Append(" OR " + conditionsWithCorrespondent.Replace("Dir.CORRESPONDENT", $"{AppOwner}.Doc_Issue_Api.Get_Correspondent_Name(Dir.CORRESPONDENT,'CUSTOMER')"));
                    query.Append(" OR " + conditionsWithCorrespondent.Replace("Dir.CORRESPONDENT", $"{AppOwner}.Doc_Issue_Api.Get_Correspondent_Name(Dir.CORRESPONDENT,'SUPPLIER')"));
                    query.Append(")");
                }
            }
        }

        /// <summary>
        /// Picks one ordering: an ExtraOrderByStatement from the query tab wins, then content rank
        /// when content search is active on a version other than ADDOIFSVersion.IFS7, then
        /// Dh.Latest_Handling for time-span or any-time searches; otherwise no order by is added.
        /// </summary>
        private static void BuildSelectOrderBy(SearchOptions searchOptions, StringBuilder query)
        {
            bool useSearchForContent = !string.IsNullOrEmpty(searchOptions.SearchOraContentText);
            bool useTimeSpan = searchOptions.UseTimeSpan;
            bool useAnytime = searchOptions.UseAnyTime;
            bool dateRefer = searchOptions.DateRefer;

            if (!string.IsNullOrEmpty(searchOptions.ExtraOrderByStatement))
            {
                query.AppendLine("\n/*  Additional Order By statement from query tab      */ ");
                // Returns at once so no other ordering is appended after the custom one.
                query.Append($" ORDER BY {searchOptions.ExtraOrderByStatement}");
                return;
            }

            if (useSearchForContent && AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFS7)
            {
                // Highest rank first; the return keeps a second order by from following.
                query.Append($@"
        /* If CONTENTS query                                */
         order by doc_content.rank desc
        ");
                return;
            }

            if (useTimeSpan | useAnytime)
            {
                query.Append($@"
        /* Else if  TIMESPAN */
         order by Dh.Latest_Handling desc
        ");
            }
        }

        #endregion

        /// <summary>
        /// Handler for FindDocumentDataAccess.OnDatabaseOwnerChanged; keeps EnvironmentName on the
        /// connection's current environment and ignores the event when no connection exists.
        /// </summary>
        private void OnOwnerChanged()
        {
            if (AGlobal.Connection == null)
            {
                return;
            }

            EnvironmentName = AGlobal.Connection.Environment;
        }

        /// <summary>
        /// Returns an and-prefixed extension filter for Word, Excel, Outlook, PowerPoint or
        /// Acrobat, each also admitting LNK and URL; Undefined and any other value return an empty
        /// string, so the result can be appended unconditionally.
        /// </summary>
        private static string GetSqlPartForFileType(ADDOMSOType applicationType)
        {
            if (applicationType == ADDOMSOType.Undefined)
            {
                return string.Empty;
            }

            switch (applicationType)
            {
                case ADDOMSOType.Word:
                    return @"/*---------------------------------------------------*/
      /*  File types for WORD BEGIN */

            and EA.FILE_EXTENTION in ('DOC', 'DOCX', 'DOCM', 'DOTX', 'DOTM', 'LNK', 'URL')   
      
      /*  File types WORD END */
      /*---------------------------------------------------*/
";
                case ADDOMSOType.Excel:
                    return @"/*--------------------------------------------------- */
      /*  File types for Excel BEGIN */
  
            and EA.FILE_EXTENTION in ('XLSX', 'XLS', 'XLSM', 'XLST', 'XLSB', 'XLTM', 'LNK', 'URL')
            
      /*  File types Excel END */
      /*---------------------------------------------------*/
";
                case ADDOMSOType.Outlook:
                    return @"/*---------------------------------------------------*/
      /*  File types for Outlook BEGIN */
  
            and EA.FILE_EXTENTION in ('MSG', 'LNK', 'URL')
      
      /*  File types Outlook END */
      /*---------------------------------------------------*/
";
                case ADDOMSOType.PowerPoint:
                    return @"/*---------------------------------------------------*/
      /*  File types for PowerPoint BEGIN */
  
            and EA.FILE_EXTENTION in ('PPTX', 'PPT', 'PPTM', 'POTX', 'LNK', 'URL')
      
      /*  File types PowerPoint END */
      /*---------------------------------------------------*/
";
                case ADDOMSOType.Acrobat:
                    return @"/*---------------------------------------------------*/
      /*  File types for Acrobat BEGIN */
  
            and EA.FILE_EXTENTION in ('PDF', 'LNK', 'URL')      

      /*  File types Acrobat END */
      /*---------------------------------------------------*/
";
                default:
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// Balances recently used documents across Word, Excel, Outlook and PowerPoint. Each of
        /// those types that is present gets an equal share of limit by integer division, filled
        /// with its first documents in input order; documents of other types and the surplus are
        /// then appended in input order when room is left. The result can exceed limit, and the
        /// caller trims it.
        /// </summary>
        private static List<DocInfo> Countdocuments(int limit, List<DocInfo> docs)
        {

            int applicationTypesCount = 0;
            int tmpWord = 0;
            int tmpExcel = 0;
            int tmpOutlook = 0;
            int tmpPowerpoint = 0;
            int limitToUse;
            var newList = new List<DocInfo>();

            // Counts how many of the four types occur at least once.
            if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Word)).Count() > 0)
            {
                applicationTypesCount += 1;
            }
            if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Excel)).Count() > 0)
            {
                applicationTypesCount += 1;
            }
            if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Outlook)).Count() > 0)
            {
                applicationTypesCount += 1;
            }
            if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.PowerPoint)).Count() > 0)
            {
                applicationTypesCount += 1;
            }

            // With none of the four types present no share is reserved, and every document goes in
            // through the top-up below, provided limit is above 0.
            if (applicationTypesCount < 1)
            {
                limitToUse = 0;
            }
            else
            {
                // Example: limit 20 with three types present gives 6 each, 18 picks; the 2 left
                // over by integer division are covered by the top-up.
                limitToUse = limit / applicationTypesCount;
            }

            foreach (var doc in docs)
            {

                // A document of a counted type is taken only while fewer than limitToUse of that
                // type have been taken.
                if (doc.ApplicationType == ADDOMSOType.Word)
                {
                    if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Word)).Count() > 0 && limitToUse > tmpWord)
                    {
                        newList.Add(doc);
                        tmpWord++;
                    }

                }
                if (doc.ApplicationType == ADDOMSOType.Excel)
                {
                    if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Excel)).Count() > 0 && limitToUse > tmpExcel)
                    {
                        newList.Add(doc);
                        tmpExcel++;
                    }
                }
                if (doc.ApplicationType == ADDOMSOType.Outlook)
                {
                    if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.Outlook)).Count() > 0 && limitToUse > tmpOutlook)
                    {
                        newList.Add(doc);
                        tmpOutlook++;
                    }
                }
                if (doc.ApplicationType == ADDOMSOType.PowerPoint)
                {
                    if (docs.Where(x => x.ApplicationType.Equals(ADDOMSOType.PowerPoint)).Count() > 0 && limitToUse > tmpPowerpoint)
                    {
                        newList.Add(doc);
                        tmpPowerpoint++;
                    }
                }
            }

            // top up with remaning new docs.
            if (limit - newList.Count > 0)
            {
                int i = 0;
                // Appends every document not already picked, in input order, rather than only
                // enough to reach limit; membership is tested with DocInfo's equality.
                foreach (var doc in docs)
                {
                    if (!newList.Contains(doc))
                    {
                        newList.Add(doc);
                        i++;
                    }
                }
            }
            return newList;
        }
    }
}
