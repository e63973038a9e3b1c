// Stand-in for the Outlook application: it creates mail items that hold what the code puts in them
// (subject, body, recipients, attachments) and records what the code did (StandIn.Log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class ApplicationClass : Application
    {
        public List<MailItemClass> Items { get; } = new List<MailItemClass>();
        /// <summary>The mails selected in the main window (the active explorer, when any is selected).</summary>
        public List<object> Selected { get; } = new List<object>();

        public Application Application => this;
        public NameSpace Session => throw StandIn.NotModelled();
        public Explorers Explorers { get; } = new WindowsClass();
        public Inspectors Inspectors { get; } = new WindowsClass();
        public string Version { get; set; } = "16.0";

        public object CreateItem(OlItemType ItemType)
        {
            if (ItemType != OlItemType.olMailItem)
                throw StandIn.NotModelled();
            var item = new MailItemClass();
            Items.Add(item);
            StandIn.Record("Outlook.CreateItem " + ItemType);
            return item;
        }

        public object ActiveWindow() => null;
        public Explorer ActiveExplorer() => Selected.Count == 0 ? null : new ExplorerClass(Selected);
        public Inspector ActiveInspector() => null;
        public NameSpace GetNamespace(string Type) => throw StandIn.NotModelled();
        public void Quit() => StandIn.Record("Outlook.Quit");

        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public class MailItemClass : MailItem
    {
        public Attachments Attachments { get; } = new AttachmentsClass();
        public Recipients Recipients { get; } = new RecipientsClass();
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public string To { get; set; }
        public string BCC { get; set; }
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
        public object Parent => null;
        public NameSpace Session => throw StandIn.NotModelled();
        public AddressEntry Sender => throw StandIn.NotModelled();
        public Inspector GetInspector => throw StandIn.NotModelled();
        public PropertyAccessor PropertyAccessor => throw StandIn.NotModelled();

        public void Close(OlInspectorClose SaveMode) => StandIn.Record($"MailItem.Close {Subject} {SaveMode}");
        public void Display(object Modal) => StandIn.Record("MailItem.Display " + Subject);
        public void Save() => StandIn.Record("MailItem.Save " + Subject);
        public object Copy()
        {
            var copy = new MailItemClass { Subject = Subject, HTMLBody = HTMLBody, To = To, BCC = BCC, Categories = Categories, Importance = Importance };
            StandIn.Record("MailItem.Copy " + Subject);
            return copy;
        }
        public object Move(MAPIFolder DestFldr) { StandIn.Record("MailItem.Move " + Subject + " " + DestFldr?.FullFolderPath); return this; }
        public void SaveAs(string Path, object Type) => StandIn.Record($"MailItem.SaveAs {Path} {Type}");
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

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class RecipientClass : Recipient
    {
        public RecipientClass(string address) => Address = address;

        public string Address { get; }
        public string Name => Address;
        public int Type { get; set; } = (int)OlMailRecipientType.olTo;
        public AddressEntry AddressEntry => throw StandIn.NotModelled();
    }

    public class AttachmentsClass : Attachments
    {
        private readonly List<AttachmentClass> _items = new List<AttachmentClass>();

        public int Count => _items.Count;
        public Attachment this[object Index] => _items[(int)Index - 1];

        /// <summary>Keeps the file's content, as Outlook copies an attachment into the item.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var attachment = new AttachmentClass(this, (string)Source, DisplayName as string);
            _items.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();
    }

    public class AttachmentClass : Attachment
    {
        private readonly byte[] _content;

        public AttachmentClass(object parent, string source, string displayName)
        {
            Parent = parent;
            FileName = System.IO.Path.GetFileName(source);
            DisplayName = displayName ?? FileName;
            _content = File.ReadAllBytes(source);
        }

        public object Parent { get; }
        public string FileName { get; }
        public string DisplayName { get; }

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, _content);
    }

    public class ExplorerClass : Explorer, Selection
    {
        private readonly List<object> _selected;
        public ExplorerClass(List<object> selected) => _selected = selected;
        public Core.CommandBars CommandBars => throw StandIn.NotModelled();
        public Selection Selection => this;
        public MAPIFolder CurrentFolder => throw StandIn.NotModelled();
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Count => _selected.Count;
        public object this[object Index] => _selected[(int)Index - 1];
        public Selection GetSelection(OlSelectionContents SelectionContents) => this;
        public IEnumerator GetEnumerator() => _selected.ToList().GetEnumerator();
    }

    /// <summary>The stand-in shows no window: it has no explorer and no inspector.</summary>
    public class WindowsClass : Explorers, Inspectors
    {
        public int Count => 0;
        public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
    }
}
