/*
 * Moves documents and their files between the caller and a Welralin document store, using SQL
 * queries and PL/SQL blocks run on a WelralinDataAccess connection. GetConnection builds that
 * connection, and the other methods take it as a parameter. Most of them read the schema owner
 * from the global AGlobal._gConnection instead, so that global must be set before they run.
 * Check-in reads the local file with ReadAllBytesNonBlocking, fills a PL/SQL template from
 * Resources and binds values by name. On success it reads the generated keys back by column
 * position and registers an EDM file template through CreateEDMEntry. GetTemplate downloads a
 * template file, and GetDBClassFormatLanguageForNewEntry feeds the valid class, format and
 * language lists into CheckClassFormatLanguageForNewEntry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using static JaltaRix.Globals;
using Welralin.Fnd.Logic.Properties;
using System.IO;
using System.Web.Configuration;
using Welralin.Fnd.Library;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>
    /// Static helpers only; the sole shared state is DocPropsList, and every method gets its
    /// connection as an argument.
    /// </summary>
    public class Methods
    {
        /// <summary>
        /// Shared by all callers in the process: GetTemplate appends eight entries for each
        /// template it finds, mirroring the names, values, types and directions of its bind
        /// attributes; nothing in this class reads or clears it.
        /// </summary>
        protected static List<DocumentPropertItem> DocPropsList = new List<DocumentPropertItem>();

        /// <summary>
        /// Builds a data access object for a WELRALIN9 server; the user name fills both UserID and
        /// UserName.
        /// </summary>
        public static WelralinDataAccess GetConnection(string server, string username, string password, string appowner, string dblocale)
        {
            WelralinConnection oConnection = new WelralinConnection()
            {
                IFSVersion = ADDOIFSVersion.WELRALIN9,
                ExtServer = server,
                UserID = username,
                UserName = username,
                Password = password,
                AppOwner = appowner,
                DBLocale = dblocale
            };
            // Applies the locale passed in dblocale to the connection before the data access
            // object wraps it.
            oConnection.ForceDBLocale(oConnection.DBLocale);
            WelralinDataAccess oConn = new WelralinDataAccess(oConnection);
            return oConn;
        }

        /// <summary>
        /// Lists every EDM file template joined with the title of its document's latest issue. Each
        /// row becomes an EDMFile read by position, so the select order (class, number, format,
        /// title, language) must match the ItemArray indexes below. An empty result gives an empty
        /// list.
        /// </summary>
        public static List<EDMFile> GetEDMRecords(WelralinDataAccess connection)
        {
            List<EDMFile> files = new List<EDMFile>();
            // The schema owner comes from the global connection, not from the connection argument,
            // so both must refer to the same schema.
            string owner = AGlobal._gConnection.AppOwner;
            StringBuilder sqlQuery = new StringBuilder();
            sqlQuery.AppendFormat("SELECT DISTINCT EFT.doc_class, EFT.doc_no, EFT.format_size, DI.title, EFT.language_code FROM {0}.EDM_FILE_TEMPLATE EFT, {0}.Doc_Issue DI ", owner);
            sqlQuery.AppendFormat("WHERE EFT.doc_no = DI.doc_no ");
            // The correlated subquery keeps only the Doc_Issue row with the highest objversion for
            // each document number, so a document with several issues yields one title; DISTINCT
            // collapses any remaining identical rows.
            sqlQuery.AppendFormat("AND DI.objversion = (SELECT MAX(DI.objversion) FROM {0}.Doc_Issue DI WHERE DI.doc_no = EFT.doc_no) ", owner);
            sqlQuery.AppendFormat("ORDER BY EFT.format_size ");

            DataTable edmRecords = connection.RunSQLQuery(sqlQuery.ToString());
            for (int i = 0; i < edmRecords.Rows.Count; i++)
            {
                // A database null in any column becomes an empty string, since DBNull.ToString
                // returns empty text.
                files.Add(new EDMFile
                {
                    Class = edmRecords.Rows[i].ItemArray[0].ToString(),
                    Number = edmRecords.Rows[i].ItemArray[1].ToString(),
                    Format = edmRecords.Rows[i].ItemArray[2].ToString(),
                    Title = edmRecords.Rows[i].ItemArray[3].ToString(),
                    Language = edmRecords.Rows[i].ItemArray[4].ToString()
                });
            }

            return files;
        }

        /// <summary>
        /// Looks up the stored template file for edmDocNo and downloads its content and file name.
        /// The returned Template always carries the given class and number; FileData, FileName and
        /// LastUpdated are set only when both the lookup and the PL/SQL fetch succeed.
        /// </summary>
        public static Template GetTemplate(WelralinDataAccess connection, string edmDocClass, string edmDocNo)
        {
            Template template = new Template
            {
                DocClass = edmDocClass,
                DocNumber = edmDocNo
            };          
            
            string owner = AGlobal._gConnection.AppOwner;
            StringBuilder sqlQuery = new StringBuilder();
            // Row positions used below: doc_no 0, doc_sheet 1, doc_rev 2, template_class 3,
            // doc_type 5. Only edmDocNo filters the rows; edmDocClass is not part of the query.
            sqlQuery.AppendFormat("select DISTINCT t.doc_no, t.doc_sheet, t.doc_rev, t.template_class, {0}.edm_file_api.Get_File_Name(t.template_class, t.doc_no, t.doc_sheet, t.doc_rev, 'ORIGINAL'), s.doc_type from {0}.EDM_FILE_TEMPLATE t, {0}.EDM_FILE_STORAGE s ", owner);
            // The document number is embedded as a quoted literal, so single quotes in it are
            // doubled first; for example, A'1 becomes 'A''1'.
            sqlQuery.AppendFormat("where t.doc_no = s.doc_no AND t.doc_no = '{0}' ", EscapeSqlLiteral(edmDocNo));

            using (var templateData = connection.RunSQLQuery(sqlQuery.ToString()))
            {
                // A failed query is only logged, together with its SQL text; the null or empty
                // check below then decides whether to stop.
                if (!connection.DataAccess._result.Success)
                {
                    Console.WriteLine(string.Format(@"GetTemplate - {0}{1}{2}{1}{3}", connection.DataAccess._result.LastErrorMessage, Environment.NewLine, connection.DataAccess._result.LastMessage, connection.DataAccess._result.LastMessage2) + " Query:" + sqlQuery);
                }
                // A missing or empty result returns the template with only DocClass and DocNumber
                // set.
                if (templateData == null || templateData.Rows.Count == 0)
                {
                    Console.WriteLine(string.Format("Template {0}-{1} not found", edmDocClass, edmDocNo));
                    return template;
                }

                // The block announces a READ operation on the file before fetching it, then fills
                // the InOut binds with the file content, the document title and the original user
                // file name. The Input binds come from row 0 only, so when several storage rows
                // match, the first row returned is used.
                StringBuilder sqlCommand = new StringBuilder();
                sqlCommand.Append(@"DECLARE ");
                sqlCommand.Append("BEGIN ");
                sqlCommand.AppendFormat(@" {0}.Edm_File_Op_Announce_API.Announce_File_Operation(:DOC_CLASS,:DOC_NO,:DOC_SHEET,:DOC_REV,'READ'); ", owner);
                sqlCommand.AppendFormat(@" :FILE_DATA := {0}.EDM_FILE_STORAGE_API.Get_File_Data(:DOC_CLASS,:DOC_NO,:DOC_SHEET,:DOC_REV,:DOC_TYPE); ", owner);
                sqlCommand.AppendFormat(@" :TITLE := {0}.DOC_TITLE_API.Get_Title(:DOC_CLASS,:DOC_NO); ", owner);
                sqlCommand.AppendFormat(@" :USER_FILE_NAME := {0}.EDM_FILE_API.Get_Original_File_Name(:DOC_CLASS,:DOC_NO,:DOC_SHEET,:DOC_REV,:DOC_TYPE, 1); ", owner);
                sqlCommand.Append("END;");

                DBCommand getTemplateCmd = new DBCommand { CommandString = sqlCommand.ToString() };
                getTemplateCmd.Columns.Add(new DBAttribute("FILE_DATA", string.Empty, WELRALINAttrType.ATClob, WELRALINAttrDirection.InOut));
                getTemplateCmd.Columns.Add(new DBAttribute("TITLE", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
                // The class bound here is the template_class from the query, not the edmDocClass
                // argument.
                getTemplateCmd.Columns.Add(new DBAttribute("DOC_CLASS", templateData.Rows[0][3].ToString()));
                getTemplateCmd.Columns.Add(new DBAttribute("DOC_NO", templateData.Rows[0][0].ToString()));
                getTemplateCmd.Columns.Add(new DBAttribute("DOC_SHEET", templateData.Rows[0][1].ToString()));
                getTemplateCmd.Columns.Add(new DBAttribute("DOC_REV", templateData.Rows[0][2].ToString()));
                getTemplateCmd.Columns.Add(new DBAttribute("DOC_TYPE", templateData.Rows[0][5].ToString()));
                getTemplateCmd.Columns.Add(new DBAttribute("USER_FILE_NAME", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));

                // The same eight values are recorded in the static DocPropsList on every call that
                // reaches this point, whether or not the command below succeeds.
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "FILE_DATA", DocPropertyValue = string.Empty, DocWelralinAttrType = WELRALINAttrType.ATClob, DocWelralinAttrDirection = WELRALINAttrDirection.InOut });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "TITLE", DocPropertyValue = string.Empty, DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.InOut });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "DOC_CLASS", DocPropertyValue = templateData.Rows[0][3].ToString(), DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.Input });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "DOC_NO", DocPropertyValue = templateData.Rows[0][0].ToString(), DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.Input });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "DOC_SHEET", DocPropertyValue = templateData.Rows[0][1].ToString(), DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.Input });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "DOC_REV", DocPropertyValue = templateData.Rows[0][2].ToString(), DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.Input });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "DOC_TYPE", DocPropertyValue = templateData.Rows[0][5].ToString(), DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.Input });
                DocPropsList.Add(new DocumentPropertItem { DocPropertyName = "USER_FILE_NAME", DocPropertyValue = string.Empty, DocWelralinAttrType = WELRALINAttrType.ATString, DocWelralinAttrDirection = WELRALINAttrDirection.InOut });

                // RunPLSQLCommand reports failure as false, with the error details left in
                // connection.DataAccess._result.
                if (connection.RunPLSQLCommand(getTemplateCmd))
                {
                    // Results are read by position, so the Columns order above must not change:
                    // index 0 is FILE_DATA and index 7 is USER_FILE_NAME.
                    byte[] tempData = (byte[])((DBAttribute)getTemplateCmd.Columns[0]).Value;
                    string fileName = ((DBAttribute)getTemplateCmd.Columns[7]).Value.ToString();
                    string docType = ((DBAttribute)getTemplateCmd.Columns[5]).Value.ToString();
                    string docTitle = ((DBAttribute)getTemplateCmd.Columns[4]).Value.ToString();

                    template.FileData = tempData;
                    template.FileName = fileName;
                    // LastUpdated records the local time of this download, not a value from the
                    // database.
                    template.LastUpdated = DateTime.Now;
                }
                else
                {
                    Console.WriteLine(string.Format(@"GetTemplate - {0}{1}{2}{1}{3}", connection.DataAccess._result.LastErrorMessage, Environment.NewLine, connection.DataAccess._result.LastMessage, connection.DataAccess._result.LastMessage2));
                }
            }
            return template;
        }

        /// <summary>
        /// Creates a new document and checks its local file in with one PL/SQL call built from a
        /// resource template, then registers an EDM file template for it. Returns true when either
        /// of up to two attempts succeeds, and writes the generated number, sheet and revision back
        /// into doc. The file is read before anything else, so a missing or unreadable file throws
        /// out of this method instead of returning false.
        /// </summary>
        public static bool CreateAndCheckInDocument(WelralinDocumentInfo doc, WelralinDataAccess dataAccess, string state = "PRELIMINARY", bool useStreaming = false)
        {
            doc.BinaryDataOriginal = ReadAllBytesNonBlocking(doc.LocalPath);

            string owner = AGlobal._gConnection.AppOwner;
            StringBuilder newDocCmd = new StringBuilder();
            string lastCommand = string.Empty;


            // WELRALIN7 servers get the older template and personal-folder snippet; every other
            // version gets the 80 variants.
            if (dataAccess.DataAccess._oConnection.IFSVersion == ADDOIFSVersion.WELRALIN7)
            {
                newDocCmd.Append(Resources.DocumentCreateAndCheckIn);
            }
            else
            {
                newDocCmd.Append(Resources.DocumentCreateAndCheckIn80);
            }
            newDocCmd.Replace("{CONNECT_PERS_FOLDER}", dataAccess.DataAccess._oConnection.IFSVersion == ADDOIFSVersion.WELRALIN7 ? Resources.ConnectToPersFolder7 : Resources.ConnectToPersFolder8);
            newDocCmd.Replace("{APPOWNER}", owner);

            bool runSuccess = false;
            //Keep this value for execution re-try
            lastCommand = newDocCmd.ToString();

            // lastCommand was captured while it still held the {Check_Object_Exists} placeholder.
            // The first attempt removes the placeholder, and the retry fills it with an explicit
            // existence check.
            newDocCmd.Replace("{Check_Object_Exists}", "");

            newDocCmd.Replace("{APPOWNER}", owner);

            // Qualifies the bare Client_Sys.Get_Key_Reference call with the schema owner; the
            // chained Replace substitutes the {APPOWNER} placeholder this line just inserted.
            newDocCmd.Replace("Client_Sys.Get_Key_Reference(Key_Ref_Temp_, Lu_Name_);", "{APPOWNER}.Client_Sys.Get_Key_Reference(Key_Ref_Temp_, Lu_Name_); ").Replace("{APPOWNER}", owner);
            newDocCmd.Replace("{PRESENTATION_OBJECTS_CHECK}", "");

            // Binds are matched by name in the PL/SQL text, but results are read back by index
            // after the call (DOC_NO 6, DOC_REV 10, DOC_SHEET 11). New attributes must therefore
            // go after those, or the indexes below must change with them.
            DBCommand docCreateCmd = new DBCommand { CommandString = newDocCmd.ToString() };
            docCreateCmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_COUNTER_ID_1", string.Empty));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_COUNTER_ID_2", string.Empty));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_EXTRA_ATTRIBUTES", CreateDocExtraAttributes(doc, dataAccess.DataAccess._oConnection.PersonID, false)));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_FORMAT", doc.FormatSize));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_LANGUAGE", doc.Language));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_NO", doc.No, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_NUMBER_CREATION_MODE", doc.NumberCreationMode));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_NUMBER_KEY_INPUT", doc.NumberKeyInput));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_OBJECT_CONNECTIONS", CreateConnectionsAttributes(doc)));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_REV", doc.Rev, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("DOC_TITLE", doc.Title));
            // With streaming, no file bytes go into this bind and STREAMING is TRUE; without it,
            // the whole file read above travels in this CLOB bind.
            docCreateCmd.Columns.Add(new DBAttribute("FILE_DATA_ORIGINAL", useStreaming ? null : doc.BinaryDataOriginal, WELRALINAttrType.ATClob, WELRALINAttrDirection.Input));
            docCreateCmd.Columns.Add(new DBAttribute("FILE_DATA_VIEW", doc.BinaryDataView, WELRALINAttrType.ATClob, WELRALINAttrDirection.Output));
            docCreateCmd.Columns.Add(new DBAttribute("FILE_EXT_ORIGINAL", doc.FileExt));
            docCreateCmd.Columns.Add(new DBAttribute("FILE_EXT_VIEW", doc.ViewExt));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_ADDRESS", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_CHECKIN_REQUIRED", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_FILENAME_ORIGINAL", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_FILENAME_VIEW", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_PASSWORD", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_PORT", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("FTP_USER", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath, WELRALINAttrType.ATString, WELRALINAttrDirection.Output));
            // Falls back to the local file name when no original name is set.
            docCreateCmd.Columns.Add(new DBAttribute("ORIGINAL_FILE_NAME", string.IsNullOrEmpty(doc.OriginalFileName) ? doc.LocalFileName : doc.OriginalFileName));
            // bool.ToString gives True or False, uppercased here to TRUE or FALSE.
            docCreateCmd.Columns.Add(new DBAttribute("STREAMING", useStreaming.ToString().ToUpper()));
            docCreateCmd.Columns.Add(new DBAttribute("STREAMING_END_REQUIRED_", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
            docCreateCmd.Columns.Add(new DBAttribute("SET_DOC_STATE", state));
            docCreateCmd.Columns.Add(new DBAttribute("E_MAIL_ATTRIBUTES", CreateEmailAttributes(doc, false)));

            if (dataAccess.RunPLSQLCommand(docCreateCmd))
            {
                runSuccess = true;
            }
            else
            {
                // On any failure, the parameter values are printed with FTP_PASSWORD masked as
                // ***. The command is then rebuilt from lastCommand with an explicit existence
                // block and run once more on the same bind attributes.
                Console.WriteLine(Environment.NewLine + "Current database does not accept Check_Object_Exists(...) with 3 args. The preceding exception is handled by re-executing method with 2 args.");
                Console.WriteLine(Environment.NewLine + string.Format(@"{0}{1}", dataAccess.DataAccess._result.LastErrorMessage, Environment.NewLine));
                var commandString = string.Empty;
                foreach (DBAttribute col in docCreateCmd.Columns)
                {
                    commandString = commandString + Environment.NewLine + string.Format("{0}: {1}", col.Name, col.Name == "FTP_PASSWORD" ? "***" : col.Value);
                }
                Console.WriteLine(string.Format(@"{0}{1}{2}", "Values:", Environment.NewLine, commandString));

                newDocCmd.Clear();
                newDocCmd.Append(lastCommand);
                // The inserted block handles ActiveSeparate itself: it strips WO_NO= and ^ from
                // the key reference, so WO_NO=1001^ becomes 1001, and looks that up with the
                // wo_exists_ cursor. Other objects go through the two-argument
                // Object_Connection_Sys.Check_Object_Exists.
                newDocCmd.Replace("{Check_Object_Exists}", " IF lu_name_ = 'ActiveSeparate' THEN OPEN wo_exists_(replace(replace(key_ref_, 'WO_NO=', ''), '^', '')); FETCH wo_exists_ INTO temp_; IF (wo_exists_%FOUND) THEN CLOSE wo_exists_; object_exists_ := 'TRUE'; ELSE CLOSE wo_exists_; object_exists_ := 'FALSE'; END IF; ELSE object_exists_ := {APPOWNER}.Object_Connection_Sys.Check_Object_Exists(Lu_Name_, Key_Ref_); END IF; ");
                newDocCmd.Replace("{APPOWNER}", owner);
                newDocCmd.Replace("Client_Sys.Get_Key_Reference(Key_Ref_Temp_, Lu_Name_);", "{APPOWNER}.Client_Sys.Get_Key_Reference(Key_Ref_Temp_, Lu_Name_); ").Replace("{APPOWNER}", owner);
                newDocCmd.Replace("{PRESENTATION_OBJECTS_CHECK}", "");
                // Only the command text changes; the same attribute list is passed to the second
                // run.
                docCreateCmd.CommandString = newDocCmd.ToString();
                if (dataAccess.RunPLSQLCommand(docCreateCmd))
                {
                    runSuccess = true;
                }
                else
                {
                    Console.WriteLine(dataAccess.DataAccess._result.LastErrorMessage, Environment.NewLine);
                }
            }

            if (runSuccess == true)
            {
                // The keys are read from the InOut binds by index; 6, 11 and 10 must stay aligned
                // with DOC_NO, DOC_SHEET and DOC_REV in the Columns list above.
                doc.No = (string)((DBAttribute)(docCreateCmd.Columns[6])).Value;
                doc.Sheet = (string)((DBAttribute)(docCreateCmd.Columns[11])).Value;
                doc.Rev = (string)((DBAttribute)(docCreateCmd.Columns[10])).Value;

                // The EDM file template is registered with the keys just read back; the result of
                // CreateEDMEntry does not change this method's return value.
                CreateEDMEntry(doc, dataAccess);

                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Builds the string passed as DOC_EXTRA_ATTRIBUTES. DOC_RESP_SIGN always carries userId.
        /// Outside sppMode, CORRESPONDENT and LETTER_DATE are added only when the document has
        /// non-empty values for them. In sppMode, LETTER_DATE is always the current date.
        /// </summary>
        public static string CreateDocExtraAttributes(WelralinDocumentInfo doc, string userId, bool sppMode)
        {
            string eAttrStr = string.Empty;

            eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "DOC_RESP_SIGN", userId); // For Doc Issue

            if (!sppMode)
            {
                if (!string.IsNullOrEmpty(doc.Sender))
                {
                    eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "CORRESPONDENT", doc.Sender);
                }
                if (!string.IsNullOrEmpty(doc.LetterDate))
                {
                    eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "LETTER_DATE", doc.LetterDate);
                }
            }
            else
            {
                // The format gives the date as yyyy-MM-dd followed by -00.00.00, a time of
                // midnight in the attribute's date layout.
                eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "LETTER_DATE", DateTime.Now.ToString("yyyy-MM-dd") + "-00.00.00");
            }

            return eAttrStr;
        }

        /// <summary>
        /// Turns the document's object connections into numbered LU_NAME_n and KEY_REF_n
        /// attributes, with n starting at 1. Numbering follows list position, so an empty name or
        /// key is skipped without shifting later numbers. For example, connections (A, k1) and
        /// (empty, k2) give LU_NAME_1, KEY_REF_1 and KEY_REF_2. An empty list gives an empty
        /// string.
        /// </summary>
        public static string CreateConnectionsAttributes(WelralinDocumentInfo doc)
        {
            var oAttrStr = string.Empty;

            for (int i = 0; i < doc.ObjectConnections.Count; i++)
            {
                if (!string.IsNullOrEmpty(doc.ObjectConnections[i].ObjectNameValue))
                {
                    oAttrStr = WelralinClientSys.AddToAttr(oAttrStr, string.Format("LU_NAME_{0}", i + 1), doc.ObjectConnections[i].ObjectNameValue);
                }
                if (!string.IsNullOrEmpty(doc.ObjectConnections[i].ObjectKeyValue))
                {
                    oAttrStr = WelralinClientSys.AddToAttr(oAttrStr, string.Format("KEY_REF_{0}", i + 1), doc.ObjectConnections[i].ObjectKeyValue);
                }
            }

            return oAttrStr;
        }

        /// <summary>
        /// Builds E_MAIL_ATTRIBUTES from the description and post-type fields, adding each only
        /// when it is non-empty. Outside sppMode, the sender goes into ATTENTION and the recipients
        /// into REFERENCE.
        /// </summary>
        public static string CreateEmailAttributes(WelralinDocumentInfo doc, bool sppMode)
        {
            string eAttrStr = string.Empty;

            if (!string.IsNullOrEmpty(doc.Description4))
            {
                eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "DESCRIPTION4", doc.Description4);
            }
            if (!string.IsNullOrEmpty(doc.Description5))
            {
                eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "DESCRIPTION5", doc.Description5);
            }
            if (!string.IsNullOrEmpty(doc.Description6))
            {
                eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "DESCRIPTION6", doc.Description6);
            }
            if (!string.IsNullOrEmpty(doc.PostTypeDb))
            {
                eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "DOC_POST_TYPE_DB", doc.PostTypeDb);
            }

            if (!sppMode)
            {
                if (!string.IsNullOrEmpty(doc.FromAddress))
                {
                    eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "ATTENTION", doc.FromAddress);
                }
                if (!string.IsNullOrEmpty(doc.ToAddress))
                {
                    // REFERENCE is held to 100 characters. LastIndexOf(';', 99) searches backwards
                    // from index 99, so the cut falls just after the last semicolon within the
                    // first 100 characters and whole addresses are kept. For a 130-character list
                    // whose last such semicolon is at index 84, 85 characters remain. With no
                    // semicolon there, the first 100 characters are kept. The trimmed value is
                    // also written back into doc.ToAddress.
                    if (doc.ToAddress.Length > 100)
                    {
                        int lastIndexOf = doc.ToAddress.LastIndexOf(';', 99);
                        doc.ToAddress = lastIndexOf < 0 ? doc.ToAddress.Substring(0, 100) : doc.ToAddress.Substring(0, lastIndexOf + 1);
                    }

                    eAttrStr = WelralinClientSys.AddToAttr(eAttrStr, "REFERENCE", doc.ToAddress);
                }
            }

            return eAttrStr;
        }

        /// <summary>
        /// Sets a new revision on the EDM file template matching the document's number, class and
        /// format size. It returns false when no row matches, when the lookup throws, or when OBJID
        /// or OBJVERSION is empty. Otherwise it returns the outcome of the MODIFY__ call.
        /// </summary>
        public static bool UpdateEDMEntry(WelralinDocumentInfo doc, WelralinDataAccess dataAccess, string newDocRev)
        {
            string objId = string.Empty;
            string objVersion = string.Empty;

            // The &AO prefix stays in the SQL text as written; this method performs no owner
            // substitution of its own.
            var queryString = string.Format("SELECT OBJID, OBJVERSION FROM &AO.EDM_FILE_TEMPLATE WHERE DOC_NO = '{0}' AND DOC_CLASS = '{1}' AND FORMAT_SIZE = '{2}'", EscapeSqlLiteral(doc.No), EscapeSqlLiteral(doc.Class), EscapeSqlLiteral(doc.FormatSize));
            try
            {
                // The result is used without a null check; any exception here, including one from
                // a null result, is caught below, logged through WelralinDebug and turned into
                // false.
                using (var fileTemplate = dataAccess.RunSQLQuery(queryString))
                {
                    if (fileTemplate.Rows.Count <= 0)
                    {
                        return false;
                    }
                    // If several rows share the number, class and format, only the first row
                    // returned is used.
                    objId = fileTemplate.Rows[0][0].ToString();
                    objVersion = fileTemplate.Rows[0][1].ToString();
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Failure);
                return false;
            }

            if (string.IsNullOrEmpty(objId) || string.IsNullOrEmpty(objVersion))
            {
                return false;
            }

            StringBuilder commandString = new StringBuilder();
            DBCommand updateFileTemplateCmd = new DBCommand();

            commandString.AppendFormat(@"DECLARE {0}", Environment.NewLine);
            // All values are inlined into the DECLARE section as quoted literals rather than
            // bound, which is why each one is escaped.
            commandString.AppendFormat(@" Info_ varchar2(200) := '{0}';", string.Empty);
            commandString.AppendFormat(@" ObjId_ varchar2(200) := '{0}';", EscapeSqlLiteral(objId));
            commandString.AppendFormat(@" ObjVersion_ varchar2(200) := '{0}';", EscapeSqlLiteral(objVersion));
            // The attribute is built as a standard attribute string holding DOC_REV and the new
            // revision.
            commandString.AppendFormat(@" DocRev_ varchar2(200) := '{0}';", EscapeSqlLiteral(WelralinClientSys.AddToAttr(string.Empty, "DOC_REV", newDocRev)));
            commandString.AppendFormat(@" Action_ varchar2(200) := '{0}';", "DO");
            commandString.Append(@"BEGIN ");
            commandString.Append(@"&AO.EDM_FILE_TEMPLATE_API.MODIFY__( Info_, ObjId_ , ObjVersion_ , DocRev_ , Action_); ");
            commandString.Append(@"END; ");

            updateFileTemplateCmd.CommandString = commandString.ToString();
            if (dataAccess.RunPLSQLCommand(updateFileTemplateCmd))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Registers an EDM file template for the document's class, number, sheet, revision,
        /// language and format size, all inlined as escaped literals, and returns whether the
        /// PL/SQL call succeeded. CreateAndCheckInDocument calls it after reading the keys back
        /// from the check-in.
        /// </summary>
        public static bool CreateEDMEntry(WelralinDocumentInfo doc, WelralinDataAccess dataAccess)
        {
            var commandString = new StringBuilder();
            var owner = AGlobal._gConnection.AppOwner;
            DBCommand createFileTemplateCmd = new DBCommand();
            
            commandString.Append(@"DECLARE ").Append(Environment.NewLine).Append(" Class_ varchar2(2000) := '").Append(EscapeSqlLiteral(doc.Class)).Append("'; ");
            commandString.Append(@" No_ varchar2(2000) := '" + EscapeSqlLiteral(doc.No) + "'; ");
            commandString.Append(@" Sheet_ varchar2(2000) := '" + EscapeSqlLiteral(doc.Sheet) + "'; ");
            commandString.Append(@" Rev_ varchar2(2000) := '" + EscapeSqlLiteral(doc.Rev) + "'; ");
            commandString.Append(@" Language_ varchar2(2000) := '" + EscapeSqlLiteral(doc.Language) + "'; ");
            commandString.Append(@" Format_ varchar2(2000) := '" + EscapeSqlLiteral(doc.FormatSize) + "'; ");
            commandString.Append(@"BEGIN ");
            // The Replace runs on the whole builder once the call has been appended, so it
            // substitutes the owner into that call.
            commandString.Append(@"{APPOWNER}.EDM_FILE_TEMPLATE_API.Create_File_Template(Class_, No_, Sheet_, Rev_, Language_, Format_); ").Replace("{APPOWNER}", owner);
            commandString.Append(@"END; ");

            createFileTemplateCmd.CommandString = commandString.ToString();
            return dataAccess.RunPLSQLCommand(createFileTemplateCmd);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal: it's becomes
        /// it''s. A null input stays null, which AppendFormat and string concatenation render as
        /// empty text, giving ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Reads a whole file into memory while other processes may keep it open. A zero-length
        /// file returns an empty array without entering the loop; a file larger than int.MaxValue
        /// bytes throws IOException.
        /// </summary>
        public static byte[] ReadAllBytesNonBlocking(string path)
        {
            byte[] buffer;
            //  This opens a FileStream with flags and a file access that allow the OS 
            //  to know that we want to open it, even if someone else has it open
            //  for reading or writing.
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int offset = 0;
                //  We know the file length and don't expect it to change.  You might
                //  instead consider a loop with a Read() to determine the length,
                //  if you can't make that assumption.
                long length = file.Length;
                if (length > int.MaxValue)
                {
                    throw new IOException("File too long");
                }

                //  note that you could theoretically rewrite this to allocate blocks
                //  of memory and read in the file in chunks if it is too big.
                int count = (int)length;
                buffer = new byte[count];

                //  A Read() call is not guaranteed to read all the data you want.
                //  You need to call Read multiple times until it returns zero, which
                //  is when it hits the end of the file.
                while (count > 0)
                {
                    // Example: a 10,000-byte file read as 4,096, 4,096 and 1,808 bytes ends with
                    // offset 10,000 and count 0.
                    int bytesRead = file.Read(buffer, offset, count);
                    // A zero-byte read while count is still positive means the file became shorter
                    // after its Length was taken.
                    if (bytesRead == 0)
                    {
                        throw new InvalidOperationException("End of file reached before expected");
                    }

                    offset += bytesRead;
                    count -= bytesRead;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Check-in new revision file to EDM directly.
        /// </summary>
        public static bool CheckinNewRevisionFile(WelralinDocumentInfo doc, WelralinDataAccess connection, string revComment, string docExtraAttr = "", bool toRelease = false)
        {
            // Uses the 80 new-revision template whatever the server version, with a three-argument
            // Check_Object_Exists passing 'VIEW'. DOC_REV is computed by GetNextRevision from
            // doc.Rev, and the current value goes in as DOC_REV_OLD. Every exception, including
            // file-read errors and the exception rethrown by GetNextRevision, is printed and
            // turned into false.
            try
            {
                doc.BinaryDataOriginal = ReadAllBytesNonBlocking(doc.LocalPath);

                string owner = AGlobal._gConnection.AppOwner;
                var newRevCmd = new StringBuilder(Resources.DocumentCreateNewRevision80);
                newRevCmd.Replace("{Check_Object_Exists}", " object_exists_ := {APPOWNER}.Object_Connection_Sys.Check_Object_Exists(Lu_Name_, Key_Ref_, 'VIEW'); ");
                newRevCmd.Replace("{APPOWNER}", owner);

                DBCommand newDoicRevCmd = new DBCommand { CommandString = newRevCmd.ToString() };
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_CLASS", doc.Class));
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_NO", doc.No));
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_REV", GetNextRevision(doc.Rev)));
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_REV_OLD", doc.Rev));
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_SHEET", doc.Sheet));
                newDoicRevCmd.Columns.Add(new DBAttribute("LOCAL_PATH", doc.LocalPath));
                newDoicRevCmd.Columns.Add(new DBAttribute("LOCAL_FILE_NAME", doc.LocalFileName));
                newDoicRevCmd.Columns.Add(new DBAttribute("DOC_TYPE", "ORIGINAL"));
                newDoicRevCmd.Columns.Add(new DBAttribute("Doc_Extra_Attributes", string.Empty));
                newDoicRevCmd.Columns.Add(new DBAttribute("FILE_EXT", doc.FileExt));
                newDoicRevCmd.Columns.Add(new DBAttribute("REV_COMMENT", revComment));
                newDoicRevCmd.Columns.Add(new DBAttribute("ORIGINAL_FILE_NAME", string.IsNullOrEmpty(doc.OriginalFileName) ? doc.LocalFileName : doc.OriginalFileName));
                newDoicRevCmd.Columns.Add(new DBAttribute("STREAMING", "FALSE"));
                // The whole file is sent inline in this bind, since STREAMING is fixed to FALSE.
                newDoicRevCmd.Columns.Add(new DBAttribute("FILE_DATA", doc.BinaryDataOriginal, WELRALINAttrType.ATClob, WELRALINAttrDirection.Input));
                newDoicRevCmd.Columns.Add(new DBAttribute("STREAMING_END_REQUIRED", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
                newDoicRevCmd.Columns.Add(new DBAttribute("E_MAIL_ATTRIBUTES", string.Empty));
                newDoicRevCmd.Columns.Add(new DBAttribute("SET_DOC_STATE", string.Empty));
                newDoicRevCmd.Columns.Add(new DBAttribute("FTP_OPERATIONS_REQUIRED", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));
                newDoicRevCmd.Columns.Add(new DBAttribute("LOC_PATH_OUT", string.Empty, WELRALINAttrType.ATString, WELRALINAttrDirection.InOut));

                if (connection.RunPLSQLCommand(newDoicRevCmd))
                {
                    return true;
                }
                else
                {
                    Console.WriteLine(string.Format(@"{0}{1}", connection.DataAccess._result.LastErrorMessage, Environment.NewLine));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(Environment.NewLine + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Increments the first run of digits in a revision and replaces that digit string wherever
        /// it occurs. A1 gives A2, A09 gives A10 (int.Parse drops the leading zero), and 1-1 gives
        /// 2-2. A null or empty revision returns an empty string.
        /// </summary>
        public static string GetNextRevision(string oldRevision)
        {
            string newDocRev = string.Empty;
            if (!string.IsNullOrEmpty(oldRevision))
            {
                try
                {
                    if (oldRevision.Length > 0)
                    {
                        var match = System.Text.RegularExpressions.Regex.Match(oldRevision, @"\d+"); //get first number in old revision
                        // With no digits, the match value is empty and int.Parse throws
                        // FormatException; a digit run beyond int.MaxValue throws
                        // OverflowException. Both are logged and rethrown by the catch below.
                        var numRev = int.Parse(match.Value);
                        numRev++;
                        var rev = numRev.ToString();
                        newDocRev = oldRevision.Replace(match.Value, rev);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is appended to log.txt in the folder named by the tempfolder
                    // app setting, which is created first if absent. The bare throw then rethrows
                    // it with its original stack trace.
                    if (!Directory.Exists(WebConfigurationManager.AppSettings["tempfolder"]))
                    {
                        Directory.CreateDirectory(WebConfigurationManager.AppSettings["tempfolder"]);
                    }
                    using (StreamWriter w = File.AppendText(Path.Combine(WebConfigurationManager.AppSettings["tempfolder"], "log.txt")))
                    {
                        Log(ex.ToString(), w);
                    }
                    throw;
                }
            }
            return newDocRev;
        }

        /// <summary>
        /// Writes one entry: a header with the current local time and long date, the message on an
        /// indented line, and a dashed separator. The caller owns the writer and disposes of it.
        /// </summary>
        public static void Log(string logMessage, TextWriter w)
        {
            w.Write("\r\nLog Entry : ");
            w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                DateTime.Now.ToLongDateString());
            w.WriteLine("  :");
            w.WriteLine("  :{0}", logMessage);
            w.WriteLine("-------------------------------");
        }

        /// <summary>
        /// Loads the two lookup tables used to validate a new entry: every class and format-size
        /// pair, and every application language code. The result goes to
        /// CheckClassFormatLanguageForNewEntry, which reads columns 0 and 1 of the first table and
        /// column 0 of the second.
        /// </summary>
        public static ClassFormatLanguage GetDBClassFormatLanguageForNewEntry(WelralinDataAccess connection)
        {
            StringBuilder sqlQuery = new StringBuilder();
            var owner = AGlobal._gConnection.AppOwner;
            ClassFormatLanguage CFL = new ClassFormatLanguage();

            sqlQuery.AppendFormat("SELECT Doc_Class, Format_Size ");
            sqlQuery.AppendFormat("FROM {0}.Doc_class_Format ", owner);
            CFL.DTClassFormat = connection.RunSQLQuery(sqlQuery.ToString());

            sqlQuery = new StringBuilder();
            sqlQuery.AppendFormat("SELECT LANGUAGE_CODE ");
            sqlQuery.AppendFormat("FROM {0}.APPLICATION_LANGUAGE ", owner);
            CFL.DTLanguage = connection.RunSQLQuery(sqlQuery.ToString());

            return CFL;

        }

        /// <summary>
        /// Returns true only when the document's Class and FormatSize appear together in one row of
        /// DTClassFormat and its Language appears in DTLanguage. Comparisons are exact,
        /// case-sensitive string matches. Both loops scan every row even after a match, and an
        /// empty table makes the check false.
        /// </summary>
        public static bool CheckClassFormatLanguageForNewEntry(WelralinDocumentInfo document, ClassFormatLanguage CFL)
        {
            bool isClassFormatValid = false;
            bool isLanguageValid = false;

            for (int i = 0; i < CFL.DTClassFormat.Rows.Count; i++)
            {
                if (CFL.DTClassFormat.Rows[i].ItemArray[0].ToString() == document.Class)
                {
                    if (CFL.DTClassFormat.Rows[i].ItemArray[1].ToString() == document.FormatSize)
                    {
                        isClassFormatValid = true;
                    }
                }
            }

            for (int i = 0; i < CFL.DTLanguage.Rows.Count; i++)
            {
                if (CFL.DTLanguage.Rows[i].ItemArray[0].ToString() == document.Language)
                {
                    isLanguageValid = true;
                }
            }

            if (isClassFormatValid && isLanguageValid)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
