/*
 * Fetches business records from the database and merges them into the active Word document's
 * custom properties, and ties each Word document to a tracked DocumentInfo entry. Each lookup
 * fills a resource SQL template with the app owner and escaped key values, choosing the template
 * from the connection's IFSVersion. It then passes the rows to _aDoc.AddCustomPropertyColl, which
 * updates the shared Globals.AGlobal._docProp, and then calls CheckResult. SetDocumentInfo finds
 * or registers a DocumentInfo through the Welralin_DocID custom property, loads table templates
 * from a custom XML part, and starts a background worker that runs the document-state logic with
 * retries. UpdateTableTemplatesXml drops templates whose table is gone and writes the rest back
 * into the part. CheckSppState_DoWork polls CanCheckin until its value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using Welralin.Fnd.Base;
using Welralin.Fnd.Base.EventArgs;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic.Permissions;
using Welralin.Fnd.Office;
using Welralin.Fnd.Office.Crdt;
using Welralin.Fnd.Window;
using Welralin.Gui.WPF;
using JaltaRix.DocumentTemplate;
using JaltaRix.Forms;
using Microsoft.Office.Interop.Word;
using Office = Microsoft.Office.Core;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using JaltaRix.TableTemplate;
using JaltaRix.Helpers;

namespace JaltaRix.ApplicationAPI
{
  public partial class WordApi : WelralinBaseApi, IApplicationApi
  {
    #region private methods

    /// <summary>
    /// Looks up one sub-project by project and sub-project id and copies the returned columns into
    /// the document's custom properties. Any exception is only written to the debug log, so on
    /// failure the document and _docProp stay as they were.
    /// </summary>
    private void GetSubProject(object doc, string projectId, string subProjectId)
    {
      // The query takes its values from text substitution, not bound parameters, so the shared
      // parameter list is cleared so that nothing left from an earlier call goes along with this
      // query.
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;

      try
      {
        // {APPOWNER} is replaced with the connection's owner as it stands, and the two ids pass
        // through EscapeSqlValue before they go into the template.
        using (var data = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectSubProject
                                                          .Replace("{APPOWNER}", appOwner)
                                                          .Replace("{PROJECT_ID}", EscapeSqlValue(projectId))
                                                          .Replace("{SUB_PROJECT_ID}", EscapeSqlValue(subProjectId))))
        {
          // doc and the global property set are passed by ref, so the callee can update the shared
          // Globals.AGlobal._docProp that later lookups and the document state build on.
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Loads the PM action identified by number and revision into the document properties, with one
    /// of three templates chosen by version.
    /// </summary>
    private void GetPmAction(object doc, string pmNumber, string pmRevision)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;

      try
      {
        string selectPmAction = string.Empty;
        // Ifs2016 and Ifs2018 share the base template and Ifs90 has its own. Every other version
        // value falls through to the Ifs10 template, so a new enum member also ends up there.
        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2016 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
        {
          selectPmAction = Welralin.Fnd.Logic.Properties.Resources.SelectPMAction
             .Replace("{APPOWNER}", appOwner)
             .Replace("{PM_NO}", EscapeSqlValue(pmNumber))
             .Replace("{PM_REVISION}", EscapeSqlValue(pmRevision));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90)
        {
          selectPmAction = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs9
                                                .Replace("{APPOWNER}", appOwner)
                                                .Replace("{PM_NO}", EscapeSqlValue(pmNumber))
                                                .Replace("{PM_REVISION}", EscapeSqlValue(pmRevision));
        }
        else
        {
          selectPmAction = Welralin.Fnd.Logic.Properties.Resources.SelectPMActionIfs10
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{PM_NO}", EscapeSqlValue(pmNumber))
                                               .Replace("{PM_REVISION}", EscapeSqlValue(pmRevision));
        }
        // The using block disposes the result table once its values have been copied into the
        // document properties.
        using (var data = _aData.RunSQLQuery(selectPmAction))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Loads equipment for a site (contract) and machine code. Ifs90 and Ifs2019 use the "Ifs9New"
    /// template. Every other version, including Ifs2016 and Ifs2018, uses the base template.
    /// </summary>
    private void GetEquipment(object doc, string contract, string mchCode)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      string selectEquipment = "";
      try
      {
        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2019)
        {
          selectEquipment = Welralin.Fnd.Logic.Properties.Resources.SelectEquipmentIfs9New
             .Replace("{APPOWNER}", appOwner)
             .Replace("{MCH_CODE}", EscapeSqlValue(mchCode))
             .Replace("{CONTRACT}", EscapeSqlValue(contract));
        }
        else
        {
          selectEquipment = Welralin.Fnd.Logic.Properties.Resources.SelectEquipment
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{MCH_CODE}", EscapeSqlValue(mchCode))
                                               .Replace("{CONTRACT}", EscapeSqlValue(contract));
        }

        using (var data = _aData.RunSQLQuery(selectEquipment))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }
    /// <summary>
    /// Loads customer data into the document properties, with one template for each of four version
    /// cases. As in the other lookups, errors are only logged.
    /// </summary>
    private void GetCustomerInfo(object doc, string customerId)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;

      try
      {
        string selectCustomerInfo = string.Empty;

        // This first test reads _gConnection, while the later tests read Connection. Any change to
        // how these two relate affects which template Ifs2016 gets.
        if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.Ifs2016)
        {
          selectCustomerInfo = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo70
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{CUSTOMER_ID}", EscapeSqlValue(customerId));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
        {
          selectCustomerInfo = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfo
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{CUSTOMER_ID}", EscapeSqlValue(customerId));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90)
        {
          selectCustomerInfo = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs9
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{CUSTOMER_ID}", EscapeSqlValue(customerId));
        }
        else
        {
          selectCustomerInfo = Welralin.Fnd.Logic.Properties.Resources.SelectCustomerInfoIfs10
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{CUSTOMER_ID}", EscapeSqlValue(customerId));
        }
        using (var data = _aData.RunSQLQuery(selectCustomerInfo))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Loads activity data in two stages. A summary query first decides whether an extra SQL
    /// fragment is spliced into the activity template, and a version-specific activity query then
    /// runs with seq bound as a parameter.
    /// </summary>
    private void GetActivity(object doc, string seq)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;

      string additional = string.Empty;
      // A separate DataAccess instance runs the summary query, so the _aData parameter list is not
      // involved in this step.
      DataAccess _gData = new DataAccess();
      DataTable dt = _gData.RunSqlQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivitySum.Replace("{APPOWNER}", appOwner));
      if (dt != null && dt.Rows.Count > 0 && dt.Rows[0].ItemArray.Length > 0)
      {
        // Only the exact text "TRUE" in the first column of the first row enables the additional
        // fragment. Any other value, an empty table or a null result leaves {ADDITIONAL} replaced
        // with an empty string.
        if (dt.Rows[0].ItemArray[0].ToString() == "TRUE")
        {
          additional = Welralin.Fnd.Logic.Properties.Resources.SelectActivityAdditional;
        }
      }

      // Unlike the other lookups, this query binds seq as a named parameter, so the list is
      // cleared again and holds only that value when the activity query runs.
      _aData.Parameters.Clear();
      _aData.Parameters.Add(new DBSQLParameter("seq", seq));
      DataTable dtActivity = null;

      // Ifs2016 has a fallback. If the full template throws (the exception is swallowed) or yields
      // null, the base template runs without the additional fragment.
      if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2016)
      {
        try
        {
          if (dtActivity == null)
          {
            dtActivity = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7.Replace("{APPOWNER}", appOwner)
                                            .Replace("{ADDITIONAL}", additional), true);
          }
        }
        catch { }

        // The base template is filled only with {APPOWNER}. An exception here is not caught, so it
        // reaches the caller of GetActivity.
        if (dtActivity == null)
        {
          dtActivity = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs7Base.Replace("{APPOWNER}", appOwner), true);
        }
      }
      else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
      {
        try
        {
          dtActivity = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs8.Replace("{APPOWNER}", appOwner)
                                            .Replace("{ADDITIONAL}", additional), true);
        }
        catch { }
      }
      else
      {
        try
        {
          dtActivity = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectActivityIfs9.Replace("{APPOWNER}", appOwner)
                                            .Replace("{ADDITIONAL}", additional), true);
        }
        catch { }
      }

      // These calls sit outside any try block and get dtActivity even when it is null. The table
      // is disposed by hand afterwards because it is not held in a using block.
      _aDoc.AddCustomPropertyColl(ref doc, dtActivity, ref Globals.AGlobal._docProp);
      CheckResult(dtActivity);
      if (dtActivity != null)
      {
        dtActivity.Dispose();
      }
    }

    /// <summary>
    /// Loads work order data by order number. Ifs2016 and Ifs2018 share a template, Ifs90 has its
    /// own, and all remaining versions use the IFS10 template.
    /// </summary>
    private void GetWorkOrderInfo(object doc, string woNo)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      try
      {
        string selectWorkOrderInfo = "";
        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2016 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
        {
          selectWorkOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrder
                                              .Replace("{APPOWNER}", appOwner)
                                              .Replace("{WO_NO}", EscapeSqlValue(woNo));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90)
        {
          selectWorkOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS9
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{WO_NO}", EscapeSqlValue(woNo));
        }
        else
        {
          selectWorkOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectWorkOrderIFS10
                                               .Replace("{APPOWNER}", appOwner)
                                               .Replace("{WO_NO}", EscapeSqlValue(woNo));
        }
        using (var data = _aData.RunSQLQuery(selectWorkOrderInfo))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Uses the work order lookup for the same number, so it fills exactly the same properties as
    /// GetWorkOrderInfo.
    /// </summary>
    private void GetActiveSeparateInfo(object doc, string woNo)
    {
      GetWorkOrderInfo(doc, woNo);
    }

    /// <summary>
    /// Loads sales quotation data, with the same three-way split as the work order lookup: a shared
    /// template for Ifs2016 and Ifs2018, one for Ifs90, and the IFS10 template for the rest.
    /// </summary>
    private void GetSalesQuotationInfo(object doc, string quotationNo)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      try
      {
        string selectSalesQuotation = "";
        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2016 || Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
        {
          selectSalesQuotation = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotation
                                              .Replace("{APPOWNER}", appOwner)
                                              .Replace("{QUOTATION_NO}", EscapeSqlValue(quotationNo));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90)
        {
          selectSalesQuotation = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotationIfs9
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{QUOTATION_NO}", EscapeSqlValue(quotationNo));
        }
        else
        {
          selectSalesQuotation = Welralin.Fnd.Logic.Properties.Resources.SelectSalesQuotationIfs10
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{QUOTATION_NO}", EscapeSqlValue(quotationNo));
        }
        using (var data = _aData.RunSQLQuery(selectSalesQuotation))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Loads purchase order data. There is one template for each of Ifs2016, Ifs2018 and Ifs90, and
    /// the IFS10 template covers every other version.
    /// </summary>
    private void GetPurchaseOrderInfo(object doc, string orderNo)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      try
      {
        string selectPurchaseOrderInfo = "";
        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2016)
        {
          selectPurchaseOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS7
                                              .Replace("{APPOWNER}", appOwner)
                                              .Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs2018)
        {
          selectPurchaseOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS8
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.Ifs90)
        {
          selectPurchaseOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS9
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
        }
        else
        {
          selectPurchaseOrderInfo = Welralin.Fnd.Logic.Properties.Resources.SelectPurchaseOrderInfoIFS10
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{ORDER_NO}", EscapeSqlValue(orderNo));
        }
        using (var data = _aData.RunSQLQuery(selectPurchaseOrderInfo))
        {
          _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
          CheckResult(data);
        }
      }
      catch (Exception exception)
      {
        WelralinDebug.Instance.WriteLine((exception).Message);
      }
    }

    /// <summary>
    /// Loads material requisition data with a single template for all versions. There is no
    /// try/catch, so query or property errors reach the caller.
    /// </summary>
    private void GetMaterialRequisitionInfo(object doc, string orderNo)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      using (var data = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMaterialRequisition
                                             .Replace("{APPOWNER}", appOwner)
                                             .Replace("{ORDER_NO}", EscapeSqlValue(orderNo))))
      {
        _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
        CheckResult(data);
      }
    }

    /// <summary>
    /// Loads the header of a mass communication by id, with a single template and no exception
    /// handling, like the requisition lookup.
    /// </summary>
    private void GetMassCommunicationHead(object doc, string masscomId)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      using (var data = _aData.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.SelectMassCommunicationHead
                                                           .Replace("{APPOWNER}", appOwner)
                                                           .Replace("{MASSCOM_ID}", EscapeSqlValue(masscomId))))
      {
        _aDoc.AddCustomPropertyColl(ref doc, data, ref Globals.AGlobal._docProp);
        CheckResult(data);
      }
    }

    /// <summary>
    /// Reads the edm_file rows for a document number and passes them to SetMetadataExt. Success is
    /// judged from _aData.DataAccess._result, not CheckResult, and failures log the last error
    /// message.
    /// </summary>
    private void GetExtendedMetadata(string docNo)
    {
      _aData.Parameters.Clear();
      string appOwner = Globals.AGlobal._gConnection.AppOwner;
      string selectData = string.Format("Select * from {0}.edm_file where doc_no = '{1}'", appOwner, EscapeSqlValue(docNo));

      using (var data = _aData.RunSQLQuery(selectData))
      {
        if (_aData.DataAccess._result.Success)
        {
          // The collection is copied into a local because a property cannot be passed by ref.
          // After SetMetadataExt has updated the local, it is assigned back so the change reaches
          // the global property set.
          WelralinDocPropertyCol docPropertyCol = Globals.AGlobal._docProp.PropertyCollection;
          _aDoc.SetMetadataExt(ref docPropertyCol, data);

          Globals.AGlobal._docProp.PropertyCollection = docPropertyCol;
        }
        else
        {
          WelralinDebug.Instance.WriteLine("Getting extended metadata failed. Reason: " + _aData.DataAccess._result.LastErrorMessage);
        }
      }
    }

    /// <summary>
    /// Makes _infoCurrent and _docProp match the given document, or the active one when none is
    /// given. Returns true only when the document was found in DocumentInfoList. It returns false
    /// when there are no documents, Word or the document is missing, the document is already
    /// current, a new entry was registered, or an exception occurred.
    /// </summary>
    private bool SetDocumentInfo(Document document = null)
    {
      // _documentsCount below 1 means there is nothing to read, so the method returns before it
      // touches the Word object model.
      if (_documentsCount < 1)
        return false;

      Document myDoc;
      bool docExists = false;

      if (_appWord == null)
      {
        WelralinDebug.Instance.WriteLine("Word application is null!", WELRALINTraceStatus.Error);
        return false;
      }
      try
      {
        // Set parameters document
        myDoc = document ?? _appWord.ActiveDocument;

        // Reading ActiveDocument can throw when no document is active. Both that exception and a
        // null result end the method with false.
        if (myDoc == null)
        {
          WelralinDebug.Instance.WriteLine("Word active document is null!", WELRALINTraceStatus.Error);
          return false;
        }
      }
      catch
      {
        WelralinDebug.Instance.WriteLine("Word active document exception!", WELRALINTraceStatus.Error);
        return false;
      }


      try
      {
        var obj = (object)myDoc;

        // The document's Welralin_DocID custom property is the key that links the Word document to
        // its DocumentInfo entry.
        string docInfoId = _aDoc.GetCustomProperty(obj, "Welralin_DocID");
        // Three cases. With no Welralin_DocID, the document gets a new GUID and is registered
        // below. With an ID that differs from _infoCurrent, the tracked list is searched. When the
        // ID already belongs to _infoCurrent, nothing changes and false is returned.
        if (string.IsNullOrEmpty(docInfoId))
        {
          // NEW DOCUMENT - NOT OPEN IN APPLICATION YET
          docInfoId = Guid.NewGuid().ToString();

          // The new GUID is stored in the document right away. This path then continues to the
          // registration code below, because docExists stays false.
          _aDoc.AddCustomProperty(ref obj, "Welralin_DocID", docInfoId);
        }
        else if (_infoCurrent == null || _infoCurrent.Guid != docInfoId)
        {
          // FIRST FIND DOCUMENT BY GUID
          foreach (var docInfo in Globals.Instance.DocumentInfoList)
          {
            if (docInfo.Guid == docInfoId)
            {
              _infoCurrent = docInfo;
              Globals.AGlobal._docProp = _infoCurrent.PropertiesList;
              Globals.Instance.ApplicationApi.OriginalFileName = Path.Combine(_infoCurrent.OriginalPath, _infoCurrent.OriginalFileName);
              docExists = true;
            }
          }

          // SECOND TRY TO FIND DOCUMENT BY DOCUMENT IDENTIFIER
          if (!docExists)
          {
            // The fallback matches on the number, class, revision and sheet of the previously
            // current entry, not of this document. It then stamps the document with the matched
            // entry's GUID. docExists becomes true only if that entry's DocNumber is not null.
            if (_infoCurrent != null)
            {
              foreach (DocumentInfo info in from docInfo in Globals.Instance.DocumentInfoList
                                            where (docInfo.DocNumber == _infoCurrent.DocNumber &&
                                                   docInfo.DocClass == _infoCurrent.DocClass &&
                                                   docInfo.DocRevision == _infoCurrent.DocRevision &&
                                                   docInfo.DocSheet == _infoCurrent.DocSheet)
                                            select docInfo)
              {
                _infoCurrent = info;
                Globals.AGlobal._docProp = _infoCurrent.PropertiesList;
                Globals.Instance.ApplicationApi.OriginalFileName = Path.Combine(_infoCurrent.OriginalPath, _infoCurrent.OriginalFileName);
                docExists = (info.DocNumber != null);
                _aDoc.AddCustomProperty(ref obj, "Welralin_DocID", info.Guid);  // set new guid
              }
            }
          }
        }
        else
          return false;

        if (docExists)
          return true;

        // NEW DOCUMENT OPEN IN APPLICATION
        bool hasBeenSaved = myDoc.Saved;

        DocumentProperties builtInDocProperties = myDoc.BuiltInDocumentProperties as DocumentProperties;
        // If the last-saved time cannot be read, modified keeps the default DateTime value and is
        // passed on as it is.
        DateTime modified = new DateTime();

        try
        {
          if (builtInDocProperties != null)
            modified = (DateTime)builtInDocProperties[WdBuiltInProperty.wdPropertyTimeLastSaved].Value;
        }
        catch { }

        if (hasBeenSaved)
          myDoc.Saved = true;

        _infoCurrent = new DocumentInfo(docInfoId, WelralinRegistry.UriToLocalFilePath(myDoc.FullName, modified), modified);

        OriginalFileName = WelralinRegistry.UriToLocalFilePath(myDoc.FullName, modified);
        // When the local-path conversion gives an empty string, the directory is taken from the
        // document's FullName instead.
        _infoCurrent.OriginalPath = Path.GetDirectoryName(string.IsNullOrEmpty(OriginalFileName) ? myDoc.FullName : OriginalFileName);

        _infoCurrent.DocumentObject = myDoc;
        // The entry is added to the list before PropertiesList is set. Because the same object is
        // then assigned, the list entry and _docProp share one properties instance.
        Globals.Instance.DocumentInfoList.Add(_infoCurrent);
        _infoCurrent.PropertiesList = new WelralinDocumentProperties(_appWord, myDoc);
        Globals.AGlobal._docProp = _infoCurrent.PropertiesList;

        // update TableTemplates XML
        LoadTableTemplates();

        // Start the asynchronous operation.
        AsyncOperationManager.SynchronizationContext = new DispatcherSynchronizationContext();
        mainThreadCulture = Thread.CurrentThread.CurrentUICulture;
        using (BackgroundWorker worker = new BackgroundWorker())
        {
          worker.DoWork += DocumentState_DoWork;
          worker.RunWorkerCompleted += DocumentState_RunWorkerCompleted;
          // _infoCurrent is passed as the worker argument, so DocumentState_DoWork uses this entry
          // even if _infoCurrent changes in the meantime.
          worker.RunWorkerAsync(_infoCurrent);
        }
      }
      catch
      {
        WelralinDebug.Instance.WriteLine("Word SetDocumentInfo exception!", WELRALINTraceStatus.Error);
      }

      return false;

    }

    /// <summary>
    /// Finds the custom XML part whose ID is stored under the Welralin_TableTemplates property. If
    /// it exists, the current entry's template list is rebuilt from it, with each WordTableStyle
    /// element keyed by its ID attribute. If the part is not found, the list is left unchanged.
    /// </summary>
    private void LoadTableTemplates()
    {
      Document doc = _appWord.ActiveDocument;

      string myGuid = GetCustomXmlPartProperty("Welralin_TableTemplates");

      CustomXMLPart myPart = doc.CustomXMLParts.SelectByID(myGuid);
      if (myPart != null)
      {
        _infoCurrent.TableTemplateList.Clear();

        XmlDocument wordStylePart = new XmlDocument();
        wordStylePart.LoadXml(myPart.XML);
        foreach (XmlNode node in wordStylePart.GetElementsByTagName("WordTableStyle"))
        {
          _infoCurrent.TableTemplateList.Add(node.Attributes["ID"].Value, WordTableStyle.Deserialize(node.OuterXml));
        }
      }
    }

    /// <summary>
    /// Does nothing when the template list is empty. Otherwise it first drops templates whose key
    /// matches no table ID in the document, or all of them when the document has no tables. The
    /// rest are written to the custom XML part. For example, with templates A and B and a single
    /// table whose ID is A, only A is kept and stored.
    /// </summary>
    public void UpdateTableTemplatesXml()
    {
      if (_infoCurrent.TableTemplateList.Count > 0)
      {
        // Remove all that not exists in document
        if (_appWord.ActiveDocument.Tables.Count > 0)
        {
          // The entries to remove are collected with ToList first and removed one by one
          // afterwards, so the template list is not changed while the query is still enumerating
          // it.
          List<KeyValuePair<string, WordTableStyle>> RemovList = _infoCurrent.TableTemplateList.Where(tableStyle => !((Document)CurrentDocument()).Tables.Cast<Table>().Any(t => t.ID == tableStyle.Key)).ToList();
          while (RemovList.Any())
          {
            _infoCurrent.TableTemplateList.Remove(RemovList[0].Key);
            RemovList.RemoveAt(0);
          }
        }
        else
        {
          _infoCurrent.TableTemplateList.Clear();
        }


        // Now build & save it...
        var scratch = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>");
        // Each template is serialized inside one Root element. If pruning removed every entry, an
        // empty Root is still stored.
        scratch.Append("<Root>");
        foreach (KeyValuePair<string, WordTableStyle> pair in _infoCurrent.TableTemplateList)
        {
          scratch.AppendLine(WordTableStyle.Serialize(pair.Key, pair.Value));
        }
        scratch.Append("</Root>");

        // If the document was clean before the part was written, it is saved again so the stored
        // templates persist and the document does not show as modified.
        bool hasBeenSaved = _appWord.ActiveDocument.Saved;

        CustomXMLPartsHelper.Store(this, "Welralin_TableTemplates", scratch.ToString());

        if (hasBeenSaved)
          _appWord.ActiveDocument.Save();
      }
    }

    /// <summary>
    /// Runs on the worker thread with the main thread's UI culture. It reads the document from the
    /// DocumentInfo argument and runs the document state. Any exception, including from the casts,
    /// leads to a retry after 100 ms, up to 100 attempts, so about ten seconds of waiting before it
    /// gives up and logs.
    /// </summary>
    private static void DocumentState_DoWork(object sender, DoWorkEventArgs e)
    {
      if (mainThreadCulture != null)
      {
        Thread.CurrentThread.CurrentUICulture = mainThreadCulture;
      }
      int numOfTries = 0;

      bool success = false;
      while (!success && numOfTries < 100)
      {
        try
        {
          numOfTries++;
          DocumentInfo info = (DocumentInfo)e.Argument;
          Document document = (Document)info.DocumentObject;

          // A read-only document is marked as saved here before the document-state logic runs.
          if (document.ReadOnly)
          {
            document.Saved = true;
          }

          // The document counts as coming from Outlook when its original path starts with the
          // Content.Outlook folder under the internet cache. An empty OriginalPath leaves the flag
          // false.
          string outlookpath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\Content.Outlook";
          bool IsFromOutlook = false;
          if (!string.IsNullOrEmpty(info.OriginalPath))
            IsFromOutlook = info.OriginalPath.StartsWith(outlookpath);

          Globals.RunDocumentState(document.Name, info.OriginalPath, IsFromOutlook, null);
          // The document is set as the result so that the completed handler receives it.
          e.Result = document;
          success = true;
        }
        catch
        {
          Thread.Sleep(100);
        }
      }
      if (!success)
      {
        WelralinDebug.Instance.WriteLine(string.Format("Failed to run DocumentState_DoWork (attempts:{0})", numOfTries));
      }
    }

    /// <summary>
    /// Waits for the document's CanCheckin value to change and then runs the document state for the
    /// document's Name and Path, with the Outlook flag set to false. If the first CanCheckin call
    /// fails, the result is null and nothing more runs.
    /// </summary>
    private void CheckSppState_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        Document myDoc = (Document)e.Argument;
        bool canCheckin;
        try
        {
          canCheckin = myDoc.CanCheckin();
          WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] CanCheckin: " + canCheckin, WELRALINTraceStatus.Normal);
        }
        catch (Exception ex)
        {
          WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] CanCheckin: " + ex, WELRALINTraceStatus.Error);
          e.Result = null;
          return;
        }

        bool currentCanCheckin = canCheckin;

        // The value is polled once per second, with no limit on the number of polls. Other
        // exceptions add a further two-second wait and polling goes on. Only an exception whose
        // text contains the code string tested below stops the loop, with a null result.
        while (canCheckin == currentCanCheckin)     // while not changed
        {
          try
          {
            Thread.Sleep(1000);
            currentCanCheckin = myDoc.CanCheckin();
          }
          catch (Exception ex)
          {
            if (ex.ToString().Contains("0x800A16C1"))
            {
              // Document has been deleted
              WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] object deleted: " + ex, WELRALINTraceStatus.Error);
              e.Result = null;
              return;
            }
            WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] WAITING... " + ex, WELRALINTraceStatus.Info);
            Thread.Sleep(2000);
          }
        }
        WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] running DocumentState");
        // The document state runs only after the check-in state has changed, and myDoc becomes the
        // result for the completed handler.
        Globals.RunDocumentState(myDoc.Name, myDoc.Path, false, null);

        // Set the Result property, which will be returned
        // by the RunWorkerCompleted event handler.
        e.Result = myDoc;
      }
      catch (Exception ex)
      {
        WelralinDebug.Instance.WriteLine("[CheckSppState_DoWork] exception: " + ex, WELRALINTraceStatus.Error);
      }
    }
    #endregion
  }
}
