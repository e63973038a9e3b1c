using System;
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;

namespace JaltaRix.ApplicationAPI
{
    // Get Info lookups of connected objects that this adapter calls; the same lookups as the PowerPoint adapter's.
    public partial class ExcelApi
    {
        private void GetAnalysisResult(object doc, string id)
        {
            _aData.Parameters.Clear();
            var loUser = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string sql = string.Empty;
                // Only IFS9 has its own query; all other versions, IFS10 included, use the base
                // query.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
                {
                    sql = Welralin.Fnd.Logic.Properties.Resources.SelectAnalysisResultIfs9.Replace("{APPOWNER}", loUser).Replace("{ID}", EscapeSqlLiteral(id));
                }
                else
                {
                    sql = Welralin.Fnd.Logic.Properties.Resources.SelectAnalysisResult.Replace("{APPOWNER}", loUser).Replace("{ID}", EscapeSqlLiteral(id));
                }
                
                using (var tbl = _aData.RunSQLQuery(sql))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                    CheckResult(tbl);
                }
            }
            catch (Exception exc)
            {
                WelralinDebug.Instance.WriteLine(exc.Message);
            }
        }

        private void GetBudgetVersion(object doc, string budgetVersion, string budgetYear, string ledgerId, string company)
        {
            _aData.Parameters.Clear();
            var loUser = Globals.AGlobal._gConnection.AppOwner;
            using (var tbl = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectBudgetVersion.Replace("{APPOWNER}", loUser).Replace("{BUDGET_VERSION}", EscapeSqlLiteral(budgetVersion)).Replace("{BUDGET_YEAR}", EscapeSqlLiteral(budgetYear)).Replace("{LEDGER_ID}", EscapeSqlLiteral(ledgerId)).Replace("{COMPANY}", EscapeSqlLiteral(company))))
            {
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }

        private void GetDocumentApproval(dynamic doc, string docClass, string docNo, string docRev, string docSheet)
        {
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            // For example class C1, number 100, revision A and sheet 1 give
            // "DOC_CLASS=C1^DOC_NO=100^DOC_REV=A^DOC_SHEET=1^".
            var keyRef = string.Format("DOC_CLASS={0}^DOC_NO={1}^DOC_REV={2}^DOC_SHEET={3}^", docClass, docNo, docRev, docSheet);

            if (_aData == null)
            {
                _aData = Globals.AGlobal._gDbAccess;
            }

            _aData.Parameters.Clear();
            _aData.Parameters.Add(new DBSQLParameter("KEY_REF", keyRef));
            // There is no catch here, so query errors reach the caller. The table is disposed once
            // its rows are copied into properties.
            using (DataTable dtName = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocumentApproval.Replace("{APPOWNER}", appOwner), true))
            {
                _aDoc.AddApprovalPropertyColl(ref doc, dtName, ref Globals.AGlobal._docProp);
            }
        }

        private void GetEngPartRevision(object doc, string partNo, string partRev)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            _aData.Parameters.Clear();
            _aData.Parameters.Add(new DBSQLParameter("PART_NO", partNo));
            _aData.Parameters.Add(new DBSQLParameter("PART_REV", partRev));
            
            try
            {
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectEngPartRevision.Replace("{APPOWNER}", strIfsApp), true))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    CheckResult(dt);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetIncidentCase(object doc, string id)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectIncidentCase.Replace("{APPOWNER}", strIfsApp).Replace("{INCIDENT_REFERENCE_NO}", id)))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    CheckResult(dt);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        private void GetReturnMaterial(object doc, string rmaId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string query = string.Empty;
                
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7 || 
                    Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterial.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", rmaId);
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS9.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", rmaId);
                else
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS10.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", rmaId);
                
                using (DataTable dt = _aData.RunSQLQuery(query))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    CheckResult(dt);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }
    }
}
