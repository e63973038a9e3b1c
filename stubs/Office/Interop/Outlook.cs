// Stand-in for Microsoft.Office.Interop.Outlook: only the types and members the suite calls.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    [ComImport, Guid("00063001-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application, ApplicationEvents_11_Event { }

    [ComImport, Guid("B6F21703-0A9E-F357-275E-06C07983E802")]
    public interface _Application
    {
        Application Application { get; }
        NameSpace Session { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        string Version { get; }
        object ActiveWindow();
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        object CreateItem(OlItemType ItemType);
        NameSpace GetNamespace(string Type);
        void Quit();
    }

    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);

    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    [ComImport, Guid("F2AEC41D-8684-5FAE-C4AE-6F902D92FD10")]
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    [ComImport, Guid("611DC285-CFEB-CB63-6626-A1004EBE62F0")]
    public interface NameSpace : _NameSpace { }

    [ComImport, Guid("ED490CB2-DF49-90E7-AFE2-68327C9B4641")]
    public interface _NameSpace
    {
        Recipient CurrentUser { get; }
        Folders Folders { get; }
        Accounts Accounts { get; }
        Categories Categories { get; }
        object OpenSharedItem(string Path);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    [ComImport, Guid("BAD471B2-141C-A897-95B4-EB15BCD36160")]
    public interface MailItem : _MailItem { }

    public partial interface _MailItem
    {
        object Parent { get; }
        NameSpace Session { get; }
        string EntryID { get; }
        bool Sent { get; }
        bool UnRead { get; set; }
        DateTime ReceivedTime { get; }
        AddressEntry Sender { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Close(OlInspectorClose SaveMode);
        object Move(MAPIFolder DestFldr);
        object Copy();
    }

    [ComImport, Guid("20B7A808-6ACB-0549-CF8D-F7E5D645AF3A")]
    public interface AppointmentItem : _AppointmentItem { }

    public partial interface Recipient { string Name { get; } int Type { get; set; } AddressEntry AddressEntry { get; } }

    public partial interface Attachment { string DisplayName { get; } }

    public partial interface Attachments { Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null); }

    [ComImport, Guid("56E3CE4D-801B-F73C-F10D-1FB2883104FE")]
    public interface Recipients : IEnumerable { int Count { get; } Recipient Add(string Name); }

    [ComImport, Guid("45E9A504-C4C8-92D8-0CFB-1F8EAD709204")]
    public interface Inspector { Core.CommandBars CommandBars { get; } object CurrentItem { get; } int Top { get; set; } int Left { get; set; } int Width { get; set; } int Height { get; set; } void Activate(); }

    [ComImport, Guid("7E55AB2B-C5AC-3945-E24E-FF40C403E67C")]
    public interface Explorer { Core.CommandBars CommandBars { get; } Selection Selection { get; } MAPIFolder CurrentFolder { get; } int Top { get; set; } int Left { get; set; } int Width { get; set; } int Height { get; set; } }

    [ComImport, Guid("71C8814E-064B-7B6B-928B-97753B87CC60")]
    public interface PropertyAccessor { object GetProperty(string SchemaName); void SetProperty(string SchemaName, object Value); }

    [ComImport, Guid("F044F87D-EF31-7C6C-B000-8A5B19BBE9E8")]
    public interface Explorers : IEnumerable { int Count { get; } }

    [ComImport, Guid("9BC7B43F-3E1A-F298-B2DF-F5ABA481082D")]
    public interface Inspectors : IEnumerable { int Count { get; } }

    [ComImport, Guid("94D7D880-10F1-8E13-97D5-BA5B09247079")]
    public interface Category { string Name { get; } }

    [ComImport, Guid("32094875-25C4-1D83-D891-718F4DA2DDA6")]
    public interface Categories : IEnumerable { int Count { get; } Category Add(string Name, object Color = null, object ShortcutKey = null); }

    [ComImport, Guid("F044F87D-EF31-7C6C-B000-8A5B19BBE9E8")]
    public interface Account { string SmtpAddress { get; } string DisplayName { get; } }

    [ComImport, Guid("09A3EEBF-4D4B-2407-8834-C206C1C5C4A7")]
    public interface Accounts : IEnumerable { int Count { get; } }

    [ComImport, Guid("B5B87C30-2895-2F54-4F88-8A5E4B847F16")]
    public interface AddressEntry { OlAddressEntryUserType AddressEntryUserType { get; } PropertyAccessor PropertyAccessor { get; } string Name { get; } ExchangeUser GetExchangeUser(); }

    [ComImport, Guid("ED3C2132-32F7-32FA-FAF7-D35AD06BAC90")]
    public interface ExchangeUser { string PrimarySmtpAddress { get; } }

    [ComImport, Guid("23480B36-C0F5-A2D2-D274-432DB57C1C6C")]
    public interface MAPIFolder
    {
        string Name { get; }
        string FullFolderPath { get; }
        Folders Folders { get; }
        Items Items { get; }
        UserDefinedProperties UserDefinedProperties { get; }
    }

    [ComImport, Guid("098C89AC-28A8-DE7B-CE31-4E65A62536C0")]
    public interface Folder : MAPIFolder { }

    [ComImport, Guid("8BCCA669-C307-BB8F-4125-10FB734E1D58")]
    public interface Folders : IEnumerable { int Count { get; } MAPIFolder this[object Index] { get; } MAPIFolder Add(string Name, object Type = null); }

    [ComImport, Guid("C7FE8239-6DBB-DD2B-362E-5C6870A8B8E4")]
    public interface Items : IEnumerable { int Count { get; } event ItemsEvents_ItemAddEventHandler ItemAdd; }

    public delegate void ItemsEvents_ItemAddEventHandler(object Item);

    [ComImport, Guid("6F3A0E52-2C4D-4B8E-9D1A-3C5B7E9F1A24")]
    public interface ConversationHeader { SimpleItems GetItems(); }

    [ComImport, Guid("0B7E3A41-5D2C-4F96-A8E3-1C4D6B9F2E57")]
    public interface SimpleItems : IEnumerable { int Count { get; } object this[object Index] { get; } }

    [ComImport, Guid("17DBFFD6-E73A-7B6C-998B-788CCCB44D1A")]
    public interface UserDefinedProperties : IEnumerable { UserDefinedProperty Find(string Name); UserDefinedProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null); }

    [ComImport, Guid("0519EFD1-190A-F796-94D5-15B67867827D")]
    public interface UserDefinedProperty { string Name { get; } }

    [ComImport, Guid("97CFDFE3-23D3-D0CE-06CC-F7BD8ACB19E7")]
    public interface Selection : IEnumerable { int Count { get; } object this[object Index] { get; } Selection GetSelection(OlSelectionContents SelectionContents); }

    /// <summary>
    /// olExchangeRemoteUserAddressEntry is 0 and olExchangeUserAddressEntry 1 here; Outlook gives
    /// them 5 and 0.
    /// </summary>
    public enum OlAddressEntryUserType { olExchangeRemoteUserAddressEntry, olExchangeUserAddressEntry }

    public enum OlAttachmentType { olByValue }

    public enum OlDefaultFolders { olFolderDrafts = 16, olFolderInbox = 6 }

    /// <summary>
    /// Numbered from 0 here, so olCategoryColorRed is 1; in Outlook olCategoryColorNone is -1 and
    /// olCategoryColorRed is 0.
    /// </summary>
    public enum OlCategoryColor { olCategoryColorNone, olCategoryColorRed, olCategoryColorOrange, olCategoryColorPeach, olCategoryColorYellow, olCategoryColorGreen }

    public enum OlInspectorClose { olSave, olDiscard, olPromptForSave }

    /// <summary>
    /// Values follow declaration order here (High 0, Low 1, Normal 2); Outlook uses Low 0, Normal
    /// 1, High 2.
    /// </summary>
    public enum OlImportance { olImportanceHigh, olImportanceLow, olImportanceNormal }

    /// <summary>
    /// olAppointmentItem is 0 and olMailItem 1 here, the reverse of Outlook, where olMailItem is 0.
    /// </summary>
    public enum OlItemType { olAppointmentItem, olMailItem }

    /// <summary>
    /// Values here are BCC 0, CC 1, To 2; Outlook numbers them To 1, CC 2, BCC 3.
    /// </summary>
    public enum OlMailRecipientType { olBCC, olCC, olTo }

    /// <summary>
    /// olOptional is 0 and olRequired 1 here; Outlook gives them 2 and 1.
    /// </summary>
    public enum OlMeetingRecipientType { olOptional, olRequired }

    public enum OlMeetingStatus { olMeeting }

    public enum OlSelectionContents { olConversationHeaders }

    /// <summary>
    /// olText is 0 here but 1 in Outlook.
    /// </summary>
    public enum OlUserPropertyType { olText }
}
