using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using WelralinFndWPF.Notifications;
using Excel = Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix
{
    /// <summary>
    /// The suite's shared state: the framework's globals, the host adapter of the running Office application,
    /// the documents it tracks, and the DocMan settings read from the registry.
    /// </summary>
    public class Globals
    {
        public static readonly WelralinGlobals AGlobal = WelralinGlobals.Instance(false);
        public static Globals Instance { get; } = new Globals();
        public static Welvoro.Api.IMerge Merge { get; set; }

        /// <summary>The host application object (Word, Excel, PowerPoint or the PDF host) the adapter was made for.</summary>
        public static object ApplicationObject { get; set; }
        public static bool OasActivated { get; set; } = true;
        public static string Msg { get; set; }
        public static string ErrorMessage { get; set; }
        public static string IfsDocsTemp => Path.Combine(Path.GetTempPath(), "IfsDocsTemp");

        /// <summary>Properties that identify a document; clearing its info keeps them.</summary>
        public static string PropertiesExcludeList =>
            "Welralin_DocID;Welralin_DocClass;Welralin_DocNo;Welralin_DocSheet;Welralin_DocRevision;Welralin_DocProtection;" +
            "Welralin_DocCheckedOut;Welralin_DocCheckedOutByApp;Welralin_NoCheckOut;Welralin_DocLanguage;Welralin_DocUpdated;" +
            "WelralinIsMailMergeDoc;WelralinMainDocumentType";

        // WPF-typed values are kept as object so that the class loads where WPF is absent.
        private static object _getInfoNotification;
        public static Notification GetInfoNotification => (Notification)(_getInfoNotification ??= new Notification(string.Empty, string.Empty, string.Empty));

        private object _checkinNotification;
        public Notification CheckinNotification { get => (Notification)(_checkinNotification ??= new Notification(string.Empty, string.Empty, string.Empty)); set => _checkinNotification = value; }

        public IApplicationApi ApplicationApi { get; set; }
        public List<DocumentInfo> DocumentInfoList { get; } = new List<DocumentInfo>();

        public IApplicationApi CreateApplicationApi(object application)
        {
            // The adapter made for this application stays, with the documents it knows.
            if (ApplicationApi != null && application != null && ReferenceEquals(application, ApplicationObject)) return ApplicationApi;
            ApplicationObject = application;
            switch (application)
            {
                case Word.Application word: ApplicationApi = new WordApi(word); break;
                case Excel.Application excel: ApplicationApi = new ExcelApi(excel); break;
                case PowerPoint.Application powerPoint: ApplicationApi = new PowerPointApi(powerPoint); break;
                case PdfApplication pdf: ApplicationApi = new PdfApi(pdf); break;
                case Microsoft.Office.Interop.Outlook.Application outlook: ApplicationApi = new OutlookApi(outlook); break;
                default: ApplicationApi = null; break;
            }
            return ApplicationApi;
        }

        /// <summary>Saves the current document as PDF next to itself (the view copy a check-in sends along).</summary>
        public bool SaveAsPdf() => ApplicationApi?.SaveAsPdf(true) ?? false;

        /// <summary>
        /// The result columns of a query and their types, as the quick-report service gives them: a heading line, then
        /// one ":NAME = type" line a column (string, date, number or other). The state of the call is in _gDbAccess.
        /// </summary>
        public static string QuickReportApiGetDataTypes(string sql)
        {
            var table = AGlobal._gDbAccess?.RunSQLQuery(sql, 1, 0, false);
            var text = new System.Text.StringBuilder("DATA_TYPES");
            foreach (System.Data.DataColumn column in table?.Columns.Cast<System.Data.DataColumn>() ?? Enumerable.Empty<System.Data.DataColumn>())
            {
                TypeCode code = Type.GetTypeCode(column.DataType);
                string type = code == TypeCode.String ? "string" : code == TypeCode.DateTime ? "date"
                    : code >= TypeCode.SByte && code <= TypeCode.Decimal ? "number" : "other";
                text.Append("\n:").Append(column.ColumnName).Append(" = ").Append(type);
            }
            return text.ToString();
        }

        public bool GetViewCopyRequired(string docClass) => new DataAccess().GetViewCopyRequired(docClass);

        /// <summary>
        /// When the document class needs a view copy, writes the mail (sender, recipients, date, subject and body
        /// text) as a PDF beside the saved .msg, under the same name, where the check-in takes it as the view file.
        /// </summary>
        public void SaveMailBodyAsPdfIfRequired(Microsoft.Office.Interop.Outlook.MailItem mail, string msgPath, string docClass)
        {
            if (mail == null || string.IsNullOrEmpty(msgPath) || !GetViewCopyRequired(docClass)) return;
            string body = System.Text.RegularExpressions.Regex.Replace(mail.HTMLBody ?? string.Empty, @"<(br|/p|/div|/tr)\b[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            body = System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(body, "<[^>]*>", string.Empty));
            var pdf = new iTextSharp.text.Document();
            using (var stream = new FileStream(Path.ChangeExtension(msgPath, ".pdf"), FileMode.Create))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(pdf, stream);
                pdf.Open();
                foreach (string line in new[] { mail.SenderName + " <" + mail.SenderEmailAddress + ">", mail.To, mail.ReceivedTime.ToString("g"), mail.Subject })
                    pdf.Add(new iTextSharp.text.Paragraph(line ?? string.Empty));
                pdf.Add(new iTextSharp.text.Paragraph(body));
                pdf.Close();
            }
        }

        public ADDOMSOType GetApplicationType(object application)
        {
            switch (application)
            {
                case Word.Application _: return ADDOMSOType.MSWord;
                case Excel.Application _: return ADDOMSOType.Excel;
                case PowerPoint.Application _: return ADDOMSOType.PowerPoint;
                case PdfApplication _: return ADDOMSOType.PDF;
                case Microsoft.Office.Interop.Outlook.Application _: return ADDOMSOType.Outlook;
                default: return ApplicationApi?.ApplicationType ?? ADDOMSOType.MSWord;
            }
        }

        /// <summary>An Office application started by COM to host an embedded object has "/embedding" on its command line.</summary>
        public bool IsRunningInEmbeddedMode(object application)
        {
            return application != null && Environment.GetCommandLineArgs().Any(a => a.Equals("/embedding", StringComparison.OrdinalIgnoreCase) || a.Equals("-embedding", StringComparison.OrdinalIgnoreCase));
        }

        public static string ReadServerUrl() => WelralinRegistry.ReadLocalMachine("DocMan", "ServerUrl", null, false, false) ?? string.Empty;
        public static string ReadUrlGroup() => (WelralinRegistry.ReadLocalMachine("DocMan", "UrlGroup", null, false, false) ?? string.Empty).Trim().ToUpperInvariant();
        public static bool IsSppUrlGroup() => ReadUrlGroup() == "SPP";
        public static bool IsIfsWebUrlGroup() => ReadUrlGroup() == "IFS_W";
        public static bool IsIfsEeGroup() => ReadUrlGroup() == "IFS_EE";
        public static bool IsIfsCenturaUrlGroup() => ReadUrlGroup() == "IFS_C";
        public static string ReadSearchUrl() => WelralinRegistry.ReadLocalMachine("DocMan", "SearchUrl", null, false, false) ?? string.Empty;
        public static bool ReadUseStreamingFlag() => ReadFlag("UseStreaming");
        public static bool ReadApplyFilterFlag() => ReadFlag("ApplyFilter");
        public static string ReadExcludeFilter() => WelralinRegistry.ReadLocalMachine("DocMan", "ExcludeFilter", null, false, false) ?? string.Empty;
        public static string GetEnvironmentValue(string name) => WelralinRegistry.ReadLocalMachine("Environment", name, null, false, false);

        /// <summary>The Startup\Language setting for a language given by its culture code (en, nb-NO, sv); a setting passes unchanged.</summary>
        public static string CodeToLanguage(string language)
        {
            switch ((language ?? string.Empty).Split('-')[0].Trim().ToLowerInvariant())
            {
                case "en": return "English (English)";
                case "nb": case "no": case "nn": return "Norwegian (Bokmal)";
                case "sv": return "Swedish (Svenska)";
                default: return language;
            }
        }

        /// <summary>Makes this library's texts follow the user interface language that was set.</summary>
        public static void Translate() => Properties.Resources.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;

        /// <summary>Reads the Office theme again after the user changed it.</summary>
        public static void ThemeChanged() => AGlobal.OfficeTheme = WelralinRegistry.Theme(AGlobal.OfficeVersion);

        /// <summary>Whether the framework's assembly carries a valid code-signing certificate (else the ribbon shows a warning).</summary>
        public static bool CheckWelralinCertificate()
        {
            try
            {
                var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(
                    System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(typeof(WelralinGlobals).Assembly.Location));
                return certificate.Verify();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false; // not signed
            }
        }

        /// <summary>A typed sender/receiver as a value of an attribute string: the attribute separators it may hold are taken out.</summary>
        public static string EscapeCorrespondentValue(string value) =>
            value?.Replace(WelralinClientSys.FieldSeparator.ToString(), string.Empty).Replace(WelralinClientSys.RecordSeparator.ToString(), string.Empty);

        /// <summary>Whether the local file of a document is deleted once it is checked in (setting DeleteCheckedInFile).</summary>
        public static bool DeleteCheckedInFile() => ReadFlag("DeleteCheckedInFile");
        public static bool ConnectedToInternet() => System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

        /// <summary>Whether a file name is that of a copy the file system made ("Copy of X", "X - Copy", "X (2)").</summary>
        public static bool CopyOfDetected(string fileName) =>
            System.Text.RegularExpressions.Regex.IsMatch(Path.GetFileNameWithoutExtension(fileName ?? string.Empty),
                @"^Copy( \(\d+\))? of |( - Copy| \(\d+\))$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>Forgets what was read from the previous environment's database, after a logon to another one.</summary>
        public static void InvalidateEnvironment()
        {
            DataAccess.InvalidateCaches();
            Instance.ConfigObjects = null;
        }

        private static bool ReadFlag(string key)
        {
            string value = WelralinRegistry.ReadLocalMachine("DocMan", key, null, false, false);
            return value != null && (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase));
        }

        public static string EscapeUrlValue(string value) => Uri.EscapeDataString(value ?? string.Empty);

        /// <summary>SharePoint refuses ~ " # % &amp; * : &lt; &gt; ? / \ { | } in names; they become _.</summary>
        public static string MakeValidSharePointName(string name) =>
            new string((name ?? string.Empty).Select(c => "~\"#%&*:<>?/\\{|}".IndexOf(c) >= 0 ? '_' : c).ToArray());

        /// <summary>Tells the user that the check-in is refused: the mail's folder is above the level they may check in from.</summary>
        public static void AccessForbidden() => OfficeDialog.ShowWarning(Properties.Resources.msgNoCheckInAccess);

        /// <summary>The Outlook categories that mark a mail, or its attachments, as checked in.</summary>
        public const string CheckedInCategory = "Checked in";
        public const string CheckedInAttachmentCategory = "Attachment checked in";

        /// <summary>The Internet Message-ID of a mail (PR_INTERNET_MESSAGE_ID), which identifies it across mailboxes.</summary>
        public static string GetMessageId(Microsoft.Office.Interop.Outlook.MailItem mail) =>
            Convert.ToString(mail.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001F"));

        public delegate void ReportsLoadedDelegate();

        private List<ConfigObject> _configObjects;

        /// <summary>
        /// The ribbon items the ERP configuration enables: the presentation objects granted to the user, read at the
        /// first use once logged on (InvalidateEnvironment forgets them); null before.
        /// </summary>
        public List<ConfigObject> ConfigObjects
        {
            get => _configObjects ??= AGlobal._gConnection?.Connected == true
                ? AGlobal._gDbAccess?.GetPresentationObjects()?.Select(po => new ConfigObject { ConfigItem = po }).ToList() : null;
            set => _configObjects = value;
        }

        public static string UrlEncodeSearchUri(string search) => Uri.EscapeDataString(search ?? string.Empty);
        public static string EndcodeQueryForIfsView(string query) => UrlEncodeSearchUri(query);
        public static string GetView(string viewName) => "ifsapf:" + viewName;

        public static string MakeValidFileName(string name)
        {
            return new string((name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        }

        public static string EscapeXmlKey(string key) => XmlConvert.EncodeLocalName(key);
        public static string EscapeXmlValue(string value) => SecurityElement.Escape(value);
        public static string UnescapeXmlValue(string value) =>
            value?.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");

        public static DocAccess DocAccessFromActionStatus(string actionStatus)
        {
            return Enum.TryParse(actionStatus, true, out DocAccess access) ? access : DocAccess.NoAccess;
        }

        /// <summary>The kind of the current document, as the ribbons ask for it.</summary>
        public static DocType GetDocumentType()
        {
            DocType type = 0;
            DocumentInfo info = Instance.ApplicationApi?.CurrentDocumentInfo();
            if (Instance.ApplicationApi?.ApplicationType == ADDOMSOType.MSWord) type |= DocType.Word;
            if (Instance.ApplicationApi?.ApplicationType == ADDOMSOType.Excel) type |= DocType.Excel;
            if (Instance.ApplicationApi?.ApplicationType is ADDOMSOType.MSWord or ADDOMSOType.Excel or ADDOMSOType.PowerPoint) type |= DocType.ooApplication;
            if (info == null) return type;
            if (info.IsIfsDocument) type |= DocType.Ifs;
            if (info.IsSppDocument) type |= DocType.Spp;
            if (info.IsCheckedOut) type |= DocType.IsChecked;
            if (!info.IsReadOnly) type |= DocType.EditPossible;
            return type;
        }

        /// <summary>Reads the ERP state of a tracked document again (after a save or a check-in) and refreshes the ribbon.</summary>
        public static void RunDocumentState(string name, string path, bool fromOutlook = false, object document = null)
        {
            DocumentInfo info = Instance.DocumentInfoList.FirstOrDefault(i => i.OriginalFileName == name || (document != null && i.DocumentObject == document));
            if (info == null) return;
            if (!string.IsNullOrEmpty(path) && !fromOutlook) info.OriginalPath = path;
            info.SetProperties();
            Events.Instance.InvokeOnRibbonUpdate();
        }

        public static WelralinDocPropertyCol FillCustomProperties(Microsoft.Office.Core.DocumentProperties properties)
        {
            var collection = new WelralinDocPropertyCol();
            foreach (Microsoft.Office.Core.DocumentProperty property in properties)
                collection.Add(new WelralinDocProperty(property.Name, property.Value, WELRALINDocPropType.Text, true, true));
            return collection;
        }

        /// <summary>Removes the local copy of a checked-in file and its view file.</summary>
        public static void DeleteLocalFilesAfterCheckin(string fileName, string viewExt)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            var files = new List<string> { fileName };
            if (!string.IsNullOrEmpty(viewExt)) files.Add(Path.ChangeExtension(fileName, viewExt));
            foreach (string file in files.Where(File.Exists))
            {
                try { File.Delete(file); }
                catch (Exception ex) { WelralinDebug.Instance.WriteLine("DeleteLocalFilesAfterCheckin: " + ex.Message, WELRALINTraceStatus.Warning); }
            }
        }
    }

    public class ConfigObject
    {
        public string ConfigItem { get; set; }
    }
}

namespace JaltaRix
{
    /// <summary>The configuration items (ConfigObject.ConfigItem) that show the document-management ribbon's buttons.</summary>
    public static class ConfigItems
    {
        public const string ButtonSearch = "WELRALIN_DOCMAN_btnSearch";
        public const string ButtonRelease = "WELRALIN_DOCMAN_btnRelease";
        public const string ButtonRelease2 = "WELRALIN_DOCMAN_btnReleaseArchive";
        public const string ButtonConnectionObjects = "WELRALIN_DOCMAN_btnConnectionObjects";
        public const string ComboDocManTask = "WELRALIN_DOCMAN_cboDocManTask";
    }
}
