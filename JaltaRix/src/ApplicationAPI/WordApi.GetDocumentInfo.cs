/*
 * Gathers record data for an open Word document, writes it into the document and builds a text
 * summary that is reported step by step and finally handed to TerminateGetInfo. A run checks the
 * connection, sets general properties, and looks up the sender person and the employee. It then
 * reads the checked-out flags. A document not checked out through NativeIFS or SharePoint takes a
 * short finish. A checked-out one gets its key properties and then a pass over each connected
 * object type in a fixed order. Each lookup leaves _rowCount and _displayErrorMessage in shared
 * fields, and the summary line written after it reads them, so the order of calls matters. Any
 * exception in the main block ends the run with false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic;
using Welralin.Fnd.Office;
using WelralinFndWPF;
using WelralinFndWPF.Notifications;
using JaltaRix.Logic;
using JaltaRix.Properties;
using Microsoft.Office.Interop.Word;
using Window = Microsoft.Office.Interop.Word.Window;

namespace JaltaRix.ApplicationAPI
{
	public partial class WordApi : WelralinBaseApi, IApplicationApi
	{
		/// <summary>
		/// Returns true from either successful end: the short finish for a document that is not
		/// checked out, or the full pass over connected objects. Returns false when there is no
		/// connection or when an exception reaches one of the catch blocks. Every return is
		/// preceded by a TerminateGetInfo call that receives the cursor saved on entry, the
		/// document, its application and a message.
		/// </summary>
		public bool GetDocumentInfo(Document doc)
		{
			//Clear previous notification messages
			_notification.SubNotifications.Clear();
			// Heading and subheading are set in upper case before the connection check, so they
			// are already in place when the run stops early.
			_notification.Heading = Resources.hdrToastGetInfo_Text.ToUpper();
			_notification.Subheading = Resources.subhdrToastFetchingPropertirs.ToUpper();

			// The stopwatch only feeds the elapsed-time debug line written at each successful end;
			// the false paths log no timing.
			var stopWatch = Stopwatch.StartNew();
			// _infoText, _displayErrorMessage and _analysisNo are instance fields shared with
			// other parts of WordApi. They are reset here so values from an earlier run cannot
			// leak into this run's summary or access checks.
			_infoText = string.Empty;
			_displayErrorMessage = string.Empty;
			_analysisNo = string.Empty;

			// The cursor in use on entry is saved so that every exit path can pass it to
			// TerminateGetInfo; the wait cursor is set until then.
			var currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			var app = doc.Application;
			// Screen updating is switched off for the whole run, and this application object is
			// passed to TerminateGetInfo on each exit.
			app.ScreenUpdating = false;
			try
			{
				// Any exception from setting Pagination is swallowed, so the run continues with
				// pagination left as it was.
				app.Options.Pagination = false;
			}
			catch
			{
				// ignored
			}
			// This line runs before the main try block, so an exception here reaches the caller
			// directly instead of becoming a false result.
			app.StatusBar = Resources.msgGetInfo;

			try
			{
				// _docID is cleared before any check, so a run that ends early keeps no document
				// identifier from an earlier run.
				_docID = string.Empty;

				//Create common api
				var api = new WelralinCommonApi(_appWord, _aDoc);

				//Check if connection is established
				if (!Globals.AGlobal._gConnection.Connected)
				{
					// Without a connection the run stops before the notification is shown, before
					// _aData is set and before any property is written, and the not-connected
					// message is passed as the final text.
					TerminateGetInfo(currentCursor, doc, app, Resources.msgNotConnected);
					return false;
				}
				// In silent mode the notification is not shown, but the rest of the run, including
				// every NotificationProgress call, proceeds the same.
				if (!_silent)
				{
					//Show notification
					_notification.Show();
				}

                // _aData is taken from the global database access object only after the connection
                // check has passed.
                _aData = Globals.AGlobal._gDbAccess;

                // The summary opens with a newline. Person, employee and document entries are then
                // indented by three spaces, and connected-object entries by six, which gives a
                // two-level list.
                _infoText = "\n";

				// General document properties are set before the version-specific letter date and
				// before any lookup.
				SetGeneralDocProperties(doc);

                // The letter date is fetched only when the connection reports IFSCLOUD; every
                // other version skips it.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFSCLOUD)
                {
                    GetLetterDate(doc);
                };

                // i counts progress steps. It is passed to NotificationProgress and then
                // incremented, so the first call receives 0 and the second 1. A step whose block
                // was skipped still advances it.
                var i = 0;
				string infoValue;

				//Get sender person
				try
				{
					// The person lookup passes null as the parameter dictionary. The Project and
					// Supplier lookups below instead pass a dictionary keyed by a braced name such
					// as {PROJECT_ID}.
					api.GetLUInformation("Person", null, doc);
					// RowCount and DisplayErrorMessage are copied into fields because the summary
					// logic here and in later steps reads the fields, not api.Result.
					_rowCount = api.Result.RowCount;
					_displayErrorMessage = api.Result.DisplayErrorMessage;

					// When at least one row came back, the shown value is the PERS_IDENTITY custom
					// property read through _aDoc; with zero rows it is the no-info text.
					infoValue = _rowCount > 0 ? ((WelralinDocumentBase)_aDoc).GetCustomProperty(doc, "PERS_IDENTITY") : Resources.msgNoInfoFound;
					// An IndexOf result above zero means _errorFraction occurs in the message
					// after its first character, and it swaps the value for the access-denied
					// text. The message is then cleared so that the same error cannot mark a later
					// entry that reads _displayErrorMessage before a new lookup overwrites it.
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					// Each top-level entry is three spaces, the label, a space, the value and a
					// newline.
					_infoText += $"   {Resources.msgPersIdent} " + infoValue + "\n";
				}
				catch (Exception ex)
				{
					// A failure in the person lookup ends the run here with the exception message
					// as the final text, so the employee lookup and every later step are skipped.
					TerminateGetInfo(currentCursor, doc, app, ex.Message);
					return false;
				}

				// First progress step, index 0, reported after the person entry is appended.
				NotificationProgress(_infoText, i++);

				//Get employee data
				try
				{
					// The employee lookup follows the same pattern as the person lookup and shows
					// PERS_EMP_NO when rows were found.
					api.GetLUInformation("Employee", null, doc);
					_rowCount = api.Result.RowCount;
					_displayErrorMessage = api.Result.DisplayErrorMessage;

					infoValue = _rowCount > 0 ? ((WelralinDocumentBase)_aDoc).GetCustomProperty(doc, "PERS_EMP_NO") : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"   {Resources.msgEmployeeNo} " + infoValue + "\n";
				}
				catch (Exception ex)
				{
					// As with the person lookup, an exception here ends the run with false before
					// any document property is inserted.
					TerminateGetInfo(currentCursor, doc, app, ex.Message);
					return false;
				}

				NotificationProgress(_infoText, i++);

				// The (bool) unbox throws if Welralin_DocCheckedOut is missing or not a bool. That
				// exception lands in the outer catch, and the run then ends with false.
				var stop = (bool)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOut");
				// A null application name fails both comparisons below, so such a document takes
				// the short finish.
				var applicationName = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocCheckedOutByApp");
				string docNo;
				// Only a checked-out document whose application name is exactly NativeIFS or
				// SharePoint continues to the full pass. The string comparison is ordinal and
				// case-sensitive, and any other name takes the short finish in the else branch.
				if (stop && (applicationName == "NativeIFS" || applicationName == "SharePoint"))
				{

					// If Value returns null for any of these four keys, ToString throws and the
					// outer catch ends the run with false.
					var docClass = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocClass").ToString();
					var numberValue = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo").ToString();
					var revision = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocRevision").ToString();
					var sheet = Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocSheet").ToString();

					// The four parts are inserted as document properties before the approval
					// lookup, which receives the same four strings, and before the issue lookup,
					// which receives only the document.
					InsertDocProperty(docClass, "DOC_CLASS");
					InsertDocProperty(numberValue, "DOC_NUMBER");
					InsertDocProperty(revision, "DOC_REVISION");
					InsertDocProperty(sheet, "DOC_SHEET");

					// docNo is assigned only in this branch, and the else branch always returns,
					// so docNo is definitely set when GetExtendedMetadata reads it later. This is
					// a direct string cast, so a non-string Welralin_DocNo value throws here and
					// ends the run through the outer catch.
					docNo = (string)Globals.AGlobal._docProp.PropertyCollection.Value("Welralin_DocNo");

					// With class A, number 100, revision 1 and sheet 2, this gives Doc ID: A - 100
					// - 1 - 2.
					_docID = $"Doc ID: {docClass} - {numberValue} - {revision} - {sheet}";

					GetDocumentApproval(doc, docClass, numberValue, revision, sheet);
					GetDocumentIssue(doc);

					// The document entry is appended only after both the approval and the issue
					// lookups have run.
					_infoText += $"   {Resources.msgDocument} {docNo}\n";
				}
				else
				{
                    // The short finish adds unsupported and custom properties for every version.
                    // It fills hyperlinks, media items and bar code images only when the
                    // connection is not IFSCLOUD.
                    AddUnSupportedAndCustomProperties();
                    _infoText += $"   {Resources.msgNoDocInfoFound}\n";

                    if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFSCLOUD)
                    {
                        FillAllHyperlinks();
                        FillAllMediaItems();
                        FillAllBarCodeImages();
                    }
                    // OnPostGetDocumentInfo runs just before TerminateGetInfo on both successful
                    // paths.
                    OnPostGetDocumentInfo();

					// Unlike the normal end, this path does not set the status bar to the complete
					// message after TerminateGetInfo.
					TerminateGetInfo(currentCursor, doc, app, _infoText);

					stopWatch.Stop();
					WelralinDebug.Instance.WriteLine($"{Resources.msgComplete} Elapsed time: {stopWatch.Elapsed}");
					
					return true;
				}

				// infoText2 holds each connected object's key reference string in turn, and it
				// starts empty for the technical-characteristics step.
				var infoText2 = string.Empty;

				// Technical characteristics load only when an UpdateUDA property exists or
				// Welralin_DocUpdated is "0". They are filled only when
				// HasAnyUdaPropertyWithValue(dt) is false, so UDA values already present are left
				// alone.
				if ((Globals.AGlobal.DocProperties.PropertyCollection.Item("UpdateUDA") != null) ||(((WelralinDocumentBase)_aDoc).GetCustomProperty(_appWord.ActiveDocument, "Welralin_DocUpdated") == "0"))
				{
					// The DataTable is disposed when the block ends. A null result is allowed by
					// the using statement and is checked again before FillCharacteristics.
					using (var dt = GetTechnicalCharacteristics())
					{
						if (!HasAnyUdaPropertyWithValue(dt))
						{
							// This method stores no new lookup result in _rowCount or
							// _displayErrorMessage between the employee step and this line.
							// Whatever they hold at this point decides whether the value or the
							// no-info text is shown.
							infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("TECHNICAL_CHARACTERISTICS", infoText2) : Resources.msgNoInfoFound;
							if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
							{
								infoValue = Resources.msgAccessDenied;
								_displayErrorMessage = string.Empty;
							}
							_infoText += $"   {Resources.msgTechnicalCharacteristics} " + infoValue + "\n";

							// Characteristics are filled only when the table exists and has at
							// least one row; an empty table still leaves the summary entry added
							// above.
							if (dt != null && dt.Rows.Count > 0)
							{
								FillCharacteristics(dt);
							}
						}
					}
                    
                }
                // This progress step runs whether or not the UDA condition was met.
                NotificationProgress(_infoText, i++);

				//Get document connections
				api.GetConnectedObjects(ref _infoCurrent);

				// The connection lookup above fills _infoCurrent by reference. Each block below
				// runs only when GetConnectedObjectValue returns a non-empty key reference string
				// for its type.
				_rowCount = api.Result.RowCount;
				_displayErrorMessage = api.Result.DisplayErrorMessage;        

				// A row count of zero selects the no-connections text. Any other count selects the
				// connected-objects heading, under which the six-space entries follow.
				_infoText += $"   {(_rowCount == 0 ? Resources.msgConnObjNone : Resources.msgConnObj)}\n";

				// Built-in properties are set after the connection lookup and before any connected
				// object is resolved.
				SetBuiltInProperties(doc);

				NotificationProgress(_infoText, i++);

				//=========================================================================
				//Document connections (standard)
				//=========================================================================
				//CompanyPerson
				infoText2 = GetConnectedObjectValue("CompanyPerson");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Company ID and employee number are pulled from the key reference string and
					// both go to the lookup, but the entry shows only EMP_NO.
					GetEmployeePerson(doc, WelralinClientSys.GetKeyReferenceValue("COMPANY_ID", infoText2), WelralinClientSys.GetKeyReferenceValue("EMP_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("EMP_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgEmployeePerson} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//CustomerOrderLine
				infoText2 = GetConnectedObjectValue("CustomerOrderLine");
				// A customer order line connection also resolves its parent order from the same
				// ORDER_NO, so the plain CustomerOrder connection is consulted only when no order
				// line is connected.
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetCustomerOrderLineInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("LINE_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("LINE_ITEM_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("REL_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) + " - " + WelralinClientSys.GetKeyReferenceValue("LINE_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgCustOrdLine} " + infoValue + "\n";

					// This second lookup overwrites _rowCount and _displayErrorMessage, so the
					// entry below is judged by the order result, not the line result.
					GetCustomerOrderInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgCustOrdRelatedToLine} " + infoValue + "\n";
				}
				else
				{
					//CustomerOrder
					infoText2 = GetConnectedObjectValue("CustomerOrder");
					// Reached only when the order-line key reference was empty.
					if (!string.IsNullOrEmpty(infoText2))
					{
						GetCustomerOrderInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2));
						infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) : Resources.msgNoInfoFound;
						if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
						{
							infoValue = Resources.msgAccessDenied;
							_displayErrorMessage = string.Empty;
						}
						_infoText += $"      {Resources.msgCustOrd} " + infoValue + "\n";
					}
				}

				NotificationProgress(_infoText, i++);

				//Shop order
				infoText2 = GetConnectedObjectValue("ShopOrd");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Shop orders are keyed by order, release and sequence number, and only
					// ORDER_NO is shown.
					GetShopOrderInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("RELEASE_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgShopOrd} " + infoValue + "\n";

					// The analysis step needs rows from the shop order lookup and a non-empty
					// SO_QA_ANALYSIS_NO custom property. That property value is kept in
					// _analysisNo.
					if (_rowCount > 0)
					{
						//Get possible analysis details for shop order
						_analysisNo = ((WelralinDocumentBase)_aDoc).GetCustomProperty(doc, "SO_QA_ANALYSIS_NO");
						if (!string.IsNullOrEmpty(_analysisNo))
						{
							// GetAnalysisResult receives the analysis number read from the custom
							// property, not one from the key reference string.
							GetAnalysisResult(doc, _analysisNo);
							infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", infoText2) : Resources.msgNoInfoFound;
							if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
							{
								infoValue = Resources.msgAccessDenied;
								_displayErrorMessage = string.Empty;
							}
							_infoText += $"      {Resources.msgAnalysisResult} " + infoValue + "\n";
						}
					}
				}

				NotificationProgress(_infoText, i++);

				//Work order
				infoText2 = GetConnectedObjectValue("WorkOrder");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Work orders are looked up by WO_NO alone.
					GetWorkOrderInfo(doc, WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgWorkOrd} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Active Separate
				infoText2 = GetConnectedObjectValue("ActiveSeparate");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Active separate connections are also keyed by WO_NO but resolved through
					// their own helper.
					GetActiveSeparateInfo(doc, WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgWorkOrd} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Primary Project
				infoText2 = GetConnectedObjectValue("Project");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// The braced key is the placeholder name that GetLUInformation receives, and
					// its value is PROJECT_ID from the key reference string.
					var parameters = new Dictionary<string, string> { { "{PROJECT_ID}", WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", infoText2) } };
					api.GetLUInformation("Project", parameters, doc);
					_rowCount = api.Result.RowCount;
					_displayErrorMessage = api.Result.DisplayErrorMessage;

					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgProject} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Supplier
				infoText2 = Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS10 ? GetConnectedObjectValue("SupplierInfoGeneral") : GetConnectedObjectValue("SupplierInfo");
				if (!string.IsNullOrEmpty(infoText2))
				{
					var parameters = new Dictionary<string, string> { { "{SUPPLIER_ID}", WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", infoText2) } };
					// The supplier lookup goes through the common api with a braced SUPPLIER_ID
					// parameter, like the project lookup.
					api.GetLUInformation("Supplier", parameters, doc);
					_rowCount = api.Result.RowCount;
					_displayErrorMessage = api.Result.DisplayErrorMessage;

					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUPPLIER_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgSupplier} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Sales Quotation
				infoText2 = GetConnectedObjectValue("OrderQuotation");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetSalesQuotationInfo(doc, WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgSalesQuotation} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Purchase Order
				infoText2 = GetConnectedObjectValue("PurchaseOrder");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetPurchaseOrderInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgPurchaseOrd} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Material Requisition
				infoText2 = GetConnectedObjectValue("MaterialRequisition");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetMaterialRequisitionInfo(doc, WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ORDER_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgMatReq} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);
 
				//Mass communication
				infoText2 = GetConnectedObjectValue("CCcMassComObjectHead");
				if (infoText2 != "")
				{
					GetMassCommunicationHead(doc, WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("MASS_COM_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgMassComm} " + infoValue + "\n";
				}
				// After this step GetExtendedMetadata is called with docNo from the checked-out
				// branch. It has no progress step of its own.
				NotificationProgress(_infoText, i++);

				//Extended metadata document bookmakrs
				GetExtendedMetadata(docNo);

				//Budget version
				infoText2 = GetConnectedObjectValue("BudgetVersion");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Budget versions are keyed by version, year, ledger and company, and only
					// BUDGET_VERSION is shown.
					GetBudgetVersion(doc, WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", infoText2), WelralinClientSys.GetKeyReferenceValue("BUDGET_YEAR", infoText2), WelralinClientSys.GetKeyReferenceValue("LEDGER_ID", infoText2), WelralinClientSys.GetKeyReferenceValue("COMPANY", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("BUDGET_VERSION", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgBudgetVersion} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Support variance
				infoText2 = GetConnectedObjectValue("SupportVariance");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetSupportVariance(doc, WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ISSUE_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgSupportVariance} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Active Round
				infoText2 = GetConnectedObjectValue("ActiveRound");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetActiveRound(doc, WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("WO_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgActiveRound} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);


				//Document Subject
				infoText2 = GetConnectedObjectValue("DocSubject");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Subject number, revision and version are written to the debug log before the
					// lookup, and all three are passed to GetDocSubject.
					WelralinDebug.Instance.WriteLine("SUBJECT_NO: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", infoText2));
					WelralinDebug.Instance.WriteLine("SUBJECT_REV: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", infoText2));
					WelralinDebug.Instance.WriteLine("SUBJECT_VER: " + WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", infoText2));
					GetDocSubject(doc, WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", infoText2),
						WelralinClientSys.GetKeyReferenceValue("SUBJECT_REV", infoText2),
						WelralinClientSys.GetKeyReferenceValue("SUBJECT_VER", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("SUBJECT_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgDocumentSubject} " + infoValue + "\n";
				}

				//Document Folder
				infoText2 = GetConnectedObjectValue("DocFolder");
				// Document subject and document folder share one progress step, the one after the
				// folder block.
				if (!string.IsNullOrEmpty(infoText2))
				{
					WelralinDebug.Instance.WriteLine("FOLDER_SEQUENCE: " + WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", infoText2));
					GetDocFolder(doc, WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("FOLDER_SEQUENCE", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgDocumentSubject} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Case
				infoText2 = GetConnectedObjectValue("CcCase");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetCcCase(doc, WelralinClientSys.GetKeyReferenceValue("CASE_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CASE_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgCcCase} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//PartCatalog
				infoText2 = GetConnectedObjectValue("PartCatalog");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetPartCatalog(doc, WelralinClientSys.GetKeyReferenceValue("PART_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PART_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgPartCatalog} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//ReturnMaterial
				infoText2 = GetConnectedObjectValue("ReturnMaterial");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetReturnMaterial(doc, WelralinClientSys.GetKeyReferenceValue("RMA_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("RMA_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgReturnMaterial} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//AnalysisResult
				infoText2 = GetConnectedObjectValue("Analysis");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// The Analysis connection calls GetAnalysisResult independently of the
					// shop-order analysis above, so a document with both runs it twice.
					GetAnalysisResult(doc, WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ANALYSIS_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgAnalysisResult} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Maintenance task
				infoText2 = GetConnectedObjectValue("MaintTask");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetMaintTask(doc, WelralinClientSys.GetKeyReferenceValue("TASK_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("TASK_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgMaintTask} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				// CustomerTender
				infoText2 = GetConnectedObjectValue("ConCustomerTender");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Tender submissions are keyed by contract, customer line and sequence number,
					// and only CONTRACT_NO is shown.
					GetTenderSubmission(doc, WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", infoText2),
						WelralinClientSys.GetKeyReferenceValue("CUSTOMER_LINE_NO", infoText2),
						WelralinClientSys.GetKeyReferenceValue("SEQUENCE_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgTenderSubmission} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//SubProject
				infoText2 = GetConnectedObjectValue("SubProject");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// The sub-project lookup takes both project and sub-project IDs, and the entry
					// shows PROJECT_ID.
					GetSubProject(doc, WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", infoText2), WelralinClientSys.GetKeyReferenceValue("SUB_PROJECT_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PROJECT_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgSubProject} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);
				//PmAction
				infoText2 = GetConnectedObjectValue("PmAction");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// Both the PM number and the revision go to the lookup, and only PM_NO is
					// shown.
					GetPmAction(doc, WelralinClientSys.GetKeyReferenceValue("PM_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("PM_REVISION", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PM_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgPmAction} " + infoValue + "\n";
				}
				NotificationProgress(_infoText, i++);

				//Equipment
				infoText2 = GetConnectedObjectValue("EquipmentObject");
				if (!string.IsNullOrEmpty(infoText2))
				{
					// The equipment lookup takes CONTRACT and MCH_CODE, and the entry shows
					// MCH_CODE.
					GetEquipment(doc, WelralinClientSys.GetKeyReferenceValue("CONTRACT", infoText2), WelralinClientSys.GetKeyReferenceValue("MCH_CODE", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("MCH_CODE", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgEquipment} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//CustomerInfo
				infoText2 = GetConnectedObjectValue("CustomerInfo");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetCustomerInfo(doc, WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CUSTOMER_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgCustomerInfo} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Activity
				infoText2 = GetConnectedObjectValue("Activity");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetActivity(doc, WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("ACTIVITY_SEQ", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgActivity} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Sales contract
				infoText2 = GetConnectedObjectValue("SalesContract");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetSalesContract(doc, WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("CONTRACT_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgSalesContract} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Company
				infoText2 = GetConnectedObjectValue("Company");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetCompanyObject(doc, WelralinClientSys.GetKeyReferenceValue("COMPANY", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("COMPANY", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgCompanyObject} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Document package id
				infoText2 = GetConnectedObjectValue("DocPackageId");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetPackageObject(doc, WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PACKAGE_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgPackageObject} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				// Incident case
				infoText2 = GetConnectedObjectValue("CIncidentCase");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetIncidentCase(doc, WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("INCIDENT_REFERENCE_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgIncidentCase} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Engineering PartRevision
				infoText2 = GetConnectedObjectValue("EngPartRevision");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetEngPartRevision(doc, WelralinClientSys.GetKeyReferenceValue("PART_NO", infoText2), WelralinClientSys.GetKeyReferenceValue("PART_REV", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("PART_NO", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgEngPartRevision} " + infoValue + "\n";
				}

				NotificationProgress(_infoText, i++);

				//Work Order Quotation
				infoText2 = GetConnectedObjectValue("WorkOrderQuotation");
				if (!string.IsNullOrEmpty(infoText2))
				{
					GetWorkOrderQuotation(doc, WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", infoText2));
					infoValue = _rowCount > 0 ? WelralinClientSys.GetKeyReferenceValue("QUOTATION_ID", infoText2) : Resources.msgNoInfoFound;
					if (_displayErrorMessage.IndexOf(_errorFraction) > 0)
					{
						infoValue = Resources.msgAccessDenied;
						_displayErrorMessage = string.Empty;
					}
					_infoText += $"      {Resources.msgWorkOrderQuotation} " + infoValue + "\n";
				}

				// Last progress step of the connected-object pass.
				NotificationProgress(_infoText, i++);

				//Show warning that property length exceed maxlength of content control if any property is exceeding
				foreach (WelralinDocProperty prop in Globals.AGlobal._docProp.PropertyCollection)
				{
					// Each property flagged as exceeding its content control length adds one
					// warning sub-notification naming the property. Its value is then written into
					// every matching control.
					if (prop.MaxLengthExceeded)
					{
						_notification.AddSubNotification(Resources.msgWarningHeader_Text, string.Format(Resources.propertyLengthExceeds_Warning, prop.Name));

						//Search control in main body
						foreach (ContentControl control in _appWord.ActiveDocument.ContentControls.Cast<ContentControl>().Where(
							cc => cc.Tag == "EXCEEDLENGTH" && cc.Title == prop.Name))
						{
							// Matching controls carry the EXCEEDLENGTH tag and a title equal to
							// the property name. If prop.Value is null, ToString throws and the
							// outer catch ends the run.
							FillContentControl(control, prop.Value.ToString());
						}
						//Search  in header and footer
						foreach (Section section in _appWord.ActiveDocument.Sections)
						{
							//header
							foreach (ContentControl control in section.Headers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Tag == "EXCEEDLENGTH" && cc.Title == prop.Name))
							{
								// Only the primary header and footer of each section are searched;
								// first-page and even-page headers and footers are not.
								FillContentControl(control, prop.Value.ToString());
							}
							//footer
							foreach (ContentControl control in section.Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.ContentControls.Cast<ContentControl>().Where(cc => cc.Tag == "EXCEEDLENGTH" && cc.Title == prop.Name))
							{
								FillContentControl(control, prop.Value.ToString());
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                // Any exception in the main block ends here with its message as the final text,
                // skipping all post-processing. This covers a failed cast, a null property value
                // or a lookup error outside the per-lookup catches.
                TerminateGetInfo(currentCursor, doc, app, ex.Message);
				
				return false;
			}
            // The normal end repeats the short finish's post-processing, except that
            // AddUnSupportedAndCustomProperties also runs only when the connection is not
            // IFSCLOUD.
            if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFSCLOUD)
            {
                AddUnSupportedAndCustomProperties();
                FillAllHyperlinks();
                FillAllMediaItems();
                FillAllBarCodeImages();
            }
            OnPostGetDocumentInfo();
            TerminateGetInfo(currentCursor, doc, app, _infoText);
			// The complete message is written to the status bar after TerminateGetInfo has
			// received the summary.
			app.StatusBar = Resources.msgComplete;

			stopWatch.Stop();
			// The elapsed time covers the whole run, including post-processing and
			// TerminateGetInfo.
			WelralinDebug.Instance.WriteLine($"{Resources.msgComplete} Elapsed time: {stopWatch.Elapsed.ToString()}");

			return true;
		}
	}
}
