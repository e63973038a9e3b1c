/*
 * Holds the state of one open Office document: its identity, the property list read from it, its
 * connected objects with their media items, and the check-out, protection and status flags derived
 * from them. SetProperties must run after PropertiesList is filled. It reads the class, number,
 * sheet and revision keys, then the protection, server and check-out flags, then the status row
 * from DataAccess. It can also look up the file state and mark the document checked out in the
 * shared AGlobal._docProp collection. Title info lives in a Word custom XML part, with a
 * DOC_TITLE_INFO property as fallback.
 */
namespace JaltaRix.ApplicationAPI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using Welralin.Fnd.Base;
    using Welralin.Fnd.Globals;
    using Welralin.Fnd.Office;

    using JaltaRix.Properties;
    using JaltaRix.TableTemplate;

    public class DocumentInfo
    {
        /// <summary>
        /// Provides access to Globals which can be used in derived classes
        /// </summary>
        public static readonly WelralinGlobals AGlobal = WelralinGlobals.Instance(false);
        
        /// <summary>
        /// A null or empty originalFileName is stored as an empty string. When creationTime is
        /// omitted it is default(DateTime), which is DateTime.MinValue. All collections start empty
        /// and ActionStatus starts as NoAccess. PowerToolsConfig stays null until
        /// SetPowerToolsConfig runs.
        /// </summary>
        public DocumentInfo(string guid, string originalFileName, DateTime creationTime = new DateTime())
        {
            if (string.IsNullOrEmpty(originalFileName))
            {
                originalFileName = string.Empty;
            }

            this.Guid = guid;
            this.OriginalFileName = originalFileName;
            this.PropertiesList = new WelralinDocumentProperties();
            this.ConnectedObjectsList = new List<WelralinConnectedObjects>();
            this.ConnectedObjectsMediaLibraryItems = new Dictionary<string, MediaLibraryItem>();
            this.CustomPropertiesList = new List<WelralinDocProperty>();
            this.PowerToolsConfig = null;
            this.OpenCount = 0;
            this.ActionStatus = DocAccess.NoAccess;
            this.CreationTime = creationTime;
        }

        public bool DragDropFlag;

        /// <summary>Gets or sets the guid.</summary>
        public string Guid { get; private set; }

        /// <summary>Gets or sets the original file name.</summary>
        public string OriginalFileName { get; private set; }

        /// <summary>Gets or sets the original path.</summary>
        public string OriginalPath { get; set; }

        /// <summary>Gets or sets the document object.</summary>
        public object DocumentObject { get; set; }

        /// <summary>Gets or sets the serialized properties list.</summary>
        public WelralinDocumentProperties PropertiesList { get; set; }

        /// <summary>
        /// The setter is private, so callers change the list's contents but never replace it.
        /// Lookups by Lu_Name return the first match in list order.
        /// </summary>
        public List<WelralinConnectedObjects> ConnectedObjectsList { get; private set; }

        /// <summary>
        /// Gets or sets the connected objects with Media Library Item added
        /// </summary>
        public Dictionary<string, MediaLibraryItem> ConnectedObjectsMediaLibraryItems { get; set; }

        /// <summary>Gets or sets the custom properties list.</summary>
        public List<WelralinDocProperty> CustomPropertiesList { get; set; }

        /// <summary>Gets the power tools config.</summary>
        public StringDictionary PowerToolsConfig { get; private set; }

        /// <summary>
        /// Only SetProperties assigns this. It is the first key in the class, number, sheet,
        /// revision chain, so when it is empty nothing after it in SetProperties runs.
        /// </summary>
        public string DocClass { get; private set; }

        /// <summary>Gets or sets the document number.</summary>
        public string DocNumber { get; private set; }

        /// <summary>Gets or sets the sheet number.</summary>
        public string DocSheet { get; private set; }

        /// <summary>Gets or sets the document revision.</summary>
        public string DocRevision { get; private set; }

        /// <summary>Gets or sets the document language.</summary>
        public string DocLanguage { get; private set; }

        /// <summary>Gets or sets the No Check Out flag</summary>
        public bool NoCheckOut { get; private set; }

        /// <summary>
        /// Gets or sets the document title info string
        /// </summary>
        public string DocTitleInfo { get; set; }

        /// <summary>Gets or sets the creation time.</summary>
        public DateTime CreationTime { get; set; }

        /// <summary>Gets the action status.</summary>
        public DocAccess ActionStatus { get; private set; }

        /// <summary>Gets the IsCheckedOut flag.</summary>
        public bool IsCheckedOut { get; private set; }

        /// <summary>
        ///  Gets the IsReadOnly flag that is determined by the Welralin_DocProtection document property.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // The comparison is ordinal and case-sensitive, so only the exact text "Read"
                // counts. The field starts as "Unknown", so this stays false until SetProperties
                // reaches the protection step.
                return this._protection == "Read";
            }
        }

        /// <summary>
        ///  Gets the IsIFSDocument flag that is determined by the Welralin_DocCheckedOutByApp document property.
        /// </summary>
        public bool IsIfsDocument
        {
            get
            {
                // "NativeIFS" is also the value SetProperties writes itself when the file state
                // query reports the document as checked out. That makes this flag true after such
                // a query even if the stored property said otherwise.
                return this._serverType == "NativeIFS";
            }
        }

        /// <summary>
        ///  Gets the IsSPPDocument flag that is determined by the Welralin_DocCheckedOutByApp document property.
        /// </summary>
        public bool IsSppDocument
        {
            get
            {
                return this._serverType == "SharePoint";
            }
        }

        /// <summary>
        /// Gets the IsApproved boolean value.
        /// </summary>
        public bool IsApproved
        {
            get
            {
                return this._status == "Approved";
            }
        }

        /// <summary>
        /// Gets the IsReleased boolean value.
        /// </summary>
        public bool IsReleased
        {
            get
            {
                return this._status == "Released";
            }
        }

        public bool Closed { get; set; }

        public bool UpdateRevision { get; set; }

        /// <summary>Gets or sets a value indicating whether do not process before save.</summary>
        public bool DoNotProcessBeforeSave { get; set; }

        /// <summary>Gets or sets the open count.</summary>
        public int OpenCount { get; set; }

        /// <summary>Gets the table template list.</summary>
        public readonly Dictionary<string, WordTableStyle> TableTemplateList = new Dictionary<string, WordTableStyle>();

        /// <summary>
        /// All three fields start as "Unknown" so the flags built from them read false until
        /// SetProperties overwrites them. Nothing resets them back to "Unknown" later.
        /// </summary>
        private string _protection = "Unknown";

        private string _serverType = "Unknown";

        /// <summary>
        /// Set only from the STATE column of the extended-properties row, so IsApproved and
        /// IsReleased stay false whenever DataAccess returns no row.
        /// </summary>
        private string _status = "Unknown";

        /// <summary>Sets the properties.</summary>
        public void SetProperties()
        {
            // Takes a list snapshot so each lookup below can use LINQ. With duplicate names,
            // FirstOrDefault means the earliest property wins.
            List<WelralinDocProperty> props = this.PropertiesList.PropertyCollection.Cast<WelralinDocProperty>().ToList();

            WelralinDocProperty property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocClass");
            if (property != null)
            {
                // When the property is missing, DocClass keeps whatever value it had before, so
                // calling this again on a changed property list can leave an older value in place.
                this.DocClass = property.Value != null ? property.Value.ToString() : string.Empty;
            }

            // Class, number, sheet and revision are read in that order, and reading stops at the
            // first missing or empty one. For example, a document with a class and number but no
            // sheet leaves DocRevision, the flags, the status and ActionStatus at their earlier
            // values.
            if (string.IsNullOrEmpty(this.DocClass))
            {
                return;
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocNo");
            if (property != null)
            {
                this.DocNumber = property.Value != null ? property.Value.ToString() : string.Empty;
            }

            if (string.IsNullOrEmpty(this.DocNumber))
            {
                return;
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocSheet");
            if (property != null)
            {
                this.DocSheet = property.Value != null ? property.Value.ToString() : string.Empty;
            }

            if (string.IsNullOrEmpty(this.DocSheet))
            {
                return;
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocRevision");
            if (property != null)
            {
                this.DocRevision = property.Value != null ? property.Value.ToString() : string.Empty;
            }

            if (string.IsNullOrEmpty(this.DocRevision))
            {
                return;
            }

            // Title info is read only when the host is Word. GetDocTitleInfo reads the
            // application's current document, not DocumentObject.
            if (Globals.Instance.ApplicationApi is WordApi)
            {
                this.DocTitleInfo = this.GetDocTitleInfo();
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocProtection");
            if (property != null)
            {
                // Protection, server type and language are turned into strings. The check-out and
                // no-check-out values are cast straight to bool, so those properties are expected
                // to hold boolean values.
                this._protection = property.Value.ToString();
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocCheckedOutByApp");
            if (property != null)
            {
                this._serverType = property.Value.ToString();
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocCheckedOut");
            if (property != null)
            {
                this.IsCheckedOut = (bool)property.Value;
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_DocLanguage");
            if (property != null)
            {
                this.DocLanguage = property.Value.ToString();
            }

            property = props.FirstOrDefault(prop => prop.Name == "Welralin_NoCheckOut");
            if (property != null)
            {
                this.NoCheckOut = (bool)property.Value;
            }

            // property still holds the Welralin_NoCheckOut lookup here, so a document without that
            // property never keeps an earlier true value.
            if (property == null)
            {
                this.NoCheckOut = false;
            }

            // Looks up the status row using the four identity keys read above. With no row, the
            // status and ActionStatus keep their current values, and both the file-state query and
            // the debug line are skipped.
            DataAccess da = new DataAccess();
            DataRow row = da.GetExtendedProperties(this.DocNumber, this.DocClass, this.DocRevision, this.DocSheet);
            if (row == null)
            {
                return;
            }

            this._status = row["STATE"].ToString();
            string actionStatus = row["DOC_ACTION_STATUS"].ToString();
            // The raw DOC_ACTION_STATUS text is converted to a DocAccess value by
            // Globals.DocAccessFromActionStatus.
            this.ActionStatus = Globals.DocAccessFromActionStatus(actionStatus);

            // The file state is queried only when NoCheckOut is false and one of two cases holds.
            // Either the document is not checked out and its server type equals the name of
            // WELRALINCheckOutApplication.NativeFileSystem, or a process named IFSAurenaAgent is
            // running. With NoCheckOut true the query never happens.
            if ((!this.IsCheckedOut && this._serverType == WELRALINCheckOutApplication.NativeFileSystem.ToString() && !this.NoCheckOut)
                || (Process.GetProcessesByName("IFSAurenaAgent").Any() && !this.NoCheckOut))
            {
                // Read state from ifs
                List<string> stateList = new List<string>();
                // This is the shared AGlobal._docProp collection, not this.PropertiesList. The
                // check-out updates below land there and are assigned back after the query.
                var customPropColl = AGlobal._docProp.PropertyCollection;

                DataAccess da1 = new DataAccess();
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                // The application owner name prefixes the table. Single quotes in each key are
                // doubled before being placed inside the SQL literals, so A'B becomes A''B.
                string sql = string.Format(
                    "SELECT STATE FROM {0}.EDM_FILE WHERE Doc_Class = '{1}' AND Doc_No = '{2}' AND Doc_Sheet = '{3}' AND Doc_Rev = '{4}'",
                    appOwner,
                    this.DocClass.Replace("'", "''"),
                    this.DocNumber.Replace("'", "''"),
                    this.DocSheet.Replace("'", "''"),
                    this.DocRevision.Replace("'", "''"));
                using (DataTable dt = da1.RunSqlQuery(sql))
                {
                    if (dt != null)
                    {
                        // Only non-null values of the first column are kept, in the order the rows
                        // come back.
                        stateList.AddRange(from DataRow staterow 
                            in dt.Rows.Cast<DataRow>().Where(staterow => !staterow.IsNull(0)) 
                                           select staterow[0].ToString());
                    }
                }

                if (stateList.Count > 0)
                {
                    // Only the first returned state is checked, and it must match one of three
                    // spellings of the checked-out state exactly. On a match, checked-out true and
                    // server type "NativeIFS" are written to the shared collection, and
                    // _serverType is re-read so IsIfsDocument turns true.
                    if (stateList[0] == "Utcheckad" || stateList[0] == "Checked Out" || stateList[0] == "Sjekket ut")
                    {
                        customPropColl.Item("Welralin_DocCheckedOut").Value = true;
                        IsCheckedOut = true;
                        customPropColl.Item("Welralin_DocCheckedOutByApp").Value = "NativeIFS";
                        var checkedOutByApp = customPropColl.Item("Welralin_DocCheckedOutByApp");
                        if (checkedOutByApp != null)
                        {
                            this._serverType = checkedOutByApp.Value.ToString();
                        }
                    }
                }

                // Assigns the possibly updated collection back to the shared global, so other
                // users of AGlobal._docProp see the new check-out values.
                AGlobal._docProp.PropertyCollection = customPropColl;
            }

            // Logs the final protection, server type, check-out flag and status together with the
            // raw DOC_ACTION_STATUS text.
            WelralinDebug.Instance.WriteLine(
                string.Format(
                    "Protection: {0}; ServerType: {1}; CheckedOut: {2}; State: {3}; ActionStatus: {4}",
                    this._protection,
                    this._serverType,
                    this.IsCheckedOut,
                    this._status,
                    actionStatus));
        }

        /// <summary>Sets the power tools configuration.</summary>
        /// <param name="config">The configuration.</param>
        public void SetPowerToolsConfig(string config)
        {
            // Each call builds a new dictionary, so entries from an earlier config string do not
            // survive.
            this.PowerToolsConfig = new StringDictionary();

            // Empty segments from doubled or trailing semicolons are dropped. Segments without '='
            // are skipped below.
            string[] configArray = config.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string c in configArray)
            {
                // Only the text before the first '=' becomes the key and the text between the
                // first and second '=' the value, so "a=b=c" stores "b" under "a".
                string[] reg = c.Split('=');
                if (reg.Length >= 2)
                {
                    string key = reg[0].Trim();
                    if (!string.IsNullOrEmpty(key))
                    {
                        // StringDictionary stores keys in lowercase, so "X" and "x" are the same
                        // key. A later duplicate overwrites an earlier one: "x = 1;;y=2;X=3" ends
                        // with x mapped to "3" and y to "2".
                        if (this.PowerToolsConfig.ContainsKey(key))
                        {
                            this.PowerToolsConfig[key] = reg[1].Trim();
                        }
                        else
                        {
                            this.PowerToolsConfig.Add(key, reg[1].Trim());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In Word, this finds the custom XML part whose id is stored in the DocTitleInfo property,
        /// deletes it, adds a new part holding the value, and stores the new part's id. Outside
        /// Word it only updates DocTitleInfo in memory.
        /// </summary>
        public void SetDocTitleInfo(string info)
        {
            Microsoft.Office.Interop.Word.Document wordDoc = null;
            Microsoft.Office.Core.CustomXMLPart docTitleInfoXmlPart = null;
            if (Globals.Instance.ApplicationApi is WordApi)
            {
                // Get the title info XML part if it exists
                string xmlPartId = ((WordApi)Globals.Instance.ApplicationApi)
                    .GetCustomXmlPartProperty("DocTitleInfo");
                wordDoc = (Microsoft.Office.Interop.Word.Document)Globals.Instance.ApplicationApi.CurrentDocument();
                docTitleInfoXmlPart = wordDoc.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>()
                    .FirstOrDefault(
                        p =>
                        p.Id == xmlPartId);
            }

            try
            {
                // If the part exists, delete it
                if (docTitleInfoXmlPart != null)
                {
                    docTitleInfoXmlPart.Delete();
                }

                // Create an XML string
                StringBuilder docTitleInfoText = new StringBuilder();
                docTitleInfoText.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
                docTitleInfoText.Append("<Root>");
                docTitleInfoText.Append("<TitleInfo>");
                // SecurityElement.Escape turns XML special characters into entities, so "A & B" is
                // stored as "A &amp; B" and the part stays well-formed.
                docTitleInfoText.AppendFormat("<Value>{0}</Value>", System.Security.SecurityElement.Escape(info));
                docTitleInfoText.Append("</TitleInfo>");
                docTitleInfoText.Append("</Root>");

                if (Globals.Instance.ApplicationApi is WordApi)
                {
                    // The new part gets a new id, so the stored property must be updated.
                    // Otherwise GetDocTitleInfo would keep looking for the deleted part's id.
                    docTitleInfoXmlPart = wordDoc.CustomXMLParts.Add(docTitleInfoText.ToString());
                    ((WordApi)Globals.Instance.ApplicationApi).SetCustomXmlPartProperty("DocTitleInfo", docTitleInfoXmlPart.Id);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so DocTitleInfo below is still set even if the
                // XML part could not be written.
                WelralinDebug.Instance.WriteLine("SetDocTitleInfo error: " + ex.Message);
            }

            this.DocTitleInfo = info;
        }

        /// <summary>
        /// When there is no stored part id, including any host other than Word, this returns the
        /// DOC_TITLE_INFO property text, or empty if that property is absent. When an id is stored
        /// but no part has it, it returns empty. Otherwise it reads the Value node written by
        /// SetDocTitleInfo.
        /// </summary>
        public string GetDocTitleInfo()
        {
            string path = string.Empty;
            string xmlPartId = null;
            Microsoft.Office.Core.CustomXMLPart xmlPart = null;
            if (Globals.Instance.ApplicationApi is WordApi)
            {
                // Get the title info XML part if it exists
                xmlPartId = ((WordApi)Globals.Instance.ApplicationApi).GetCustomXmlPartProperty("DocTitleInfo");
                xmlPart =
                    ((Microsoft.Office.Interop.Word.Document)Globals.Instance.ApplicationApi.CurrentDocument()).CustomXMLParts.Cast
                        <Microsoft.Office.Core.CustomXMLPart>().SingleOrDefault(p => p.Id == xmlPartId);
            }

            if (string.IsNullOrEmpty(xmlPartId))
            {
                object value = this.PropertiesList.PropertyCollection.Value("DOC_TITLE_INFO");
                if (value != null)
                {
                    path = value.ToString();
                }

                return path;
            }

            if (xmlPart == null)
            {
                return path;
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlPart.XML);
            try
            {
                // The XPath matches the Root/TitleInfo/Value layout built by SetDocTitleInfo. A
                // part without that node yields an empty string rather than the property fallback.
                XmlNode node = xmlDoc.DocumentElement != null ? xmlDoc.DocumentElement.SelectSingleNode("//TitleInfo/Value") : null;
                path = node == null ? string.Empty : node.InnerText;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                // Only errors raised while selecting the node fall back to the DOC_TITLE_INFO
                // property.
                path = this.PropertiesList.PropertyCollection.Value("DOC_TITLE_INFO").ToString();
            }

            return path;
        }

        public string GetConnectedObjectValue(string luName)
        {
            // The match uses ordinal, case-sensitive string equality on Lu_Name.
            WelralinConnectedObjects connectedObject = this.ConnectedObjectsList.FirstOrDefault(item => item.Lu_Name == luName);
            if (connectedObject != null)
            {
                // A successful lookup marks the entry as supported as a side effect, which
                // GetConnectedObject does not do. When nothing matches, an empty string is
                // returned rather than null.
                connectedObject.IsSupported = true;
                return connectedObject.Key_Ref;
            }

            return string.Empty;
        }

        public WelralinConnectedObjects GetConnectedObject(string luName)
        {
            // Same lookup as GetConnectedObjectValue, but without marking the entry supported.
            // Returns null when no entry matches.
            return this.ConnectedObjectsList.FirstOrDefault(item => item.Lu_Name == luName);
        }

        /// <summary>
        /// Entries are keyed by Lu_Name, so adding for an existing Lu_Name replaces the earlier
        /// item. Each Lu_Name holds at most one media item.
        /// </summary>
        public void AddImageToConnectedObjectMediaLibList(ConnectedObject conObj, MediaLibraryItem mediaLibraryItem)
        {
            if (this.ConnectedObjectsMediaLibraryItems.ContainsKey(conObj.Lu_Name))
            {
                this.ConnectedObjectsMediaLibraryItems[conObj.Lu_Name] = mediaLibraryItem;
            }
            else
            {
                this.ConnectedObjectsMediaLibraryItems.Add(conObj.Lu_Name, mediaLibraryItem);
            }
        }

        /// <summary>
        /// Returns the item stored for the connected object's Lu_Name, or null when none was added.
        /// </summary>
        public MediaLibraryItem GetMediaFromConnectedObjectMediaLibList(ConnectedObject conObj)
        {
            MediaLibraryItem mediaToReturn = null;
            if (this.ConnectedObjectsMediaLibraryItems.TryGetValue(conObj.Lu_Name, out mediaToReturn))
            {
                return mediaToReturn;
            }

            return null;
        }
    }
}
