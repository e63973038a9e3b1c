/*
 * Runs one document-transfer operation (check-out, copy, check-in, undo, or an FTP completion
 * step) for a single document and copies the results back into the document object. One stored
 * command text, chosen by connection version, gets 29 positional parameters and is executed. Its
 * output flags then send the work down one of three paths: a streaming transfer through the shared
 * data-access object, an FTP download or upload followed by a recursive second call, or plain
 * in-memory results. The Stream and continueStream class fields are reset at the start of every
 * call, including the recursive one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Base.JaltaRix;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using JaltaRix.Properties;
using Welralin.Fnd.Logic;
using System.Net;

namespace JaltaRix
{
    public partial class DataAccess
    {
        #region Public methods
        /// <summary>
        /// Returns true only when the database command and every follow-up step it triggers
        /// succeed. It returns false on log-on failure, a missing object connection, a failed
        /// command or a failed transfer, and exceptions raised during streaming are logged and
        /// rethrown. useTemplate only reaches the streamed GET_COPY of the first streaming path,
        /// and useTempFileToStreamDataFrom only affects streamed CHECK_IN_EXISTING.
        /// </summary>
        public bool CheckInAndOutDocument(WelralinDocumentInfo doc, string operation, string setState, bool useStreaming = false,
            bool useTempFileToStreamDataFrom = false, bool useTemplate = false)
        {
            // The global flag can switch streaming on but never off, so a caller passing false
            // still streams when the flag reads true.
            useStreaming |= Globals.ReadUseStreamingFlag();
            // Both fields are reset on every call, so state from a previous call, or from the
            // outer call of a recursive FTP pass, does not carry over into this one.
            Stream = false;
            continueStream = false;
            var isIfs7 = false;
            // Streaming is requested only outside IFS7. On IFS7 the request is cancelled outright:
            // the document is marked as not streamed, and isIfs7 later goes to the command as
            // "TRUE".
            if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.WELRALIN_IFS7 && useStreaming)
            {
                Stream = true;
            }
            else if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS7)
            {
                doc.DataStreamed = false;
                useStreaming = false;
                isIfs7 = true;
            }
            // When log-on fails, nothing is sent and control falls through to the final return
            // false.
            if (LogOn())
            {
                var connectionRequired = false;
                // The object-connection check runs only when streaming was already chosen before
                // the command and the target state is RELEASE. A non-streamed release skips it, as
                // does one where ObjectConnectionRequired itself returns false.
                if ((Stream) && (setState == "RELEASE"))
                {
                    if (ObjectConnectionRequired(doc.Class, ref connectionRequired))
                    {
                        if (connectionRequired)
                        {
                            var dt = GetObjectConnections((doc));
                            // A null table and an empty one are treated alike. The release is
                            // refused before any data moves, and the message is copied into the
                            // shared result so callers can read it.
                            if ((dt == null) || (dt.Rows.Count < 1))
                            {
                                _errorMessage = Resources.msgObjConnReq;
                                Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = _errorMessage;
                                return false;
                            }
                        }
                    }
                }
                // Also acts as a document-kind switch further down. It is false for VIEW
                // documents, and there it selects view data instead of original data for streamed
                // copies and FTP transfers.
                var doUpdateRecentlyUsed = doc.Type != "VIEW";
                // Sets the direction of the original file data and its file name. The default is
                // both ways; CHECK_OUT, GET_COPY and COMPLETE_FTP_CHECK_OUT only read them back,
                // while CHECK_IN_EXISTING and COMPLETE_FTP_CHECK_IN only send them. UNDO_CHECK_OUT
                // and any other operation keep the default.
                var dir = WELRALINAttrDirection.DBATTR_READ_WRITE;
                var appOwner = Globals.AGlobal._gConnection.AppOwner;
                var sb = new StringBuilder();

                // Picks the command text by connection version. IFS7 uses one of two texts
                // depending on whether EDM_FILE has a FILE_NO column, IFS10 uses the base text,
                // and every other version uses the 90 text.
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS7)
                {
                    if (ColumnAvailable("EDM_FILE", "FILE_NO"))
                    {
                        sb = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCheckInAndOut75);
                    }
                    else
                    {
                        sb = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCheckInAndOut70);

                    }

                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS10)
                {
                    sb = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCheckInAndOut);

                }
                else
                {
                    sb = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.DocumentCheckInAndOut90);

                }
                // Every {APPOWNER} placeholder in the chosen text is replaced with the
                // connection's AppOwner value before execution.
                sb.Replace("{APPOWNER}", appOwner);
                if (operation == "CHECK_OUT" || operation == "GET_COPY" || operation == "COMPLETE_FTP_CHECK_OUT")
                    dir = WELRALINAttrDirection.DBATTR_READ;
                if (operation == "CHECK_IN_EXISTING" || operation == "COMPLETE_FTP_CHECK_IN")
                    dir = WELRALINAttrDirection.DBATTR_WRITE;

                // Parameters are read back by position after execution (6, 7, 14 to 23, 25 and
                // 26), so their order is part of the contract. Inserting, removing or moving one
                // shifts every index used later in this method.
                var cmd = new DBCommand { CommandString = sb.ToString() };
                cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("FILE_EXT_ORIGINAL", doc.FileExt, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("FILE_EXT_VIEW", doc.ViewExt, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                // Only the original data follows dir. The view data is always both sent and read
                // back, so a check-out can still return view bytes and a check-in can send them.
                cmd.Columns.Add(new DBAttribute("FILE_DATA_ORIGINAL", doc.BinaryDataOriginal, WELRALINAttrType.DBATTR_BINARY, dir));
                cmd.Columns.Add(new DBAttribute("FILE_DATA_VIEW", doc.BinaryDataView, WELRALINAttrType.DBATTR_BINARY, WELRALINAttrDirection.DBATTR_READ_WRITE));
                cmd.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("FILE_NAME_VIEW_LOCAL", doc.LocalViewName, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("OPERATION", operation, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("SET_DOC_STATE", setState, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                // From here to FTP_FILENAME_VIEW the parameters are output-only placeholders
                // seeded with empty strings. The command fills them with sizes and with the FTP
                // instructions that the FTP path below reads.
                cmd.Columns.Add(new DBAttribute("FILE_SIZE_ORIGINAL", "", WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FILE_SIZE_VIEW", "", WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_OPERATION_REQUIRED", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_OPERATION", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_USER", string.Empty, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_PASSWORD", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_ADDRESS", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_PORT", string.Empty, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_FILENAME_ORIGINAL", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_FILENAME_VIEW", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                // Sends the current local file name and, depending on dir, receives a name back.
                // Position 22 is later read as the document's new local file name.
                cmd.Columns.Add(new DBAttribute("DOCMAN_FILE_NAME_ORIGINAL", doc.LocalFileName, WELRALINAttrType.DBATTR_STRING, dir));
                cmd.Columns.Add(new DBAttribute("DOCMAN_FILE_NAME_VIEW", string.Empty, WELRALINAttrType.DBATTR_STRING,
                    WELRALINAttrDirection.DBATTR_READ));
                // bool.ToString gives "True" or "False", so upper-casing sends "TRUE" or "FALSE".
                // The IFS7 flag two parameters later is formatted the same way.
                cmd.Columns.Add(new DBAttribute("STREAMING", useStreaming.ToString().ToUpper(),
                    WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("STREAMING_END_REQUIRED", string.Empty,
                    WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("FTP_WITH_STREAM", string.Empty,
                    WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                cmd.Columns.Add(new DBAttribute("IFS7", isIfs7.ToString().ToUpper(), WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                cmd.Columns.Add(new DBAttribute("TEST1", string.Empty, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_READ));
                // A failed command skips all follow-up work and ends at the final return false.
                if (ExecuteDbCommand(cmd))
                {
                    // Position 26 is FTP_WITH_STREAM and position 25 is STREAMING_END_REQUIRED,
                    // and both are compared case-insensitively here. FTP_WITH_STREAM only marks
                    // the document as streamed at this point; whether it leads to the later
                    // streaming path depends on Stream staying false.
                    if (((DBAttribute)cmd.Columns[26]).Value.ToString().ToUpper() == "TRUE")
                    {
                        doc.DataStreamed = true;
                    }
                    // The server can demand streaming even when the caller did not ask for it.
                    // Stream is then forced on, which on a non-IFS7 connection sends control into
                    // the first streaming path below.
                    if (((DBAttribute)cmd.Columns[25]).Value.ToString().ToUpper() == "TRUE")
                    {
                        Stream = true;
                        doc.DataStreamed = true;
                    }
                    // The first streaming path is taken when streaming was requested or demanded
                    // and the connection is not IFS7. CHECK_OUT, GET_COPY and CHECK_IN_EXISTING
                    // each return from inside. Any other operation leaves the try block, drops the
                    // event handler, and carries on with the in-memory handling below.
                    if (Stream && Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.WELRALIN_IFS7)
                    {
                        continueStream = true;
                        WelralinDebug.Instance.WriteLine("NOTE: Document streaming is used", WELRALINTraceStatus.DBTRACE_INFO);
                        try
                        {
                            // The handler is attached only for the duration of the transfer. The
                            // finally block removes it on every exit, including early returns and
                            // rethrown exceptions, so repeated calls do not stack subscriptions.
                            WelralinEvents.Instance.OnDocumentStreaming += OnDocumentStreaming;
                            if (operation == "CHECK_OUT")
                            {
                                // doc is passed by ref, so the streamed check-out may replace the
                                // document object, and later steps use whatever comes back.
                                if (!Globals.AGlobal._gDbAccess.CheckOutDocumentStream(ref doc, false, false))
                                {
                                    return false;
                                }
                                // After a streamed check-out, the local path is recorded by a
                                // second command that reuses cmd. Its parameters are cleared
                                // first, so none of the 29 from the first command are sent again.
                                cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.UpdateLocalPath;
                                cmd.Columns.Clear();
                                cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                if (!ExecuteDbCommand(cmd))
                                {
                                    return false;
                                }
                                // The recently-used entry is updated only after both the stream
                                // and the path update have succeeded.
                                UpdateRecentlyUsed(doc);
                                return true;
                            }
                            if (operation == "GET_COPY")
                            {
                                // Non-VIEW documents are copied through the check-out stream with
                                // the copy flag set and the caller's template choice. VIEW
                                // documents are opened through the view stream and are not added
                                // to the recently-used list.
                                bool result = doUpdateRecentlyUsed ? Globals.AGlobal._gDbAccess.CheckOutDocumentStream(ref doc, true, useTemplate)
                                    : Globals.AGlobal._gDbAccess.OpenViewDocumentStream(ref doc);

                                if (doUpdateRecentlyUsed & result)
                                {
                                    UpdateRecentlyUsed(doc);
                                }
                                return result;
                            }
                            if (operation == "CHECK_IN_EXISTING")
                            {
                                // With the temp option, the upload reads from a copy instead of
                                // the document's own file. GetTempFileName creates an empty file,
                                // which is deleted so only its unique name is kept, and then the
                                // extension is swapped. For example, tmpA1.tmp and a document
                                // part.dwg give tmpA1.dwg, and the original is copied into it.
                                var fileName = doc.FullFileName;
                                if (useTempFileToStreamDataFrom)
                                {
                                    var tempFileName = Path.GetTempFileName();
                                    File.Delete(tempFileName);
                                    fileName = Path.ChangeExtension(tempFileName, Path.GetExtension(doc.FullFileName));
                                    File.Copy(doc.FullFileName, fileName);
                                }
                                var viewFileName = string.Empty;
                                if (!string.IsNullOrEmpty(doc.ViewExt))
                                {
                                    // The view file is expected beside the original with the view
                                    // extension; for example, C:\work\part.dwg with ViewExt pdf
                                    // gives C:\work\part.pdf. If the temp copy is requested and
                                    // that file is missing, File.Copy throws, and the catch below
                                    // logs and rethrows.
                                    viewFileName = Path.ChangeExtension(doc.FullFileName, doc.ViewExt);
                                    if (useTempFileToStreamDataFrom)
                                    {
                                        var tempFileName = Path.GetTempFileName();
                                        File.Delete(tempFileName);
                                        viewFileName = Path.ChangeExtension(tempFileName, doc.ViewExt);
                                        File.Copy(Path.ChangeExtension(doc.FullFileName, doc.ViewExt), viewFileName);
                                    }
                                }
                                // The type derived from the extension is used only to decide the
                                // extra view step after the upload.
                                var docType = GetDocTypeFromExt(doc.FullFileName);
                                var result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(doc.Class, doc.No, doc.Sheet,
                                    doc.Rev, doc.Type, fileName, viewFileName);
                                // The temporary copy of the original is removed once the upload
                                // has returned, whether it succeeded or not.
                                if (useTempFileToStreamDataFrom)
                                {
                                    File.Delete(fileName);
                                }
                                // A file whose extension marks it as VIEW, but whose record has no
                                // view extension, still gets the continue-after-stream command.
                                // This block and the next exclude each other, since one needs
                                // ViewExt empty and the other needs it set.
                                if (result && docType == "VIEW" && string.IsNullOrEmpty(doc.ViewExt) && !string.IsNullOrEmpty(doc.FileExt))
                                {
                                    cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.ViewFileCheckIn9ContinueAfterStream;
                                    cmd.Columns.Clear();
                                    cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    if (!ExecuteDbCommand(cmd))
                                    {
                                        return false;
                                    }
                                }
                                // When a separate view file was uploaded, the same command runs
                                // and the recently-used entry is updated. A failure here returns
                                // false even though the upload itself succeeded.
                                if (result && !string.IsNullOrEmpty(doc.ViewExt))
                                {
                                    cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.ViewFileCheckIn9ContinueAfterStream;
                                    cmd.Columns.Clear();
                                    cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    if (!ExecuteDbCommand(cmd))
                                    {
                                        return false;
                                    }
                                    UpdateRecentlyUsed(doc);
                                }
                                // States other than RELEASE and APPROVE end here with the upload
                                // result. For those two states, a successful upload is followed by
                                // a state-change command carrying setState.
                                if (setState != "RELEASE" && setState != "APPROVE")
                                {
                                    if (result)
                                    {
                                        UpdateRecentlyUsed(doc);
                                    }
                                    return result;
                                }
                                if (result)
                                {
                                    cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;
                                    cmd.Columns.Clear();
                                    cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("SET_DOC_STATE", setState, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    // A failed state change is logged with the shared result's
                                    // second message and returned as false.
                                    var release = ExecuteDbCommand(cmd);
                                    if (!release)
                                    {
                                        WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.DBTRACE_ERROR);
                                    }
                                    else
                                    {
                                        UpdateRecentlyUsed(doc);
                                    }
                                    return release;

                                }
                                else
                                {
                                    // A failed upload with RELEASE or APPROVE skips the state
                                    // change entirely.
                                    WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.DBTRACE_ERROR);
                                    return false;
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs the inner exception's message when there is one, otherwise the
                            // outer one. The bare throw then rethrows with the original stack
                            // trace intact.
                            WelralinDebug.Instance.WriteLine((ex.InnerException?.Message ?? ex.Message), WELRALINTraceStatus.DBTRACE_ERROR);
                            throw;
                        }
                        finally
                        {
                            WelralinEvents.Instance.OnDocumentStreaming -= OnDocumentStreaming;
                        }

                    }
                    // Every operation except COMPLETE_FTP_CHECK_OUT takes the returned file data.
                    // In that FTP completion pass the document already holds the bytes downloaded
                    // in the outer call, and skipping this step keeps them from being replaced.
                    if (operation != "COMPLETE_FTP_CHECK_OUT")    //we cant work it back then
                    {
                        doc.BinaryDataOriginal = (byte[])((DBAttribute)cmd.Columns[6]).Value;
                        doc.BinaryDataView = (byte[])((DBAttribute)cmd.Columns[7]).Value;
                    }
                    // For VIEW documents being checked out or copied, the view file name is
                    // preferred when view bytes came back. The original name is used only as a
                    // fallback when there is no local name yet. Undo and FTP check-out completion
                    // keep the existing local name.
                    if ((operation == "CHECK_OUT" && doc.Type == "VIEW") || (operation == "GET_COPY" && doc.Type == "VIEW"))
                    {
                        if (doc.BinaryDataView != null)
                        {
                            doc.LocalFileName = (string)((DBAttribute)cmd.Columns[23]).Value;
                        }
                        else if ((doc.BinaryDataOriginal != null) && string.IsNullOrEmpty(doc.LocalFileName))
                        {
                            doc.LocalFileName = (string)((DBAttribute)cmd.Columns[22]).Value;
                        }
                    }
                    else if (operation != "COMPLETE_FTP_CHECK_OUT" && operation != "UNDO_CHECK_OUT")
                    {
                        doc.LocalFileName = (string)((DBAttribute)cmd.Columns[22]).Value;
                    }

                    // & binds tighter than &&, so the middle pair is evaluated together, and in
                    // effect all four conditions must hold. Operations whose name contains
                    // CHECK_IN never change the application's original file name.
                    if (!string.IsNullOrEmpty(doc.LocalFileName) && Globals.Instance.ApplicationApi != null
                                                                    & doUpdateRecentlyUsed && !operation.Contains("CHECK_IN"))
                    {
                        Globals.Instance.ApplicationApi.OriginalFileName = doc.LocalFileName;
                    }
                    // Position 15 names the follow-up operation the server wants done over FTP.
                    // Position 14 says whether FTP is needed at all and is matched
                    // case-sensitively against "TRUE". This path requires IFS7, so it never
                    // overlaps the streaming paths, which require a non-IFS7 connection.
                    var ftpRequired = (string)((DBAttribute)cmd.Columns[15]).Value;
                    if ((((DBAttribute)cmd.Columns[14]).Value.ToString() == "TRUE") && (ftpRequired != "NONE") && Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS7)
                    {
                        var userName = (string)((DBAttribute)cmd.Columns[16]).Value;
                        var password = (string)((DBAttribute)cmd.Columns[17]).Value;
                        var ftpAddress = (string)((DBAttribute)cmd.Columns[18]).Value;
                        var port = (string)((DBAttribute)cmd.Columns[19]).Value;
                        var fileNameOriginal = (string)((DBAttribute)cmd.Columns[20]).Value;
                        var fileNameView = (string)((DBAttribute)cmd.Columns[21]).Value;
                        // Non-VIEW documents transfer under the original file name the server
                        // returned, and VIEW documents under the view file name.
                        var fileName = doUpdateRecentlyUsed ? fileNameOriginal : fileNameView;
                        var webRequest = CreateWebRequest(ftpAddress, port, userName, password, fileName);
                        var result = false;
                        // For download operations, the response is copied into memory in chunks of
                        // up to 4096 bytes until Read returns 0; with full reads, a 10,000-byte
                        // file arrives as 4096, 4096 and 1808 bytes. The memory stream is then
                        // rewound and copied into an array of exactly its length.
                        if ((ftpRequired == "COMPLETE_FTP_CHECK_OUT") || (ftpRequired == "CHECK_OUT") || (ftpRequired == "GET_COPY"))
                        {
                            webRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                            FtpStatusCode statusCode;
                            try
                            {
                                var response = (FtpWebResponse)webRequest.GetResponse();
                                var responseStream = response.GetResponseStream();
                                if (responseStream != null)
                                {
                                    var ms = new MemoryStream();
                                    var buffer = new byte[4096];
                                    var byteRead = responseStream.Read(buffer, 0, 4096);
                                    while (byteRead > 0)
                                    {
                                        ms.Write(buffer, 0, byteRead);
                                        byteRead = responseStream.Read(buffer, 0, 4096);
                                    }
                                    responseStream.Close();
                                    ms.Seek(0, SeekOrigin.Begin);
                                    // The downloaded bytes replace the original data for non-VIEW
                                    // documents and the view data for VIEW documents.
                                    if (doUpdateRecentlyUsed)
                                    {
                                        doc.BinaryDataOriginal = new byte[ms.Length];
                                        ms.Read(doc.BinaryDataOriginal, 0, doc.BinaryDataOriginal.Length);
                                    }
                                    else
                                    {
                                        doc.BinaryDataView = new byte[ms.Length];
                                        ms.Read(doc.BinaryDataView, 0, doc.BinaryDataView.Length);
                                    }
                                    ms.Close();
                                }
                                statusCode = response.StatusCode;
                                response.Close();
                            }
                            catch (Exception ex)
                            {
                                // Any transfer error, including an FTP error reply raised as a
                                // WebException, stores the message for callers and returns false
                                // with no database update.
                                _errorMessage = ex.Message;
                                return false;
                            }
                            // Success requires the final status ClosingData (226); a response
                            // ending with any other code counts as failed.
                            result = statusCode == FtpStatusCode.ClosingData;
                            // GET_COPY ends after the download. CHECK_OUT and
                            // COMPLETE_FTP_CHECK_OUT continue to the database pass below.
                            if (ftpRequired == "GET_COPY")
                            {
                                if (result)
                                {
                                    UpdateRecentlyUsed(doc);
                                }
                                return result;
                            }

                        }
                        else if ((ftpRequired == "COMPLETE_FTP_CHECK_IN") || (ftpRequired == "CHECK_IN_EXISTING"))
                        {
                            // For upload operations, UploadFile sends the original bytes to the
                            // returned file name. When view bytes exist and the first upload
                            // succeeded, it also sends the view bytes under the same name with the
                            // view extension. The single & does not short-circuit, but both
                            // operands are plain bools.
                            result = UploadFile(webRequest, doc.BinaryDataOriginal);
                            if ((doc.BinaryDataView != null) & result)
                            {
                                webRequest = CreateWebRequest(ftpAddress, port, userName, password,
                                    Path.ChangeExtension(fileName, doc.ViewExt));
                                result = UploadFile(webRequest, doc.BinaryDataView);
                            }

                        }
                        // The database side is finished by calling this method again with the
                        // server's follow-up operation, with streaming, temp-file use and template
                        // all off. For example, a CHECK_OUT answered with COMPLETE_FTP_CHECK_OUT
                        // downloads the file here, then reruns the command as
                        // COMPLETE_FTP_CHECK_OUT, which only reads data back and keeps the
                        // downloaded bytes. A follow-up operation in neither list leaves result
                        // false and skips the second call.
                        var updateDatabase = result && CheckInAndOutDocument(doc, ftpRequired, setState,
                            false, false, false);
                        if (updateDatabase)
                        {
                            UpdateRecentlyUsed(doc);
                        }
                        return updateDatabase;
                    }
                    // The second streaming path is taken when the server reported FTP_WITH_STREAM
                    // (matched case-sensitively here) on a non-IFS7 connection while Stream stayed
                    // false. By this point the in-memory data and local file name above have
                    // already been copied into the document. It follows the first path without the
                    // streaming event handler, and operations other than the three handled fall
                    // through to the final steps.
                    if ((((DBAttribute)cmd.Columns[26]).Value.ToString() == "TRUE") && (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.WELRALIN_IFS7) && (!Stream))
                    {

                        continueStream = true;
                        WelralinDebug.Instance.WriteLine("NOTE: Document streaming is used", WELRALINTraceStatus.DBTRACE_INFO);
                        try
                        {
                            if (operation == "CHECK_OUT")
                            {
                                if (!Globals.AGlobal._gDbAccess.CheckOutDocumentStream(ref doc, false, false))
                                {
                                    return false;
                                }
                                cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.UpdateLocalPath;
                                cmd.Columns.Clear();
                                cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                cmd.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.DBATTR_STRING,
                                    WELRALINAttrDirection.DBATTR_WRITE));
                                if (!ExecuteDbCommand(cmd))
                                {
                                    // Unlike the first path, a failed local-path update calls
                                    // UndoCheckOut on the just-streamed document before returning
                                    // false.
                                    UndoCheckOut(ref doc);
                                    return false;
                                }
                                UpdateRecentlyUsed(doc);
                                return true;
                            }
                            if (operation == "GET_COPY")
                            {
                                // Uses the same split by document kind as the first path, but the
                                // caller's template option is not passed on.
                                bool result = doUpdateRecentlyUsed ? Globals.AGlobal._gDbAccess.CheckOutDocumentStream(ref doc, true, false)
                                    : Globals.AGlobal._gDbAccess.OpenViewDocumentStream(ref doc);
                                if (doUpdateRecentlyUsed & result)
                                {
                                    UpdateRecentlyUsed(doc);
                                }
                                return result;
                            }
                            if (operation == "CHECK_IN_EXISTING")
                            {
                                var fileName = doc.FullFileName;
                                if (useTempFileToStreamDataFrom)
                                {
                                    var tempFileName = Path.GetTempFileName();
                                    File.Delete(tempFileName);
                                    fileName = Path.ChangeExtension(tempFileName, Path.GetExtension(doc.FullFileName));
                                    File.Copy(doc.FullFileName, fileName);
                                }
                                var viewFileName = string.Empty;
                                if (!string.IsNullOrEmpty(doc.ViewExt))
                                {
                                    viewFileName = Path.ChangeExtension(doc.FullFileName, doc.ViewExt);
                                    if (useTempFileToStreamDataFrom)
                                    {
                                        var tempFileName = Path.GetTempFileName();
                                        File.Delete(tempFileName);
                                        viewFileName = Path.ChangeExtension(tempFileName, doc.ViewExt);
                                        File.Copy(Path.ChangeExtension(doc.FullFileName, doc.ViewExt), viewFileName);
                                    }
                                }

                                // The extension-based VIEW step of the first path is not run here;
                                // only a separate view file triggers the continue command.
                                var result = Globals.AGlobal._gDbAccess.UploadFileByStreaming(doc.Class, doc.No, doc.Sheet,
                                    doc.Rev, doc.Type, fileName, viewFileName);
                                if (result && !string.IsNullOrEmpty(doc.ViewExt))
                                {
                                    cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.ViewFileCheckIn9ContinueAfterStream;
                                    cmd.Columns.Clear();
                                    cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING, WELRALINAttrDirection.DBATTR_WRITE));
                                    if (!ExecuteDbCommand(cmd))
                                    {
                                        return false;
                                    }
                                    UpdateRecentlyUsed(doc);
                                }
                                if (useTempFileToStreamDataFrom)
                                {
                                    File.Delete(fileName);
                                }
                                // In this path, non-release states return the upload result
                                // without updating the recently-used entry.
                                if (setState != "RELEASE" && setState != "APPROVE")
                                {
                                    return result;
                                }
                                if (result)
                                {
                                    cmd.CommandString = Welralin.Fnd.Logic.Properties.Resources.ReleaseDocument;
                                    cmd.Columns.Clear();
                                    cmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    cmd.Columns.Add(new DBAttribute("SET_DOC_STATE", setState, WELRALINAttrType.DBATTR_STRING,
                                        WELRALINAttrDirection.DBATTR_WRITE));
                                    var release = ExecuteDbCommand(cmd);
                                    if (!release)
                                    {
                                        WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.DBTRACE_ERROR);
                                    }
                                    else
                                    {
                                        UpdateRecentlyUsed(doc);
                                    }
                                    return release;

                                }
                                else
                                {
                                    WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.DBTRACE_ERROR);
                                    return false;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // No finally block is needed here, because no event handler was
                            // attached on this path.
                            WelralinDebug.Instance.WriteLine(ex.InnerException?.Message ?? ex.Message, WELRALINTraceStatus.DBTRACE_ERROR);
                            throw;
                        }

                    }
                    // After a plain check-in or undo, the document's registry key is cleared. The
                    // key joins class, number, sheet and revision with hyphens, so DRW, 100, 1 and
                    // A give DRW-100-1-A. The shared completion marker is then set to "Complete".
                    if ((operation == "CHECK_IN_EXISTING") || (operation == "UNDO_CHECK_OUT"))
                    {
                        WelralinRegistry.ClearIFSDocumentRegkey(doc.Class + "-" + doc.No + "-" + doc.Sheet + "-" + doc.Rev);
                        CheckInComplete.Complete = "Complete";
                    }

                    // Every in-memory success ends here and records the document as recently used,
                    // whatever its type.
                    UpdateRecentlyUsed(doc);
                    return true;
                }
            }
            // Reached when log-on or the main command fails.
            return false;
        }
        #endregion
    }
}
