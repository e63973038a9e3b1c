/*
 * Implements the document check-in, check-out and schema-probing part of DataAccess on top of a
 * database session that most methods open first through LogOn. Most methods return a neutral value
 * (0, false or null) when that fails. SQL text comes from resource templates whose placeholders
 * such as {AppOwner} are filled in. It is then run either through ExecuteDbCommand, which binds
 * input and output attributes that are read back by position, or through Ada.RunSQLQuery.
 * Check-in, check-out and undo send the server work to CheckInAndOutDocument with an operation
 * name, then create, wait for or delete local files. Failures are kept in _errorMessage, which
 * GetLastError and GetLastErrorAsInfoMessage read back.
 */
namespace JaltaRix
{
    using Welralin.Fnd.Base;
    using JaltaRix.Properties;
    using System;
    using System.Data;
    using System.Text;
    using System.Windows;

    public partial class DataAccess
    {
        /// <summary>
        /// Maps the server's check-out verdict to a code: 0 when the answer is "TRUE", and also
        /// when logon or the command fails or the answer is not recognised. The codes are 1 for
        /// EDIT, 2 for ACCESS, 3 for RELEASED and 4 for APPROVED. Callers can only tell "allowed"
        /// from "could not ask" by checking GetLastError.
        /// </summary>
        public int CheckOutAllowedCode(WelralinDocumentInfo doc)
        {
            int checkOutAllowedValue = 0;
            if (this.LogOn())
            {
                string owner = Globals.AGlobal._gConnection.AppOwner;
                // The template carries an {AppOwner} placeholder for the schema owner of the
                // current connection. It is replaced as plain text, not bound as a parameter.
                StringBuilder sql = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.CheckOutAllowedCode);
                sql.Replace("{AppOwner}", owner);
                Welralin.Fnd.DataAccess.DBCommand cmd = new Welralin.Fnd.DataAccess.DBCommand();
                cmd.CommandString = sql.ToString();
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("DOC_CLASS_", doc.Class, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("DOC_NO_", doc.No, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("DOC_SHEET_", doc.Sheet, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("DOC_REV_", doc.Rev, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                // The output attribute is added fifth, so the read below uses index 4. Adding or
                // reordering columns would shift that index.
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("IS_CHECK_OUT_ALLOWED_", "", Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Output));
                if (this.ExecuteDbCommand(cmd))
                {
                    string strCheckOutAllowedCode = ((Welralin.Fnd.DataAccess.DBAttribute) cmd.Columns[4]).Value.ToString();
                    // "TRUE" keeps the default 0. Any value outside the four cases below also
                    // falls through with 0.
                    if (strCheckOutAllowedCode != "TRUE")
                    {
                        switch (strCheckOutAllowedCode)
                        {
                            case "EDIT":
                                checkOutAllowedValue = 1;
                                break;
                            case "ACCESS":
                                checkOutAllowedValue = 2;
                                break;
                            case "RELEASED":
                                checkOutAllowedValue = 3;
                                break;
                            case "APPROVED":
                                checkOutAllowedValue = 4;
                                break;
                        }
                    }
                }
            }
            return checkOutAllowedValue;
        }

        /// <summary>
        /// Reports whether the sender-related columns exist. It first asks about both CORRESPONDENT
        /// and LETTER_DATE on DOC_ISSUE_REFERENCE. If that query throws or yields no table, it asks
        /// about CORRESPONDENT alone on DOC_ISSUE. The result is true when the first cell parses to
        /// a count above zero.
        /// </summary>
        public bool IsSenderFieldAvailable(string name = "")
        {
            bool isAvailable = false;
            if (!string.IsNullOrEmpty(name))
            {
                name = "/*<" + name.Replace("*", string.Empty) + ">*/";
            }
            if (this.LogOn())
            {
                DataTable table = null;
                try
                {
                    // Ada.Parameters is shared state on this object, so it is cleared before each
                    // query. Otherwise bindings from an earlier call would still be attached.
                    this.Ada.Parameters.Clear();
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("LU_NAME_", "DocIssue"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("VIEW_", "DOC_ISSUE_REFERENCE"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN1_", "CORRESPONDENT"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN2_", "LETTER_DATE"));
                    // The same ColumnExists template is filled once per column and the two are
                    // joined by UNION. COUNT(*) then counts the distinct rows of that union. The
                    // label prefix is applied only to this first query.
                    table = this.Ada.RunSQLQuery(name + "SELECT COUNT(*) FROM (" + Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN1_") + " UNION " + Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN2_") + ")", true);
                }
                catch (Exception ex)
                {
                    // The exception is only recorded, and table stays null. That null is what
                    // starts the fallback below.
                    this._errorMessage = ex.Message;
                }
                // Fallback query on the DOC_ISSUE view, checking only CORRESPONDENT and run
                // without the label comment. Any exception it raises is not caught here.
                if (table == null)
                {
                    this.Ada.Parameters.Clear();
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("LU_NAME_", "DocIssue"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("VIEW_", "DOC_ISSUE"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN1_", "CORRESPONDENT"));
                    table = this.Ada.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN1_"), true);
                }
                if ((table != null) && (table.Rows.Count > 0))
                {
                    int count;
                    // If the parse fails, count stays 0, so an unreadable cell gives false rather
                    // than an error.
                    int.TryParse(table.Rows[0][0].ToString(), out count);
                    isAvailable = count > 0;
                }
            }
            return isAvailable;
        }

        /// <summary>
        /// Same probing pattern as IsSenderFieldAvailable but for DOC_ARCH_NO and DOC_ARCH_STATUS.
        /// There are two fallbacks on DOC_ISSUE. The second runs only if the first also left table
        /// null. So the result rests on whichever query first returned a table.
        /// </summary>
        public bool IsArchiveAvailable(string name = "")
        {
            bool isAvailable = false;
            if (!string.IsNullOrEmpty(name))
            {
                name = "/*<" + name.Replace("*", string.Empty) + ">*/";
            }
            if (this.LogOn())
            {
                DataTable table = null;
                try
                {
                    this.Ada.Parameters.Clear();
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("LU_NAME_", "DocIssue"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("VIEW_", "DOC_ISSUE_REFERENCE"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN1_", "DOC_ARCH_NO"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN2_", "DOC_ARCH_STATUS"));
                    table = this.Ada.RunSQLQuery(name + "SELECT COUNT(*) FROM (" + Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN1_") + " UNION " + Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN2_") + ")", true);
                }
                catch (Exception ex)
                {
                    this._errorMessage = ex.Message;
                }
                if (table == null)
                {
                    this.Ada.Parameters.Clear();
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("LU_NAME_", "DocIssue"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("VIEW_", "DOC_ISSUE"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN1_", "DOC_ARCH_NO"));
                    table = this.Ada.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN1_"), true);
                }
                // Second fallback, reached only when the DOC_ARCH_NO probe on DOC_ISSUE also gave
                // no table. It probes DOC_ARCH_STATUS alone.
                if (table == null)
                {
                    this.Ada.Parameters.Clear();
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("LU_NAME_", "DocIssue"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("VIEW_", "DOC_ISSUE"));
                    this.Ada.Parameters.Add(new Welralin.Fnd.DataAccess.DBSQLParameter("COLUMN1_", "DOC_ARCH_STATUS"));
                    table = this.Ada.RunSQLQuery(Welralin.Fnd.Logic.Properties.Resources.ColumnExists.Replace("{VIEW}", ":VIEW_").Replace("{COLUMN}", ":COLUMN1_"), true);
                }
                if ((table != null) && (table.Rows.Count > 0))
                {
                    int count;
                    int.TryParse(table.Rows[0][0].ToString(), out count);
                    isAvailable = count > 0;
                }
            }
            return isAvailable;
        }

        /// <summary>
        /// Runs the ColumnAvailable PL/SQL block with the view and column names bound as inputs. It
        /// returns true only when the third attribute, the output, comes back exactly "TRUE". Any
        /// other text, a failed command or no logon gives false.
        /// </summary>
        public bool ColumnAvailable(string viewName, string columnName)
        {
            bool isColumnAvailable = false;
            string result = string.Empty;
            if (this.LogOn())
            {
                string owner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder sql = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.ColumnAvailable);
                sql.Replace("{AppOwner}", owner);
                Welralin.Fnd.DataAccess.DBCommand cmd = new Welralin.Fnd.DataAccess.DBCommand {
                    CommandString = sql.ToString()
                };
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("View_Name", viewName, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("Column_Name", columnName, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                // The output starts as the empty string held in result. That local is never
                // updated; the answer is read back from the attribute itself.
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("result", result, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Output));
                if (this.ExecuteDbCommand(cmd) && (((Welralin.Fnd.DataAccess.DBAttribute) cmd.Columns[2]).Value.ToString() == "TRUE"))
                {
                    isColumnAvailable = true;
                }
            }
            return isColumnAvailable;
        }

        /// <summary>
        /// Asks the server whether an object connection exists for the given LU name and key
        /// reference, with the object type fixed to "TABLE". The fourth attribute, index 3, is the
        /// output. Only an exact "TRUE" counts as a yes.
        /// </summary>
        public bool IsObjectConnectionExists(string luName, string keyRef)
        {
            if (this.LogOn())
            {
                StringBuilder sql = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.IsObjectConnectionExists);
                Welralin.Fnd.DataAccess.DBCommand cmd = new Welralin.Fnd.DataAccess.DBCommand {
                    CommandString = sql.ToString()
                };
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("LU_NAME_", luName, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("KEY_REF_", keyRef, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("OBJ_TYPE_", "TABLE", Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Input));
                cmd.Columns.Add(new Welralin.Fnd.DataAccess.DBAttribute("RESULT_", string.Empty, Welralin.Fnd.Base.WELRALINAttrType.AString, Welralin.Fnd.Base.WELRALINAttrDirection.Output));
                if (!this.ExecuteDbCommand(cmd))
                {
                    return false;
                }
                string strRes = ((Welralin.Fnd.DataAccess.DBAttribute) cmd.Columns[3]).Value.ToString();
                return ((strRes != null) && (strRes == "TRUE"));
            }
            return false;
        }

        /// <summary>
        /// Returns true only when Ada confirms the document is checked out to the current user. A
        /// "no" answer sets a readable message. An exception keeps its message. Every false path,
        /// including a failed logon that leaves the previous message, is written to the error
        /// trace.
        /// </summary>
        public bool IsCheckedOutToMe(WelralinDocumentInfo doc)
        {
            if (this.LogOn())
            {
                try
                {
                    if (this.Ada.IsCheckedOutToMe(doc))
                    {
                        return true;
                    }
                    this._errorMessage = Resources.msgDocumentNotCheckedOutToYou;
                }
                catch (Exception ex)
                {
                    this._errorMessage = ex.Message;
                }
            }
            WelralinDebug.Instance.WriteLine(string.Format("IsCheckedOutToMe failed. Reason: {0}", this._errorMessage), WELRALINTraceStatus.TraceError);
            return false;
        }

        /// <summary>
        /// Convenience overload: with fileData null the bytes are read from disk, and temp-file
        /// streaming is off.
        /// </summary>
        public bool CheckInExisting(WelralinDocumentInfo doc, string setState, bool deleteOriginal, out bool canceled)
        {
            return this.CheckInExisting(doc, setState, deleteOriginal, null, false, out canceled);
        }

        /// <summary>
        /// Checks an existing document back in. The original file's bytes, and a view file if
        /// doc.ViewExt is set, are loaded into doc unless streaming is on. CheckInAndOutDocument
        /// then runs "CHECK_IN_EXISTING". On success the view file, and the original if asked, are
        /// deleted. A true return with canceled set means the view/doc-type step declined, and
        /// nothing was checked in. Every false path ends in a warning dialog.
        /// </summary>
        public bool CheckInExisting(WelralinDocumentInfo doc, string setState, bool deleteOriginal, byte[] fileData, bool useTempFileToStreamData, out bool canceled)
        {
            canceled = false;
            string TargetFileName = string.Empty;
            if (this.LogOn())
            {
                try
                {
                    // Adds a trailing backslash to doc.LocalPath. This changes the caller's
                    // object, so later reads of LocalPath see the slash.
                    if (!doc.LocalPath.EndsWith(@"\"))
                    {
                        doc.LocalPath = doc.LocalPath + @"\";
                    }
                    string filePath = System.IO.Path.Combine(doc.LocalPath, doc.LocalFileName);
                    TargetFileName = filePath;
                    bool useStreamingFlag = Globals.ReadUseStreamingFlag();
                    // The view-file and document-type step runs only when the connection is not
                    // the Advanced IFS version. If it returns false, the method reports success
                    // with canceled = true and leaves before any file is read.
                    if ((Globals.AGlobal._gConnection.IFSVersion != Welralin.Fnd.Base.ADDOIFSVersion.Advanced) && !this.AddViewFileAndSetDocType(doc, useStreamingFlag))
                    {
                        canceled = true;
                        return true;
                    }
                    bool hasView = !string.IsNullOrEmpty(doc.ViewExt);
                    // The view file is expected next to the original with the view extension. For
                    // example, C:\docs\a.docx with ViewExt "pdf" gives C:\docs\a.pdf.
                    string viewFilePath = hasView ? System.IO.Path.ChangeExtension(filePath, doc.ViewExt) : string.Empty;
                    if (!useStreamingFlag)
                    {
                        if (fileData == null)
                        {
                            // Bytes handed in by the caller take priority. The disk is read only
                            // when none were given.
                            fileData = ReadAllBytesNonBlocking(filePath);
                        }
                        doc.BinaryDataOriginal = fileData;
                        if (hasView)
                        {
                            // Polls for the view file to appear: 600 checks with 500 ms between
                            // them, about five minutes at most, before giving up with a trace
                            // entry.
                            int iter = 600;
                            while (!System.IO.File.Exists(viewFilePath) && (iter > 0))
                            {
                                iter--;
                                System.Threading.Thread.Sleep(500);
                            }
                            if (!System.IO.File.Exists(viewFilePath))
                            {
                                WelralinDebug.Instance.WriteLine(string.Format("The PDF file was not created, cannot proceed. Name: {0}", viewFilePath), WELRALINTraceStatus.TraceError);
                            }
                            else
                            {
                                bool accessible = true;
                                // Up to 20 further attempts, about 10 seconds, to open the PDF. If
                                // the open itself throws an IO error, it waits and tries again.
                                iter = 20;
                                // The loop keeps going while the flag is true. A readable open
                                // sets it false and ends the loop. A non-readable open or an
                                // IOException costs one of the 20 tries plus a 500 ms pause.
                                while (accessible)
                                {
                                    if (iter <= 0)
                                    {
                                        WelralinDebug.Instance.WriteLine(string.Format("The PDF file was created but is not accessible, cannot proceed. Name: {0}", viewFilePath), WELRALINTraceStatus.TraceError);
                                        break;
                                    }
                                    iter--;
                                    try
                                    {
                                        using (System.IO.FileStream fs = new System.IO.FileStream(viewFilePath, System.IO.FileMode.Open))
                                        {
                                            if (fs.CanRead)
                                            {
                                                accessible = false;
                                            }
                                            else
                                            {
                                                System.Threading.Thread.Sleep(500);
                                            }
                                        }
                                    }
                                    catch (System.IO.IOException)
                                    {
                                        System.Threading.Thread.Sleep(500);
                                    }
                                }
                            }
                            // Loads the view file's bytes into doc so they go up with the
                            // check-in.
                            doc.BinaryDataView = System.IO.File.ReadAllBytes(viewFilePath);
                        }
                    }
                    // Streaming and temp-file choices are passed through. The last argument is
                    // false here, as it is for check-out and undo.
                    if (this.CheckInAndOutDocument(doc, "CHECK_IN_EXISTING", setState, useStreamingFlag, useTempFileToStreamData, false))
                    {
                        if (hasView)
                        {
                            System.IO.File.Delete(viewFilePath);
                        }
                        if (deleteOriginal)
                        {
                            try
                            {
                                // Failure to delete the local original is ignored, so a completed
                                // check-in still returns true.
                                System.IO.File.Delete(filePath);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        return true;
                    }
                    // The server-side error is taken from the shared global result. A file-name
                    // mismatch has its global message replaced with the readable text. Any other
                    // error gets a server-side note appended, both here and in the global result.
                    this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage;
                    if (this._errorMessage.Contains("CHECK_IN_FILE_NAME_MISMATCH"))
                    {
                        Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = this.TrapSpecificErrorMessage(this._errorMessage);
                    }
                    else
                    {
                        this._errorMessage = Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage + "\n" + Resources.msgError_ServerSideIssue;
                        Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = this._errorMessage;
                    }
                }
                catch (Exception ex)
                {
                    this._errorMessage = ex.Message;
                }
            }
            // Reached on every failure, including a failed logon, an exception, or a false from
            // CheckInAndOutDocument. It traces the reason and target path, plus the secondary
            // message when present, then shows the user a warning.
            WelralinDebug.Instance.WriteLine(string.Format("CheckInExisting failed. Reason: {0}", this._errorMessage + " ,FilePath: " + TargetFileName), WELRALINTraceStatus.TraceWarning);
            if (!string.IsNullOrEmpty(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2))
            {
                WelralinDebug.Instance.WriteLine(Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2, WELRALINTraceStatus.TraceWarning);
            }
            OfficeDialog.ShowWarning(Resources.msgFailed_Text + "\n" + this.TrapSpecificErrorMessage(this._errorMessage));
            return false;
        }

        /// <summary>
        /// Turns a raw message containing the CHECK_IN_FILE_NAME_MISMATCH code into the readable
        /// resource text. Any other message is returned unchanged.
        /// </summary>
        private string TrapSpecificErrorMessage(string msg)
        {
            string errStr = "CHECK_IN_FILE_NAME_MISMATCH";
            string errorMessage = msg;
            if (msg.Contains(errStr))
            {
                errorMessage = Resources.errorCheckInFileNameMismatch;
            }
            return errorMessage;
        }

        /// <summary>
        /// Checks a document out into the IFS check-out folder from the registry. The folder must
        /// exist before the server is called. After a successful server check-out, doc.LocalPath is
        /// repointed to that folder and a registry key is created for the document. The returned
        /// bytes are then written unless continueStream is set. The method returns true even when
        /// the user declines to replace a local file and the check-out is undone.
        /// </summary>
        public bool CheckOut(ref WelralinDocumentInfo doc, bool writeFile = false)
        {
            if (this.LogOn())
            {
                try
                {
                    string ifsFolder = Welralin.Fnd.Library.WelralinRegistry.IFSCheckOutFolder(false);
                    if (!doc.LocalPath.EndsWith(@"\"))
                    {
                        doc.LocalPath = doc.LocalPath + @"\";
                    }
                    if (System.IO.Directory.Exists(ifsFolder))
                    {
                        // Streaming follows the global flag, and temp-file streaming is off. Only
                        // when this succeeds are LocalPath and the registry key changed.
                        if (this.CheckInAndOutDocument(doc, "CHECK_OUT", string.Empty, Globals.ReadUseStreamingFlag(), false, false))
                        {
                            doc.LocalPath = ifsFolder;
                            new Welralin.Fnd.Office.WelralinDocument(Globals.ApplicationObject).CreateIfsDocumentRegkey(doc);
                            if (doc.BinaryDataOriginal != null)
                            {
                                string filePath = System.IO.Path.Combine(doc.LocalPath, doc.LocalFileName);
                                // Keeps the full path within 255 characters by cutting the excess
                                // from the front of the file name. For example, a 20-character
                                // folder plus separator and a 250-character name give 271. That
                                // trims 16 characters, leaving a 234-character name and a
                                // 255-character path.
                                if (filePath.Length > 0xff)
                                {
                                    doc.LocalFileName = doc.LocalFileName.Substring(filePath.Length - 0xff);
                                    filePath = System.IO.Path.Combine(ifsFolder, doc.LocalFileName);
                                }
                                // When continueStream is set, no local file is written here, even
                                // though the check-out has already succeeded.
                                if (!this.continueStream)
                                {
                                    if (System.IO.File.Exists(filePath))
                                    {
                                        // An existing local copy is never overwritten silently;
                                        // the user is asked first.
                                        if (OfficeDialog.ShowMessage(string.Format(Resources.msgAskToReplaceFile, filePath), null, MessageBoxButton.YesNo, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Question, null, false, null) == MessageBoxResult.Yes)
                                        {
                                            try
                                            {
                                                System.IO.File.Delete(filePath);
                                                System.IO.FileStream fs = System.IO.File.Create(filePath);
                                                fs.Write(doc.BinaryDataOriginal, 0, doc.BinaryDataOriginal.Length);
                                                fs.Close();
                                            }
                                            catch (System.IO.IOException e)
                                            {
                                                OfficeDialog.ShowMessage(string.Format("Unable to delete file {0}, reason: {1}", filePath, e.ToString()), null, MessageBoxButton.OK, null, null, WelralinFndWPF.Controls.WelralinDialog.MessageBoxIcon.Warning, null, false, null);
                                                // The server check-out has already happened at this
                                                // point, so this false return leaves the document
                                                // checked out.
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            // The user's local copy is read into memory before
                                            // UndoCheckOut, because that call deletes
                                            // doc.FullFileName on success. The copy is written
                                            // back if it is gone afterwards. If the read fails,
                                            // keptData stays null and nothing is restored.
                                            byte[] keptData = null;
                                            try
                                            {
                                                keptData = System.IO.File.ReadAllBytes(filePath);
                                            }
                                            catch (System.IO.IOException)
                                            {
                                            }
                                            this.UndoCheckOut(ref doc);
                                            if ((keptData != null) && !System.IO.File.Exists(filePath))
                                            {
                                                System.IO.File.WriteAllBytes(filePath, keptData);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        System.IO.FileStream fs = System.IO.File.Create(filePath);
                                        fs.Write(doc.BinaryDataOriginal, 0, doc.BinaryDataOriginal.Length);
                                        fs.Close();
                                    }
                                }
                            }
                            return true;
                        }
                    }
                    else
                    {
                        this._errorMessage = "IFS folder does not exist.";
                    }
                }
                catch (Exception ex)
                {
                    this._errorMessage = ex.Message;
                }
            }
            WelralinDebug.Instance.WriteLine(string.Format("CheckOut failed. Reason: {0}", this._errorMessage), WELRALINTraceStatus.TraceError);
            return false;
        }

        /// <summary>
        /// Undoes a check-out on the server, with no streaming. On success it deletes the local
        /// file at doc.FullFileName if it exists. Failures return false, and only an exception sets
        /// _errorMessage.
        /// </summary>
        public bool UndoCheckOut(ref WelralinDocumentInfo doc)
        {
            if (this.LogOn())
            {
                try
                {
                    if (this.CheckInAndOutDocument(doc, "UNDO_CHECK_OUT", string.Empty, false, false, false))
                    {
                        string filePath = doc.FullFileName;
                        if (System.IO.File.Exists(filePath))
                        {
                            System.IO.File.Delete(filePath);
                        }
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    this._errorMessage = ex.Message;
                }
            }
            return false;
        }

        /// <summary>
        /// Parameterless form used by every method in this file. It calls the overload with true.
        /// </summary>
        public bool LogOn()
        {
            return this.LogOn(true);
        }

        /// <summary>
        /// True only when logon succeeds and the global database access object's test query passes.
        /// The test query is not run if logon fails.
        /// </summary>
        public bool TestConnection()
        {
            return (this.LogOn() && Globals.AGlobal._gDbAccess.TestQuery());
        }

        public string GetLastError()
        {
            return this._errorMessage;
        }

        /// <summary>
        /// Turns known server error codes found in the last message into readable resource texts.
        /// The first match wins. ALREADY_CHECKED_OUT_BY_YOU is tested before ALREADY_CHECKED_OUT
        /// because the latter is contained in the former and would otherwise hide it. Null, empty
        /// or unmatched messages are returned as they are.
        /// </summary>
        public string GetLastErrorAsInfoMessage()
        {
            if (string.IsNullOrEmpty(this._errorMessage))
            {
                return this._errorMessage;
            }
            if (this._errorMessage.Contains("ALREADY_CHECKED_IN"))
            {
                return Resources.msgAlreadyCheckIn;
            }
            if (this._errorMessage.Contains("CHECKED_OUT_BY_OTHERS"))
            {
                return Resources.msgAlreadyCheckOutByOthers;
            }
            if (this._errorMessage.Contains("NO_CHECK_IN_ACCESS"))
            {
                return Resources.msgNoCheckInAccess;
            }
            if (this._errorMessage.Contains("ALREADY_CHECKED_OUT_BY_YOU"))
            {
                return Resources.msgCheckOutByYou;
            }
            if (this._errorMessage.Contains("ALREADY_CHECKED_OUT"))
            {
                return Resources.msgAlreadyCheckedOut;
            }
            if (this._errorMessage.Contains("OPERATION_IN_PROGRESS"))
            {
                return Resources.msgOperationInProgress;
            }
            if (this._errorMessage.Contains("NO_VIEW_ACCESS"))
            {
                return Resources.msgNoViewAccess;
            }
            return this._errorMessage;
        }

        /// <summary>
        /// Runs a query and returns the table, or null. A null from Ada sets _errorMessage from the
        /// last result. An empty table also returns null but leaves _errorMessage empty. So callers
        /// tell "no rows" from "failed" by checking GetLastError.
        /// </summary>
        public DataTable RunSqlQuery(string query)
        {
            if (this.LogOn())
            {
                try
                {
                    // The previous error is cleared first, so after this call the message always
                    // describes this query.
                    this._errorMessage = string.Empty;
                    DataTable table = this.Ada.RunSQLQuery(query);
                    if (table == null)
                    {
                        this._errorMessage = this.Ada.DataAccess._result.LastErrorMessage;
                        return table;
                    }
                    if (table.Rows.Count == 0)
                    {
                        return null;
                    }
                    return table;
                }
                catch (Exception ex)
                {
                    this._errorMessage = "RunSqlQuery exception: " + ex.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Paged variant with the same null and error rules, passing maxRows and skipRows through
        /// to Ada. The fourth argument is false.
        /// </summary>
        public DataTable RunSqlQuery(string query, int maxRows, int skipRows)
        {            
            if (this.LogOn())
            {
                try
                {
                    this._errorMessage = string.Empty;                    
                    DataTable table = this.Ada.RunSQLQuery(query, maxRows, skipRows, false);
                    if (table == null)
                    {
                        this._errorMessage = this.Ada.DataAccess._result.LastErrorMessage;
                        return table;
                    }
                    if (table.Rows.Count == 0)
                    {
                        return null;
                    }
                    return table;
                }
                catch (Exception ex)
                {
                    this._errorMessage = "RunSqlQuery exception: " + ex.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Central runner for the PL/SQL blocks built in this file. It clears the last error and
        /// runs the command through Ada. On failure it combines the error text with the secondary
        /// message. A DUPLICATEOBJECT failure is replaced by the update-revision hint. Output
        /// attributes on cmd are only meaningful after a true return.
        /// </summary>
        public bool ExecuteDbCommand(Welralin.Fnd.DataAccess.DBCommand cmd)
        {
            if (this.LogOn())
            {
                try
                {
                    this._errorMessage = string.Empty;
                    // Line breaks of the form Environment.NewLine and tabs in the template become
                    // spaces before execution. This rewrites cmd.CommandString in place.
                    cmd.CommandString = cmd.CommandString.Replace(Environment.NewLine, " ").Replace("\t", " ");
                    if (this.Ada.RunPLSQLCommand(cmd))
                    {
                        return true;
                    }
                    this._errorMessage = this.Ada.DataAccess._result.LastErrorMessage + "\n" + this.Ada.DataAccess._result.LastMessage2;
                    if (this._errorMessage.Contains("DUPLICATEOBJECT"))
                    {
                        this._errorMessage = Resources.msgUpdateRev;
                    }
                }
                catch (Exception ex)
                {
                    this._errorMessage = "RunPLSQLCommand exception: " + ex.Message;
                    WelralinDebug.Instance.WriteLine("RunPLSQLCommand exception: " + ex.Message, WELRALINTraceStatus.TraceWarning);
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the approve-and-release template with the document keys, quote-escaped and inlined
        /// as literals rather than bound. The owner is substituted last, then the block runs
        /// through ExecuteDbCommand.
        /// </summary>
        public bool ApproveAndReleaseDocument(WelralinDocumentInfo doc)
        {
            if (this.LogOn())
            {
                string owner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder sql = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.ApproveAndReleaseDocument);
                sql.Replace("{docClass}", EscapeSqlLiteral(doc.Class));
                sql.Replace("{docNo}", EscapeSqlLiteral(doc.No));
                sql.Replace("{docSheet}", EscapeSqlLiteral(doc.Sheet));
                sql.Replace("{docRev}", EscapeSqlLiteral(doc.Rev));
                sql.Replace("{AppOwner}", owner);
                Welralin.Fnd.DataAccess.DBCommand cmd = new Welralin.Fnd.DataAccess.DBCommand {
                    CommandString = sql.ToString()
                };
                return this.ExecuteDbCommand(cmd);
            }
            return false;
        }

        public bool ApproveDocumentWithoutRelease(WelralinDocumentInfo doc)
        {
            if (this.LogOn())
            {
                string owner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder sql = new StringBuilder(Welralin.Fnd.Logic.Properties.Resources.ApproveAndReleaseDocument);
                // Drops the release call from the same template so only the approval runs. The
                // match needs the literal "{AppOwner}" text, so it must happen before the owner is
                // substituted below. If the template's wording differs even slightly, nothing is
                // removed and the release still runs.
                sql.Replace("{AppOwner}.DOC_ISSUE_API.Release_Document_(DOC_CLASS_,DOC_NO_,DOC_SHEET_,DOC_REV_);", " ");
                sql.Replace("{docClass}", EscapeSqlLiteral(doc.Class));
                sql.Replace("{docNo}", EscapeSqlLiteral(doc.No));
                sql.Replace("{docSheet}", EscapeSqlLiteral(doc.Sheet));
                sql.Replace("{docRev}", EscapeSqlLiteral(doc.Rev));
                sql.Replace("{AppOwner}", owner);
                Welralin.Fnd.DataAccess.DBCommand cmd = new Welralin.Fnd.DataAccess.DBCommand
                {
                    CommandString = sql.ToString()
                };
                return this.ExecuteDbCommand(cmd);
            }
            return false;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. For example, a'b
        /// becomes a''b. Null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value == null) ? null : value.Replace("'", "''");
        }
    }
}
