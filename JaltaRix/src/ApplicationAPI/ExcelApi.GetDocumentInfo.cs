/*
 * Collects back-end information about an Excel workbook, writes it into the workbook's properties,
 * and builds a readable summary in _infoText that feeds a progress toast and the final message.
 * GetDocumentInfo first checks the connection and then queries the logged-in person and employee.
 * Only for a workbook checked out by one of two named apps does it go on to the document keys,
 * approval, issue, technical characteristics and one block per connected-object type. The steps
 * share state through instance fields: each lookup leaves a row count in _rowCount and an error
 * text in _displayErrorMessage, and the following lines read these to choose what to print. Excel
 * calculation is set to manual and screen updating is turned off for the run, and every return
 * hands the saved calculation mode, cursor and culture to ReturnCalculate and TerminateGetInfo.
 * The method returns false when there is no connection or when a step throws inside the try
 * blocks, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using Welralin.Fnd.Office.SigPlus;
using Welralin.Fnd.Office.WordHtml;
using Welralin.Fnd.Office.WordHyperlink;
using Welralin.Fnd.WPF;
using Welralin.GUI.WPF;
using WelralinFndWPF.Notifications;
using JaltaRix.Odyssey;
using JaltaRix.Properties;
using Microsoft.CSharp;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;
using DataTable = System.Data.DataTable;
using File = System.IO.File;
using NotificationBase = WelralinFndWPF.Notifications.NotificationBase;
using Path = System.IO.Path;

namespace JaltaRix.ApplicationAPI
{
    public partial class ExcelApi : WelralinBaseApi, IApplicationApi
    {
        #region GetDocumentInfo
        /// <summary>
        /// Get document information and fill document properties
        /// </summary>
        /// <param name="awb"></param>
        /// <returns></returns>
        private bool GetDocumentInfo(Workbook awb)
        {
            // Clear toast sub notifications
            _notification.SubNotifications.Clear();

            // The toast heading and subheading are set before any query, so the Show call below
            // opens with the fetching text rather than whatever a previous run left there.
            _notification.Heading = Resources.hdrToastGetInfo_Text.ToUpper();
            _notification.Subheading = Resources.subhdrToastFetchingPropertirs.ToUpper();
            // Timing starts here, so the elapsed time logged on either success path covers the
            // notification setup, the connection check and every lookup that ran.
            var stopWatch = Stopwatch.StartNew();

            // One helper is built per run over the shared Excel application and document accessor.
            // It serves the Person, Employee, connected-object, Project and Supplier lookups, and
            // each of those calls is followed at once by copying commonApi.Result into the shared
            // fields.
            var commonApi = new WelralinCommonApi(_appExcel, _aDoc);

            // The culture switcher lives for the whole run. Its CurrentCulture is captured first
            // so that each return path can pass it to TerminateGetInfo.
            using (var switchCulture = new WelralinSwitchCulture())
            {
                var currentCulture = switchCulture.CurrentCulture;

                // Both fields are instance state, so they are reset here to keep text and errors
                // from a previous run out of this one.
                _infoText = "";
                _displayErrorMessage = "";
                // The cursor in use before the run is kept in cur and handed to TerminateGetInfo
                // on each return, while the wait cursor shows during the queries.
                var cur = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                var myApp = awb.Application;

                // The calculation mode is saved before it is forced to manual, and ReturnCalculate
                // receives oldCalculation on each return path, including the early failure
                // returns. Screen updating is switched off and the status bar text is set in the
                // same step.
                var oldCalculation = myApp.Calculation;
                myApp.Calculation = XlCalculation.xlCalculationManual;
                myApp.ScreenUpdating = false;
                myApp.StatusBar = Resources.msgGetInfo;

                // General properties are set before the try block and before the connection check,
                // so they are written even when the method then returns false for lack of a
                // connection.
                SetGeneralDocProperties(awb);

                try
                {
                    // _docID is cleared up front and filled only in the checked-out branch. It
                    // therefore stays empty for workbooks that are not checked out and for runs
                    // that fail before that branch.
                    _docID = string.Empty;
                    // Without a live connection nothing is queried. The not-connected message goes
                    // to TerminateGetInfo, calculation is handed back, and neither
                    // OnPreGetDocumentInfo nor OnPostGetDocumentInfo runs.
                    if (!Globals.AGlobal._gConnection.Connected)
                    {
                        TerminateGetInfo(cur, currentCulture, myApp, Resources.msgNotConnected);
                        ReturnCalculate(myApp, oldCalculation);
                        return false;
                    }

                    // The toast is shown only when not silent. The UpdateToastProgress calls below
                    // are still made in silent mode.
                    if (!_silent)
                        _notification.Show(-1);
                    // A data accessor set earlier is kept, and only a null one falls back to the
                    // global database access.
                    _aData = _aData ?? Globals.AGlobal._gDbAccess;

                    // The summary starts with a newline and every later step appends to it, so the
                    // text passed to each UpdateToastProgress call grows as the run proceeds.
                    _infoText = "\n";

                    string valueToSet;

                    // docPropsCount is post-incremented at each progress update. The first update
                    // therefore receives 0, and a run that reaches the last update makes 35 calls,
                    // the last one passing 34.
                    var docPropsCount = 0;
                    // The pre hook runs once the connection is confirmed and the toast is up,
                    // before the first query. Its counterpart OnPostGetDocumentInfo runs only on
                    // the two paths that return true.
                    OnPreGetDocumentInfo();
                    //What is in the current login
                    try
                    {
                        // The Person lookup passes no parameter dictionary (null), unlike the
                        // Project and Supplier lookups further down that pass their key values.
                        commonApi.GetLUInformation("Person", null, awb);

                        // Result is read straight after the call. These two fields are the shared
                        // state that every later display decision in this method reads.
                        _rowCount = commonApi.Result.RowCount;
                        _displayErrorMessage = commonApi.Result.DisplayErrorMessage;

                        // When rows came back, the shown value is read from the workbook's
                        // PERS_IDENTITY custom property rather than from the result itself; with
                        // no rows, the no-info text is shown instead.
                        valueToSet = _rowCount > 0 ? _aDoc.ReadCustomDocumentProperty(awb, "PERS_IDENTITY") : Resources.msgNoInfoFound;
                        // An access-denied match overrides both outcomes above. IndexOf must
                        // return more than 0, so the error fraction counts only when it is found
                        // after the first character, and a match at position 0 leaves valueToSet
                        // unchanged. Clearing the field means a later step that does not overwrite
                        // it cannot inherit this denial. The same rule is repeated for every step
                        // below.
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        // Top-level summary lines are indented with three spaces, while the
                        // connected-object lines further down use six, so those read as nested
                        // under the connected-objects line. Each line is the indent, the label, a
                        // space, the value and a newline.
                        _infoText += string.Format("   {0} {1}\n", Resources.msgPersIdent, valueToSet);
                    }
                    catch (Exception exc)
                    {
                        // A failure in the Person lookup ends the run at once with the exception
                        // message. The Employee step and everything after it are skipped, and
                        // false is returned.
                        TerminateGetInfo(cur, currentCulture, myApp, exc.Message);
                        ReturnCalculate(myApp, oldCalculation);
                        return false;
                    }
                    // Progress is reported after the section whether or not it found data or was
                    // denied.
                    UpdateToastProgress(_infoText, docPropsCount++);

                    try
                    {
                        // Same pattern as Person, except that the shown value comes from the
                        // workbook's PERS_EMP_NO custom property.
                        commonApi.GetLUInformation("Employee", null, awb);

                        _rowCount = commonApi.Result.RowCount;
                        _displayErrorMessage = commonApi.Result.DisplayErrorMessage;

                        valueToSet = _rowCount > 0 ? _aDoc.ReadCustomDocumentProperty(awb, "PERS_EMP_NO") : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("   {0} {1}\n", Resources.msgEmployeeNo, valueToSet);
                    }
                    catch (Exception exc)
                    {
                        // As with Person, a failing Employee lookup ends the run with its message
                        // and false.
                        TerminateGetInfo(cur, currentCulture, myApp, exc.Message);
                        ReturnCalculate(myApp, oldCalculation);
                        return false;
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    //The current document properties
                    var checkedOut = (bool)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOut");
                    var checkedOutByApp = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOutByApp");
                    // Only a checked-out workbook whose checked-out-by value exactly equals one of
                    // the two strings compared here (the comparison is ordinal and case-sensitive)
                    // takes the full document path. Every other workbook takes the short else
                    // branch.
                    if (checkedOut && (checkedOutByApp == "NativeIFS" || checkedOutByApp == "SharePoint"))
                    {
                        // The four keys are converted with ToString, so a property that comes back
                        // null throws here and ends the run through the outer catch.
                        var docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass").ToString();
                        var docNo = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo").ToString();
                        var docRev = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision").ToString();
                        var docSheet = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet").ToString();
                        //Also store the values returned from SharePoint
                        InsertDocProperty(docClass, "DOC_CLASS");
                        InsertDocProperty(docNo, "DOC_NUMBER");
                        InsertDocProperty(docRev, "DOC_REVISION");
                        InsertDocProperty(docSheet, "DOC_SHEET");

                        // valueToSet holds the document number from here until it is appended to
                        // the summary after GetDocumentIssue.
                        valueToSet = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo");
                        // Example: class DRAW, number 1001, revision A1 and sheet 1 give "Doc ID:
                        // DRAW - 1001 - A1 - 1".
                        _docID = string.Format("Doc ID: {0} - {1} - {2} - {3}", docClass, docNo, docRev, docSheet);

                        // Approval is fetched with the same four keys, and this happens before the
                        // issue lookup.
                        GetDocumentApproval(awb, docClass, docNo, docRev, docSheet);
                    }
                    else
                    {
                        // For a workbook that is not checked out, unsupported and custom
                        // properties are added whatever the connection version, calculation is
                        // handed back, and the run ends early with true. Unlike the main path,
                        // this path does not set the status bar to the complete message.
                        AddUnSupportedAndCustomProperties();
                        ReturnCalculate(myApp, oldCalculation);
                        // The no-document line is appended after the person and employee lines
                        // already in _infoText.
                        _infoText += string.Format("   {0}\n", Resources.msgNoDocInfoFound);

                        // Hyperlinks and shape controls are skipped when the connection version is
                        // Odyssey2004. Otherwise the shape fill receives the summary built so far.
                        if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.Odyssey2004)
                        {
                            FillAllHyperlinks();
                            FillShapeControls(_infoText);
                        }
                        OnPostGetDocumentInfo();
                        TerminateGetInfo(cur, currentCulture, myApp, _infoText);
                        stopWatch.Stop();
                        // Elapsed time is logged on this early-success path as well.
                        WelralinDebug.Instance.WriteLine(Resources.msgComplete + " Elapsed time: " + stopWatch.Elapsed);
                        return true;
                    }

                    // GetDocumentIssue runs only for checked-out workbooks, and only after
                    // approval.
                    GetDocumentIssue(awb);

                    _infoText += string.Format("   {0} {1}\n", Resources.msgDocument, valueToSet);

                    // objectConnection is reused by every connected-object step below, and each
                    // step overwrites it with its own reference string before testing it.
                    var objectConnection = string.Empty;
                    //Update the "common" connected object information
                    if (Globals.AGlobal.DocProperties.PropertyCollection.Item("UpdateUDA") != null || _aDoc.GetCustomProperty(_appExcel.ActiveWorkbook, "Welralin_DocUpdated") == "0")
                    {
                        // The table is disposed at the end of this block. A using statement
                        // accepts a null value, and the row check below also allows for null.
                        using (var technicalCharacteristics = GetTechnicalCharacteristics())
                        {
                            //only fill in those characteristics if nothing have yet be filled in
                            //This is because the characteristcs part in the WI is not linked to any of the characteristics stored in IFS and may cause errors!
                            if (!HasAnyUdaPropertyWithValue(technicalCharacteristics))
                            {
                                // At this point _rowCount still holds the count from the Employee
                                // lookup, so that count decides between the key reference value
                                // and the no-info text.
                                valueToSet = _rowCount > 0
                                                 ? WelralinClientSys.GetKeyReferenceValue("TECHNICAL_CHARACTERISTICS", objectConnection)
                                                 : Resources.msgNoInfoFound;
                                if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                                {
                                    valueToSet = Resources.msgAccessDenied;
                                    _displayErrorMessage = string.Empty;
                                }
                                _infoText += string.Format("   {0} {1}\n", Resources.msgTechnicalCharacteristics, valueToSet);

                                // FillCharacteristics runs only for a non-null table with at least
                                // one row, while an empty table still gets its summary line above.
                                if (technicalCharacteristics != null && technicalCharacteristics.Rows.Count > 0)
                                {
                                    FillCharacteristics(technicalCharacteristics);
                                }
                            }
                        }
                    }
                    // This progress update is made even when the characteristics block was
                    // skipped.
                    UpdateToastProgress(_infoText, docPropsCount++);

                    // The connected-object list is loaded into _infoCurrent, passed by reference.
                    // Every GetConnectedObjectValue call below comes after this call.
                    commonApi.GetConnectedObjects(ref _infoCurrent);

                    _rowCount = commonApi.Result.RowCount;
                    _displayErrorMessage = commonApi.Result.DisplayErrorMessage;

                    // A count of 0 prints the none line. Any other count prints the heading under
                    // which the six-space lines below sit.
                    _infoText += string.Format("   {0}\n", _rowCount == 0 ? Resources.msgConnObjNone : Resources.msgConnObj);
                    // Built-in properties are set after the connected objects are loaded and
                    // before the per-type lookups.
                    SetBuiltInProperties(awb);

                    // Each connected-object step has one shape: fetch that type's reference
                    // string, skip the block if it is null or empty, pull key values out of it by
                    // name with GetKeyReferenceValue, and call the type's lookup. The shown value
                    // is then chosen from _rowCount and _displayErrorMessage as they stand after
                    // that lookup. These fields are cleared only when a denial is found, so each
                    // decision reads whatever the last writer left in them.
                    objectConnection = GetConnectedObjectValue("CompanyPerson");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The employee lookup takes COMPANY_ID and EMP_NO from the same reference
                        // string, and the summary line shows EMP_NO.
                        GetEmployeePerson(awb, WelralinClientSys.GetKeyReferenceValue("COMPANY_ID", objectConnection), WelralinClientSys.GetKeyReferenceValue("EMP_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("EMP_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgEmployeePerson, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    // An order line takes precedence. If one is connected, the plain CustomerOrder
                    // reference is never read, and the header order is fetched using the line's
                    // ORDER_NO instead.
                    objectConnection = GetConnectedObjectValue("CustomerOrderLine");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        GetCustomerOrderLineInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("LINE_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("LINE_ITEM_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("REL_NO", objectConnection));

                        if (_rowCount > 0)
                        {
                            // Example: ORDER_NO C100 and LINE_NO 2 give "C100 - 2".
                            valueToSet = WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) + " - " +
                                                 WelralinClientSys.GetKeyReferenceValue("LINE_NO", objectConnection);
                        }
                        else
                        {
                            valueToSet = Resources.msgNoInfoFound;
                        }
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgCustOrdLine, valueToSet);

                        // The second lookup reuses the line's ORDER_NO, and the _rowCount it
                        // leaves decides the related-order line.
                        GetCustomerOrderInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgCustOrdRelatedToLine, valueToSet);
                    }
                    else
                    {
                        // The standalone order is read only when no order line is connected.
                        objectConnection = GetConnectedObjectValue("CustomerOrder");
                        if (!string.IsNullOrEmpty(objectConnection))
                        {
                            GetCustomerOrderInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection));

                            valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) : Resources.msgNoInfoFound;
                            if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                            {
                                valueToSet = Resources.msgAccessDenied;
                                _displayErrorMessage = "";
                            }
                            _infoText += string.Format("      {0} {1}\n", Resources.msgCustOrd, valueToSet);
                        }
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("ShopOrd");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The shop order lookup takes three keys, and ORDER_NO is shown.
                        GetShopOrderInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("RELEASE_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgShopOrd, valueToSet);
                        // The analysis follow-up is attempted only when the shop order lookup
                        // returned rows and the workbook's SO_QA_ANALYSIS_NO custom property is
                        // non-empty. _analysisNo keeps that number as instance state.
                        if (_rowCount > 0)
                        {
                            _analysisNo = _aDoc.GetCustomProperty(awb, "SO_QA_ANALYSIS_NO");
                            if (!string.IsNullOrEmpty(_analysisNo))
                            {
                                GetAnalysisResult(awb, _analysisNo);

                                // The shown value is read under ANALYSIS_NO from the shop order's
                                // reference string, while the lookup used the number taken from
                                // the custom property.
                                valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", objectConnection) : Resources.msgNoInfoFound;
                                if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                                {
                                    valueToSet = Resources.msgAccessDenied;
                                    _displayErrorMessage = string.Empty;
                                }
                                _infoText += string.Format("      {0} {1}\n", Resources.msgAnalysisResult, valueToSet);
                            }
                        }
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    // The work order step is keyed and shown by WO_NO.
                    objectConnection = GetConnectedObjectValue("WorkOrder");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        GetWorkOrderInfo(awb, WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgWorkOrd, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    // ActiveSeparate is keyed on WO_NO and prints with the same work-order label
                    // as the WorkOrder step, so a workbook connected to both shows two work-order
                    // lines.
                    objectConnection = GetConnectedObjectValue("ActiveSeparate");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        GetActiveSeparateInfo(awb, WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgWorkOrd, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("Project");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The token {PROJECT_ID}, braces included, is paired with the project key.
                        // Unlike the typed Get helpers, this lookup reports through
                        // commonApi.Result, which is copied into the shared fields right after.
                        var projectDic = new Dictionary<string, string>
                        {
                            {"{PROJECT_ID}", WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", objectConnection)}
                        };

                        commonApi.GetLUInformation("Project", projectDic, awb);

                        _rowCount = commonApi.Result.RowCount;
                        _displayErrorMessage = commonApi.Result.DisplayErrorMessage;

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgProject, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    // Touchpoint connections look up the SupplierInfoGeneral reference and all
                    // other versions look up SupplierInfo. Both feed the same Supplier lookup
                    // keyed by SUPPLIER_ID.
                    objectConnection = Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Touchpoint ? GetConnectedObjectValue("SupplierInfoGeneral") : GetConnectedObjectValue("SupplierInfo");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        var supplierDic = new Dictionary<string, string>
                        {
                            {"{SUPPLIER_ID}", WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", objectConnection)}
                        };

                        // As with Project, the supplier key is passed in a token dictionary and
                        // the counts come from commonApi.Result.
                        commonApi.GetLUInformation("Supplier", supplierDic, awb);

                        _rowCount = commonApi.Result.RowCount;
                        _displayErrorMessage = commonApi.Result.DisplayErrorMessage;

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgSupplier, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("OrderQuotation");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The quotation is keyed and shown by QUOTATION_NO.
                        GetSalesQuotationInfo(awb, WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgSalesQuotation, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("PurchaseOrder");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The purchase order and the material requisition below both read their
                        // key under ORDER_NO from their own reference strings.
                        GetPurchaseOrderInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgPurchaseOrd, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("MaterialRequisition");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        GetMaterialRequisitionInfo(awb, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgMatReq, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("CCcMassComObjectHead");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The mass communication head is keyed and shown by MASS_COM_ID.
                        GetMassCommunicationHead(awb, WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgMassComm, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("BudgetVersion");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The budget version lookup takes four keys, but only BUDGET_VERSION is
                        // shown.
                        GetBudgetVersion(awb,
                                         WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", objectConnection),
                                         WelralinClientSys.GetKeyReferenceValue("BUDGET_YEAR", objectConnection),
                                         WelralinClientSys.GetKeyReferenceValue("LEDGER_ID", objectConnection),
                                         WelralinClientSys.GetKeyReferenceValue("COMPANY", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgBudgetVersion, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("SupportVariance");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The support variance is keyed and shown by ISSUE_ID.
                        GetSupportVariance(awb, WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgSupportVariance, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("ActiveRound");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The active round is keyed on WO_NO, like the two work-order steps above,
                        // but prints under its own label.
                        GetActiveRound(awb, WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgActiveRound, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("DocSubject");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The subject keys are written to the debug log before the lookup. This
                        // step has no progress update of its own, so it shares one count with the
                        // DocFolder step that follows.
                        WelralinDebug.Instance.WriteLine("SUBJECT_NO: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", objectConnection));
                        WelralinDebug.Instance.WriteLine("SUBJECT_REV: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", objectConnection));
                        WelralinDebug.Instance.WriteLine("SUBJECT_VER: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", objectConnection));

                        GetDocSubject(awb, WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", objectConnection),
                                           WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", objectConnection),
                                           WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgDocumentSubject, valueToSet);
                    }

                    objectConnection = GetConnectedObjectValue("DocFolder");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        WelralinDebug.Instance.WriteLine("FOLDER_SEQUENCE: " + WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", objectConnection));

                        // DocFolder is keyed by FOLDER_SEQUENCE and prints under the same document
                        // subject label as the step above.
                        GetDocFolder(awb, WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgDocumentSubject, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("CcCase");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The case is keyed and shown by CASE_ID.
                        GetCcCase(awb, WelralinClientSys.GetKeyReferenceValue("CASE_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CASE_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgCcCase, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("PartCatalog");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The part catalog and the engineering part revision further down both
                        // show PART_NO.
                        GetPartCatalog(awb, WelralinClientSys.GetKeyReferenceValue("PART_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PART_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgPartCatalog, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("ReturnMaterial");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The return material step is keyed and shown by RMA_NO.
                        GetReturnMaterial(awb, WelralinClientSys.GetKeyReferenceValue("RMA_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("RMA_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgReturnMaterial, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("Analysis");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // A directly connected Analysis runs GetAnalysisResult again,
                        // independently of the shop order follow-up above, so both can add an
                        // analysis line.
                        GetAnalysisResult(awb, WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgAnalysisResult, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("MaintTask");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The maintenance task is keyed and shown by TASK_NO.
                        GetMaintTask(awb, WelralinClientSys.GetKeyReferenceValue("TASK_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("TASK_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgMaintTask, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("ConCustomerTender");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The tender lookup takes three keys, and only CONTRACT_NO is shown.
                        GetTenderSubmission(awb, WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", objectConnection),
                                                 WelralinClientSys.GetKeyReferenceValue("CUSTOMER_LINE_NO", objectConnection),
                                                 WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgTenderSubmission, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("SubProject");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The sub-project lookup takes two keys, but the line shows PROJECT_ID,
                        // not SUB_PROJECT_ID.
                        GetSubProject(awb, WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", objectConnection), WelralinClientSys.GetKeyReferenceValue("SUB_PROJECT_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgSubProject, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("PmAction");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The PM action lookup takes PM_NO and PM_REVISION, and only PM_NO is
                        // shown.
                        GetPmAction(awb, WelralinClientSys.GetKeyReferenceValue("PM_NO", objectConnection), WelralinClientSys.GetKeyReferenceValue("PM_REVISION", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PM_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgPmAction, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("EquipmentObject");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The equipment lookup takes CONTRACT and MCH_CODE, and the line shows
                        // MCH_CODE.
                        GetEquipment(awb, WelralinClientSys.GetKeyReferenceValue("CONTRACT", objectConnection), WelralinClientSys.GetKeyReferenceValue("MCH_CODE", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("MCH_CODE", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgEquipment, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("CustomerInfo");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The customer step is keyed and shown by CUSTOMER_ID.
                        GetCustomerInfo(awb, WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgCustomerInfo, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("Activity");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The activity step is keyed and shown by ACTIVITY_SEQ.
                        GetActivity(awb, WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgActivity, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("SalesContract");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The sales contract is keyed and shown by CONTRACT_NO, the same key name
                        // the tender step uses.
                        GetSalesContract(awb, WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgSalesContract, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("Company");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The company step is keyed and shown by COMPANY.
                        GetCompanyObject(awb, WelralinClientSys.GetKeyReferenceValue("COMPANY", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("COMPANY", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgCompanyObject, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("DocPackageId");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The package step is keyed and shown by PACKAGE_NO.
                        GetPackageObject(awb, WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgPackageObject, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("CIncidentCase");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The incident case is keyed and shown by INCIDENT_REFERENCE_NO.
                        GetIncidentCase(awb, WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgIncidentCase, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("EngPartRevision");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The engineering part revision lookup takes PART_NO and PART_REV, and
                        // only PART_NO is shown.
                        GetEngPartRevision(awb, WelralinClientSys.GetKeyReferenceValue("PART_NO", objectConnection),
                                                WelralinClientSys.GetKeyReferenceValue("PART_REV", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PART_NO", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgEngPartRevision, valueToSet);
                    }
                    UpdateToastProgress(_infoText, docPropsCount++);

                    objectConnection = GetConnectedObjectValue("WorkOrderQuotation");
                    if (!string.IsNullOrEmpty(objectConnection))
                    {
                        // The work order quotation is keyed and shown by QUOTATION_ID.
                        GetWorkOrderQuotation(awb, WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", objectConnection));

                        valueToSet = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", objectConnection) : Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            valueToSet = Resources.msgAccessDenied;
                            _displayErrorMessage = string.Empty;
                        }
                        _infoText += string.Format("      {0} {1}\n", Resources.msgWorkOrderQuotation, valueToSet);
                    }
                    // This is the last progress update, and a run that reaches it passes 34 for
                    // docPropsCount.
                    UpdateToastProgress(_infoText, docPropsCount++);
                }
                catch (Exception exc)
                {
                    // An exception from the checked-out path, including the connected-object steps
                    // that have no try of their own, ends the run here with false. Steps after the
                    // failing one are skipped and the post hook is not called.
                    TerminateGetInfo(cur, currentCulture, myApp, exc.Message);
                    ReturnCalculate(myApp, oldCalculation);
                    return false;
                }

                // Calculation is handed back before the final fills, so the hyperlink and shape
                // work runs after ReturnCalculate has been called.
                ReturnCalculate(myApp, oldCalculation);

                // With an Odyssey2004 connection, unsupported and custom properties, hyperlinks
                // and shape controls are all skipped on this path. On the not-checked-out path, by
                // contrast, the properties step always runs.
                if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.Odyssey2004)
                {
                    AddUnSupportedAndCustomProperties();
                    FillAllHyperlinks();
                    FillShapeControls(_infoText);
                }

                // The post hook runs before TerminateGetInfo receives the full summary text.
                OnPostGetDocumentInfo();
                TerminateGetInfo(cur, currentCulture, myApp, _infoText);
                // The complete message is written to the status bar after TerminateGetInfo, so it
                // replaces whatever status text was present before this line.
                myApp.StatusBar = Resources.msgComplete;

                stopWatch.Stop();
                // The logged elapsed time spans from the start of the method to this point.
                WelralinDebug.Instance.WriteLine(Resources.msgComplete + " Elapsed time: " + stopWatch.Elapsed);

                return true;
            }
        }
        #endregion
    }
}
