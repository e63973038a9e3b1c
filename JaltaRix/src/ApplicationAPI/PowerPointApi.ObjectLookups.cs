/*
 * Fetches one business record from the database for a given key and copies its columns into the
 * presentation as custom document properties. Every lookup follows the same path: clear the shared
 * _aData parameter list, read the schema owner from the global connection, build the query, run
 * it, then pass the table to _aDoc.AddCustomPropertyColl with the global _docProp and finally to
 * CheckResult. A query is built either by binding DBSQLParameter values or by putting
 * EscapeSqlLiteral output into placeholders in a resource string. The connection's IFSVersion
 * picks the resource query where the schema differs, and some lookups retry a simpler query when
 * the first throws. ClearDocumentInfo resets this state for the active presentation.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Office;
using Welralin.GUI.WPF;
using Microsoft.Office.Interop.PowerPoint;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace JaltaRix.ApplicationAPI
{
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        #region WELRALIN APPLICATION RELATED FUNCTIONS

        // Get Work Order Quotation
        private void GetWorkOrderQuotation(object doc, string quotationId)
        {
            // All lookups share _aData's parameter list, so clearing it first keeps values bound
            // by an earlier call out of this query.
            _aData.Parameters.Clear();
            _ = Globals.AGlobal._gConnection.AppOwner;
            
            try
            {
                // QUOTATION_ID is bound as a parameter rather than written into the text, and the
                // query runs with the second argument true, as in the other lookups that bind
                // values.
                _aData.Parameters.Add(new DBSQLParameter("QUOTATION_ID", quotationId));
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderQuotation, true))
                {
                    // The table's columns become custom properties on doc and are also recorded in
                    // the global _docProp, which GetDocumentIssue reads and ClearDocumentInfo
                    // resets.
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    CheckResult(dt);
                }
            }
            catch (Exception ex)
            {
                // A failure in the query or in adding properties is only written to the debug log;
                // the caller gets no exception and the document keeps the properties it already
                // had.
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        // Get Incident Case Data
        private void GetIncidentCase(object doc, string id)
        {
            _aData.Parameters.Clear();
            // The owner name replaces {APPOWNER} in the resource text, so the query addresses the
            // schema of the current connection.
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                // Here the key is written into the text through EscapeSqlLiteral instead of being
                // bound; the table is disposed when the using block ends.
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectIncidentCase.Replace("{APPOWNER}", strIfsApp).Replace("{INCIDENT_REFERENCE_NO}", EscapeSqlLiteral(id))))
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

        // Get Part Engineering Revision
        private void GetEngPartRevision(object doc, string partNo, string partRev)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            _aData.Parameters.Clear();
            // PART_NO and PART_REV are added before the try, so they stay in the shared list even
            // if the query throws; the next lookup's Clear removes them.
            _aData.Parameters.Add(new DBSQLParameter("PART_NO", partNo));
            _aData.Parameters.Add(new DBSQLParameter("PART_REV", partRev));
            
            try
            {
                // Only {APPOWNER} is replaced in the text; the part number and revision reach the
                // query through the bound parameters.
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

        // Get Active Round
        private void GetActiveRound(object doc, string woNo)
        {
            _aData.Parameters.Clear();
            _ = Globals.AGlobal._gConnection.AppOwner;
            
            try
            {
                // WO_NO is the only bound value, and no placeholder in the query text is replaced.
                _aData.Parameters.Add(new DBSQLParameter("WO_NO", woNo));
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActiveRoundUpdated, true))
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
        
        // Add Document Subject
        private void GetDocSubject(object doc, string subjectNo, string subjectRev, string subjectVer)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            _aData.Parameters.Clear();
            // Three bound values identify the subject by number, revision and version.
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_NO", subjectNo));
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_REV", subjectRev));
            _aData.Parameters.Add(new DBSQLParameter("SUBJECT_VER", subjectVer));
            // This lookup has no try block, so a database or property failure leaves the method
            // instead of being logged.
            using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocSubject.Replace("{APPOWNER}", strIfsApp), true))
            {
                _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                CheckResult(dt);
            }
        }

        // Add Document Folder
        private void GetDocFolder(object doc, string folderSequence)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            
            // Also without a try block: an exception from the query or the property step leaves
            // this method.
            using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocFolder.Replace("{APPOWNER}", strIfsApp).Replace("{FOLDER_SEQUENCE}", EscapeSqlLiteral(folderSequence))))
            {
                _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                CheckResult(dt);
            }
        }

        /// <summary>
        /// Runs the complex case query first and falls back to the simple one.
        /// </summary>
        private void GetCcCase(object doc, string id)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            DataTable dt = null;
            try
            {
                // Any exception is swallowed, so dt stays null and the fallback below runs.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Complex.Replace("{IFSAPP}", strIfsApp).Replace("{ID}", EscapeSqlLiteral(id)));
            }
            catch { }
            
            if (dt == null)
            {
                // The simple query is not guarded; if it also fails, the exception leaves this
                // method and no properties are added.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Simple.Replace("{IFSAPP}", strIfsApp).Replace("{ID}", EscapeSqlLiteral(id)));
            }
            
            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);
            
            // dt is disposed by hand because it is assigned in two places and so is not declared
            // in a using statement.
            if (dt != null)
            {
                dt.Dispose();
            }
        }

        private void GetPartCatalog(object doc, string id)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            // A single query filling the {IFSAPP} and {ID} placeholders, with no try block.
            using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPartCatalog.Replace("{IFSAPP}", strIfsApp).Replace("{ID}", EscapeSqlLiteral(id))))
            {
                _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                CheckResult(dt);
            }
        }

        private void GetReturnMaterial(object doc, string rmaId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string query = string.Empty;
                
                // Version mapping: IFS7 and IFS8 share the base query, IFS9 has its own, and any
                // other version, for example IFS10, falls through to the IFS10 query.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7 || 
                    Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterial.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS9.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                else
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectReturnMaterialIFS10.Replace("{APPOWNER}", strIfsApp).Replace("{RMA_NO}", EscapeSqlLiteral(rmaId));
                
                // Called without the second argument, since every value is already written into
                // the text.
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

        private void GetMaintTask(object doc,  string id)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            DataTable dt = null;
            try
            {
                // The IFS8 form is tried first; if it throws, dt stays null and the IFS7 form
                // runs, so an IFS7 database reaches its query only after the IFS8 query fails.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaintTaskIfs8.Replace("{IFSAPP}", strIfsApp).Replace("{TASK_NO}", EscapeSqlLiteral(id)));
            }
            catch { }

            if (dt == null)
            {
                // This fallback has no try block, so its failure leaves the method.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaintTaskIfs7.Replace("{IFSAPP}", strIfsApp).Replace("{TASK_NO}", EscapeSqlLiteral(id)));
            }

            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);

            if (dt != null)
            {
                dt.Dispose();
            }
        }

        private void GetTenderSubmission(object doc, string contractNo, string lineNo, string sequenceNo)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            DataTable dt = null;
            try
            {
                // Only IFS10 gets its own query; IFS7, IFS8 and IFS9 all use the Ifs8 form. There
                // is no fallback: if the chosen query throws, dt stays null and is still passed to
                // AddCustomPropertyColl and CheckResult.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS10)
                {
                    // The three keys fill {CONTRACT_NO}, {CUSTOMER_LINE_NO} and {SEQUENCE_NO};
                    // lineNo goes into the customer line placeholder.
                    dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIFS10.Replace("{IFSAPP}", strIfsApp).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)).Replace("{CUSTOMER_LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo)));
                }
                else
                {
                    dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIfs8.Replace("{IFSAPP}", strIfsApp).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)).Replace("{CUSTOMER_LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo)));
                }
            }
            catch { }

            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);

            if (dt != null)
            {
                dt.Dispose();
            }
        }

        private void GetSalesContract(object doc, string contractNo)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            DataTable dt = null;
            try
            {
                // One query for every version; if it throws, dt stays null and is still passed on
                // below.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSalesContractIfs8.Replace("{IFSAPP}", strIfsApp).Replace("{CONTRACT_NO}", EscapeSqlLiteral(contractNo)));
            }
            catch { }
         
            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);

            if (dt != null)
            {
                dt.Dispose();
            }
        }

        private void GetCompanyObject(object doc, string companyId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            string selcomp = string.Empty;
            // Same mapping as for return material: IFS7 and IFS8 use the Ifs8 query, IFS9 its own,
            // and any other version the Ifs10 query.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
                selcomp = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs8.Replace("{IFSAPP}", strIfsApp).Replace("{COMPANY}", EscapeSqlLiteral(companyId));
            else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9)
                selcomp = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs9.Replace("{IFSAPP}", strIfsApp).Replace("{COMPANY}", EscapeSqlLiteral(companyId));
            else
                selcomp = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs10.Replace("{IFSAPP}", strIfsApp).Replace("{COMPANY}", EscapeSqlLiteral(companyId));

            // There is no try block here, so unlike the other version-mapped lookups a failure
            // leaves the method.
            using (DataTable dt =_aData.RunSQLQuery(selcomp))
            { 
                _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                CheckResult(dt);
            }
        }

        private void GetPackageObject(object doc, string packageId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            DataTable dt = null;
            try
            {
                // If this throws, dt stays null and is still passed to the property and result
                // steps.
                dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPackage.Replace("{IFSAPP}", strIfsApp).Replace("{PACKAGE}", EscapeSqlLiteral(packageId)));
            }
            catch { }

            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);

            if (dt != null)
            {
                dt.Dispose();
            }
        }

        private void GetSubProject(object doc, string projectId, string subProjectId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            
            try
            {
                // The project and sub-project keys fill two placeholders in the same query.
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSubProject.Replace("{APPOWNER}", strIfsApp).Replace("{PROJECT_ID}", EscapeSqlLiteral(projectId)).Replace("{SUB_PROJECT_ID}", EscapeSqlLiteral(subProjectId))))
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

        private void GetPmAction(object doc, string pmNumber, string pmRevision)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string query = string.Empty;
                // Same three-way version mapping as GetReturnMaterial, with both the PM number and
                // the revision written into the text.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7 ||
                        Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectPMAction.Replace("{APPOWNER}", strIfsApp).Replace("{PM_NO}", EscapeSqlLiteral(pmNumber)).Replace("{PM_REVISION}", EscapeSqlLiteral(pmRevision));
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs9.Replace("{APPOWNER}", strIfsApp).Replace("{PM_NO}", EscapeSqlLiteral(pmNumber)).Replace("{PM_REVISION}", EscapeSqlLiteral(pmRevision));
                else
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs10.Replace("{APPOWNER}", strIfsApp).Replace("{PM_NO}", EscapeSqlLiteral(pmNumber)).Replace("{PM_REVISION}", EscapeSqlLiteral(pmRevision));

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

        private void GetEquipment(object doc, string contract, string mchCode)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                // Two-way split: IFS9 and IFS10 use the Ifs9New query, while IFS7, IFS8 and any
                // other version use the base query.
                var query = (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9 ||
                             Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS10)
                    ? Welralin.Fnd.Logic.Properties.Resources.SelectEquipmentIfs9New.Replace("{APPOWNER}", strIfsApp).Replace("{MCH_CODE}", EscapeSqlLiteral(mchCode)).Replace("{CONTRACT}", EscapeSqlLiteral(contract))
                    : Welralin.Fnd.Logic.Properties.Resources.SelectEquipment.Replace("{APPOWNER}", strIfsApp).Replace("{MCH_CODE}", EscapeSqlLiteral(mchCode)).Replace("{CONTRACT}", EscapeSqlLiteral(contract));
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

        private void GetCustomerInfo(object doc, string customerId)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string query = string.Empty;
                // Four-way mapping: IFS7 uses the 70 query, IFS8 the base query, IFS9 the Ifs9
                // query, and every other version the Ifs10 query.
                if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.VersionIFS7)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo70.Replace("{APPOWNER}", strIfsApp).Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo.Replace("{APPOWNER}", strIfsApp).Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS9)
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs9.Replace("{APPOWNER}", strIfsApp).Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                else
                    query = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs10.Replace("{APPOWNER}", strIfsApp).Replace("{CUSTOMER_ID}", EscapeSqlLiteral(customerId));
                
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

        // Get Activity Data
        private void GetActivity(object doc, string seq)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            // A separate DataAccess instance runs the probe query, so it does not use _aData's
            // parameter list; the call is outside any try, so its failure leaves the method.
            DataAccess ifsDa = new DataAccess();
            var dt_1 = ifsDa.RunSqlQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivitySum.Replace("{APPOWNER}", strIfsApp));
            // The extra condition is used only when the first cell of the first row reads exactly
            // "TRUE"; "true", an empty table or a null result all give an empty string, which
            // removes the {ADDITIONAL} placeholder from the query.
            string strCond = (dt_1 != null && dt_1.Rows.Count > 0 && dt_1.Rows[0].ItemArray.Length > 0 && dt_1.Rows[0].ItemArray[0].ToString() == "TRUE") ? Welralin.Fnd.Logic.Properties.Resources.SelectActivityAdditional : string.Empty;
            _aData.Parameters.Clear();
            // The activity sequence is bound as "seq" after the parameter list is cleared again.
            _aData.Parameters.Add(new DBSQLParameter("seq", seq));
            DataTable dt = null;
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7)
            {
                try
                {
                    if (dt == null)
                    {
                        dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7.Replace("{APPOWNER}", strIfsApp).Replace("{ADDITIONAL}", strCond), true);
                    }
                }
                catch { }
                
                if (dt == null)
                {
                    // IFS7 only: if the query with the extra condition throws, the base query runs
                    // without {ADDITIONAL}; this fallback is not guarded.
                    dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7Base.Replace("{APPOWNER}", strIfsApp), true);
                }
            }
            else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS8)
            {
                try
                {
                    // IFS8 has no fallback; if the query throws, dt stays null and is still passed
                    // on.
                    dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs8.Replace("{APPOWNER}", strIfsApp).Replace("{ADDITIONAL}", strCond), true);
                }
                catch { }    
            }
            else
            {
                try
                {
                    // Every version other than IFS7 and IFS8 uses the Ifs9 query, again without a
                    // fallback.
                    dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs9.Replace("{APPOWNER}", strIfsApp).Replace("{ADDITIONAL}", strCond), true);
                }
                catch { }
            }

            _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
            CheckResult(dt);

            if (dt != null)
            {
                dt.Dispose();
            }
        }

        // Get Document Issue Data
        private void GetDocumentIssue(object doc)
        {
            _aData.Parameters.Clear();
            string strIfsApp = Globals.AGlobal._gConnection.AppOwner;
            // The document keys are read from _docProp, so DOC_CLASS, DOC_NUMBER, DOC_REVISION and
            // DOC_SHEET must already be filled there; a null value makes ToString throw before any
            // query is built.
            string strDocumentClass = ((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS")).ToString();
            string strDocumentNo = ((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_NUMBER")).ToString();
            string strDocumentRevision = ((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_REVISION")).ToString();
            string strDocumentSheet = ((object)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_SHEET")).ToString();
            string query = string.Empty;

            // Only IFS7 has its own issue query; all other versions share one.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7)
                query = Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssueIfs7.Replace("{IFSAPP}", strIfsApp).Replace("{DOC_CLASS}", EscapeSqlLiteral(strDocumentClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(strDocumentNo)).Replace("{DOC_REVISION}", EscapeSqlLiteral(strDocumentRevision)).Replace("{DOC_SHEET}", EscapeSqlLiteral(strDocumentSheet));
            else
                query = Welralin.Fnd.Logic.Properties.Resources.SelectDocumentIssue.Replace("{IFSAPP}", strIfsApp).Replace("{DOC_CLASS}", EscapeSqlLiteral(strDocumentClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(strDocumentNo)).Replace("{DOC_REVISION}", EscapeSqlLiteral(strDocumentRevision)).Replace("{DOC_SHEET}", EscapeSqlLiteral(strDocumentSheet));
           
            using (DataTable dt = _aData.RunSQLQuery(query))

            {
                _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                // Column names in a DataTable are unique, so this returns the DOC_TITLE_INFO
                // column or null when the result lacks it.
                var titleInfoColumn = dt.Columns.Cast<DataColumn>().SingleOrDefault(c => c.ColumnName == "DOC_TITLE_INFO");
                // Only a log entry is written, because the property was already added above; a
                // 300-character title longer than MaxLength logs "Length: 300 characters".
                if (titleInfoColumn != null && dt.Rows.Count > 0 && dt.Rows[0][titleInfoColumn].ToString().Length > WelralinDocProperty.MaxLength)
                    WelralinDebug.Instance.WriteLine("Property DOC_TITLE_INFO was truncated. Length: " + dt.Rows[0][titleInfoColumn].ToString().Length + " characters");
                CheckResult(dt);
            }

            _aData.Parameters.Clear();
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.VersionIFS7)
            {
                // The parameter list was just cleared, so this IFS7 letter query relies only on
                // the {APPOWNER} replacement.
                using (DataTable dt = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataIFS7.Replace("{APPOWNER}", strIfsApp), true))
                {
                    // Properties are added only when a row exists; reading DOC_LETTER_DATE throws
                    // if that column is missing, so such a result adds nothing and the exception
                    // leaves the method.
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        var tmpTime = dt.Rows[0]["DOC_LETTER_DATE"].ToString();
                        _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                    }
                }
            }
            // The common letter query runs for every version, after the IFS7-only query when that
            // one applies.
            query = Welralin.Fnd.Logic.Properties.Resources.SelectLetterDataCommon.Replace("{IFSAPP}", strIfsApp).Replace("{DOC_CLASS}", EscapeSqlLiteral(strDocumentClass)).Replace("{DOC_NUMBER}", EscapeSqlLiteral(strDocumentNo)).Replace("{DOC_REVISION}", EscapeSqlLiteral(strDocumentRevision)).Replace("{DOC_SHEET}", EscapeSqlLiteral(strDocumentSheet));
            using (DataTable dt = _aData.RunSQLQuery(query))
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    var tmpTime = dt.Rows[0]["DOC_LETTER_DATE"].ToString();
                    _aDoc.AddCustomPropertyColl(ref doc, dt, ref Globals.AGlobal._docProp);
                }
            }

            // The document class, language and format size held in _docProp are written back onto
            // the document itself.
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocClass", (object)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"));
            // The casts require these values to be strings or null; a null is written below as an
            // empty string.
            string language = (string)(object)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocLanguage");
            string formatSize = (string)(object)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocFormatSize");
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocLanguage", language ?? string.Empty);
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocFormatSize", formatSize ?? string.Empty);
        }

        /// <summary>
        /// Resets both the in-memory connection state and the custom properties of the active
        /// presentation.
        /// </summary>
        public void ClearDocumentInfo()
        {
            _infoCurrent.ConnectedObjectsList.Clear();
            // _docProp is emptied before ClearCustomProperties receives it, so the presentation is
            // cleared against an empty collection.
            Globals.AGlobal._docProp.Clear();
            object doc = _appPowerPoint.ActivePresentation;
            ClearCustomProperties(ref doc, ref Globals.AGlobal._docProp);
            // Marks the document as not updated once its properties have been removed.
            SetDocumentUpdated("0");
            // Hyperlinks, media images and the media and custom property lists are cleared only
            // for versions other than IFS7.
            if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.VersionIFS7)
            {
                ClearHyperlinks();
                ClearMediaTabImages();
                _infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
                _infoCurrent.CustomPropertiesList.Clear();
            }
        }

        #endregion
    }
}
