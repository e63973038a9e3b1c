/*
 * Looks up one record per call in the database behind Globals.AGlobal's connection, using a
 * resource SQL template into which the key is either spliced by string replacement or bound as a
 * named parameter. The resulting DataTable goes to _aDoc.AddCustomPropertyColl together with the
 * document object and the shared Globals.AGlobal._docProp, then to CheckResult. Each method first
 * clears the shared _aData.Parameters so bindings from an earlier lookup are not sent with its
 * query. Where templates differ by schema, the connection's IFSVersion picks one, and a final else
 * branch takes every value not tested before it. Failures surface in three ways: some methods log
 * the message through WelralinDebug and return, some swallow it and still hand on a possibly null
 * table, and some let it reach the caller.
 */
using System;
using System.Data;
using System.Windows;
using Welralin.Fnd.Base;
namespace JaltaRix.ApplicationAPI
{
    public partial class ExcelApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// Builds the customer-order query for the connection's IFSVersion and writes the result
        /// onto wb. Any exception from building the text, querying or writing is logged by message
        /// and not rethrown, so the caller cannot tell a failed lookup from a successful one.
        /// </summary>
        private void GetCustomerOrderInfo(object wb, string orderNo)
        {
            // The key goes through EscapeSqlLiteral first because it is spliced into the SQL text
            // below rather than bound as a parameter.
            orderNo = EscapeSqlLiteral(orderNo);
            // _aData is an instance field reused by every lookup and this query binds nothing, so
            // clearing keeps values added by an earlier call, such as GetActivity's seq, from
            // travelling with it.
            this._aData.Parameters.Clear();
            // The connection's AppOwner fills the {APPOWNER} placeholder of every template in this
            // method.
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string empty = string.Empty;
                // IFS7, IFS8 and IFS9 each have their own template, and the else branch takes
                // IFS10 and any other value. Example: on IFS9, SelectCustomerOrderInfoIFS9 is used
                // with every {APPOWNER} replaced by appOwner and every {ORDER_NO} by the escaped
                // order number, since string.Replace replaces all occurrences.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7)
                    empty = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS7.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    empty = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    empty = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS9.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else
                    empty = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerOrderInfoIFS10.Replace("{APPOWNER}", appOwner).Replace(
                        "{ORDER_NO}", orderNo);
                // The using block disposes the table after AddCustomPropertyColl and CheckResult
                // have run, including when either of them throws.
                using (DataTable table = this._aData.RunSQLQuery(empty))
                {
                    // Both the document object and the global _docProp are passed by ref, so the
                    // callee may replace either; a replaced wb changes only this method's local
                    // copy.
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                // Only the message is written, not the stack trace, and the method then returns
                // normally.
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Tries the fuller case query first and falls back to the simpler one whenever the first
        /// throws or returns null. These templates use {IFSAPP} rather than {APPOWNER} for the same
        /// owner value.
        /// </summary>
        private void GetCcCase(object wb, string id)
        {
            id = EscapeSqlLiteral(id);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable table = null;
            // The empty catch discards the error without logging it, so table stays null and
            // triggers the fallback below.
            try { table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Complex.Replace("{IFSAPP}", appOwner).Replace("{ID}", id)); }
            catch { }
            // The fallback runs outside any try, so if it also fails the exception propagates to
            // the caller and nothing is written to the document.
            if (table == null)
                table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectCcCase_Simple.Replace("{IFSAPP}", appOwner).Replace("{ID}", id));
            // table reaches this call as null only if the simple query also returned null without
            // throwing.
            this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
            CheckResult(table);
            // Disposal is manual because the table can be assigned in two places; the null check
            // avoids calling Dispose on a missing result.
            if (table == null)
                return;
            table.Dispose();
        }

        /// <summary>
        /// One template with no version switch and no try, so a query or write failure propagates
        /// to the caller; the using block still disposes the table on the way out.
        /// </summary>
        private void GetPartCatalog(object doc, string id)
        {
            id = EscapeSqlLiteral(id);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPartCatalog.Replace("{IFSAPP}", appOwner).Replace("{ID}", id)))
            {
                this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                CheckResult(table);
            }
        }

        /// <summary>
        /// Shop orders are keyed by three parts, each escaped separately and substituted into its
        /// own placeholder; exceptions are logged and swallowed.
        /// </summary>
        private void GetShopOrderInfo(object wb, string orderNo, string releaseNo, string sequenceNo)
        {
            orderNo = EscapeSqlLiteral(orderNo);
            releaseNo = EscapeSqlLiteral(releaseNo);
            sequenceNo = EscapeSqlLiteral(sequenceNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                // IFS7 and IFS8 share SelectShopOrderInfo, and every other version gets
                // SelectShopOrderInfoIfs9. Example: order A1, release 2, sequence 3 on IFS10 fill
                // SelectShopOrderInfoIfs9 with those three values.
                string sqlQuery = Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8 ? Welralin.Fnd.Logic.Properties.Resources.SelectShopOrderInfo.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo).Replace("{RELEASE_NO}", releaseNo).Replace("{SEQUENCE_NO}", sequenceNo) : Welralin.Fnd.Logic.Properties.Resources.SelectShopOrderInfoIfs9.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo).Replace("{RELEASE_NO}", releaseNo).Replace("{SEQUENCE_NO}", sequenceNo);
                using (DataTable dataTable = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, dataTable, ref Globals.AGlobal._docProp);
                    CheckResult(dataTable);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The Ifs8 template is used whatever version the connection reports, with the escaped id
        /// filling {TASK_NO}.
        /// </summary>
        private void GetMaintTask(object doc, string id)
        {
            id = EscapeSqlLiteral(id);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable table = null;
            // A failed query is swallowed without logging, leaving table null.
            try { table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaintTaskIfs8.Replace("{IFSAPP}", appOwner).Replace("{TASK_NO}", id)); }
            catch { }
            // The call happens even with a null table, so what the document shows for a missing
            // result rests on how AddCustomPropertyColl and CheckResult treat null.
            this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
            CheckResult(table);
            // Dispose only when a table actually came back.
            if (table == null)
                return;
            table.Dispose();
        }

        /// <summary>
        /// Tender submissions are keyed by contract, line and sequence numbers; lineNo fills the
        /// {CUSTOMER_LINE_NO} placeholder.
        /// </summary>
        private void GetTenderSubmission(object wb, string contractNo, string lineNo, string sequenceNo)
        {
            contractNo = EscapeSqlLiteral(contractNo);
            lineNo = EscapeSqlLiteral(lineNo);
            sequenceNo = EscapeSqlLiteral(sequenceNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable table = null;
            try
            {
                // Only IFS10 has its own template; IFS7, IFS8 and IFS9 all use
                // SelectTenderSubmissionIfs8.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS10)
                    table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIFS10.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", contractNo).Replace("{CUSTOMER_LINE_NO}", lineNo).Replace(
                        "{SEQUENCE_NO}", sequenceNo));
                else
                    table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectTenderSubmissionIfs8.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", contractNo).Replace("{CUSTOMER_LINE_NO}", lineNo).Replace(
                        "{SEQUENCE_NO}", sequenceNo));
            }
            catch { }
            // A failure in either query leaves table null, and it is still passed on.
            this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
            CheckResult(table);
            if (table == null)
                return;
            table.Dispose();
        }

        /// <summary>
        /// Same swallow-and-continue pattern as GetMaintTask: one Ifs8 template for every version,
        /// a null table on failure, disposal only when non-null.
        /// </summary>
        private void GetSalesContract(object doc, string contractNo)
        {
            contractNo = EscapeSqlLiteral(contractNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable table = null;
            // The escaped contract number fills {CONTRACT_NO}; any exception is discarded here.
            try { table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSalesContractIfs8.Replace("{IFSAPP}", appOwner).Replace("{CONTRACT_NO}", contractNo)); }
            catch { }
            this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
            CheckResult(table);
            if (table == null)
                return;
            table.Dispose();
        }

        /// <summary>
        /// Company lookup with no try, so failures propagate to the caller while the using block
        /// still disposes the table.
        /// </summary>
        private void GetCompanyObject(object doc, string companyId)
        {
            companyId = EscapeSqlLiteral(companyId);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            string sqlQuery = string.Empty;
            // IFS7 and IFS8 share the Ifs8 template, IFS9 has its own, and the else branch covers
            // IFS10 and any other value.
            if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs8.Replace("{IFSAPP}", appOwner).Replace("{COMPANY}", companyId);
            else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs9.Replace("{IFSAPP}", appOwner).Replace("{COMPANY}", companyId);
            else
                sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCompanyIfs10.Replace("{IFSAPP}", appOwner).Replace("{COMPANY}", companyId);
            using (DataTable dataTable = this._aData.RunSQLQuery(sqlQuery))
            {
                this._aDoc.AddCustomPropertyColl(ref doc, dataTable, ref Globals.AGlobal._docProp);
                CheckResult(dataTable);
            }
        }

        /// <summary>
        /// Package lookup with a single template for every version; a failure is swallowed and a
        /// null table is passed on.
        /// </summary>
        private void GetPackageObject(object doc, string packageId)
        {
            packageId = EscapeSqlLiteral(packageId);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            DataTable table = null;
            try { table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectPackage.Replace("{IFSAPP}", appOwner).Replace("{PACKAGE}", packageId)); }
            catch { }
            this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
            CheckResult(table);
            if (table == null)
                return;
            table.Dispose();
        }

        /// <summary>
        /// A sub-project is identified by project and sub-project ids together; both are escaped
        /// and substituted, and exceptions are logged and swallowed.
        /// </summary>
        private void GetSubProject(object wb, string projectId, string subProjectId)
        {
            projectId = EscapeSqlLiteral(projectId);
            subProjectId = EscapeSqlLiteral(subProjectId);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSubProject.Replace("{APPOWNER}", appOwner).Replace("{PROJECT_ID}", projectId).Replace("{SUB_PROJECT_ID}", subProjectId)))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Preventive-action lookup keyed by number and revision, with the template chosen by
        /// version and exceptions logged and swallowed.
        /// </summary>
        private void GetPmAction(object wb, string pmNumber, string pmRevision)
        {
            pmNumber = EscapeSqlLiteral(pmNumber);
            pmRevision = EscapeSqlLiteral(pmRevision);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string sqlQuery = string.Empty;
                // IFS7 and IFS8 share SelectPMAction, IFS9 uses SelectPMActionIfs9, and everything
                // else SelectPMActionIfs10.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPMAction.Replace("{APPOWNER}", appOwner).Replace("{PM_NO}", pmNumber).Replace("{PM_REVISION}", pmRevision);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs9.Replace("{APPOWNER}", appOwner).Replace("{PM_NO}", pmNumber).Replace("{PM_REVISION}", pmRevision);
                else
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs10.Replace("{APPOWNER}", appOwner).Replace("{PM_NO}", pmNumber).Replace("{PM_REVISION}", pmRevision);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Equipment is keyed by contract and mchCode together, both escaped; exceptions are logged
        /// and swallowed.
        /// </summary>
        private void GetEquipment(object wb, string contract, string mchCode)
        {
            contract = EscapeSqlLiteral(contract);
            mchCode = EscapeSqlLiteral(mchCode);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                // IFS7 and IFS8 use SelectEquipment, and all other versions use
                // SelectEquipmentIfs9New.
                string sqlQuery = Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8 ? Welralin.Fnd.Logic.Properties.Resources.SelectEquipment.Replace("{APPOWNER}", appOwner).Replace("{MCH_CODE}", mchCode).Replace("{CONTRACT}", contract) : Welralin.Fnd.Logic.Properties.Resources.SelectEquipmentIfs9New.Replace("{APPOWNER}", appOwner).Replace("{MCH_CODE}", mchCode).Replace("{CONTRACT}", contract);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Customer lookup with four template branches; exceptions are logged and swallowed.
        /// </summary>
        private void GetCustomerInfo(object wb, string customerId)
        {
            customerId = EscapeSqlLiteral(customerId);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string sqlQuery = string.Empty;
                // IFS7 uses SelectCustomerInfo70, IFS8 the unsuffixed SelectCustomerInfo, IFS9
                // SelectCustomerInfoIfs9, and any other value SelectCustomerInfoIfs10.
                if (Globals.AGlobal._gConnection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo70.Replace("{APPOWNER}", appOwner).Replace("{CUSTOMER_ID}", customerId);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo.Replace("{APPOWNER}", appOwner).Replace("{CUSTOMER_ID}", customerId);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs9.Replace("{APPOWNER}", appOwner).Replace("{CUSTOMER_ID}", customerId);
                else sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs10.Replace("{APPOWNER}", appOwner).Replace("{CUSTOMER_ID}", customerId);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs in two stages: a probe query decides whether extra SQL is spliced into the main
        /// query, then the main query runs with seq bound as a parameter rather than escaped into
        /// the text.
        /// </summary>
        private void GetActivity(object wb, string seq)
        {
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            // The probe uses a separate DataAccess instance instead of _aData and runs outside any
            // try, so a probe failure reaches the caller before the main query is attempted.
            DataAccess dataAccess = new DataAccess();
            DataTable dataTable1 = dataAccess.RunSqlQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivitySum.Replace("{APPOWNER}", appOwner));
            // The extra text is used only when the probe returned at least one row with at least
            // one column and the first value's ToString is exactly "TRUE"; "true" or an empty
            // result give the empty string. Example: first cell TRUE means {ADDITIONAL} becomes
            // SelectActivityAdditional, while no rows means {ADDITIONAL} is replaced by nothing.
            string additional = dataTable1 != null && dataTable1.Rows.Count > 0 && (dataTable1.Rows[0].ItemArray.Length > 0 && dataTable1.Rows[0].ItemArray[0].ToString() == "TRUE") ? Welralin.Fnd.Logic.Properties.Resources.SelectActivityAdditional : string.Empty;
            // Cleared again right before binding, so the main query carries exactly the one seq
            // parameter.
            this._aData.Parameters.Clear();
            // seq is bound by name rather than spliced, which is why it skips EscapeSqlLiteral;
            // every call in this file that uses bound parameters also passes true to RunSQLQuery.
            this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("seq", seq));
            DataTable dataTable2 = null;
            // IFS7 is the only branch with a fallback query.
            if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7)
            {
                try
                {
                    if (dataTable2 == null)
                        dataTable2 = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7.Replace("{APPOWNER}", appOwner).Replace("{ADDITIONAL}", additional), true);
                }
                catch { }
                // If the extended IFS7 query threw or returned null, the base template runs with
                // only {APPOWNER} replaced and outside a try, so its failure reaches the caller;
                // the seq binding is still in place for it.
                if (dataTable2 == null)
                    dataTable2 = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7Base.Replace("{APPOWNER}", appOwner), true);
            }
            else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
            {
                // IFS8 has no fallback, so a failure leaves dataTable2 null.
                try { dataTable2 = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs8.Replace("{APPOWNER}", appOwner).Replace("{ADDITIONAL}", additional), true); }
                catch { }
            }
            else
            {
                // The else branch sends IFS9, IFS10 and any other version to the Ifs9 template,
                // again without a fallback.
                try { dataTable2 = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs9.Replace("{APPOWNER}", appOwner).Replace("{ADDITIONAL}", additional), true); }
                catch { }
            }
            // On the IFS8 and later paths dataTable2 may be null here and is still passed on.
            this._aDoc.AddCustomPropertyColl(ref wb, dataTable2, ref Globals.AGlobal._docProp);
            CheckResult(dataTable2);
            if (dataTable2 == null)
                return;
            dataTable2.Dispose();
        }

        /// <summary>
        /// Work-order lookup by escaped number with a version-chosen template; exceptions are
        /// logged and swallowed.
        /// </summary>
        private void GetWorkOrderInfo(object doc, string woNo)
        {
            woNo = EscapeSqlLiteral(woNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string sqlQuery = string.Empty;
                // IFS7 and IFS8 share SelectWorkOrder, IFS9 uses SelectWorkOrderIFS9, and any
                // other value SelectWorkOrderIFS10.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrder.Replace("{APPOWNER}", appOwner).Replace("{WO_NO}", woNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS9.Replace("{APPOWNER}", appOwner).Replace("{WO_NO}", woNo);
                else sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS10.Replace("{APPOWNER}", appOwner).Replace("{WO_NO}", woNo);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Delegates completely, so id is treated as a work-order number and is escaped and
        /// error-handled inside GetWorkOrderInfo.
        /// </summary>
        private void GetActiveSeparateInfo(object doc, string id)
        {
            this.GetWorkOrderInfo(doc, id);
        }

        /// <summary>
        /// Sales quotation lookup by escaped number; exceptions are logged and swallowed.
        /// </summary>
        private void GetSalesQuotationInfo(object doc, string quotationNo)
        {
            quotationNo = EscapeSqlLiteral(quotationNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string sqlQuery = string.Empty;
                // IFS7 and IFS8 share SelectSalesQuotation, IFS9 uses its Ifs9 template, and the
                // else branch covers IFS10 and anything else.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7 || Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotation.Replace("{APPOWNER}", appOwner).Replace("{QUOTATION_NO}", quotationNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotationIfs9.Replace("{APPOWNER}", appOwner).Replace("{QUOTATION_NO}", quotationNo);
                else sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotationIfs10.Replace("{APPOWNER}", appOwner).Replace("{QUOTATION_NO}", quotationNo);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Purchase-order lookup with four template branches; exceptions are logged and swallowed.
        /// </summary>
        private void GetPurchaseOrderInfo(object wb, string orderNo)
        {
            orderNo = EscapeSqlLiteral(orderNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                string sqlQuery = string.Empty;
                // IFS7, IFS8 and IFS9 each map to their own suffixed template, and any other value
                // to the IFS10 one.
                if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS7)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS7.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS8)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS8.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else if (Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS9)
                    sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS9.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                else sqlQuery = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS10.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo);
                using (DataTable table = this._aData.RunSQLQuery(sqlQuery))
                {
                    this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Material requisition lookup with one template and no try, so failures reach the caller.
        /// </summary>
        private void GetMaterialRequisitionInfo(object wb, string orderNo)
        {
            orderNo = EscapeSqlLiteral(orderNo);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaterialRequisition.Replace("{APPOWNER}", appOwner).Replace("{ORDER_NO}", orderNo)))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                CheckResult(table);
            }
        }

        /// <summary>
        /// The work-order number is bound as the WO_NO parameter instead of being escaped, and the
        /// template is run as stored; exceptions are logged and swallowed.
        /// </summary>
        private void GetActiveRound(object doc, string woNo)
        {
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("WO_NO", woNo));
                using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActiveRoundUpdated, true))
                {
                    this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Mass communication lookup with one template and no try, so failures reach the caller.
        /// </summary>
        private void GetMassCommunicationHead(object wb, string masscomID)
        {
            masscomID = EscapeSqlLiteral(masscomID);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMassCommunicationHead.Replace("{APPOWNER}", appOwner).Replace("{MASSCOM_ID}", masscomID)))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                CheckResult(table);
            }
        }

        /// <summary>
        /// Subject number, revision and version are bound as three named parameters, and only
        /// {APPOWNER} is substituted into the text; there is no try, so failures reach the caller.
        /// </summary>
        private void GetDocSubject(object wb, string subjectNo, string subjectRev, string subjectVer)
        {
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            this._aData.Parameters.Clear();
            this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("SUBJECT_NO", subjectNo));
            this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("SUBJECT_REV", subjectRev));
            this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("SUBJECT_VER", subjectVer));
            using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocSubject.Replace("{APPOWNER}", appOwner), true))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                CheckResult(table);
            }
        }

        /// <summary>
        /// Folder lookup by sequence with one template and no try, so failures reach the caller.
        /// </summary>
        private void GetDocFolder(object wb, string folderSequence)
        {
            folderSequence = EscapeSqlLiteral(folderSequence);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectDocFolder.Replace("{APPOWNER}", appOwner).Replace("{FOLDER_SEQUENCE}", EscapeSqlLiteral(folderSequence))))
            {
                this._aDoc.AddCustomPropertyColl(ref wb, table, ref Globals.AGlobal._docProp);
                CheckResult(table);
            }
        }

        /// <summary>
        /// Lookup by escaped issue id with a single template; exceptions are logged and swallowed.
        /// </summary>
        private void GetSupportVariance(object doc, string issueId)
        {
            issueId = EscapeSqlLiteral(issueId);
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSupportVariance.Replace("{APPOWNER}", appOwner).Replace("{ISSUE_ID}", issueId)))
                {
                    this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The quotation id is bound as the QUOTATION_ID parameter and the template is run as
        /// stored; exceptions are logged and swallowed.
        /// </summary>
        private void GetWorkOrderQuotation(object doc, string quotationId)
        {
            this._aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            try
            {
                this._aData.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("QUOTATION_ID", quotationId));
                using (DataTable table = this._aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderQuotation, true))
                {
                    this._aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    CheckResult(table);
                }
            }
            catch (Exception ex)
            {
                Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }
    }
}
