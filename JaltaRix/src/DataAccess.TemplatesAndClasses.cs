/*
 * Reads document templates, document classes, technical characteristics, fast connections and
 * revision state from the database, and uploads file bytes over FTP. The query methods build SQL
 * from resource or inline text. They substitute the application owner and either quoted literals
 * or named parameters on the shared Ada object. Several retry with a broader query when the first
 * yields nothing. Parameterized methods clear Ada.Parameters before adding their own, because that
 * list is shared between calls. Most failures are caught and end up in _errorMessage or the debug
 * log, so callers get null or an empty list. FTP upload needs a request from CreateWebRequest,
 * which is then passed to UploadFile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security;
using System.Text;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic.Properties;
using JaltaRix.ApplicationAPI;

namespace JaltaRix
{
    public partial class DataAccess
    {

        /// <summary>
        /// Runs the characteristics query for the class and format pair. If that returns null or no
        /// rows, it reruns the query keyed on the document class alone.
        /// </summary>
        public DataTable GetTechnicalCharacteristics(string docClass, string docFormat)
        {
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            var strSql = new StringBuilder(Resources.GetTechnicalCharacteristics);
            strSql.Replace("{AppOwner}", appOwner);
            // The template wraps these tokens in single quotes, so the values are escaped with
            // doubled quotes rather than bound as parameters.
            strSql.Replace("{docClass}", QuoteSqlValue(docClass));
            strSql.Replace("{docFormat}", QuoteSqlValue(docFormat));
            DataTable rv = null;
            try
            {
                rv = RunSqlQuery(strSql.ToString());
                if ((rv == null) || (rv.Rows.Count == 0))
                {
                    // The broader query runs only when the first one succeeded and found nothing;
                    // a failed first query is not retried.
                    if (Globals.AGlobal._gDbAccess.DataAccess.QueryStatus.Success)
                    {
                        strSql = new StringBuilder(Resources.GetTechnicalCharacteristics);
                        // This search text must match the resource verbatim, or the replacement
                        // does nothing and the retry reruns the original class-and-format query.
                        strSql.Replace("AND TOR.KEY_REF = 'DOC_CLASS=' || '{docClass}' || '^FORMAT_SIZE=' || '{docFormat}' || '^' ", "AND TOR.KEY_REF = 'DOC_CLASS=' || '{docClass}' || '^' ");
                        strSql.Replace("{AppOwner}", appOwner);
                        strSql.Replace("{docClass}", QuoteSqlValue(docClass));
                        rv = RunSqlQuery(strSql.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                // After an exception, rv keeps its last completed assignment, which may be null or
                // the empty first result.
                WelralinDebug.Instance.WriteLine(exception.Message);
            }

            return rv;
        }

        public DataTable GetFastConnections(string docClass, string docFormat, string methodname = "")
        {
            // The parameters are cleared first so that values bound by an earlier call on Ada do
            // not leak into this query.
            Ada.Parameters.Clear();
            Ada.Parameters.Add(new DBSQLParameter("DOC_CLASS_", docClass));
            Ada.Parameters.Add(new DBSQLParameter("OBJ_CONN_", "OBJCONN_"));
            // DOC_REF_ is a LIKE pattern, so % matches any text before and after the reference
            // marker.
            Ada.Parameters.Add(new DBSQLParameter("DOC_REF_", "%DocReferenceObject^%"));

            StringBuilder strSql;
            // Only an exact empty string selects the format-less query; a null docFormat takes the
            // else branch and binds DOC_FORMAT_ as null.
            if (docFormat == "")
            {
                strSql = new StringBuilder(Resources.GetFastConnectionsWithoutDocFormat);
            }
            else
            {
                if (string.IsNullOrEmpty(methodname))
                {
                    strSql = new StringBuilder(Resources.GetFastConnections);
                }
                else
                {
                    strSql = new StringBuilder("/*<" + methodname + ">*/" + Resources.GetFastConnections);                    
                }

                Ada.Parameters.Add(new DBSQLParameter("DOC_FORMAT_", docFormat));
            }


            DataTable rv = null;
            try
            {
                rv = Ada.RunSQLQuery(strSql.ToString(), true);
                // Unlike GetTechnicalCharacteristics, the fallback triggers only on null, not on
                // an empty table.
                if (rv == null)
                {
                    WelralinDebug.Instance.WriteLine("First select retured null. Running alternative query...");
                    
                    // The parameters are rebuilt without DOC_FORMAT_ because the format-less query
                    // does not use that value.
                    Ada.Parameters.Clear();
                    Ada.Parameters.Add(new DBSQLParameter("DOC_CLASS_", docClass));
                    Ada.Parameters.Add(new DBSQLParameter("OBJ_CONN_", "OBJCONN_"));
                    Ada.Parameters.Add(new DBSQLParameter("DOC_REF_", "%DocReferenceObject^%"));
                    
                    strSql = new StringBuilder(Resources.GetFastConnectionsWithoutDocFormat);

                    rv = Ada.RunSQLQuery(strSql.ToString(), true);
                }
            }
            catch (Exception exception)
            {
                WelralinDebug.Instance.WriteLine(exception.Message);
            }

            return rv;
        }

        public List<DocTemplate> LoadTemplatesList(string appType)
        {
            var listTemplates = new List<DocTemplate>();
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            var personId = Globals.AGlobal._gConnection.PersonID;
            var userId = Globals.AGlobal._gConnection.UserID;

            // If LogOn fails, the method returns an empty list and leaves _errorMessage untouched.
            if (LogOn())
            {
                try
                {
                    DataTable res = null;
                    Ada.Parameters.Clear();
                    Ada.Parameters.Add(new DBSQLParameter("personid", personId));
                    Ada.Parameters.Add(new DBSQLParameter("apptype", appType));

                    // IFS75 picks one of three queries based on schema columns. With
                    // TEMPLATE_CLASS and ACCESS_CONTROL_DB it uses ListTemplate75 plus userid.
                    // With only TEMPLATE_CLASS it uses ListTemplate70A without userid. Without
                    // TEMPLATE_CLASS it uses ListTemplate70 plus userid. Every other version uses
                    // ListTemplate80.
                    if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFS75)
                    {
                        if (ColumnAvailable("EDM_FILE_TEMPLATE", "TEMPLATE_CLASS"))
                        {
                            if (ColumnAvailable("DOC_ISSUE", "ACCESS_CONTROL_DB"))
                            {

                                Ada.Parameters.Add(new DBSQLParameter("userid", userId));
                                res = Ada.RunSQLQuery(Resources.ListTemplate75.Replace("{APPOWNER}", appOwner), true);
                            }
                            else
                            {
                                res = Ada.RunSQLQuery(Resources.ListTemplate70A.Replace("{APPOWNER}", appOwner), true);
                            }
                        }
                        else
                        {
                            Ada.Parameters.Add(new DBSQLParameter("userid", userId));
                            res = Ada.RunSQLQuery(Resources.ListTemplate70.Replace("{APPOWNER}", appOwner), true);
                        }
                    }
                    else
                    {
                        res = Ada.RunSQLQuery(Resources.ListTemplate80.Replace("{APPOWNER}", appOwner), true);
                    }

                    // The error is recorded, but any rows returned are still mapped below.
                    if (!Ada.DataAccess._result.Success)
                    {
                        _errorMessage = Ada.DataAccess._result.LastMessage2;
                    }

                    if (res != null)
                    {
                        // Every query variant must return all of these column names. A missing
                        // column throws on the first row, so the catch fires and the list stays
                        // empty.
                        listTemplates.AddRange(res.Rows.Cast<DataRow>().Select(row => new DocTemplate
                        {
                            ClassValue = row["DOCCLASS"].ToString(),
                            ClassDescription = row["DOC_CLASSNAME"].ToString(),
                            FormatValue = row["FORMAT_SIZE"].ToString(),
                            FormatDescription = row["FORMAT_DESCRIPTION"].ToString(),
                            LanguageCode = row["LANGUAGE_CODE"].ToString(),
                            DocTitle = row["DOC_TITLE"].ToString(),
                            DocTitleInfo = row["INFO"].ToString(),
                            TemplateClassValue = row["TEMPLATE_CLASS"].ToString(),
                            DocNumber = row["DOC_NO"].ToString(),
                            DocSheet = row["DOC_SHEET"].ToString(),
                            DocRevision = row["DocRev"].ToString(),
                            DocRevisionText = row["DocRevText"].ToString(),
                            FileExtension = row["FILE_EXTENSION"].ToString()
                        }));
                    }
                }
                catch (Exception exception)
                {
                    _errorMessage = "[LoadTemplatesList] exception: " + exception.Message;
                }
            }

            return listTemplates;
        }

        public List<DocClass> LoadDocClassList()
        {
            var rv = new List<DocClass>();
            var strSql = "SELECT DOC_CLASS, &AO.DOC_CLASS_API.GET_NAME(DOC_CLASS) CLASS_NAME FROM &AO.DOC_CLASS ORDER BY CLASS_NAME";
            if (LogOn())
            {
                try
                {
                    // The using block disposes the result table once its rows have been copied
                    // into DocClass objects.
                    using (var res = Ada.RunSQLQuery(strSql))
                    {
                        if (!Ada.DataAccess._result.Success)
                        {
                            _errorMessage = Ada.DataAccess._result.LastMessage2;
                        }

                        if (res != null)
                        {
                            rv.AddRange(res.Rows
                                .Cast<DataRow>()
                                .Select(row => new DocClass
                                {
                                    Value = row["DOC_CLASS"].ToString(),
                                    Description = row["CLASS_NAME"].ToString()
                                }));

                            // Apply filters for Document Class exclusion or only allow based on Default company for the user.
                             string filterCompany = Globals.ReadApplyFilterFlag() ? GetDefaultCompanyFromUser() : String.Empty;
                             string filterExclude = Globals.ReadExcludeFilter();

                             // The exclusion filter drops every class whose description contains
                             // the filter text, using a case-sensitive match.
                             if (!String.IsNullOrEmpty(filterExclude))
                             {
                                 rv.RemoveAll(c => c.Description.Contains(filterExclude));
                             }

                             // The company filter keeps only classes whose code starts with the
                             // company plus a hyphen. For company "10", "10-DRW" is kept while
                             // "100-DRW" is dropped.
                             if (!String.IsNullOrEmpty(filterCompany))
                             {
                                 rv.RemoveAll(c => !c.Value.StartsWith(filterCompany + "-"));
                             }
                        }
                    }
                }
                catch (Exception exception)
                {
                    _errorMessage = "[LoadDocClassList] exception: " + exception.Message;
                }
            }


            return rv;
        }

        /// <summary>
        /// Despite its name, this method only reads the state and reason for issue of one document
        /// revision; it writes nothing. It has no try block, so query exceptions reach the caller.
        /// </summary>
        public DataTable UpdateRevisionProperties(DocumentInfo docinfo)
        {
            var appOwner = Globals.AGlobal._gConnection.AppOwner;
            var strSql = new StringBuilder();
            strSql.Append("select STATE, REASON_FOR_ISSUE");
            // The reason description column is added only for versions other than IFS75, so
            // callers must not expect REASON_FOR_ISSUE_DESCR there.
            if (Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFS75)
                strSql.AppendFormat(", {0}.Document_Reason_For_Issue_Api.Get_Description(REASON_FOR_ISSUE) REASON_FOR_ISSUE_DESCR", appOwner);
            strSql.AppendFormat(" from {0}.DOC_ISSUE", appOwner);
            // Each key value is escaped and placed inside a quoted literal.
            strSql.AppendFormat(" where DOC_CLASS='{0}' and DOC_NO='{1}' and DOC_SHEET='{2}' and DOC_REV='{3}'"
                , QuoteSqlValue(docinfo.DocClass)
                , QuoteSqlValue(docinfo.DocNumber)
                , QuoteSqlValue(docinfo.DocSheet)
                , QuoteSqlValue(docinfo.DocRevision)
            );
            return RunSqlQuery(strSql.ToString());
        }

        private static string QuoteSqlValue(string value)
        {
            // Each single quote is doubled so the value stays inside one SQL literal, e.g. it's
            // becomes it''s; null passes through as null.
            return value?.Replace("'", "''");
        }

        // ftp method 
        static System.Net.WebRequest CreateWebRequest(string host, string port, string username, string encryptedPassword, string fileName)
        {
            // Some checks
            if (!String.IsNullOrEmpty(port))
            {
                // The colon is added only when a port is given, so an empty port leaves the URI on
                // the scheme's default port.
                port = ":" + port;
            }
            if (!fileName.StartsWith("/"))
            {
                fileName = "/" + fileName;
            }

            // Setup request
            System.Net.FtpWebRequest request = (System.Net.FtpWebRequest)System.Net.WebRequest.Create("ftp://" + host + port + fileName);
            // Active mode is used, so the server opens the data connection back to this client.
            request.UsePassive = false;

            // Setup password
            SecureString ssPassword = new SecureString();
            string decryptedPassword = WelralinConvert.DecryptIfsPassword(encryptedPassword);
            // The decrypted password is copied one character at a time into the SecureString that
            // NetworkCredential accepts.
            for (int i = 0; i < decryptedPassword.Length; i++)
            {
                char x = decryptedPassword[i];
                ssPassword.AppendChar(x);
            }
            request.Credentials = new System.Net.NetworkCredential(username, ssPassword);

            // Return the created WebRequest
            return request;
        }

        /// <summary>
        /// Sends the bytes with FTP STOR on a request from CreateWebRequest. It returns true only
        /// when the server's final status is ClosingData (226). Errors are stored in _errorMessage
        /// and give false.
        /// </summary>
        private bool UploadFile(System.Net.WebRequest request, byte[] content)
        {
            bool rv = false;
            request.Method = "STOR";
            // ContentLength must be set before GetRequestStream is called, because the request
            // cannot be changed once its stream is open.
            request.ContentLength = content.Length;

            try
            {

                // Upload the file
                System.IO.Stream stream = request.GetRequestStream();
                // The request stream is closed before GetResponse is called, since the transfer
                // completes only after the stream is closed.
                stream.Write(content, 0, content.Length);
                stream.Close();


                // Check the StatusCode for a successful upload
                System.Net.FtpWebResponse sftpresponse = (System.Net.FtpWebResponse)request.GetResponse();
                System.Net.FtpStatusCode sftpstatuscode = sftpresponse.StatusCode;
                sftpresponse.Close();

                // Any other status, even a positive completion code, counts as failure.
                rv = sftpstatuscode == System.Net.FtpStatusCode.ClosingData;
            }
            catch (Exception err)
            {
                _errorMessage = err.Message;
            }
            return rv;
        }
    }
}
