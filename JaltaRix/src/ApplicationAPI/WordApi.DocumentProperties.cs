/*
 * Loads ERP data into the active Word document: custom properties, built-in properties and content
 * controls. It also clears custom properties. The private query methods clear the shared query
 * parameters first. Each then picks an SQL template from Resources, by the connection's IFS
 * version where several exist, and fills its placeholders with the app owner and quote-doubled key
 * values. The query result is handed to _aDoc.AddCustomPropertyColl, which writes into the
 * document and the global property collection, and then to CheckResult, which records the row
 * count or error text. GetDocumentIssue and SetBuiltInProperties read from that global collection,
 * so the values they need must be loaded into it before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Office;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

using Welralin.Fnd.Logic.Properties;


namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// The WordApi class
    /// </summary>
    public partial class WordApi : WelralinBaseApi, IApplicationApi
    {
        /// <summary>
        /// Delete document properties
        /// </summary>
        public void DeleteCustomPropertiesAll(ref object doc)
        {
            // The exclude list is one string, searched below for each property name as a
            // case-insensitive substring rather than as a list of separate names.
            string excludeThis = Globals.PropertiesExcludeList;

            try
            {
                // Copies the COM collection into a list first, so that deleting properties does
                // not change the collection while it is being enumerated.
                var customProps = new List<DocumentProperty>();
                foreach (DocumentProperty item in ((Document)doc).CustomDocumentProperties)
                {
                    customProps.Add(item);
                }

                foreach (DocumentProperty pItem in customProps)
                {
                    // The property is kept when its name appears anywhere in the exclude string.
                    // For example, with the list "DOC_NO;TITLE", a property named "TITLE" is kept,
                    // and so is a property named "DOC", because "DOC" is a substring of the list.
                    var prop = excludeThis.IndexOf(pItem.Name, StringComparison.InvariantCultureIgnoreCase);

                    if (prop < 0)
                    {
                        // The expression removes the leading "{0}" and yields "_XML_GUID". Any
                        // property whose name contains that text survives, even when it is not on
                        // the exclude list.
                        if (pItem.Name.Contains("{0}_XML_GUID".Remove(0, "{0}".Length)) == false)
                        {
                            pItem.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop at that point, so properties after the failing one are
                // left in place. The error is only logged.
                WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
            }

        }


        /// <summary>
        /// Returns true when the current connection info holds an object whose Lu_Name equals name
        /// exactly (a case-sensitive ordinal match). Returns false when there is no current info.
        /// </summary>
        public bool IsConnected(string name)
        {
            // ReSharper disable once UseNullPropagation
            if (_infoCurrent == null)
            {
                return false;
            }

            return _infoCurrent.ConnectedObjectsList.Any(item => item.Lu_Name == name);
        }

        /// <summary>
        /// Removes document protection without a password; nothing happens when there is no current
        /// document.
        /// </summary>
        public void UnprotectDocument()
        {
            // ReSharper disable once StyleCop.SA1305
            if (CurrentDocument() == null)
            {
                return;
            }

            Document doc = (Document) CurrentDocument();
            // Type.Missing passed by ref leaves Word's optional Password argument unset.
            object missing = Type.Missing;
            doc.Unprotect(ref missing);
        }

        /// <summary>
        /// Wraps Word's ScreenUpdating flag so that COM failures never reach the caller.
        /// </summary>
        public bool ScreenUpdating
        {
            get
            {
                try
                {
                    return _appWord.ScreenUpdating;
                }
                catch (Exception)
                {
                    // Any failure reading the flag, for example when Word is unavailable, is
                    // reported as false.
                    return false;
                }
            }
            set
            {
                try
                {
                    // Failures while setting the flag are swallowed, so the caller cannot tell
                    // whether the change took effect.
                    _appWord.ScreenUpdating = value;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: O'Brien
        /// becomes O''Brien. A null input returns null, and the later Replace call then removes the
        /// placeholder.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Reads the outcome of the last query from the shared data-access result, not from the
        /// table itself. It must therefore be called straight after the query whose result it
        /// should report.
        /// </summary>
        private void CheckResult(DataTable tbl)
        {
            if (_aData.DataAccess._result.Success)
            {
                // The row count is only updated on success, so after a failure _rowCount still
                // holds the previous query's count.
                _rowCount = tbl.Rows.Count;
                _displayErrorMessage = string.Empty;
            }
            else
            {
                // Prefers LastMessage2 and falls back to LastErrorMessage only when LastMessage2
                // is exactly empty.
                _displayErrorMessage = _aData.DataAccess._result.LastMessage2 == string.Empty
                    ? _aData.DataAccess._result.LastErrorMessage
                    : _aData.DataAccess._result.LastMessage2;

                WelralinDebug.Instance.WriteLine(_displayErrorMessage, WELRALINTraceStatus.Information);
            }
        }

        /// <summary>
        /// Replaces a string custom property in the active document and also adds it to the global
        /// property collection.
        /// </summary>
        private void InsertDocProperty(string value, string propName)
        {
            // Setup a new docproperty
            var docProp = new WelralinDocProperty
            {
                Name = propName,
                Type = WELRALINDocPropType.String,
                Updated = true,
                Value = value
            };

            // Always delete any existing property
            try
            {
                // Deletes first so that the add below does not collide with an existing property
                // of the same name.
                object appDoc = _appWord.ActiveDocument;
                _aDoc.DeleteCustomProperty(ref appDoc,docProp.Name);
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine("No action needed, we just trapped a failing attempt to delete a non-existing property: " + ex.Message, WELRALINTraceStatus.Information);
            }
            finally
            {
                // Runs in finally, so the add happens whether the delete succeeded or threw
                // because the property did not exist.
                object appDoc = _appWord.ActiveDocument;
                _aDoc.AddCustomProperty(ref appDoc, docProp.Name, docProp.Value);
                // Adds to the in-memory collection without removing an older entry of the same
                // name.
                Globals.AGlobal._docProp.PropertyCollection.Add(docProp);
            }
        }

        /// <summary>
        /// Copies the configured company and four collected values into Word's built-in Company,
        /// Title, Author, Category and Comments properties. A null or empty value is skipped, which
        /// leaves the existing built-in value unchanged.
        /// </summary>
        private void SetBuiltInProperties(object doc)
        {
            string value = Globals.AGlobal.Configuration.Company;
            if (!string.IsNullOrEmpty(value))
            {
                _aDoc.SetBuiltInProperty(ref doc, "Company", value);
            }

            // Title comes from the value stored under DocTitleName, which GetDocumentIssue also
            // uses for content controls.
            value = (string)Globals.AGlobal._docProp.PropertyCollection.Value(DocTitleName);
            if (!string.IsNullOrEmpty(value))
            {
                _aDoc.SetBuiltInProperty(ref doc, "Title", value);
            }

            value = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CREATED_BY");
            if (!string.IsNullOrEmpty(value))
            {
                _aDoc.SetBuiltInProperty(ref doc, "Author", value);

            }

            value = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS_DESCRIPTION");
            if (!string.IsNullOrEmpty(value))
            {
                _aDoc.SetBuiltInProperty(ref doc, "Category", value);
            }

            // Comments comes from the title info value, the same key GetDocumentIssue passes to
            // SetDocTitleInfo.
            value = (string)(object)Globals.AGlobal._docProp.PropertyCollection.Value(DocTitleInfoName);
            if (!string.IsNullOrEmpty(value))
            {
                _aDoc.SetBuiltInProperty(ref doc, "Comments", value);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no current connection info; otherwise the lookup
        /// is left to that info object.
        /// </summary>
        public string GetConnectedObjectValue(string luName)
        {
            // ReSharper disable once UseNullPropagation
            if (_infoCurrent == null)
            {
                return string.Empty;
            }

            return _infoCurrent.GetConnectedObjectValue(luName);
        }

        /// <summary>
        /// Loads company person data for an employee. Ifs7 and Ifs8 use one template, and every
        /// other version uses the Ifs9 template.
        /// </summary>
        private void GetEmployeePerson(object doc, string companyId, string empNo)
        {
            try
            {
                // Clears parameters left on the shared data object by an earlier query. The values
                // here are inlined into the SQL text instead.
                _aData.Parameters.Clear();
                string appOwner = Globals.AGlobal._gConnection.AppOwner;

                string sql;
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    // Only the key values are quote-doubled; the app owner is inserted as it
                    // stands.
                    sql = Resources.SelectCompanyPerson.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{COMP_ID}", EscapeSqlValue(companyId)).
                        Replace("{EMP_NO}", EscapeSqlValue(empNo));
                }
                else
                {
                    sql = Resources.SelectCompanyPersonIfs9.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{COMP_ID}", EscapeSqlValue(companyId)).
                        Replace("{EMP_NO}", EscapeSqlValue(empNo));
                }

                using (DataTable tbl = _aData.RunSQLQuery(sql))
                {
                    // The result columns are written as document properties before CheckResult
                    // records the outcome.
                    _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and nothing is rethrown, so a failed lookup leaves
                // the document without these properties.
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Loads the document issue for the class, number, revision and sheet already held in the
        /// global property collection. It pushes title, title info and letter date into matching
        /// content controls, then sets the class, language and format-size custom properties.
        /// Unlike most query methods here it has no try block, so exceptions reach the caller.
        /// </summary>
        private void GetDocumentIssue(object doc)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            // These four keys must already be in the collection; their values are converted to
            // text and quote-doubled before substitution.
            string docClass = EscapeSqlValue((Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS")).ToString());
            string docNumber = EscapeSqlValue((Globals.AGlobal._docProp.PropertyCollection.Value("DOC_NUMBER")).ToString());
            string docRev = EscapeSqlValue((Globals.AGlobal._docProp.PropertyCollection.Value("DOC_REVISION")).ToString());
            string docSheet = EscapeSqlValue((Globals.AGlobal._docProp.PropertyCollection.Value("DOC_SHEET")).ToString());

            string sql = string.Empty;
            // Ifs7 has its own issue template; every other version uses the common one.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
            {
                sql = Resources.SelectDocumentIssueIfs7.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{DOC_CLASS}", docClass).
                    Replace("{DOC_NUMBER}", docNumber).
                    Replace("{DOC_REVISION}", docRev).
                    Replace("{DOC_SHEET}", docSheet);
            }
            else
            {
                sql = Resources.SelectDocumentIssue.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{DOC_CLASS}", docClass).
                    Replace("{DOC_NUMBER}", docNumber).
                    Replace("{DOC_REVISION}", docRev).
                    Replace("{DOC_SHEET}", docSheet);
            }

            using (DataTable tbl = _aData.RunSQLQuery(sql))
            {

                // Do not fetch letter_date from the document_issue view but from the connected LU
                if (tbl.Rows.Count > 0)
                {
                    // A database null arrives as DBNull, not null, and its ToString is empty, so a
                    // missing title info still becomes an empty string.
                    string titleInfo = tbl.Rows[0][DocTitleInfoName] != null ? tbl.Rows[0][DocTitleInfoName].ToString() : string.Empty;

                    if (_infoCurrent != null)
                    {
                        _infoCurrent.SetDocTitleInfo(titleInfo);
                    }
                    // Document.ContentControls covers only the main text story, so headers and
                    // footers are searched separately below.
                    var contentControls = _appWord.ActiveDocument.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleInfoName);
                    foreach (var control in contentControls)
                    {
                        FillContentControl(control, titleInfo);
                    }

                    // Only each section's primary header and footer are searched; first-page and
                    // even-page headers and footers keep their old text.
                    foreach (Section wordSection in _appWord.ActiveDocument.Sections)
                    {
                        var contentControlsInHeader = wordSection.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleInfoName);
                        foreach (var control in contentControlsInHeader)
                        {
                            FillContentControl(control, titleInfo);
                        }

                        var contentControlsInFooter = wordSection.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleInfoName);
                        foreach (var control in contentControlsInFooter)
                        {
                            FillContentControl(control, titleInfo);
                        }
                    }
                }

                if (tbl.Rows.Count > 0)
                {
                    // Same fill as above, this time for controls titled with DocTitleName, using
                    // the title column of the first row.
                    string title = tbl.Rows[0][DocTitleName] != null ? tbl.Rows[0][DocTitleName].ToString() : string.Empty;

                    var contentControls = _appWord.ActiveDocument.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleName);
                    foreach (var control in contentControls)
                    {
                        FillContentControl(control, title);
                    }

                    foreach (Section wordSection in _appWord.ActiveDocument.Sections)
                    {
                        var contentControlsInHeader = wordSection.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleName);
                        foreach (var control in contentControlsInHeader)
                        {
                            FillContentControl(control, title);
                        }

                        var contentControlsInFooter = wordSection.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocTitleName);
                        foreach (var control in contentControlsInFooter)
                        {
                            FillContentControl(control, title);
                        }
                    }
                }

                // Properties from the issue row are written after the content controls are filled;
                // CheckResult reports only this first query.
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }

            // Needs to access the document_letter_history_document_issue_pub view
            #region Letter date
            _aData.Parameters.Clear();

            // Holds the letter date. When both letter queries below return rows, the common query
            // runs second and its value wins.
            string dateTest = string.Empty;

            // On Ifs7 an extra letter query runs first; its second argument to RunSQLQuery is
            // true.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
            {
                // This query can only be done with a connection to the IFSAPP so no need to use the RunSqlConnectionQuery
                using (DataTable tblLetter = _aData.RunSQLQuery(Resources.SelectLetterDataIFS7.Replace("{APPOWNER}", appOwner), true))
                {
                    if (tblLetter != null && tblLetter.Rows.Count > 0)
                    {
                        dateTest = tblLetter.Rows[0][DocLetterDate].ToString();
                        _aDoc.AddCustomPropertyColl(ref doc, tblLetter, ref Globals.AGlobal._docProp);
                    }
                }
            }

            // The common letter query runs for every version, with the same escaped keys as the
            // issue query.
            sql = Resources.SelectLetterDataCommon.
                Replace("{IFSAPP}", appOwner).
                Replace("{DOC_CLASS}", docClass).
                Replace("{DOC_NUMBER}", docNumber).
                Replace("{DOC_REVISION}", docRev).
                Replace("{DOC_SHEET}", docSheet);

            using (DataTable tbl = _aData.RunSQLQuery(sql))
            {
                // The null check covers a query that returns no table, so an empty result neither
                // sets the date nor adds properties.
                if (tbl != null && tbl.Rows.Count > 0)
                {
                    dateTest = tbl.Rows[0][DocLetterDate].ToString();
                    _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                }
            }

            // Letter date controls are only touched when some query produced a non-empty date, so
            // existing text stays when none did.
            if (!string.IsNullOrEmpty(dateTest))
            {
                var contentControls = _appWord.ActiveDocument.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocLetterDate);
                foreach (var control in contentControls)
                {
                    FillContentControl(control, dateTest);
                }

                foreach (Section wordSection in _appWord.ActiveDocument.Sections)
                {
                    var contentControlsInHeader = wordSection.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocLetterDate);
                    foreach (var control in contentControlsInHeader)
                    {
                        FillContentControl(control, dateTest);
                    }

                    var contentControlsInFooter = wordSection.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Title == DocLetterDate);
                    foreach (var control in contentControlsInFooter)
                    {
                        FillContentControl(control, dateTest);
                    }
                }
            }
            #endregion

            // Writes the class value back from the collection. Language and format size are
            // written as empty strings when the collection has no value for them.
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocClass", Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass"));
            string lang = (string)(object)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocLanguage");
            string formatSize = (string)(object)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocFormatSize");
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocLanguage", lang ?? string.Empty);
            _aDoc.SetCustomProperty(ref doc, "Welralin_DocFormatSize", formatSize ?? string.Empty);
        }

        /// <summary>
        /// Replaces a content control's text with the given string while EnableEvents is false, so
        /// the class's own event handling does not react to the edit.
        /// </summary>
        public void FillContentControl(ContentControl control, string text)
        {
            EnableEvents = false;
            // Clears the current range before the new text is assigned.
            control.Range.Delete();
            control.Range.Text = text;
            EnableEvents = true;
        }

        /// <summary>
        /// Loads a customer order line by order, release, line and line item number from one
        /// template. It has no try block, so query exceptions reach the caller.
        /// </summary>
        private void GetCustomerOrderLineInfo(object doc, string orderNo, string lineNo, string lineItemNo, string relNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            string sql = Resources.SelectCustomerOrderLine.
                Replace("{IFSAPP}", appOwner).
                Replace("{ORDER_NO}", EscapeSqlValue(orderNo)).
                Replace("{REL_NO}", EscapeSqlValue(relNo)).
                Replace("{LINE_NO}", EscapeSqlValue(lineNo)).
                Replace("{LINE_ITEM_NO}", EscapeSqlValue(lineItemNo));

            using (DataTable tbl = _aData.RunSQLQuery(sql))
            {
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }

        /// <summary>
        /// Loads a budget version by version, year, ledger and company from one template, the same
        /// way as the order line lookup.
        /// </summary>
        private void GetBudgetVersion(object doc, string budgetVersion, string budgetYear, string ledgerId, string company)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            string sql = Resources.SelectBudgetVersion.
                Replace("{APPOWNER}", appOwner).
                Replace("{BUDGET_VERSION}", EscapeSqlValue(budgetVersion)).
                Replace("{BUDGET_YEAR}", EscapeSqlValue(budgetYear)).
                Replace("{LEDGER_ID}", EscapeSqlValue(ledgerId)).
                Replace("{COMPANY}", EscapeSqlValue(company));

            using (DataTable tbl = _aData.RunSQLQuery(sql))
            {
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }

        /// <summary>
        /// Four templates are chosen by version. Ifs7, Ifs8 and Ifs9 each have their own, and every
        /// other version falls through to the IFS10 template.
        /// </summary>
        private void GetCustomerOrderInfo(object doc, string orderNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string sql = string.Empty;
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7)
                {
                    sql = Resources.SelectCustomerOrderInfoIFS7.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    sql = Resources.SelectCustomerOrderInfoIFS8.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs9)
                {
                    sql = Resources.SelectCustomerOrderInfoIFS9.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
                }
                else
                {
                    sql = Resources.SelectCustomerOrderInfoIFS10.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
                }

                using (DataTable tbl = _aData.RunSQLQuery(sql))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged by message only and not rethrown.
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Tries the complex case query first. If it throws, the exception is swallowed, tbl stays
        /// null, and the simple query runs instead.
        /// </summary>
        private void GetCcCase(object doc, string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Resources.SelectCcCase_Complex.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{ID}", EscapeSqlValue(id)));
            }
            catch
            {
                // ignored
            }

            // The fallback runs only when the first query threw or returned null. A complex query
            // that returns zero rows is kept as the result.
            if (tbl == null)
            {
                tbl = _aData.RunSQLQuery(Resources.SelectCcCase_Simple.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{ID}", EscapeSqlValue(id)));
            }

            _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
            CheckResult(tbl);
            // The table is disposed by hand because it is assigned in two places and cannot sit in
            // a single using block.
            tbl?.Dispose();
        }

        /// <summary>
        /// Loads a part catalog entry by id with one template. It has no try block, so failures
        /// reach the caller.
        /// </summary>
        private void GetPartCatalog(object doc, string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            using (DataTable tbl = _aData.RunSQLQuery(Resources.SelectPartCatalog.
                Replace("{IFSAPP}", appOwner).
                Replace("{ID}", EscapeSqlValue(id))))
            {
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }

        /// <summary>
        /// Ifs7 and Ifs8 share one template; every other version uses the Ifs9 template.
        /// </summary>
        private void GetShopOrderInfo(object doc, string orderNo, string releaseNo, string sequenceNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            try
            {
                string sql;
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
                {
                    sql = Resources.SelectShopOrderInfo.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo)).
                        Replace("{RELEASE_NO}", EscapeSqlValue(releaseNo)).
                        Replace("{SEQUENCE_NO}", EscapeSqlValue(sequenceNo));
                }
                else
                {
                    sql = Resources.SelectShopOrderInfoIfs9.
                        Replace("{APPOWNER}", appOwner).
                        Replace("{ORDER_NO}", EscapeSqlValue(orderNo)).
                        Replace("{RELEASE_NO}", EscapeSqlValue(releaseNo)).
                        Replace("{SEQUENCE_NO}", EscapeSqlValue(sequenceNo));
                }

                using (DataTable tbl = _aData.RunSQLQuery(sql))
                {
                    _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                    CheckResult(tbl);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Runs a single template for every version. A failing query is swallowed, and a null table
        /// is then passed on to AddCustomPropertyColl and CheckResult.
        /// </summary>
        private void GetMaintTask(object doc, string id)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Resources.SelectMaintTaskIfs8.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{TASK_NO}", EscapeSqlValue(id)));
            }
            catch
            {
                // ignored
            }

            _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
            CheckResult(tbl);
            tbl?.Dispose();
        }

        private void GetTenderSubmission(object doc, string contractNo, string lineNo, string sequenceNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                // Only Ifs10 has its own tender template; every other version uses the Ifs8 one.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs10)
                {
                    tbl = _aData.RunSQLQuery(Resources.SelectTenderSubmissionIFS10.
                        Replace("{IFSAPP}", appOwner).
                        Replace("{CONTRACT_NO}", EscapeSqlValue(contractNo)).
                        Replace("{CUSTOMER_LINE_NO}", EscapeSqlValue(lineNo)).
                        Replace("{SEQUENCE_NO}", EscapeSqlValue(sequenceNo)));
                }
                else
                {
                    tbl = _aData.RunSQLQuery(Resources.SelectTenderSubmissionIfs8.
                        Replace("{IFSAPP}", appOwner).
                        Replace("{CONTRACT_NO}", EscapeSqlValue(contractNo)).
                        Replace("{CUSTOMER_LINE_NO}", EscapeSqlValue(lineNo)).
                        Replace("{SEQUENCE_NO}", EscapeSqlValue(sequenceNo)));
                }
            }
            catch
            {
                // ignored
            }

            _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
            CheckResult(tbl);
            tbl?.Dispose();
        }

        /// <summary>
        /// Same single-query pattern as the maintenance task: every version uses the Ifs8 template,
        /// and failures are swallowed.
        /// </summary>
        private void GetSalesContract(object doc, string contractNo)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Resources.SelectSalesContractIfs8.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{CONTRACT_NO}", EscapeSqlValue(contractNo)));
            }
            catch
            {
                // ignored
            }

            _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
            CheckResult(tbl);
            tbl?.Dispose();
        }

        private void GetCompanyObject(object doc, string companyId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            string sql;
            // Ifs7 and Ifs8 share the Ifs8 template, Ifs9 has its own, and all other versions use
            // the Ifs10 template. It has no try block, so query failures reach the caller.
            if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs7 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs8)
            {
                sql = Resources.SelectCompanyIfs8.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{COMPANY}", EscapeSqlValue(companyId));
            }
            else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs9)
            {
                sql = Resources.SelectCompanyIfs9.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{COMPANY}", EscapeSqlValue(companyId));
            }
            else
            {
                sql = Resources.SelectCompanyIfs10.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{COMPANY}", EscapeSqlValue(companyId));
            }

            using (DataTable tbl = _aData.RunSQLQuery(sql))
            {
                _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
                CheckResult(tbl);
            }
        }

        /// <summary>
        /// Loads a package by id with one template. A failing query is swallowed, and the null
        /// table is still passed to AddCustomPropertyColl and CheckResult before the optional
        /// dispose.
        /// </summary>
        private void GetPackageObject(object doc, string packageId)
        {
            _aData.Parameters.Clear();
            string appOwner = Globals.AGlobal._gConnection.AppOwner;

            DataTable tbl = null;
            try
            {
                tbl = _aData.RunSQLQuery(Resources.SelectPackage.
                    Replace("{IFSAPP}", appOwner).
                    Replace("{PACKAGE}", EscapeSqlValue(packageId)));
            }
            catch
            {
                // ignored
            }

            _aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
            CheckResult(tbl);
            tbl?.Dispose();
        }
    }
}
