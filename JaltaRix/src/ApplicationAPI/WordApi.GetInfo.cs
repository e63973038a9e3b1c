/*
 * Runs the Word adapter's Get Info lookups of connected ERP objects through InfoLookup. InfoLookup
 * clears and fills the shared data access's parameters, runs one query and copies its rows into
 * the document's custom properties and the global _docProp. It then passes the table to the
 * adapter's CheckResult. Values reach the SQL either as bound parameters or spliced into the
 * resource text after quote escaping. Most lookups log and swallow query errors, but GetDocFolder
 * and GetDocSubject let them reach the caller.
 */
using System;
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Logic.Properties;
using Welralin.Fnd.Office;

namespace JaltaRix.ApplicationAPI
{
    // Get Info lookups of connected objects that this adapter calls; the same lookups as the PowerPoint adapter's.
    public partial class WordApi
    {
        /// <summary>
        /// A new InfoLookup is built on each use, holding only the adapter's data access, document
        /// helper and CheckResult, so no state carries between lookups beyond what _aData keeps.
        /// </summary>
        private InfoLookup Lookup => new InfoLookup(_aData, _aDoc, CheckResult);

        /// <summary>
        /// The owner argument is ignored: the resource text is used as is and the work order number
        /// is bound as the WO_NO parameter.
        /// </summary>
        private void GetActiveRound(object doc, string woNo) => Lookup.AddQueryResult(doc, true, _ => Resources.SelectActiveRoundUpdated, new DBSQLParameter("WO_NO", woNo));

        private void GetAnalysisResult(object doc, string id) => Lookup.GetAnalysisResult(doc, EscapeSqlValue(id));

        /// <summary>
        /// catchErrors is false, so a failing folder query reaches the Get Info caller; the
        /// sequence is escaped before it replaces {FOLDER_SEQUENCE}.
        /// </summary>
        private void GetDocFolder(object doc, string folderSequence) =>
            Lookup.AddQueryResult(doc, false, owner => Resources.SelectDocFolder.Replace("{APPOWNER}", owner).Replace("{FOLDER_SEQUENCE}", EscapeSqlValue(folderSequence)));

        private void GetDocSubject(object doc, string subjectNo, string subjectRev, string subjectVer) =>
            Lookup.AddQueryResult(doc, false, owner => Resources.SelectDocSubject.Replace("{APPOWNER}", owner),
                new DBSQLParameter("SUBJECT_NO", subjectNo), new DBSQLParameter("SUBJECT_REV", subjectRev), new DBSQLParameter("SUBJECT_VER", subjectVer));

        /// <summary>
        /// The ID goes in raw because InfoLookup.GetIncidentCase doubles its single quotes itself.
        /// </summary>
        private void GetIncidentCase(object doc, string id) => Lookup.GetIncidentCase(doc, id);

        private void GetReturnMaterial(object doc, string rmaId) => Lookup.GetReturnMaterial(doc, rmaId);

        private void GetSupportVariance(object doc, string issueId) =>
            Lookup.AddQueryResult(doc, true, owner => Resources.SelectSupportVariance.Replace("{APPOWNER}", owner).Replace("{ISSUE_ID}", EscapeSqlValue(issueId)));

        private void GetWorkOrderQuotation(object doc, string quotationId) =>
            Lookup.AddQueryResult(doc, true, _ => Resources.SelectWorkOrderQuotation, new DBSQLParameter("QUOTATION_ID", quotationId));

        private void GetEngPartRevision(object doc, string partNo, string partRev) => Lookup.GetEngPartRevision(doc, partNo, partRev);

        /// <summary>
        /// _aData goes by ref: when it is null, GetDocumentApproval sets this adapter's field to
        /// the global data access, which later lookups then use.
        /// </summary>
        private void GetDocumentApproval(dynamic doc, string docClass, string docNo, string docRev, string docSheet) =>
            InfoLookup.GetDocumentApproval(ref _aData, _aDoc, (object)doc, docClass, docNo, docRev, docSheet);
    }

    /// <summary>
    /// The Get Info lookups of the Word and Excel adapters: each runs its query on the adapter's data access, writes
    /// the rows into doc's custom properties and hands the table to the adapter's CheckResult.
    /// </summary>
    internal sealed class InfoLookup
    {
        private readonly WelralinDataAccess _aData;
        private readonly WelralinDocument _aDoc;
        private readonly Action<DataTable> _checkResult;

        public InfoLookup(WelralinDataAccess aData, WelralinDocument aDoc, Action<DataTable> checkResult)
        {
            _aData = aData;
            _aDoc = aDoc;
            _checkResult = checkResult;
        }

        /// <summary>
        /// sql gets the application owner; the query binds parameters. Errors are logged and swallowed where
        /// catchErrors, else they reach the caller.
        /// </summary>
        public void AddQueryResult(object doc, bool catchErrors, Func<string, string> sql, params DBSQLParameter[] parameters)
        {
            // The data access is shared, so an earlier query's parameters are cleared first; the
            // owner read and parameter setup sit outside the try, so their failures are never
            // swallowed.
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            _aData.Parameters.AddRange(parameters);

            try
            {
                using (DataTable dt = _aData.RunSQLQuery(sql(appOwner), true))
                {
                    // Rows go into doc's custom properties and into the global _docProp passed by
                    // ref; the table is disposed as soon as CheckResult returns.
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    _checkResult(dt);
                }
            }
            catch (Exception ex) when (catchErrors)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        public void GetAnalysisResult(object doc, string escapedId) => AddQueryResult(doc, true, owner =>
            (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9 ? Resources.SelectAnalysisResultIfs9 : Resources.SelectAnalysisResult)
                .Replace("{APPOWNER}", owner).Replace("{ID}", escapedId));

        public void GetIncidentCase(object doc, string id) =>
            AddQueryResult(doc, true, owner => Resources.SelectIncidentCase.Replace("{APPOWNER}", owner).Replace("{INCIDENT_REFERENCE_NO}", id?.Replace("'", "''")));

        public void GetReturnMaterial(object doc, string rmaId) => AddQueryResult(doc, true, owner =>
        {
            var version = Globals.AGlobal.Connection.IFSVersion;
            // IFS7 and IFS8 share the base query and IFS9 has its own; any other version,
            // including an unlisted one, gets the IFS10 text.
            string query = version == ADDOIFSVersion.VersionIFS7 || version == ADDOIFSVersion.VersionIFS8 ? Resources.SelectReturnMaterial
                : version == ADDOIFSVersion.VersionIFS9 ? Resources.SelectReturnMaterialIFS9 : Resources.SelectReturnMaterialIFS10;
            // Single quotes are doubled before splicing, so A'B becomes A''B; a null ID replaces
            // the placeholder with nothing.
            return query.Replace("{APPOWNER}", owner).Replace("{RMA_NO}", rmaId?.Replace("'", "''"));
        });

        public void GetEngPartRevision(object doc, string partNo, string partRev) =>
            AddQueryResult(doc, true, owner => Resources.SelectEngPartRevision.Replace("{APPOWNER}", owner),
                new DBSQLParameter("PART_NO", partNo), new DBSQLParameter("PART_REV", partRev));

        /// <summary>Writes the approval rows of the document revision into doc; aData is the global one when unset.</summary>
        public static void GetDocumentApproval(ref WelralinDataAccess aData, WelralinDocument aDoc, object doc, string docClass, string docNo, string docRev, string docSheet)
        {
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            // Class A, number 100, revision 2, sheet 1 give
            // DOC_CLASS=A^DOC_NO=100^DOC_REV=2^DOC_SHEET=1^, which is bound as KEY_REF.
            var keyRef = string.Format("DOC_CLASS={0}^DOC_NO={1}^DOC_REV={2}^DOC_SHEET={3}^", docClass, docNo, docRev, docSheet);

            if (aData == null)
            {
                aData = Globals.AGlobal._gDbAccess;
            }

            aData.Parameters.Clear();
            aData.Parameters.Add(new DBSQLParameter("KEY_REF", keyRef));
            using (DataTable dtName = aData.RunSQLQuery(Resources.SelectDocumentApproval.Replace("{APPOWNER}", appOwner), true))
            {
                // Unlike AddQueryResult, nothing is caught here and no CheckResult runs on the
                // table.
                aDoc.AddApprovalPropertyColl(ref doc, dtName, ref Globals.AGlobal._docProp);
            }
        }

        /// <summary>Runs getApproval on doc with the document key held in the current properties.</summary>
        public static void UpdateDocumentApproval(object doc, Action<object, string, string, string, string> getApproval)
        {
            // The key always comes from the global _docProp, whichever doc is passed; the values
            // go to getApproval in class, number, revision, sheet order, as GetDocumentApproval
            // takes them.
            string docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass").ToString();
            string docNo = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo").ToString();
            string docRevision = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision").ToString();
            string docSheet = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet").ToString();

            getApproval(doc, docClass, docNo, docRevision, docSheet);
        }
    }
}
