/*
 * Checks in a local file as a new revision of an existing document, and reads or updates document
 * state on the server through templated database commands. CheckinNewRevisionFile reads the file,
 * chooses a command template by server version and streaming mode, and fills in its placeholders.
 * It binds inputs and outputs by position and runs the command, then uses the output values to
 * pick an upload route: streaming, FTP, or data sent inline. Release and responsible-person
 * updates follow a successful upload. The instance fields Stream, continueStream and _errorMessage
 * are reset and set during the check-in.
 */
namespace JaltaRix
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using Welralin.Fnd.Base;
  using Welralin.Fnd.DataAccess;
  using Welralin.Fnd.Library;
  using Welralin.Fnd.Logic;
  using Welralin.GUI.WPF;
  using Welralin.Session;
  using CollectData;
  using Microsoft.Office.Interop.PowerPoint;
  using Microsoft.Office.Interop.Word;
  using ScanningService;
  using Word = Microsoft.Office.Interop.Word;

  /// <summary>
  /// DataAccess class.
  /// </summary>
  public partial class DataAccess
  {
    /// <summary>
    /// Checkin doc file in
    /// depending on class: IFS or FTP
    /// </summary>
    /// <param name="doc">Document informtion for the new revision</param>
    /// <param name="newRevision">The new doc_rev</param>
    /// <param name="revComment">The rev_comment</param>
    /// <param name="canceled">Flag to indicate if Operation was canceled</param>
    /// <param name="docExtraAttr">Optional: The DocExtraAttributes</param>
    /// <param name="toRelease"> Optional: Flag to indicate that the document should be released</param>
    /// <returns>True if checkin finished</returns>
    public bool CheckinNewRevisionFile(ref WelralinDocumentInfo doc, string newRevision, string revComment, out bool canceled, string docExtraAttr = "", bool toRelease = false, bool useStreaming = false)
    {
      // Checks in a new revision and returns true when the check-in finished, or when it stopped
      // early with canceled set. A caller must therefore test canceled before treating true as
      // success. The doc argument is passed by ref and its Rev, DataStreamed and
      // BinaryDataOriginal values are changed.
      canceled = false;

      // Cleared so that the security-class check on failure only sees an error message from this
      // call.
      _errorMessage = string.Empty;

      // The global flag can switch streaming on but never off, so a caller passing false still
      // streams when the global flag is set.
      useStreaming |= Globals.ReadUseStreamingFlag();

      bool IFSVersion_Gt_8 = Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_10;

      // The whole original file is loaded into memory. It is sent inline in FILE_DATA when not
      // streaming and to the FTP upload in the IFS_7 branch.
      doc.BinaryDataOriginal = ReadAllBytesNonBlocking(doc.FullFileName);

      // A null read result ends the call as canceled, returning true without logging on or
      // contacting the server.
      if (doc.BinaryDataOriginal == null)
      {
        // Some error occurred.
        canceled = true;
        return true;
      }

      // Both instance flags are reset so that values left by an earlier check-in do not steer the
      // branches below.
      this.Stream = false;
      this.continueStream = false;

      // Streaming is requested for every version except IFS_7.
      if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS_7 && useStreaming)
      {
        this.Stream = true;
        doc.DataStreamed = true;
      }

      // IFS_7 forces streaming off after the global flag was merged, so all later checks of
      // useStreaming see false there.
      if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_7)
      {
        doc.DataStreamed = false;
        useStreaming = false;
      }

      if (!string.IsNullOrEmpty(doc.SecurityClass))
      {
        WelralinDebug.Instance.WriteLine("Security Class = " + doc.SecurityClass);
      }

      // When LogOn fails, nothing else happens and the method falls through to return false.
      if (LogOn())
      {
        //Dont save "original" because we have received a conversion in fileOpen and we don't want to save that file.
        //Only applies on read - not checkins.
        if ((Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS_7) && !AddViewFileAndSetDocType(doc, useStreaming))
        {
          // A failed view-file step is reported the same way as an unreadable file: canceled set,
          // true returned.
          canceled = true;
          return true;
        }

        string appOwner = Globals.AGlobal._gConnection.AppOwner;

        // Default template. Every version branch below replaces it, so it only survives when none
        // of them assigns.
        StringBuilder sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80_stream);

        if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS_7)
        {
          // IFS_7 has no streaming template choice; the template depends only on whether EDM_FILE
          // has a FILE_NO column.
          if (this.ColumnAvailable("EDM_FILE", "FILE_NO"))
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision75_stream);
          }
          else
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision70_stream);
          }
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS_8)
        {
          sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80_stream);

          if (!useStreaming)
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80);
          }
        }
        else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS_10)
        {
          if (useStreaming)
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80_stream);
          }

          if (!useStreaming)
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision10);
          }
        }
        else
        {
          if (useStreaming)
          {
            sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80_stream);
          }

          if (!useStreaming)
          {
            // For unlisted versions without streaming, the patch number picks the template: 14
            // gives the 80 template, and 15 or higher gives the 10 template.
            if (Globals.AGlobal.Connection.PatchVersionNumber < 15)
            {
              // Default
              sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision80);
            }
            else
            {
              sbCommandString = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateNewRevision10);
            }
          }
        }

        // Every {APPOWNER} occurrence in the template is replaced with the connection's
        // application owner before execution.
        sbCommandString.Replace("{APPOWNER}", appOwner);

        bool isSppUrlGroup = Globals.IsSppUrlGroup();

        // The {SecurityClassCode} placeholder is always replaced, either with a block that
        // modifies the issue's custom fields or with nothing. This keeps placeholder text out of
        // the executed command.
        if (IFSVersion_Gt_8 && Globals.AGlobal.SecurityClassEnabled)
        {
          string code = "if Attr_cf_ is not null then\r\n      &AO.Doc_Issue_Cfp.Cf_Modify__(Info_, doc_issue_rec_.objid, Attr_cf_, Attr_, 'DO');\r\n    end if;";
          sbCommandString.Replace("{SecurityClassCode}", code);
        }
        else
        {
          sbCommandString.Replace("{SecurityClassCode}", "");
        }

        bool isIfsVersion7 = Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_7;

        string originalFileName;

        // Derives the original file name without its last extension, for example "Spec.v2.docx"
        // becomes "Spec.v2". A name with no dot, or an empty one, gives an empty string.
        if (string.IsNullOrEmpty(doc.OriginalFileName))
        {
          originalFileName = "";
        }
        else
        {
          if (doc.OriginalFileName.Contains("."))
          {
            int index = doc.OriginalFileName.LastIndexOf('.');

            originalFileName = index == -1 ? string.Empty : doc.OriginalFileName.Substring(0, index);
          }
          else
          {
            originalFileName = "";
          }
        }

        // If it is an IFS version 7 installation, the local file name is not requered
        string localViewName = isIfsVersion7 ? string.Empty : doc.LocalViewName;

        // A view name containing upper-case ".PDF" is renamed after the original file. For
        // example, "X123.PDF" with original "Spec.docx" becomes "Spec.PDF". Since ".PDF" contains
        // a dot, the IndexOf test always takes the rename branch here.
        if (!isIfsVersion7 && !string.IsNullOrEmpty(localViewName)
            && localViewName.Contains(".PDF") && !string.IsNullOrEmpty(originalFileName))
        {
          localViewName = localViewName.IndexOf('.') == -1 ? localViewName : originalFileName + ".PDF";
        }

        // The output values below are read back by index after execution, so the order of these
        // Add calls is fixed. Index 12 is FTP_OPERATIONS_REQUIRED, 18 is STREAMING_END_REQUIRED,
        // and 19 to 23 are the FTP values. Inserting or moving a column shifts them.
        var dbCommand = new DBCommand { CommandString = sbCommandString.ToString() };
        dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_REV_OLD", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_REV", newRevision, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("REV_COMMENT", revComment, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        // When streaming, no bytes are bound here; the file is sent afterwards by
        // UploadFileByStreaming.
        dbCommand.Columns.Add(new DBAttribute("FILE_DATA", useStreaming ? null : doc.BinaryDataOriginal, WELRALINAttrType.WELRALIN_ATTR_DATA, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("LOCAL_FILE_NAME", doc.LocalFileName, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FILE_EXT", doc.FileExt, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_TYPE", "ORIGINAL", WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("LOC_PATH_OUT", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FTP_OPERATIONS_REQUIRED", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));

        dbCommand.Columns.Add(new DBAttribute("Doc_Extra_Attributes", CreateDocExtraAttributes(doc, Globals.AGlobal._gConnection.PersonID, isSppUrlGroup, docExtraAttr), WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        // RELEASE is only passed as a requested state here. In the streaming routes, release is
        // also run as a separate command after the upload.
        dbCommand.Columns.Add(new DBAttribute("Set_Doc_State", toRelease ? "RELEASE" : string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("E_MAIL_ATTRIBUTES", CreateEmailAttributes(doc, isSppUrlGroup), WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));

        // The stored original name is used only when not streaming and when it is set; otherwise
        // the local file name is sent.
        dbCommand.Columns.Add(
          new DBAttribute("ORIGINAL_FILE_NAME", !useStreaming && !string.IsNullOrEmpty(doc.OriginalFileName)
            ? doc.OriginalFileName : doc.LocalFileName, WELRALINAttrType.WELRALIN_ATTR_STRING,
            WELRALINAttrDirection.WELRALIN_IN_ATTR));

        // The boolean becomes "TRUE" or "FALSE" to match the string comparisons the command and
        // this method use.
        dbCommand.Columns.Add(new DBAttribute("STREAMING", useStreaming.ToString().ToUpper(), WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("STREAMING_END_REQUIRED", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        // Output params for the stream operation
        /* This is an output parameter, but the name of this parameter is misleading! (for checkins it would be better to name this one "DOC_RESOURCE_REF").*/
        dbCommand.Columns.Add(new DBAttribute("FTP_USER", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FTP_PASSWORD", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FTP_ADDRESS", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FTP_PORT", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FTP_FILENAME", string.Empty, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));

        //////////////////////// View file attributes /////////////////////
        dbCommand.Columns.Add(new DBAttribute("FILE_EXT_ORIGINAL", doc.FileExt, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        // IFS_7 gets no view extension, view name or view data, matching the empty localViewName
        // chosen earlier.
        dbCommand.Columns.Add(new DBAttribute("FILE_EXT_VIEW", isIfsVersion7 ? string.Empty : doc.ViewExt, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("VIEW_FILE_NAME", localViewName, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("FILE_DATA_VIEW", isIfsVersion7 ? null : (useStreaming ? null : doc.BinaryDataView), WELRALINAttrType.WELRALIN_ATTR_DATA, WELRALINAttrDirection.WELRALIN_IN_ATTR));

        // On failure, control goes to the else branch at the end, which may show the
        // security-class error.
        if (this.ExecuteDbCommand(dbCommand))
        {
          // Column 18 is STREAMING_END_REQUIRED. The server can turn streaming on here even when
          // the client did not request it.
          string isStream = ((DBAttribute)dbCommand.Columns[18]).Value.ToString().ToUpper();

          if (isStream == "TRUE")
          {
            this.Stream = true;
            doc.DataStreamed = true;
          }

          // The new revision is stored on doc before any upload, so the streaming upload and all
          // follow-up commands address the new revision.
          doc.Rev = newRevision;

          // Streaming route: the file and its view are uploaded after the revision row exists.
          // IFS_7 never takes this route, even if the server asked for streaming.
          if (this.Stream && (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS_7))
          {
            this.continueStream = true;
            WelralinDebug.Instance.WriteLine("NOTE: Document streaming is used", WELRALINTraceStatus.WELRALIN_INFORMATION);

            // The document type derived from the file extension decides whether a view-file
            // follow-up command is needed after upload.
            string docType = this.GetDocTypeFromExt(doc.FullFileName);

            bool result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(
          doc.Class,
          doc.No,
          doc.Sheet,
          doc.Rev,
          doc.Type,
          doc.FullFileName,
          doc.FullViewName);

            // Without release, the method returns the upload result. Responsible person and
            // recently used are only updated when the upload succeeded.
            if (!toRelease)
            {
              if (result)
              {
                // For a VIEW-type file with no view extension but a known file extension, a
                // follow-up command completes the view check-in for the new revision. If that
                // command fails, the method returns false.
                if (result && docType == "VIEW" && string.IsNullOrEmpty(doc.ViewExt))
                {
                  if (!string.IsNullOrEmpty(doc.FileExt))
                  {
                    dbCommand.CommandString = Welralin.Fnd.Logic.Properties.Resources.ViewFileCheckIn9ContinueAfterStream;
                    dbCommand.Columns.Clear();
                    dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                    dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                    dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                    dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));

                    if (!this.ExecuteDbCommand(dbCommand))
                    {
                      return false;
                    }
                  }
                }

                // The responsible-person result is ignored, so a failure there does not change the
                // returned upload result.
                this.ModifyResponsiblePerson(doc);
                this.UpdateRecentlyUsed(doc);
              }

              return result;
            }
            else
            {
              // Release route: after a successful upload, a separate command sets the new revision
              // to RELEASE. The method's result is that command's result.
              if (result)
              {
                dbCommand.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;
                dbCommand.Columns.Clear();
                dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                dbCommand.Columns.Add(new DBAttribute("SET_DOC_STATE", "RELEASE", WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                bool releaseRes = this.ExecuteDbCommand(dbCommand);

                if (releaseRes)
                {
                  this.ModifyResponsiblePerson(doc);
                  this.UpdateRecentlyUsed(doc);
                }
                else
                {
                  // The error text is built from the shared data-access result's last error and
                  // second message, separated by a newline.
                  this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage + "\n" + Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2;
                }

                return releaseRes;
              }
              else
              {
                this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage + "\n" + Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2;
                return false;
              }
            }
          }
          else if (((DBAttribute)dbCommand.Columns[12]).Value.ToString() == "TRUE" && Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_7)
          {
            /******** FTP - checkin ********/
            string userName = (string)((DBAttribute)dbCommand.Columns[19]).Value;
            // FTP route for IFS_7: the server returned FTP credentials, address, port and target
            // file name as outputs 19 to 23. The file bytes read earlier are uploaded there.
            string password = (string)((DBAttribute)dbCommand.Columns[20]).Value;
            string adress = (string)((DBAttribute)dbCommand.Columns[21]).Value;
            string port = (string)((DBAttribute)dbCommand.Columns[22]).Value;
            string fileName = (string)((DBAttribute)dbCommand.Columns[23]).Value;

            var ftpRequest = CreateWebRequest(adress, port, userName, password, fileName);

            bool uploadCompleted = UploadFile(ftpRequest, doc.BinaryDataOriginal);

            if (uploadCompleted)
            {
              this.UpdateRecentlyUsed(doc); // Only used for V7
            }

            if (uploadCompleted)
            {
              // After the FTP upload, a completion command finishes the check-in. It sets the
              // state to RELEASE or PRELIMINARY from toRelease, and its result is returned.
              return this.CheckInAndOutDocument(doc, "COMPLETE_FTP_CHECK_IN", toRelease ? "RELEASE" : "PRELIMINARY", false, false, false);
            }
            else
            {
              return false;
            }
          }
          else if (((DBAttribute)dbCommand.Columns[12]).Value.ToString() == "TRUE" && Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS_7 && !this.Stream)
          {
            // Note:
            // The FTP operation is not applicable for streaming files.
            this.continueStream = true;
            // The server asked for FTP on a version other than IFS_7 without streaming. The file
            // is then uploaded by streaming instead of FTP.
            WelralinDebug.Instance.WriteLine("NOTE: Document streaming is used", WELRALINTraceStatus.WELRALIN_INFORMATION);

            // Now begin the file data upload
            string docType = this.GetDocTypeFromExt(doc.FullFileName);

            bool result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(
          doc.Class,
          doc.No,
          doc.Sheet,
          doc.Rev,
          doc.Type,
          doc.FullFileName,
          doc.FullViewName);

            if (!result && Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_7)
            {
              this._errorMessage = "Using streaming together with an FTP class is not supported in OAS 4.4. Please consult your administrator on how to switch off document streaming.";
            }

            // Without release, the result is the streaming upload result. The view follow-up runs
            // only after a successful upload, and its failure returns false.
            if (!toRelease)
            {
              if (result && docType == "VIEW" && string.IsNullOrEmpty(doc.ViewExt))
              {
                if (!string.IsNullOrEmpty(doc.FileExt))
                {
                  dbCommand.CommandString = Welralin.Fnd.Logic.Properties.Resources.ViewFileCheckIn9ContinueAfterStream;
                  dbCommand.Columns.Clear();

                  dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                  dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                  dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
                  dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));

                  if (!this.ExecuteDbCommand(dbCommand))
                  {
                    return false;
                  }
                }
              }

              this.UpdateRecentlyUsed(doc); // Only used for V7
              return result;
            }

            // To Release
            if (result)
            {
              dbCommand.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;

              dbCommand.Columns.Clear();
              dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
              dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
              dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
              dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
              dbCommand.Columns.Add(new DBAttribute("SET_DOC_STATE", "RELEASE", WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));

              bool releaseRes = this.ExecuteDbCommand(dbCommand);

              if (!releaseRes)
              {
                this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage + "\n" + Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2;
                return releaseRes;
              }

              this.UpdateRecentlyUsed(doc); // Only used for V7

              return releaseRes;
            }
            else
            {
              this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage + "\n" + Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2;
              return false;
            }
          }

          // Neither streaming nor FTP was required, so the file data was already sent inline in
          // FILE_DATA and the check-in is complete.
          this.UpdateRecentlyUsed(doc); // Only used for V7
          return true;
        }
        else
        {
          // A failed command whose error mentions DOC_ISSUE_CFP while security classes are enabled
          // shows a message that security classes are not set up in the database.
          if (Globals.AGlobal.SecurityClassEnabled && this._errorMessage.ToUpper().Contains("DOC_ISSUE_CFP"))
          {
            OfficeDialog.ShowError(JaltaRix.Properties.Resources.msgSecurityClassNotConfiguredInDB);
          }
        }
      }

      // Reached when logon fails or the main command fails.
      return false;
    }

    /// <summary>
    /// Reads the state of the document revision identified by class, number, sheet and revision.
    /// The state comes from the output column at index 4. Returns null when logon fails or the
    /// command fails.
    /// </summary>
    public string GetDocumentState(WelralinDocumentInfo doc)
    {

      if (this.LogOn())
      {
        string appOwner = Globals.AGlobal._gConnection.AppOwner;

        var dbCommand = new DBCommand();
        dbCommand.CommandString = Welralin.Fnd.Logic.Properties.Resources.GetDocumentState.Replace("{APPOWNER}", appOwner);

        dbCommand.Columns.Add(new DBAttribute("DOC_CLASS_", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_NO_", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_SHEET_", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_REV_", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_STATE", "", WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_OUT_ATTR));


        if (ExecuteDbCommand(dbCommand))
        {
          return ((DBAttribute)dbCommand.Columns[4]).Value.ToString();
        }
      }

      return null;
    }

    /// <summary>
    /// Used for updating an already existing revision with a new Responsible Person
    /// </summary>
    public bool ModifyResponsiblePerson(WelralinDocumentInfo doc)
    {
      // Returns true without contacting the server unless the version is IFS_10, extended fields
      // are in use and a responsible person is set. A true result therefore also means nothing
      // needed to be done.
      if (Globals.AGlobal.Connection.IFSVersion != ADDOIFSVersion.IFS_10
          || ExtendedFieldsUsed == false
          || string.IsNullOrEmpty(doc.ResponsiblePerson))
        return true;

      // When LogOn fails, no command is sent and the method still reaches the final return true.
      if (this.LogOn())
      {
        string appOwner = Globals.AGlobal._gConnection.AppOwner;

        StringBuilder sbCommandString =
          new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.ModifyResponsiblePerson.Replace("{APPOWNER}",
                                                                                            appOwner));

        // The same security-class block as in the check-in is inserted, but it uses Objid_ from
        // this template instead of the issue record's objid.
        if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS_10 &&
            Globals.AGlobal.SecurityClassEnabled)
        {
          string code = "if Attr_cf_ is not null then\r\n      &AO.Doc_Issue_Cfp.Cf_Modify__(Info_, Objid_, Attr_cf_, Attr_, 'DO');\r\n    end if;";
          sbCommandString.Replace("{SecurityClassCode}", code);
        }
        else
        {
          sbCommandString.Replace("{SecurityClassCode}", "");
        }

        var dbCommand = new DBCommand { CommandString = sbCommandString.ToString() };


        dbCommand.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_FORMAT", doc.FormatSize, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        dbCommand.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));
        // The extra attributes come from CreatePostExtraAttributes instead of the check-in's
        // CreateDocExtraAttributes. The template receives the format size as well as the document
        // keys.
        dbCommand.Columns.Add(new DBAttribute("Doc_Extra_Attributes", CreatePostExtraAttributes(doc), WELRALINAttrType.WELRALIN_ATTR_STRING, WELRALINAttrDirection.WELRALIN_IN_ATTR));

        // Only a failed command returns false; every other path returns true.
        if (!ExecuteDbCommand(dbCommand))
        {
          return false;
        }
      }

      return true;
    }
  }
}
