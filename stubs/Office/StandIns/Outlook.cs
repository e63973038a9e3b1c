// Stand-in for the Outlook application: one mailbox per process (every Application shares its session, as Outlook
// runs once), an Exchange store of folders holding mail items; items hold what the code puts in them (subject, body,
// recipients, attachments, categories, MAPI properties), SaveAs writes them as a MIME message that OpenSharedItem
// reads back; it records what the code did (StandIn.Log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public class ApplicationClass : Application
    {
        /// <summary>The session every Application of this process shares: Outlook runs once per user.</summary>
        internal static readonly NameSpaceClass Mailbox = new NameSpaceClass();
        /// <summary>The items shown in their windows (Display, Inspector.Activate), the last one active; Close closes one.</summary>
        internal static readonly List<InspectorClass> Shown = new List<InspectorClass>();
        private readonly ExplorerClass _explorer;

        public ApplicationClass() => _explorer = new ExplorerClass(Selected) { CurrentFolder = Mailbox.GetDefaultFolder(OlDefaultFolders.olFolderInbox) };

        public List<object> Items { get; } = new List<object>();
        /// <summary>The items selected in the main window (the active explorer, which shows its CurrentFolder).</summary>
        public List<object> Selected { get; } = new List<object>();

        public Application Application => this;
        public NameSpace Session => Mailbox;
        public Explorers Explorers { get; } = new WindowsClass();
        public Inspectors Inspectors { get; } = new InspectorsClass();
        /// <summary>
        /// Version is a settable fixed value here, while Outlook's Version is read-only and reports
        /// the installed build.
        /// </summary>
        public string Version { get; set; } = "16.0";

        /// <summary>
        /// Any item type other than olMailItem yields an appointment item in this stub; Outlook
        /// creates a contact, task, note and so on for those types.
        /// </summary>
        public object CreateItem(OlItemType ItemType)
        {
            object item = ItemType == OlItemType.olMailItem ? new MailItemClass() : (object)new AppointmentItemClass();
            Items.Add(item);
            StandIn.Record("Outlook.CreateItem " + ItemType);
            return item;
        }

        /// <summary>Delivers a mail as the transport does: it is put in the Inbox (ItemAdd) and NewMailEx names it.</summary>
        public void Receive(MailItemClass mail)
        {
            mail.Sent = mail.UnRead = true;
            mail.ReceivedTime = DateTime.Now;
            if (mail.PropertyAccessor.GetProperty(MailItemClass.MessageIdProperty) == null)
                mail.PropertyAccessor.SetProperty(MailItemClass.MessageIdProperty, $"<{mail.EntryID}@{Mailbox.Address.Split('@').Last()}>");
            mail.PropertyAccessor.SetProperty(MailItemClass.TransportHeadersProperty, "Received: from " + mail.SenderEmailAddress);
            mail.Move(Mailbox.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
            NewMailEx?.Invoke(mail.EntryID);
        }

        public object ActiveWindow() => null;
        /// <summary>
        /// ActiveExplorer always returns the one explorer made in the constructor, even though
        /// Explorers counts none; Outlook returns null when no explorer window is open.
        /// </summary>
        public Explorer ActiveExplorer() => _explorer;
        public Inspector ActiveInspector() => Shown.LastOrDefault();
        /// <summary>
        /// ActiveWindow always returns null here, whereas Outlook returns the topmost explorer or
        /// inspector window when one is open.
        /// </summary>
        public NameSpace GetNamespace(string Type) => Type == "MAPI" ? Mailbox : throw StandIn.NotModelled();
        public void Quit() => StandIn.Record("Outlook.Quit");

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        /// <summary>
        /// ItemSend is declared but never raised in this stub, since no item here is sent; Outlook
        /// raises it before an item goes out.
        /// </summary>
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    /// <summary>
    /// The session: the user's Exchange mailbox (a store named by the user's address, holding Inbox and Drafts), its one
    /// account and its categories.
    /// </summary>
    public class NameSpaceClass : NameSpace, Accounts, Account
    {
        private readonly FoldersClass _stores = new FoldersClass(null);

        public NameSpaceClass()
        {
            var store = _stores.Add(Address);
            store.Folders.Add("Inbox");
            store.Folders.Add("Drafts");
        }

        /// <summary>The mailbox owner's address: the user's name at this machine.</summary>
        public string Address { get; } = Environment.UserName.ToLowerInvariant() + "@" + Environment.MachineName.ToLowerInvariant();
        public Recipient CurrentUser => new RecipientClass(Address);
        public Folders Folders => _stores;
        public Accounts Accounts => this;
        public Categories Categories { get; } = new CategoriesClass();

        /// <summary>
        /// Every folder type other than olFolderInbox maps to Drafts here, so Sent Items, Calendar
        /// and the rest are not told apart as they are in Outlook.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => _stores[1].Folders[FolderType == OlDefaultFolders.olFolderInbox ? "Inbox" : "Drafts"];

        /// <summary>The item of that entry id in any folder; Outlook fails the same way for an id it does not hold.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            _stores.All().SelectMany(f => f.Items.Cast<object>()).OfType<MailItemClass>().FirstOrDefault(m => m.EntryID == EntryIDItem)
            ?? throw new COMException("The operation failed. An object could not be found.");

        /// <summary>
        /// Only the MIME text written by MailItemClass.SaveAs can be read back; Outlook also opens
        /// .msg, .oft, vCard and iCalendar files.
        /// </summary>
        public object OpenSharedItem(string Path) => MailItemClass.Read(Path);

        int Accounts.Count => 1;
        IEnumerator IEnumerable.GetEnumerator() => new object[] { this }.GetEnumerator();
        string Account.SmtpAddress => Address;
        string Account.DisplayName => Address;
    }

    public class FolderClass : Folder
    {
        public FolderClass(FolderClass parent, string name)
        {
            Name = name;
            FullFolderPath = (parent == null ? @"\\" : parent.FullFolderPath + @"\") + name;
            Folders = new FoldersClass(this);
        }

        public string Name { get; }
        public string FullFolderPath { get; }
        public Folders Folders { get; }
        public Items Items { get; } = new ItemsClass();
        public UserDefinedProperties UserDefinedProperties { get; } = new UserDefinedPropertiesClass();
    }

    public class FoldersClass : Folders
    {
        private readonly FolderClass _parent;
        private readonly List<FolderClass> _items = new List<FolderClass>();

        public FoldersClass(FolderClass parent) => _parent = parent;

        public int Count => _items.Count;
        /// <summary>By position (from 1) or by name.</summary>
        public MAPIFolder this[object Index] => Index is string name ? _items.First(f => f.Name == name) : _items[Convert.ToInt32(Index) - 1];

        public MAPIFolder Add(string Name, object Type = null)
        {
            var folder = new FolderClass(_parent, Name);
            _items.Add(folder);
            return folder;
        }

        /// <summary>These folders and all below them.</summary>
        internal IEnumerable<FolderClass> All() => _items.SelectMany(f => new[] { f }.Concat(((FoldersClass)f.Folders).All()));

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    /// <summary>A folder's items; an item put in (Move, Save) raises ItemAdd.</summary>
    public class ItemsClass : Items
    {
        internal readonly List<object> List = new List<object>();

        public int Count => List.Count;
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        internal void Add(object item)
        {
            List.Add(item);
            ItemAdd?.Invoke(item);
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class UserDefinedPropertiesClass : UserDefinedProperties
    {
        private readonly List<UserDefinedPropertyClass> _items = new List<UserDefinedPropertyClass>();

        public UserDefinedProperty Find(string Name) => _items.FirstOrDefault(p => p.Name == Name);

        /// <summary>
        /// The property type and the other arguments are ignored; only the name is stored, unlike
        /// Outlook, which keeps the type.
        /// </summary>
        public UserDefinedProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            var property = new UserDefinedPropertyClass { Name = Name };
            _items.Add(property);
            return property;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class UserDefinedPropertyClass : UserDefinedProperty
    {
        public string Name { get; set; }
    }

    public class CategoriesClass : Categories
    {
        private readonly List<CategoryClass> _items = new List<CategoryClass>();

        public int Count => _items.Count;

        /// <summary>
        /// Color and ShortcutKey are ignored and only the name is kept.
        /// </summary>
        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            var category = new CategoryClass { Name = Name };
            _items.Add(category);
            return category;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class CategoryClass : Category
    {
        public string Name { get; set; }
    }

    /// <summary>An item's MAPI properties by schema name; one never set reads null.</summary>
    public class PropertyAccessorClass : PropertyAccessor
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// A property that was never set reads null here, whereas Outlook's GetProperty raises an
        /// error for an unknown property.
        /// </summary>
        public object GetProperty(string SchemaName) => _values.TryGetValue(SchemaName, out object value) ? value : null;
        public void SetProperty(string SchemaName, object Value) => _values[SchemaName] = Value;
    }

    /// <summary>The window of an item: Activate shows it (ApplicationClass.Shown).</summary>
    public class InspectorClass : Inspector
    {
        public InspectorClass(object item) => CurrentItem = item;

        internal static Inspector Of(object item) => ApplicationClass.Shown.FirstOrDefault(i => i.CurrentItem == item) ?? new InspectorClass(item);

        public Core.CommandBars CommandBars => throw StandIn.NotModelled();
        public object CurrentItem { get; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public void Activate()
        {
            ApplicationClass.Shown.Remove(this);
            ApplicationClass.Shown.Add(this);
            StandIn.Record("Inspector.Activate");
        }
    }

    public class InspectorsClass : Inspectors
    {
        public int Count => ApplicationClass.Shown.Count;
        public IEnumerator GetEnumerator() => ApplicationClass.Shown.ToList().GetEnumerator();
    }

    public class MailItemClass : MailItem
    {
        internal const string MessageIdProperty = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";
        internal const string TransportHeadersProperty = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private MAPIFolder _folder;

        public Attachments Attachments { get; } = new AttachmentsClass();
        public Recipients Recipients { get; } = new RecipientsClass();
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        /// <summary>To, CC and BCC are the names of the recipients of that type; setting one replaces them.</summary>
        public string To { get => ((RecipientsClass)Recipients).Names(OlMailRecipientType.olTo); set => ((RecipientsClass)Recipients).Replace(OlMailRecipientType.olTo, value); }
        public string CC { get => ((RecipientsClass)Recipients).Names(OlMailRecipientType.olCC); set => ((RecipientsClass)Recipients).Replace(OlMailRecipientType.olCC, value); }
        public string BCC { get => ((RecipientsClass)Recipients).Names(OlMailRecipientType.olBCC); set => ((RecipientsClass)Recipients).Replace(OlMailRecipientType.olBCC, value); }
        public string Categories { get; set; }
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public Account SendUsingAccount { get; set; }
        public string EntryID { get; } = Guid.NewGuid().ToString("N");
        public bool Sent { get; set; }
        public bool UnRead { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; } = "SMTP";
        /// <summary>The folder holding the item (null before it is saved or moved).</summary>
        public object Parent => _folder;
        public NameSpace Session => ApplicationClass.Mailbox;
        public AddressEntry Sender => throw StandIn.NotModelled();
        public Inspector GetInspector => InspectorClass.Of(this);
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessorClass();

        /// <summary>
        /// SaveMode is only recorded; the item is neither saved nor discarded as it would be in
        /// Outlook.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            ApplicationClass.Shown.RemoveAll(i => i.CurrentItem == this);
            StandIn.Record($"MailItem.Close {Subject} {SaveMode}");
        }

        /// <summary>
        /// Modal is ignored, so Display returns at once even when a modal window is asked for.
        /// </summary>
        public void Display(object Modal)
        {
            GetInspector.Activate();
            StandIn.Record("MailItem.Display " + Subject);
        }

        /// <summary>A new item is saved into Drafts, as Outlook does.</summary>
        public void Save()
        {
            if (_folder == null)
                Move(ApplicationClass.Mailbox.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
            StandIn.Record("MailItem.Save " + Subject);
        }

        public object Copy()
        {
            // CC, the recipients' types beyond To and BCC, the attachments, the sender and the
            // MAPI properties are not carried over, and the copy goes into no folder; Outlook
            // copies the whole item.
            var copy = new MailItemClass { Subject = Subject, HTMLBody = HTMLBody, To = To, BCC = BCC, Categories = Categories, Importance = Importance };
            StandIn.Record("MailItem.Copy " + Subject);
            return copy;
        }

        public object Move(MAPIFolder DestFldr)
        {
            ((ItemsClass)_folder?.Items)?.List.Remove(this);
            _folder = DestFldr;
            ((ItemsClass)DestFldr.Items).Add(this);
            StandIn.Record("MailItem.Move " + Subject + " " + DestFldr.FullFolderPath);
            return this;
        }

        /// <summary>Writes the mail as a MIME message (whatever the type asked), the file that OpenSharedItem reads.</summary>
        public void SaveAs(string Path, object Type)
        {
            string boundary = "=_" + EntryID;
            var text = new StringBuilder();
            foreach (var (name, value) in new[] { ("Message-ID", PropertyAccessor.GetProperty(MessageIdProperty) as string), ("Date", ReceivedTime == default ? null : ReceivedTime.ToUniversalTime().ToString("r")),
                ("From", SenderEmailAddress == null ? null : $"{SenderName} <{SenderEmailAddress}>"), ("To", To), ("Cc", CC), ("Bcc", BCC), ("Subject", Subject), ("Keywords", Categories),
                ("MIME-Version", "1.0"), ("Content-Type", $"multipart/mixed; boundary=\"{boundary}\"") })
                if (!string.IsNullOrEmpty(value))
                    text.Append($"{name}: {value}\r\n");
            text.Append($"\r\n--{boundary}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n{Convert.ToBase64String(Encoding.UTF8.GetBytes(HTMLBody ?? string.Empty))}\r\n");
            foreach (AttachmentClass attachment in Attachments)
                text.Append($"--{boundary}\r\nContent-Type: application/octet-stream\r\nContent-Disposition: attachment; filename=\"{attachment.FileName}\"\r\nContent-Transfer-Encoding: base64\r\n\r\n{Convert.ToBase64String(attachment.Content)}\r\n");
            File.WriteAllText(Path, text.Append($"--{boundary}--\r\n").ToString());
            StandIn.Record($"MailItem.SaveAs {Path} {Type}");
        }

        /// <summary>The mail that SaveAs wrote to the file.</summary>
        internal static MailItemClass Read(string path)
        {
            string[] sections = File.ReadAllText(path).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
            var headers = Headers(sections[0]);
            string Header(string name) => headers.TryGetValue(name, out string value) ? value : null;
            var mail = new MailItemClass { Subject = Header("Subject"), To = Header("To"), CC = Header("Cc"), BCC = Header("Bcc"), Categories = Header("Keywords"), Sent = Header("Date") != null };
            mail.PropertyAccessor.SetProperty(MessageIdProperty, Header("Message-ID"));
            if (mail.Sent)
                mail.ReceivedTime = DateTime.Parse(Header("Date"));
            string from = Header("From");
            if (from != null)
            {
                mail.SenderName = from.Substring(0, from.LastIndexOf('<')).Trim();
                mail.SenderEmailAddress = from.Substring(from.LastIndexOf('<') + 1).TrimEnd('>');
            }
            string boundary = "--" + Header("Content-Type").Split('"')[1];
            foreach (string part in sections[1].Split(new[] { boundary }, StringSplitOptions.RemoveEmptyEntries).Where(p => p.Contains("\r\n\r\n")))
            {
                string[] partSections = part.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
                byte[] content = Convert.FromBase64String(partSections[1].Trim());
                var partHeaders = Headers(partSections[0]);
                if (partHeaders.TryGetValue("Content-Disposition", out string disposition))
                    ((AttachmentsClass)mail.Attachments).Keep(new AttachmentClass(mail.Attachments, disposition.Split('"')[1], null, content));
                else
                    mail.HTMLBody = Encoding.UTF8.GetString(content);
            }
            StandIn.Record("Outlook.OpenSharedItem " + path);
            return mail;
        }

        private static Dictionary<string, string> Headers(string text) =>
            text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None))
                .Where(h => h.Length == 2).ToDictionary(h => h[0], h => h[1]);
    }

    /// <summary>A meeting or appointment: what the code puts in it; Display records it.</summary>
    public class AppointmentItemClass : AppointmentItem
    {
        public Attachments Attachments { get; } = new AttachmentsClass();
        public Recipients Recipients { get; } = new RecipientsClass();
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public object RTFBody { get; set; }
        public OlMeetingStatus MeetingStatus { get; set; }
        public OlImportance Importance { get; set; } = OlImportance.olImportanceNormal;
        public Inspector GetInspector => InspectorClass.Of(this);
        public PropertyAccessor PropertyAccessor { get; } = new PropertyAccessorClass();

        public void Display(object Modal)
        {
            GetInspector.Activate();
            StandIn.Record("AppointmentItem.Display " + Subject);
        }
    }

    public class RecipientsClass : Recipients
    {
        private readonly List<RecipientClass> _items = new List<RecipientClass>();

        public int Count => _items.Count;

        public Recipient Add(string Name)
        {
            var recipient = new RecipientClass(Name);
            _items.Add(recipient);
            return recipient;
        }

        internal string Names(OlMailRecipientType type) => string.Join("; ", _items.Where(r => r.Type == (int)type).Select(r => r.Name));

        internal void Replace(OlMailRecipientType type, string names)
        {
            _items.RemoveAll(r => r.Type == (int)type);
            foreach (string name in (names ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()))
                Add(name).Type = (int)type;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class RecipientClass : Recipient
    {
        public RecipientClass(string address) => Address = address;

        public string Address { get; }
        /// <summary>
        /// The name is the address as given, with no resolution to a display name as Outlook
        /// performs.
        /// </summary>
        public string Name => Address;
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public AddressEntry AddressEntry => new AddressEntryClass(Address);
    }

    /// <summary>A user of the Exchange organisation, known by the address.</summary>
    public class AddressEntryClass : AddressEntry, ExchangeUser
    {
        public AddressEntryClass(string address) => Name = address;

        /// <summary>
        /// Every address is reported as an Exchange user here, whatever it is, while Outlook
        /// reports the actual entry type.
        /// </summary>
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olExchangeUserAddressEntry;
        public PropertyAccessor PropertyAccessor => throw StandIn.NotModelled();
        public string Name { get; }
        public string PrimarySmtpAddress => Name;
        public ExchangeUser GetExchangeUser() => this;
    }

    public class AttachmentsClass : Attachments
    {
        private readonly List<AttachmentClass> _items = new List<AttachmentClass>();

        public int Count => _items.Count;
        public Attachment this[object Index] => _items[(int)Index - 1];

        /// <summary>Keeps the file's content, as Outlook copies an attachment into the item.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            // Type, Position and DisplayName's other forms are ignored, and the file is read at
            // once, so a missing file throws from File.ReadAllBytes.
            var attachment = new AttachmentClass(this, (string)Source, DisplayName as string, File.ReadAllBytes((string)Source));
            _items.Add(attachment);
            return attachment;
        }

        internal void Keep(AttachmentClass attachment) => _items.Add(attachment);

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class AttachmentClass : Attachment
    {
        public AttachmentClass(object parent, string source, string displayName, byte[] content)
        {
            Parent = parent;
            FileName = System.IO.Path.GetFileName(source);
            DisplayName = displayName ?? FileName;
            Content = content;
        }

        internal byte[] Content { get; }

        public object Parent { get; }
        public string FileName { get; }
        public string DisplayName { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Content);
    }

    /// <summary>The main window: it shows a folder (CurrentFolder) and the items selected in it.</summary>
    public class ExplorerClass : Explorer, Selection, ExplorerEvents_10_Event
    {
        private readonly List<object> _selected;
        public ExplorerClass(List<object> selected) => _selected = selected;
        public Core.CommandBars CommandBars => throw StandIn.NotModelled();
        public Selection Selection => this;
        public MAPIFolder CurrentFolder { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Count => _selected.Count;
        public object this[object Index] => _selected[(int)Index - 1];
        /// <summary>No conversation view: no conversation header is ever selected.</summary>
        public Selection GetSelection(OlSelectionContents SelectionContents) => new ExplorerClass(new List<object>());
        public IEnumerator GetEnumerator() => _selected.ToList().GetEnumerator();
        /// <summary>
        /// SelectionChange is never raised by this stub, even when Selected changes.
        /// </summary>
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    /// <summary>The stand-in counts no explorer window.</summary>
    public class WindowsClass : Explorers
    {
        public int Count => 0;
        public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
    }
}
