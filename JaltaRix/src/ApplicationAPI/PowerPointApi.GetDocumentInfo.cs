/*
 * Runs the Get Info pass for one presentation. It checks the connection, shows a progress
 * notification, writes general properties and looks up the person and employee, then branches on
 * checkout state. Presentations checked out through NativeIFS or SharePoint get key properties,
 * approval, issue, characteristics and connected objects, then a fixed sequence of linked-object
 * lookups that each add one line to _infoText and one progress step. Other presentations take a
 * short path. Lookup helpers share _rowCount and _displayErrorMessage with this method, which
 * reads them after each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using Microsoft.Office.Interop.PowerPoint;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Presentation = Microsoft.Office.Interop.PowerPoint.Presentation;
using Fnd = Welralin.Fnd;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// Launch API for Application
    /// </summary>
    public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
    {
        #region Methods
        /// <summary>
        /// Set Doc Information
        /// </summary>
        public Boolean GetDocumentInfo(Presentation doc)
        {
            // Sub-notifications from an earlier run are cleared so progress starts from an empty
            // list.
            _notification.SubNotifications.Clear();
            // Both texts come from resources and are upper-cased at run time, so the heading and
            // subheading are upper case whatever the resource language.
            _notification.Heading = JaltaRix.Properties.Resources.hdrToastGetInfo_Text.ToUpper();
            // The subheading is set before the connection check, so it is already in place even on
            // the not-connected exit.
            _notification.Subheading = JaltaRix.Properties.Resources.subhdrToastFetchingPropertirs.ToUpper();
            // The stopwatch starts before any reset or check. It is stopped and logged only on the
            // two successful returns; failure paths log no elapsed time.
            var sw = Stopwatch.StartNew();
            // One helper serves every lookup in this run. Its Result holds only the last call's
            // outcome, so RowCount and DisplayErrorMessage are read right after each
            // GetLUInformation or GetConnectedObjects call.
            var utility = new WelralinCommonApi(_appPowerPoint, _aDoc);

            // These are reset before the first early return. A disconnected or failed run then
            // reports no stale text from a previous document.
            _infoText = string.Empty;
            _displayErrorMessage = string.Empty;
            // _analysisNo is set only inside the Shop Order block, so a run without a shop order
            // leaves it empty.
            _analysisNo = string.Empty;

            // The previous cursor is saved and passed to TerminateGetInfo on every exit. Every
            // return in this method goes through TerminateGetInfo.
            Cursor current = Cursor.Current;
            // The wait cursor stays until TerminateGetInfo puts back the saved one.
            Cursor.Current = Cursors.WaitCursor;

            // The application is taken from the presentation before the try, so every catch and
            // early return can pass it to TerminateGetInfo.
            Application application = doc.Application;

            // This outer try spans everything up to the final RefreshMappedProperties. The person
            // and employee blocks have their own catches that return false before this one is
            // reached.
            try
            {
                // Cleared inside the try. Only the checked-out branch fills it, so any other
                // outcome leaves an empty display ID.
                _docID = string.Empty;
                // A missing connection ends the run before the notification is shown and before
                // any property is written.
                if (!Globals.AGlobal._gConnection.Connected)
                {
                    // On this exit the not-connected message is passed where the gathered text
                    // would go, because nothing has been gathered yet.
                    TerminateGetInfo(current, doc, application, JaltaRix.Properties.Resources.msgNotConnected);
                    return (false);
                }

                // In silent mode the notification is not shown, but the progress calls below still
                // run.
                if (!_silent)
                {
                    _notification.Show();
                }

                // The shared data access must be in place before the first lookup.
                _aData = Globals.AGlobal._gDbAccess;
                // The text starts with a newline, and each step appends one line. Top-level steps
                // indent by three spaces and linked objects by six. For example: "\n   <person
                // label> <id>\n      <work order label> <wo no>\n".
                _infoText = "\n";

                // General properties are written before the checkout branch, so both the short
                // path and the full path include them.
                SetGeneralDocProperties(doc);

                // One variable carries each line's value, and every block overwrites it before
                // use.
                string propertyValue;
                // The counter is post-incremented, so the first progress call receives 0 and each
                // later step one more.
                int progressCounter = 0;

                // The pre-hook runs before any lookup. Its post counterpart runs only on the two
                // successful returns, never on a failure path.
                OnPreGetDocumentInfo();

                #region Personal Identity
                // A failure in this lookup ends the run with false. The notification keeps the
                // text gathered so far.
                try
                {
                    utility.GetLUInformation("Person", null, doc);
                    // The row count is copied into the shared field. Later blocks that call lookup
                    // helpers read this field, not utility.Result.
                    _rowCount = utility.Result.RowCount;
                    // The message is kept even when rows were found, so an access-denied fragment
                    // overrides a found value.
                    _displayErrorMessage = utility.Result.DisplayErrorMessage;
                    // The identity is read back from the document's custom property rather than
                    // from the lookup result. When no row is found, msgNoInfoFound is printed
                    // instead.
                    propertyValue = _rowCount > 0 ? _aDoc.GetCustomProperty(doc, "PERS_IDENTITY") : JaltaRix.Properties.Resources.msgNoInfoFound;
                    // The error text is searched for _errorFraction. When it is found, the line
                    // shows the access-denied text instead of the value, and the message is
                    // cleared so the next block does not inherit it. Every block below repeats
                    // this check after its own lookup.
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // Three spaces of indent mark a top-level line. For example, a found identity
                    // P1 gives three spaces, the identity label, a space, P1 and a newline.
                    _infoText = _infoText + string.Format("   {0} {1}\n", JaltaRix.Properties.Resources.msgPersIdent,
                        propertyValue);
                }
                catch (Exception)
                {
                    // The exception itself is discarded. The text passed on is everything appended
                    // so far, which here is only the leading newline.
                    TerminateGetInfo(current, doc, application, _infoText);
                    return (false);
                }
                // Reached only when the identity block did not throw. This first call receives 0
                // and leaves the counter at 1.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Employee no                
                try
                {
                    // Like Person, the Employee lookup takes no key dictionary and works from the
                    // presentation alone.
                    utility.GetLUInformation("Employee", null, doc);
                    // The count and message now describe the employee lookup, and the identity
                    // values are overwritten.
                    _rowCount = utility.Result.RowCount;
                    _displayErrorMessage = utility.Result.DisplayErrorMessage;
                    // As for identity, the employee number is read from the document property only
                    // when at least one row was found.
                    propertyValue = _rowCount > 0 ? _aDoc.GetCustomProperty(doc, "PERS_EMP_NO") : JaltaRix.Properties.Resources.msgNoInfoFound;
                    // As in every block, the fragment check comes after the value is chosen and
                    // overrides it, whether rows were found or not.
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // The employee line is the second top-level line, after identity.
                    _infoText = _infoText + string.Format("   {0} {1}\n", JaltaRix.Properties.Resources.msgEmployeeNo, propertyValue);
                }
                catch (Exception)
                {
                    // A failure here returns false after the identity line has already been
                    // appended and reported with progress 0.
                    TerminateGetInfo(current, doc, application, _infoText);
                    return (false);
                }
                // Progress 1. On the short path this is the last progress step the run reports.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Document ID                
                // The value is unboxed with a direct cast. A missing or non-bool value throws
                // inside the outer try, which ends the run through the catch at the bottom and
                // returns false.
                bool isDocCheckedOut = (bool)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOut");
                // Assigned only on the checked-out branch; the other branch returns before the
                // Document line reads it.
                string docId;
                // A missing value casts to null and fails both comparisons below, which sends the
                // run down the short path. A non-string value throws into the outer catch.
                string appName = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOutByApp");
                string nativeDocNo;
                string connectedObjectValue;

                // Only documents checked out through NativeIFS or SharePoint get the full pass
                // with approval, issue and connected objects. Any other state takes the short path
                // below and still returns true.
                if (isDocCheckedOut && (appName == "NativeIFS" || appName == "SharePoint"))
                {
                    // ToString throws on a missing value. The exception is caught by the outer
                    // catch, and the run returns false.
                    string docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass").ToString();
                    // These three reads follow the class read above: each converts the stored
                    // value to text and throws on a missing one.
                    string docNo = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo").ToString();
                    string docRev = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision").ToString();
                    string docSheet = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet").ToString();

                    // The four key parts are written as document properties before the approval
                    // lookup, which receives the same values.
                    InsertDocProperty(docClass, "DOC_CLASS");
                    // InsertDocProperty takes the value first and the property name second.
                    InsertDocProperty(docNo, "DOC_NUMBER");
                    InsertDocProperty(docRev, "DOC_REVISION");
                    InsertDocProperty(docSheet, "DOC_SHEET");

                    // The raw document number is kept separately. It is printed in the Document
                    // line and passed to GetExtendedMetadata.
                    docId = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo");
                    // The display ID joins the four key parts with " - ". For example, class 200,
                    // number 1000, revision A1 and sheet 1 give "Doc ID: 200 - 1000 - A1 - 1".
                    // _docID stays empty on every other path.
                    _docID = $"Doc ID: {docClass} - {docNo} - {docRev} - {docSheet}";
                    // The approval lookup runs after the four key properties are written and after
                    // _docID is built.
                    GetDocumentApproval(doc, docClass, docNo, docRev, docSheet);
                }
                else
                {
                    // On this path AddUnSupportedAndCustomProperties runs for every version. Only
                    // the hyperlink and shape fill is skipped for IFS_COMMON.
                    AddUnSupportedAndCustomProperties();
                    // IFS_COMMON connections get neither hyperlinks nor shape controls filled on
                    // this path.
                    if (Globals.AGlobal.Connection.IFSVersion != Welralin.Fnd.Base.ADDOIFSVersion.IFS_COMMON)
                    {
                        // Hyperlinks are filled before shape controls, the same order the full
                        // path uses.
                        FillAllHyperlinks();
                        FillShapeControls();
                    }
                    // The post-hook runs before the no-document-info line is appended, so it sees
                    // the text without that line.
                    OnPostGetDocumentInfo();
                    // This line has no value part: three spaces, the resource text and a newline.
                    _infoText = _infoText + string.Format("   {0}\n", JaltaRix.Properties.Resources.msgNoDocInfoFound);
                    // On this path RefreshMappedProperties runs after TerminateGetInfo. The full
                    // path refreshes inside the try, before its closing steps.
                    TerminateGetInfo(current, doc, application, _infoText);
                    // The stopwatch stops before RefreshMappedProperties, so the logged time on
                    // this path excludes the refresh.
                    sw.Stop();
                    // Here mapped properties are refreshed after the cursor has been restored,
                    // unlike the full path.
                    RefreshMappedProperties();
                    // The log line is the completion resource text followed by the elapsed
                    // TimeSpan.
                    WelralinDebug.Instance.WriteLine(JaltaRix.Properties.Resources.msgComplete + " Elapsed time: " + sw.Elapsed.ToString());
                    return true;
                }

                // The issue lookup runs after approval and before any connected object.
                GetDocumentIssue(doc);
                // This top-level line prints the raw document number, not the four-part _docID.
                _infoText = _infoText + string.Format("   {0} {1}\n", JaltaRix.Properties.Resources.msgDocument, docId);
                // Reset before the characteristics check, which reads this variable.
                connectedObjectValue = string.Empty;
                // Technical characteristics are gathered when UpdateUDA is present in the property
                // collection or Welralin_DocUpdated reads "0". Either condition alone is enough.
                if (Globals.AGlobal.DocProperties.PropertyCollection.Item("UpdateUDA") != null || _aDoc.GetCustomProperty(_appPowerPoint.ActivePresentation, "Welralin_DocUpdated") == "0")
                {
                    // The table is disposed when this block ends, so FillCharacteristics must
                    // finish with it inside the using.
                    using (DataTable characteristicsTable = GetTechnicalCharacteristics())
                    {
                        // Characteristics are written only when HasAnyUdaPropertyWithValue reports
                        // false. This keeps UDA values already present from being replaced.
                        if (!HasAnyUdaPropertyWithValue(characteristicsTable))
                        {
                            propertyValue = (_rowCount > 0) ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("TECHNICAL_CHARACTERISTICS", connectedObjectValue) : JaltaRix.Properties.Resources.msgNoInfoFound;
                            if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                            {
                                propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                                _displayErrorMessage = string.Empty;
                            }
                            // The characteristics line is top-level, with three spaces, even
                            // though it follows the Document line.
                            _infoText = _infoText + string.Format("   {0} {1}\n", JaltaRix.Properties.Resources.msgTechnicalCharacteristics,
                                propertyValue);
                            // The table may be null or empty. FillCharacteristics is called only
                            // when there is at least one row.
                            if (characteristicsTable != null && characteristicsTable.Rows.Count > 0)
                            {
                                FillCharacteristics(characteristicsTable);
                            }
                        }
                    }
                }

                // Progress 2 closes the Document ID region whether or not characteristics were
                // gathered.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Connected Objects
                // The connected-object lookup fills _infoCurrent by reference. A count of 0 prints
                // msgConnObjNone, but each block below still runs and skips itself when its key
                // string is empty.
                utility.GetConnectedObjects(ref _infoCurrent);
                // From here the shared count and message describe the connected-object lookup. The
                // following blocks see these values until a later step replaces them.
                _rowCount = utility.Result.RowCount;
                // This message stays until a later step replaces it or a block's access check
                // clears it.
                _displayErrorMessage = utility.Result.DisplayErrorMessage;
                // Only a zero count selects the "none" text. Any positive count prints msgConnObj.
                _infoText = _infoText + string.Format("   {0}\n", (_rowCount == 0) ? JaltaRix.Properties.Resources.msgConnObjNone : JaltaRix.Properties.Resources.msgConnObj);

                // Built-in properties are set after the connected-object lookup and before any
                // linked object is fetched.
                SetBuiltInProperties(doc);
                // Progress 3, reported after the connected-objects line and the built-in
                // properties.
                NotificationProgress(_infoText, progressCounter++);

                #region Employee Person
                // An empty key string means the object is not linked. The block is skipped, but
                // the progress step still advances.
                connectedObjectValue = GetConnectedObjectValue("CompanyPerson");
                // GetConnectedObjectValue never returns null, so this test is false only for an
                // absent link or an empty key reference.
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Both COMPANY_ID and EMP_NO are passed, but only EMP_NO appears in the text.
                    GetEmployeePerson(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("COMPANY_ID", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("EMP_NO", connectedObjectValue));
                    // This block reads _rowCount and _displayErrorMessage as they stand after
                    // GetEmployeePerson. This method does not reset them itself, so the outcome
                    // comes from the last step that set them.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("EMP_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // Six spaces of indent mark a linked-object line under the connected-objects
                    // heading.
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgEmployeePerson,
                        propertyValue);
                }
                // Progress 4 is reported whether or not an employee person was linked.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Customer Order Line
                // A customer order line takes precedence. When one is linked, its parent order is
                // fetched from the line's ORDER_NO, and a separately linked CustomerOrder is not
                // looked up.
                connectedObjectValue = GetConnectedObjectValue("CustomerOrderLine");
                // Only one of the two order branches runs per pass, so this region writes at most
                // two lines.
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The line lookup receives four key parts in this order: ORDER_NO, LINE_NO,
                    // LINE_ITEM_NO and REL_NO.
                    GetCustomerOrderLineInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("LINE_NO", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("LINE_ITEM_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("REL_NO", connectedObjectValue));

                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue) + " - " +
                          Fnd.Library.WelralinClientSys.GetKeyReferenceValue("LINE_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    // In this branch the access check runs twice, once after each lookup.
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // The order line is written under msgCustOrdLine with a six-space indent.
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCustOrdLine, propertyValue);

                    // This second lookup replaces the state left by the line lookup. The
                    // related-order text below reflects this call only.
                    GetCustomerOrderInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue));
                    // The related order is shown by the line's own ORDER_NO.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // This is a second linked line, so a found line and a found order give two
                    // lines in this region.
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCustOrdRelatedToLine,
                        propertyValue);
                }
                else
                {
                    // Reached only when no CustomerOrderLine is linked.
                    connectedObjectValue = GetConnectedObjectValue("CustomerOrder");

                    if (!string.IsNullOrEmpty(connectedObjectValue))
                    {
                        // A standalone customer order is looked up by ORDER_NO alone.
                        GetCustomerOrderInfo(doc,
                            Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue));
                        propertyValue = _rowCount > 0
                            ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue)
                            : JaltaRix.Properties.Resources.msgNoInfoFound;
                        if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                        {
                            propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                            _displayErrorMessage = "";
                        }
                        // Shown under msgCustOrd, a different label from the line's related order.
                        _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCustOrd,
                            propertyValue);
                    }
                }
                // Progress 5 covers both the line branch and the order branch.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Shop Order
                connectedObjectValue = GetConnectedObjectValue("ShopOrd");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The shop order lookup receives ORDER_NO, RELEASE_NO and SEQUENCE_NO, but the
                    // text shows only ORDER_NO.
                    GetShopOrderInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("RELEASE_NO", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // The shop order line is appended before any analysis lookup, so it stays in
                    // the text passed on even if a later step throws.
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgShopOrd, propertyValue);
                    // The analysis lookup needs both a found shop order and a non-empty
                    // SO_QA_ANALYSIS_NO property. _analysisNo is cleared at the start of every
                    // run, so a value from an earlier document is never reused.
                    if (_rowCount > 0)
                    {
                        // The analysis number comes from the presentation's custom property, not
                        // from the shop order's key reference.
                        _analysisNo = _aDoc.GetCustomProperty(doc, "SO_QA_ANALYSIS_NO");
                        // An empty or missing property skips the analysis line entirely, with no
                        // no-info text.
                        if (!string.IsNullOrEmpty(_analysisNo))
                        {
                            // The count and message checked below are the fields as they stand
                            // after GetAnalysisResult.
                            GetAnalysisResult(doc, _analysisNo);
                            propertyValue = _rowCount > 0
                                ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", connectedObjectValue)
                                : JaltaRix.Properties.Resources.msgNoInfoFound;
                            if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                            {
                                propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                                _displayErrorMessage = string.Empty;
                            }
                            // The analysis line is a second six-space line inside the shop order
                            // region.
                            _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgAnalysisResult,
                                propertyValue);
                        }
                    }
                }
                // Progress 6, reported even when no shop order is linked.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Work Order
                // Work Order, Active Separate and Active Round all take their key from WO_NO.
                connectedObjectValue = GetConnectedObjectValue("WorkOrder");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // A work order is looked up by WO_NO alone, and the same value is printed when
                    // found.
                    GetWorkOrderInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    // Shown under msgWorkOrd.
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgWorkOrd, propertyValue);
                }
                // Progress 7.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Active Separate
                connectedObjectValue = GetConnectedObjectValue("ActiveSeparate");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Active Separate takes the same WO_NO key part as Work Order but goes through
                    // its own helper.
                    GetActiveSeparateInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgWorkOrd, propertyValue);
                }
                // Progress 8.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Project
                connectedObjectValue = GetConnectedObjectValue("Project");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The key keeps its braces, which is the form GetLUInformation receives for
                    // its parameters. The Person and Employee lookups pass null because they need
                    // no key.
                    Dictionary<string, string> ht = new Dictionary<string, string>();
                    // Only one key part is passed, so the dictionary holds a single braced entry.
                    ht.Add("{PROJECT_ID}", Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", connectedObjectValue));
                    // Unlike the helper-based blocks, Project and Supplier go through the shared
                    // utility, so the next two lines copy the count and message from
                    // utility.Result.
                    utility.GetLUInformation("Project", ht, doc);
                    _rowCount = utility.Result.RowCount;
                    _displayErrorMessage = utility.Result.DisplayErrorMessage;
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgProject, propertyValue);
                }
                // Progress 9.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Supplier
                // IFS_10 stores the supplier link under SupplierInfoGeneral. Every other version
                // uses SupplierInfo. Both carry SUPPLIER_ID.
                connectedObjectValue = Globals.AGlobal.Connection.IFSVersion == Welralin.Fnd.Base.ADDOIFSVersion.IFS_10
                    ? GetConnectedObjectValue("SupplierInfoGeneral")
                    : GetConnectedObjectValue("SupplierInfo");
                // Either link name yields the same SUPPLIER_ID key part, so the rest of the block
                // does not depend on the version.
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    Dictionary<string, string> ht = new Dictionary<string, string>();
                    // The supplier key uses the braced name {SUPPLIER_ID}, the same form as the
                    // Project dictionary.
                    ht.Add("{SUPPLIER_ID}", Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", connectedObjectValue));
                    utility.GetLUInformation("Supplier", ht, doc);
                    _rowCount = utility.Result.RowCount;
                    _displayErrorMessage = utility.Result.DisplayErrorMessage;
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgSupplier, propertyValue);
                }
                // Progress 10, whichever link name was used.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Sales Quotation
                connectedObjectValue = GetConnectedObjectValue("OrderQuotation");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The sales quotation comes from the OrderQuotation link and is keyed by
                    // QUOTATION_NO.
                    GetSalesQuotationInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgSalesQuotation,
                        propertyValue);
                }
                // Progress 11.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Purchase Order
                connectedObjectValue = GetConnectedObjectValue("PurchaseOrder");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Purchase orders are keyed by ORDER_NO, the same key part name the customer
                    // and shop orders use, but it is read from the PurchaseOrder link.
                    GetPurchaseOrderInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgPurchaseOrd, propertyValue);
                }
                // Progress 12.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Material Requisition
                connectedObjectValue = GetConnectedObjectValue("MaterialRequisition");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Material requisitions are also keyed by ORDER_NO, read from their own link.
                    GetMaterialRequisitionInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ORDER_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgMatReq, propertyValue);
                }
                // Progress 13.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Mass communication
                connectedObjectValue = GetConnectedObjectValue("CCcMassComObjectHead");
                // The value is never null, so comparing with the empty string behaves the same as
                // the IsNullOrEmpty test in the other blocks.
                if (connectedObjectValue != "")
                {
                    // Mass communication heads are keyed by MASS_COM_ID.
                    GetMassCommunicationHead(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgMassComm, propertyValue);
                }
                // Progress 14, the last step before extended metadata.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Extended Metadata

                // Extended metadata is fetched with the document number, whether or not any object
                // is linked. No progress step is reported for it.
                GetExtendedMetadata(docId);

                #endregion Extended Metadata

                #region Budget Version
                connectedObjectValue = GetConnectedObjectValue("BudgetVersion");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The budget version lookup takes four key parts in this order: version, year,
                    // ledger and company.
                    GetBudgetVersion(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("BUDGET_YEAR", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("LEDGER_ID", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("COMPANY", connectedObjectValue));
                    // Only BUDGET_VERSION is shown; year, ledger and company serve only the
                    // lookup.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = "";
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgBudgetVersion,
                        propertyValue);
                }
                // Progress 15.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Support Variance
                connectedObjectValue = GetConnectedObjectValue("SupportVariance");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Support variances are keyed by ISSUE_ID.
                    GetSupportVariance(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgSupportVariance,
                        propertyValue);
                }
                // Progress 16.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Active Round
                connectedObjectValue = GetConnectedObjectValue("ActiveRound");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Active Round is the third block keyed by WO_NO.
                    GetActiveRound(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("WO_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgActiveRound,
                        propertyValue);
                }
                // Progress 17. The next progress call, after the subject and folder blocks,
                // receives 18.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Document Subject
                connectedObjectValue = GetConnectedObjectValue("DocSubject");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The three subject key parts are logged before the lookup so they can be
                    // compared with what GetDocSubject receives.
                    WelralinDebug.Instance.WriteLine("SUBJECT_NO: " + Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", connectedObjectValue));
                    WelralinDebug.Instance.WriteLine("SUBJECT_REV: " + Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", connectedObjectValue));
                    WelralinDebug.Instance.WriteLine("SUBJECT_VER: " + Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", connectedObjectValue));
                    // Subject and folder are the only linked-object blocks here that report no
                    // progress step of their own.
                    GetDocSubject(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", connectedObjectValue));
                    // The subject is shown by SUBJECT_NO; revision and version serve only the
                    // lookup and the log.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgDocumentSubject,
                        propertyValue);
                }
                #endregion

                #region Document Folder
                connectedObjectValue = GetConnectedObjectValue("DocFolder");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The folder sequence is logged before the lookup for the same reason as the
                    // subject keys.
                    WelralinDebug.Instance.WriteLine("FOLDER_SEQUENCE: " + Fnd.Library.WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", connectedObjectValue));
                    // The folder is looked up by its FOLDER_SEQUENCE alone.
                    GetDocFolder(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", connectedObjectValue));
                    // The same FOLDER_SEQUENCE is printed when a row was found.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgDocumentSubject,
                        propertyValue);
                }
                #endregion

                #region CC Case
                connectedObjectValue = GetConnectedObjectValue("CcCase");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // CC cases are keyed by CASE_ID.
                    GetCcCase(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CASE_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CASE_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCcCase, propertyValue);
                }
                // Progress 18 comes directly after 17, because the subject and folder blocks
                // report no step.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Part Catalog
                connectedObjectValue = GetConnectedObjectValue("PartCatalog");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The part catalog entry is keyed by PART_NO, the same key part name that
                    // Engineering Part Revision uses.
                    GetPartCatalog(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PART_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PART_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgPartCatalog,
                        propertyValue);
                }
                // Progress 19.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Return Material
                connectedObjectValue = GetConnectedObjectValue("ReturnMaterial");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Return material is keyed by RMA_NO.
                    GetReturnMaterial(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("RMA_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("RMA_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgReturnMaterial,
                        propertyValue);
                }
                // Progress 20.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Analysis Result
                connectedObjectValue = GetConnectedObjectValue("Analysis");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // This block uses the ANALYSIS_NO of a directly linked Analysis object. It is
                    // separate from the number read from the shop order's property, and both print
                    // under msgAnalysisResult.
                    GetAnalysisResult(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgAnalysisResult,
                        propertyValue);
                }
                // Progress 21.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Maint Task
                connectedObjectValue = GetConnectedObjectValue("MaintTask");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Maintenance tasks are keyed by TASK_NO.
                    GetMaintTask(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("TASK_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("TASK_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgMaintTask, propertyValue);
                }
                // Progress 22.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region TenderSubmission
                connectedObjectValue = GetConnectedObjectValue("ConCustomerTender");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The tender key has three parts. Only CONTRACT_NO is shown in the text.
                    GetTenderSubmission(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CUSTOMER_LINE_NO", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", connectedObjectValue));
                    // Only the contract number is printed when found, so two tenders on one
                    // contract show the same text.
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgTenderSubmission,
                        propertyValue);
                }
                // Progress 23.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region SubProject
                connectedObjectValue = GetConnectedObjectValue("SubProject");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The sub-project is looked up with both project and sub-project IDs. Only
                    // PROJECT_ID is shown.
                    GetSubProject(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("SUB_PROJECT_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgSubProject, propertyValue);
                }
                // Progress 24.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Pm Action
                connectedObjectValue = GetConnectedObjectValue("PmAction");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The PM action is keyed by number and revision. Only PM_NO is shown.
                    GetPmAction(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PM_NO", connectedObjectValue),
                        Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PM_REVISION", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PM_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgPmAction, propertyValue);
                }
                // Progress 25.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Equipment
                connectedObjectValue = GetConnectedObjectValue("EquipmentObject");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Equipment needs the site CONTRACT as well as MCH_CODE. The text shows
                    // MCH_CODE.
                    GetEquipment(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CONTRACT", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("MCH_CODE", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("MCH_CODE", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgEquipment, propertyValue);
                }
                // Progress 26.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Customer Info
                connectedObjectValue = GetConnectedObjectValue("CustomerInfo");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Customer info is keyed by CUSTOMER_ID.
                    GetCustomerInfo(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCustomerInfo,
                        propertyValue);
                }
                // Progress 27.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Activity
                connectedObjectValue = GetConnectedObjectValue("Activity");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Activities are keyed by ACTIVITY_SEQ.
                    GetActivity(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgActivity, propertyValue);
                }
                // Progress 28.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Sales Contract
                connectedObjectValue = GetConnectedObjectValue("SalesContract");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Sales contracts are keyed by CONTRACT_NO, the same key part name the tender
                    // block shows.
                    GetSalesContract(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgSalesContract,
                        propertyValue);
                }
                // Progress 29.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Company Object
                connectedObjectValue = GetConnectedObjectValue("Company");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Company objects are keyed by COMPANY.
                    GetCompanyObject(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("COMPANY", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("COMPANY", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgCompanyObject,
                        propertyValue);
                }
                // Progress 30.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Package Object
                connectedObjectValue = GetConnectedObjectValue("DocPackageId");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The link name is DocPackageId, but the key part read is PACKAGE_NO.
                    GetPackageObject(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgPackageObject,
                        propertyValue);
                }
                // Progress 31.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Work Order Quotation
                connectedObjectValue = GetConnectedObjectValue("WorkOrderQuotation");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Work order quotations are keyed by QUOTATION_ID, not the QUOTATION_NO used
                    // for sales quotations.
                    GetWorkOrderQuotation(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgWorkOrderQuotation,
                        propertyValue);
                }
                // Progress 32.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Incident Case
                connectedObjectValue = GetConnectedObjectValue("CIncidentCase");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // Incident cases come from the CIncidentCase link and are keyed by
                    // INCIDENT_REFERENCE_NO.
                    GetIncidentCase(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgIncidentCase,
                        propertyValue);
                }
                // Progress 33.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                #region Engineering Part Revision
                connectedObjectValue = GetConnectedObjectValue("EngPartRevision");
                if (!string.IsNullOrEmpty(connectedObjectValue))
                {
                    // The engineering part is keyed by number and revision. Only PART_NO is shown.
                    GetEngPartRevision(doc, Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PART_NO", connectedObjectValue), Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PART_REV", connectedObjectValue));
                    propertyValue = _rowCount > 0
                        ? Fnd.Library.WelralinClientSys.GetKeyReferenceValue("PART_NO", connectedObjectValue)
                        : JaltaRix.Properties.Resources.msgNoInfoFound;
                    if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
                    {
                        propertyValue = JaltaRix.Properties.Resources.msgAccessDenied;
                        _displayErrorMessage = string.Empty;
                    }
                    _infoText = _infoText + string.Format("      {0} {1}\n", JaltaRix.Properties.Resources.msgEngPartRevision,
                        propertyValue);
                }
                // Progress 34, the last of 35 progress calls on the full path, counting from 0.
                NotificationProgress(_infoText, progressCounter++);
                #endregion

                // Mapped properties are refreshed once, after every linked object has been written
                // and still inside the try.
                RefreshMappedProperties();
                #endregion
            }
            catch (Exception)
            {
                // An exception anywhere in the full path lands here. The text so far is passed on,
                // the post-hook and the hyperlink and shape fill are skipped, and false is
                // returned.
                TerminateGetInfo(current, doc, application, _infoText);
                return (false);
            }

            //Fill hyperlink tags
            if (Globals.AGlobal.Connection.IFSVersion != Welralin.Fnd.Base.ADDOIFSVersion.IFS_COMMON)
            {
                // On the full path, AddUnSupportedAndCustomProperties also depends on the version
                // check, unlike the short path where it always runs.
                AddUnSupportedAndCustomProperties();
                // Hyperlinks are filled after unsupported and custom properties are added, and
                // shape controls come last.
                FillAllHyperlinks();

                //Fill Shape tags
                FillShapeControls();
            }
            // The post-hook runs before TerminateGetInfo, so it sees the run's final text and
            // properties.
            OnPostGetDocumentInfo();
            // The cursor saved at the start is restored here together with the final text.
            TerminateGetInfo(current, doc, application, _infoText);
            // The elapsed time covers the whole run, from the first reset to completion, and is
            // written to the debug log.
            sw.Stop();
            // The log line has the same format as on the short path and is measured from the
            // stopwatch started at the top.
            WelralinDebug.Instance.WriteLine(JaltaRix.Properties.Resources.msgComplete + " Elapsed time: " + sw.Elapsed.ToString());
            // True is returned once the notification is finished, whether or not any linked object
            // was found.
            return (true);
        }
        #endregion
    }
}
