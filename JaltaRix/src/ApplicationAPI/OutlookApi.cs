/*
 * Adapts Outlook to the host interface by treating a mail item as the document. The mail in the
 * open inspector, or else the first selected mail, is the current document. Saving writes it as a
 * .msg file under the temporary documents folder, and checked-in mails are marked with categories
 * once the ERP confirms them by message id. Members that take an optional active item fall back to
 * GetMailItem. Members for properties, fields, revisions and signatures return neutral values that
 * read as nothing there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// The Outlook adapter: the "document" is the mail the user has open or selected, and mails that are checked in
    /// carry the checked-in category. Outlook items have no document properties, fields or custom XML parts, so
    /// those members do nothing here.
    /// </summary>
    public class OutlookApi : WelralinBaseApi, IApplicationApi
    {
        private readonly Outlook.Application _appOutlook;
        /// <summary>
        /// The major version of Outlook, or 0 when the adapter was made without an application.
        /// </summary>
        private readonly int _officeVersion;

        public event Events.WindowActivateDelegate OnWindowActivate;
        public event Events.DocumentCloseDelegate OnDocumentClose;

        /// <summary>Whether every new mail is checked against the ERP for being checked in already.</summary>
        public bool CheckAllMail { get; set; }

        public string OriginalFileName { get; set; }
        public bool SaveOperation { get; set; }
        public List<DocClass> DocClasses { get; set; }
        public List<DocFormat> DocFormats { get; set; }
        public ADDOMSOType ApplicationType => ADDOMSOType.Outlook;
        public string FileExtension => "MSG";
        public bool ScreenUpdating { get; set; } = true;

        public OutlookApi(Outlook.Application application)
        {
            _appOutlook = application;
            // The major number is the text before the first dot, so a version of 16.0.5000.1000
            // gives 16.
            if (application != null)
                _officeVersion = Convert.ToInt32(application.Version.Substring(0, application.Version.IndexOf(".", StringComparison.Ordinal)));
        }

        /// <summary>The mail open in the active inspector, else the first selected mail of the active explorer; null when there is none.</summary>
        public Outlook.MailItem GetMailItem()
        {
            try
            {
                // The inspector wins, so a mail open in its own window is taken even while the
                // explorer has another selection. A non-mail item there falls through to the
                // selection.
                if (_appOutlook.ActiveInspector()?.CurrentItem is Outlook.MailItem open) return open;
                var selection = _appOutlook.ActiveExplorer()?.Selection;
                // Outlook collections count from 1, so selection[1] is the first selected item. A
                // selected item that is not a mail gives null.
                return selection != null && selection.Count > 0 ? selection[1] as Outlook.MailItem : null;
            }
            catch (Exception ex)
            {
                // COM failures are logged and turned into null, so callers only need the null
                // check.
                WelralinDebug.Instance.WriteLine("GetMailItem: " + ex.Message, WELRALINTraceStatus.Warning);
                return null;
            }
        }

        /// <summary>Adds the checked-in categories to the mailbox when they are missing.</summary>
        public void CreateCategory()
        {
            var categories = _appOutlook.Session.Categories;
            // Names are compared exactly, so only a missing category is added and existing ones
            // keep their colour.
            foreach (string name in new[] { Globals.CheckedInCategory, Globals.CheckedInAttachmentCategory })
                if (!categories.Cast<Outlook.Category>().Any(c => c.Name == name))
                    categories.Add(name, Outlook.OlCategoryColor.olCategoryColorGreen);
        }

        /// <summary>Tags a new mail with the category when the ERP already holds it as checked in.</summary>
        public void CheckMailItem(string entryId, string category)
        {
            // An item that is not a mail is left untouched.
            if (!(_appOutlook.Session.GetItemFromID(entryId) is Outlook.MailItem mail)) return;
            // The mail is tagged only when the lookup by its message id returns at least one
            // match.
            if (new DataAccess().IsCheckedInMail(new List<string> { Globals.GetMessageId(mail) }).Count == 0) return;
            // Categories is one comma-separated string. An empty one becomes the category alone,
            // and Red becomes Red, then a comma, then the category. A string that already contains
            // the category stays as it is.
            if (string.IsNullOrEmpty(mail.Categories))
                mail.Categories = category;
            else if (!mail.Categories.Contains(category))
                mail.Categories += "," + category;
            // Save runs even when the category was already present.
            mail.Save();
        }

        public void SubscribeApplicationEvents()
        {
            ((Outlook.ExplorerEvents_10_Event)_appOutlook.ActiveExplorer()).SelectionChange += () => OnWindowActivate?.Invoke(true);
        }

        public void InitializeAllDocuments() { }
        public void OnLogonCleanup() { }
        public bool IsInEditMode() => false;
        public void ActivateDocument(object document) => (document as Outlook.MailItem)?.Display();
        public void SetStateProperty(string val) { }
        public void UpdateRibbon() => Events.Instance.InvokeOnRibbonUpdate();
        public void ResetStatusBar() { }
        public object Application() => _appOutlook;
        public int OfficeVersion() => _officeVersion;
        /// <summary>
        /// Every explorer and inspector window counts as one document, whatever item it shows.
        /// </summary>
        public int DocumentsCount() => _appOutlook.Explorers.Count + _appOutlook.Inspectors.Count;
        public string DocumentId() => GetMailItem()?.EntryID ?? string.Empty;
        /// <summary>
        /// Unlike DocumentsCount, only inspectors holding a mail contribute an id; explorers and
        /// non-mail items are left out.
        /// </summary>
        public List<string> DocumentsIdList() => _appOutlook.Inspectors.Cast<Outlook.Inspector>().Select(i => (i.CurrentItem as Outlook.MailItem)?.EntryID).Where(id => id != null).ToList();
        public object CurrentDocument() => GetMailItem();
        public DocumentInfo CurrentDocumentInfo() => null;
        public void UpdateDocumentState() { }
        public void UpdateDocumentRevision() { }
        public void UpdateDocumentApproval() { }

        public string FileName(object active, bool fullname)
        {
            var mail = active as Outlook.MailItem ?? GetMailItem();
            if (mail == null) return string.Empty;
            string name = Globals.MakeValidFileName(mail.Subject ?? string.Empty) + ".msg";
            // The full name lies in an Outlook subfolder of the temporary documents folder. The
            // short name is the cleaned subject plus .msg.
            return fullname ? Path.Combine(Globals.IfsDocsTemp, "Outlook", name) : name;
        }

        /// <summary>Saves the mail as a .msg file in the temporary folder (the file a check-in sends).</summary>
        public bool EnsureSaved(object active, bool saveReadonly = true)
        {
            var mail = active as Outlook.MailItem ?? GetMailItem();
            if (mail == null) return false;
            // Every call writes the file again, so it reflects the mail as it is now; true means a
            // file was written.
            EnsureSavedAs(mail, FileName(mail, true));
            return true;
        }

        public void EnsureSavedAs(object active, string filename)
        {
            // The folder is created before the save writes into it. active must be a mail item, or
            // the cast throws.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            ((Outlook.MailItem)active).SaveAs(filename, Outlook.OlSaveAsType.olMSG);
            // OriginalFileName records the path the mail was last written to.
            OriginalFileName = filename;
        }

        /// <summary>
        /// A mail has no saved flag to set here, so the call always reports success.
        /// </summary>
        public bool SetSavedState(bool state) => true;
        public bool IsSupportedFile(string fileName) => string.Equals(Path.GetExtension(fileName), ".msg", StringComparison.OrdinalIgnoreCase);

        /// <summary>Saves the open mail as a .msg copy; the mail itself stays as it is.</summary>
        public void SaveCopy(string filename) => GetMailItem()?.SaveAs(filename, Outlook.OlSaveAsType.olMSG);

        /// <summary>A mail holds no custom XML parts.</summary>
        public void ClearAllCustomXmlParts() { }

        /// <summary>Outlook's ribbon is per window and not measured through command bars here.</summary>
        public bool RibbonMinimized() => false;

        public void Close(object active)
        {
            (active as Outlook.MailItem ?? GetMailItem())?.Close(Outlook.OlInspectorClose.olDiscard);
            // Closing discards unsaved changes, and OnDocumentClose fires with an empty name even
            // when no mail was found.
            OnDocumentClose?.Invoke(string.Empty);
        }

        public string FileFormat() => "MSG";
        public Hashtable Properties() => new Hashtable();
        /// <summary>
        /// The handle is the Outlook process's main window, not the mail's own inspector.
        /// </summary>
        public IntPtr GetWindowHandle() => System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

        public object OpenDocument(string filename, bool startprocess)
        {
            // OpenSharedItem loads a saved item file such as a .msg. Only mail items are
            // displayed, but the item is returned whatever its type.
            var item = _appOutlook.Session.OpenSharedItem(filename);
            (item as Outlook.MailItem)?.Display();
            return item;
        }

        public void RunMacro(string name, bool showError, string arg1 = "", string arg2 = "", string arg3 = "") { }
        public void SetTemplateParameters(WelralinDocumentInfo docInfo) { }
        /// <summary>
        /// Mails carry no update counter, so it always reads as zero.
        /// </summary>
        public string GetDocumentUpdated(object active) => "0";
        public void IncrementDocumentUpdated(string value) { }
        public void SetDocumentUpdated(string value) { }
        public bool ShowFieldCodes() => false;
        public void ToggleFieldCodes(bool pressed) { }
        public void AddField(object field) { }
        public void AddHyperLink(string text, string url, string toolTip, bool isDynamic) { }
        public void AddMediaItem(string picPath, ConnectedObject conObj) { }
        public bool GetDocumentInfo() => false;
        public bool GetDocumentInfo(bool silent) => false;
        public void ClearDocumentInfo() { }
        public void DeleteDocumentProperties(bool all = false) { }
        public void RefreshDocXmlProperties() { }
        public void DeleteCustomPropertiesByLuName(string connectedObjectName) { }
        public void ReplaceAllMappedPropertiesWithStub() { }
        public bool IsConnected(string name) => false;
        public string GetConnectedObjectValue(string luName) => string.Empty;
        public void FillCharacteristics(DataTable characteristics) { }
        public DataTable GetTechnicalCharacteristics() => null;
        public string GetCustomXmlPartProperty(string name) => string.Empty;
        public void SetCustomXmlPartProperty(string name, string id) { }
        public CustomXMLPart GetCustomXmlPart(string id) => null;
        public void UpdateCustomXmlPart(string name, string xml) { }
        public void ShowWaitCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        public void ShowNormalCursor() => System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        public bool SaveAsPdf(bool publishAll) => false;
        public void InsertSignature(string filename) { }
        public void ClearSignature() { }
    }
}
