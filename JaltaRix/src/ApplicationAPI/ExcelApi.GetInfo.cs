/*
 * Forwards the Excel adapter's Get Info lookups to an InfoLookup built over the adapter's data
 * access, document helper and CheckResult. The free-text identifiers that are substituted into SQL
 * literals are escaped on the way.
 */
using Welralin.Fnd.Logic.Properties;

namespace JaltaRix.ApplicationAPI
{
    // Get Info lookups of connected objects that this adapter calls; the same lookups as the PowerPoint adapter's.
    public partial class ExcelApi
    {
        /// <summary>
        /// A new InfoLookup is built on every access, so no state is kept between lookups.
        /// </summary>
        private InfoLookup Lookup => new InfoLookup(_aData, _aDoc, CheckResult);

        private void GetAnalysisResult(object doc, string id) => Lookup.GetAnalysisResult(doc, EscapeSqlLiteral(id));

        /// <summary>
        /// The lookup hands the application owner to the lambda. The lambda fills the owner
        /// placeholder and the four escaped budget keys.
        /// </summary>
        private void GetBudgetVersion(object doc, string budgetVersion, string budgetYear, string ledgerId, string company) =>
            Lookup.AddQueryResult(doc, false, owner => Resources.SelectBudgetVersion.Replace("{APPOWNER}", owner).Replace("{BUDGET_VERSION}", EscapeSqlLiteral(budgetVersion))
                .Replace("{BUDGET_YEAR}", EscapeSqlLiteral(budgetYear)).Replace("{LEDGER_ID}", EscapeSqlLiteral(ledgerId)).Replace("{COMPANY}", EscapeSqlLiteral(company)));

        /// <summary>
        /// This call is static and takes _aData by ref, so the lookup can replace the adapter's
        /// data access object. doc is cast to object so the dynamic argument does not push the
        /// call's binding to run time.
        /// </summary>
        private void GetDocumentApproval(dynamic doc, string docClass, string docNo, string docRev, string docSheet) =>
            InfoLookup.GetDocumentApproval(ref _aData, _aDoc, (object)doc, docClass, docNo, docRev, docSheet);

        private void GetEngPartRevision(object doc, string partNo, string partRev) => Lookup.GetEngPartRevision(doc, partNo, partRev);

        private void GetIncidentCase(object doc, string id) => Lookup.GetIncidentCase(doc, id);

        private void GetReturnMaterial(object doc, string rmaId) => Lookup.GetReturnMaterial(doc, rmaId);
    }
}
