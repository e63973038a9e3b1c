/*
 * Creates a new document record in the database and checks its file in, choosing the script
 * variant, the way the file content is transferred and the follow-up calls by server version.
 * CreateAndCheckInDocument reads the local file, logs on, adds a view file and document type on
 * non-SEVEN servers, then fills an SQL template from resources by placeholder substitution and
 * binds the document fields as ordered parameters. After a successful run it copies the document
 * keys back into doc. File content then goes in the BLOB parameters, by streaming through
 * UploadFileByStreaming, or over FTP followed by CheckInAndOutDocument, and a release step follows
 * streamed uploads when RELEASE was requested. It uses the Stream and continueStream fields, which
 * it resets on every call, and the OnDocumentStreaming event for the duration of a streamed
 * upload.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Welralin.Fnd.Base;
using Welralin.Fnd.Base.JaltaRix;
using Welralin.Fnd.DataAccess;
using JaltaRix.Properties;

namespace JaltaRix
{
    public partial class DataAccess
    {
        #region Public Methods
        /// <summary>
        /// Returns true on success and also when reading the file or adding the view file was
        /// cancelled, so callers must check canceled before treating true as a completed check-in.
        /// Returns false when logon, the object connection rule, the database command, an upload or
        /// the release step fails.
        /// </summary>
        public bool CreateAndCheckInDocument(WelralinDocumentInfo doc, string setState, string connectionsAttributes, out bool canceled, bool useStreaming = false, bool unsafeMode = false)
        {
            canceled = false;
            // The compound OR means the global flag can only switch streaming on; a caller passing
            // true keeps it whatever the flag says.
            useStreaming |= Globals.ReadUseStreamingFlag();

            // Only TEN counts here; it later gates the security class block together with the
            // global SecurityClassEnabled setting.
            bool presentationFlag = Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.TEN;
            Stream = false;
            continueStream = false;
            // SEVEN servers never stream: Stream stays false and useStreaming is forced off, so
            // the SEVEN path always binds the bytes or falls back to FTP.
            if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.SEVEN && useStreaming)
            {
                Stream = true;
            }
            else if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.SEVEN)
            {
                doc.DataStreamed = false;
                useStreaming = false;
            }

            // The bytes are read even when streaming, because the FTP branch uploads
            // BinaryDataOriginal and the non-streaming command binds it.
            doc.BinaryDataOriginal = ReadAllBytesNonBlocking(doc.FullFileName);

            // Something went wrong during reading of the file, e.g. timeout or user abort.
            if (doc.BinaryDataOriginal == null)
            {
                canceled = true;
                return true;
            }

            if (LogOn())
            {
                // add view file
                if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.SEVEN)
                {
                    // A failure here ends the call as cancelled rather than as an error, with
                    // canceled set and true returned.
                    if (!AddViewFileAndSetDocType(doc, useStreaming))
                    {
                        canceled = true;
                        return true;
                    }
                }

                if (string.IsNullOrEmpty(doc.Type))
                {
                    // Default type used both in the command and in the streaming upload call
                    // further down.
                    doc.Type = "ORIGINAL";
                }

                bool connectionRequired = false;
                // Short-circuit order matters: ObjectConnectionRequired is only called for
                // RELEASE, and the check fails only if that call succeeds, reports a connection as
                // required and doc has no object connections. For example, RELEASE with a required
                // connection and zero connections returns false before any SQL runs.
                if (setState == "RELEASE" && ObjectConnectionRequired(doc.Class, ref connectionRequired) && connectionRequired && doc.ObjectConnections.Count < 1)
                {
                    _errorMessage = Resources.msgObjConnReq;
                    // The message is copied to the shared result object so callers reading
                    // LastErrorMessage see why nothing was created.
                    Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = _errorMessage;
                    return false;
                }

                string appOwner = Globals.AGlobal._gConnection.AppOwner;


                StringBuilder sql = new StringBuilder();
                string sqlCode = string.Empty;
                if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.SEVEN)
                {
                    sql.Append(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateAndCheckIn);

                }
                else if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.TEN)
                {
                    sql.Append(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateAndCheckIn10);
                }
                else
                {

                    // For servers that are neither SEVEN nor TEN, the patch level picks the
                    // script. Patch 14 uses the 80 variant; patch 15 and above use the same script
                    // as TEN.
                    if (Globals.AGlobal.Connection.PatchVersionNumber < 15)
                    {
                        sql.Append(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateAndCheckIn80);
                    }
                    else
                    {
                        sql.Append(Welralin.Fnd.Logic.Properties.Resources.DocumentCreateAndCheckIn10);
                    }
                }

                if (!string.IsNullOrEmpty(doc.SecurityClass))
                {
                    WelralinDebug.Instance.WriteLine($"Security Class = {doc.SecurityClass}");
                }

                // Fills placeholders shared by all script variants; the personal folder block
                // differs only between SEVEN and the rest.
                sql.Replace("{CONNECT_PERS_FOLDER}", (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.SEVEN ? Welralin.Fnd.Logic.Properties.Resources.ConnectToPersFolder7 : Welralin.Fnd.Logic.Properties.Resources.ConnectToPersFolder8));
                sql.Replace("{APPOWNER}", appOwner);
                sql.Replace("{PRESENTATION_OBJECTS_CHECK}", "");
                bool status = false;
                // Snapshot taken before {Check_Object_Exists} and {SecurityClassCode} are filled
                // in, so the retry below can rebuild the script with a different object check.
                sqlCode = sql.ToString();
                // The inserted block itself contains {APPOWNER}, which is why that placeholder is
                // replaced a second time on the next line.
                sql.Replace("{Check_Object_Exists}", " object_exists_ := {APPOWNER}.Object_Connection_Sys.Check_Object_Exists(Lu_Name_, Key_Ref_, 'VIEW'); ");
                sql.Replace("{APPOWNER}", appOwner);


                bool securityClassActive = presentationFlag && Globals.AGlobal.SecurityClassEnabled;
                if (securityClassActive)
                {
                    string SecurityClassCode = @"if Attr_cf_ is not null then
      &AO.Doc_Issue_Cfp.Cf_Modify__(Info_, Objid_, Attr_cf_, Attr_, 'DO');
    end if;";
                    // The block uses the &AO prefix, not {APPOWNER}, so no further substitution is
                    // applied to it here.
                    sql.Replace("{SecurityClassCode}", SecurityClassCode);
                }
                else
                {
                    sql.Replace("{SecurityClassCode}", "");
                }

                bool oSeven = Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.SEVEN;

                // The order of the Columns.Add calls below is part of the contract: results are
                // later read back by position. Index 1 to 3 hold number, sheet and revision, 19
                // holds FTP_CHECKIN_REQUIRED, and 20 to 24 hold FTP user, password, address, port
                // and original file name.
                DBCommand command = new DBCommand { CommandString = sql.ToString() };
                command.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput));
                command.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput));
                command.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput));
                command.Columns.Add(new DBAttribute("FILE_EXT_ORIGINAL", doc.FileExt, WELRALINAttrType.STRING));
                // The view extension is empty on SEVEN, and a null ViewExt also becomes empty.
                command.Columns.Add(new DBAttribute("FILE_EXT_VIEW", !oSeven ? doc.ViewExt ?? string.Empty : string.Empty, WELRALINAttrType.STRING));
                // When streaming, no bytes are bound; the content goes through
                // UploadFileByStreaming after the record exists.
                command.Columns.Add(new DBAttribute("FILE_DATA_ORIGINAL", useStreaming ? null : doc.BinaryDataOriginal, WELRALINAttrType.BLOB));
                // The view BLOB is bound only when the server is not SEVEN and streaming is off.
                command.Columns.Add(new DBAttribute("FILE_DATA_VIEW", oSeven || useStreaming ? null : doc.BinaryDataView, WELRALINAttrType.BLOB, WELRALINAttrDirection.InputOutput));
                // The local file name is used when streaming or when no original file name is set;
                // otherwise the original name is sent.
                command.Columns.Add(new DBAttribute("ORIGINAL_FILE_NAME", (useStreaming || string.IsNullOrEmpty(doc.OriginalFileName)) ? doc.LocalFileName : doc.OriginalFileName, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput));
                command.Columns.Add(new DBAttribute("DOC_TITLE", doc.Title, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_FORMAT", doc.FormatSize, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_LANGUAGE", doc.Language, WELRALINAttrType.STRING));
                var isSppUrlGroup = Globals.IsSppUrlGroup();
                command.Columns.Add(new DBAttribute("DOC_EXTRA_ATTRIBUTES", CreateDocExtraAttributes(doc, Globals.AGlobal._gConnection.PersonID, isSppUrlGroup), WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("E_MAIL_ATTRIBUTES", CreateEmailAttributes(doc, isSppUrlGroup), WELRALINAttrType.STRING));
                // A caller-supplied connections string takes precedence; only a null or empty one
                // is built from doc.
                command.Columns.Add(new DBAttribute("DOC_OBJECT_CONNECTIONS", string.IsNullOrEmpty(connectionsAttributes) ? CreateConnectionsAttributes(doc) : connectionsAttributes, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("SET_DOC_STATE", setState, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_COUNTER_ID_1", string.Empty, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_COUNTER_ID_2", string.Empty, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("FTP_CHECKIN_REQUIRED", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_USER", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_PASSWORD", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_ADDRESS", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_PORT", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_FILENAME_ORIGINAL", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("FTP_FILENAME_VIEW", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("DOC_NUMBER_CREATION_MODE", doc.NumberCreationMode, WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("DOC_NUMBER_KEY_INPUT", doc.NumberKeyInput, WELRALINAttrType.STRING));
                // Booleans are sent as the text TRUE or FALSE.
                command.Columns.Add(new DBAttribute("STREAMING", useStreaming.ToString().ToUpper(), WELRALINAttrType.STRING));
                command.Columns.Add(new DBAttribute("STREAMING_END_REQUIRED_", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.Output));
                command.Columns.Add(new DBAttribute("UNSAFE_MODE", unsafeMode.ToString().ToUpper(), WELRALINAttrType.STRING, WELRALINAttrDirection.Output));

                if (ExecuteDbCommand(command))
                {
                    status = true;
                }
                else if (Globals.AGlobal.SecurityClassEnabled)
                {
                    // With security class support enabled there is no retry. A DOC_ISSUE_CFP error
                    // shows a configuration message, and status stays false, so the method returns
                    // false.
                    if (_errorMessage.ToUpper().Contains("DOC_ISSUE_CFP"))
                    {
                        OfficeDialog.ShowError(Resources.msgSecurityClassNotConfiguredInDB);
                    }
                }
                else
                {
                    // Fallback path: the script is rebuilt from the snapshot with a two-argument
                    // Check_Object_Exists call, and the same command and parameters are executed
                    // again.
                    WelralinDebug.Instance.WriteLine($"Current database does not accept Check_Object_Exists(...) with 3 args. The preceding exception is handled by re-executing method with 2 args.");
                    sql.Clear();
                    sql.Append(sqlCode);
                    sql.Replace("{Check_Object_Exists}", " IF lu_name_ = 'ActiveSeparate' THEN OPEN wo_exists_(replace(replace(key_ref_, 'WO_NO=', ''), '^', '')); FETCH wo_exists_ INTO temp_; IF (wo_exists_%FOUND) THEN CLOSE wo_exists_; object_exists_ := 'TRUE'; ELSE CLOSE wo_exists_; object_exists_ := 'FALSE'; END IF; ELSE object_exists_ := {APPOWNER}.Object_Connection_Sys.Check_Object_Exists(Lu_Name_, Key_Ref_); END IF; ");
                    sql.Replace("{APPOWNER}", appOwner);
                    // The retry runs only when SecurityClassEnabled is false, so the security
                    // class block is always left out here.
                    sql.Replace("{SecurityClassCode}", "");
                    command.CommandString = sql.ToString();
                    if (ExecuteDbCommand(command))
                    {
                        status = true;
                    }
                }

                if (status)
                {
                    // These parameters are InputOutput, so the server can return the number, sheet
                    // and revision it assigned; later uploads and the release step use these
                    // values.
                    doc.No = (string)((DBAttribute)command.Columns[1]).Value;
                    doc.Sheet = (string)((DBAttribute)command.Columns[2]).Value;
                    doc.Rev = (string)((DBAttribute)command.Columns[3]).Value;
                    // Streaming was requested up front, so the record was created without content
                    // and the files are uploaded now.
                    if (Stream && Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.SEVEN)
                    {
                        continueStream = true;
                        WelralinDebug.Instance.WriteLine($"NOTE: Document streaming is used");

                        // The handler is attached only for this upload and detached right after
                        // it.
                        WelralinEvents.Instance.OnDocumentStreaming += OnDocumentStreaming;
                        bool result = false;
                        // The upload runs on a thread pool task, and Wait blocks this call until
                        // it finishes, so result is set before it is read.
                        Task.Run(() => { result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(doc.Class, doc.No, doc.Sheet, doc.Rev, doc.Type, doc.FullFileName, doc.FullViewName); }).Wait();
                        WelralinEvents.Instance.OnDocumentStreaming -= OnDocumentStreaming;

                        // A state other than RELEASE needs no further command; the recently used
                        // list is updated only on success.
                        if (setState != "RELEASE")
                        {
                            if (result)
                            {
                                UpdateRecentlyUsed(doc);
                            }
                            return result;
                        }

                        if (result)
                        {
                            // Release is a separate command after the content is uploaded. The
                            // same command object is reused with its parameter list cleared and
                            // rebuilt, so the indexes used above no longer apply.
                            command.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;
                            command.Columns.Clear();
                            command.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("SET_DOC_STATE", "RELEASE", WELRALINAttrType.STRING));

                            {
                                bool relValue = ExecuteDbCommand(command);
                                if (!relValue)
                                {
                                    // The release failure is traced and false is returned;
                                    // UpdateRecentlyUsed is skipped.
                                    WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                                    return relValue;
                                }
                            }
                            UpdateRecentlyUsed(doc);
                            return true;
                        }
                        else
                        {
                            WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                            return false;
                        }
                    }
                    else if (((DBAttribute)command.Columns[19]).Value.ToString() == "TRUE" && Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.SEVEN)
                    {
                        string ftpAddress = (string)((DBAttribute)command.Columns[22]).Value;
                        string ftpPort = (string)((DBAttribute)command.Columns[23]).Value;

                        string ftpUser = (string)((DBAttribute)command.Columns[20]).Value;
                        string ftpFileName = (string)((DBAttribute)command.Columns[24]).Value;
                        string ftpPassword = (string)((DBAttribute)command.Columns[21]).Value;

                        // Only the original file bytes are uploaded; the view file name output at
                        // index 25 is not read.
                        WebRequest request = CreateWebRequest(ftpAddress, ftpPort, ftpUser, ftpPassword, ftpFileName);
                        bool result = UploadFile(request, doc.BinaryDataOriginal);
                        if (result)
                        {
                            // The recently used list is updated after the upload, before the
                            // completion call below runs.
                            UpdateRecentlyUsed(doc);
                        }
                        // The check-in is completed with COMPLETE_FTP_CHECK_IN, passing setState
                        // through; it runs only if the FTP upload succeeded.
                        return result && CheckInAndOutDocument(doc, "COMPLETE_FTP_CHECK_IN", setState, false);
                    }
                    else if (((DBAttribute)command.Columns[19]).Value.ToString() == "TRUE" && Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.SEVEN && !Stream)
                    {
                        continueStream = true;
                        WelralinDebug.Instance.WriteLine($"NOTE: Document streaming is used");

                        WelralinEvents.Instance.OnDocumentStreaming += OnDocumentStreaming;
                        bool result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(doc.Class, doc.No, doc.Sheet, doc.Rev, doc.Type, doc.FullFileName, doc.FullViewName);

                        WelralinEvents.Instance.OnDocumentStreaming -= OnDocumentStreaming;

                        // Same pattern as the requested-streaming branch: without RELEASE the
                        // upload result is returned as is.
                        if (setState != "RELEASE")
                        {
                            if (result)
                            {
                                UpdateRecentlyUsed(doc);
                            }
                            return result;
                        }

                        if (result)
                        {
                            command.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;

                            command.Columns.Clear();
                            command.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.STRING));
                            command.Columns.Add(new DBAttribute("SET_DOC_STATE", "RELEASE", WELRALINAttrType.STRING));

                            {
                                bool relValue = ExecuteDbCommand(command);
                                if (!relValue)
                                {
                                    WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                                    return relValue;
                                }
                            }
                            UpdateRecentlyUsed(doc);
                            return true;
                        }

                        // The upload failed, so no release is attempted.
                        WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.Error);
                        return false;
                    }
                    else
                    {
                        // Content was sent inside the command itself, so nothing remains but
                        // recording the document as recently used.
                        UpdateRecentlyUsed(doc);

                        return true;
                    }
                }
            }
            // Reached when LogOn fails or when both the first and the retried command fail.
            return false;
        }

        #endregion
    }
}
