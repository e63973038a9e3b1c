using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using JaltaRix.ApplicationAPI;
using Welralin.Fnd.Library;

namespace JaltaRix
{
    /// <summary>An ERP object a document can be connected to: its logical unit, the view that shows it and the view's key columns.</summary>
    public class ConnectedObject
    {
        public string Lu_Name { get; set; }
        public string DisplayText { get; set; }
        public bool MediaImageHandledAndNotFound { get; set; }
        public string AttributePrefix { get; set; }
        public string ViewName { get; set; }
        public string[] Keys { get; set; } = new string[0];

        public ConnectedObject() { }

        public ConnectedObject(string luName, string displayText, string viewName)
        {
            Lu_Name = luName;
            DisplayText = displayText;
            ViewName = viewName;
        }

        /// <summary>A link to this object's view, filtered on the key values of the document's connection; the empty view when it has none.</summary>
        public string GetUrlToViewWithData(DocumentInfo documentInfo)
        {
            string keyRef = documentInfo?.GetConnectedObjectValue(Lu_Name);
            if (string.IsNullOrEmpty(keyRef) || Keys.Length == 0)
                return UrlConfig.DocumentInfoUrlForEmptyView(ViewName);
            string parameters = string.Join(" AND ", Keys.Select(k => $"{k} = {WelralinClientSys.GetKeyReferenceValue(k, keyRef)}"));
            return UrlConfig.DocumentInfoUrlForViewWithData(ViewName, Lu_Name, parameters);
        }

        public override string ToString() => DisplayText ?? Lu_Name;
    }

    public class DocClass : IComparable<DocClass>
    {
        public const string TitleValue = "Value";
        public const string TitleDescription = "Description";

        public string Value { get; set; }
        public string Description { get; set; }

        public DocClass() { }
        public DocClass(string value, string description) { Value = value; Description = description; }
        /// <summary>Whether documents of the class need a view copy (PDF); read from the class when first asked.</summary>
        public bool ViewFileReq => _viewFileReq ?? (bool)(_viewFileReq = Value != null && new DataAccess().GetViewCopyRequired(Value));
        private bool? _viewFileReq;
        /// <summary>"Y" where a format must be chosen for the class.</summary>
        public string OverrideFormat { get; set; }
        /// <summary>The text the lists show and match on.</summary>
        public string ValueDescription => Description;
        public override string ToString() => Description;
        /// <summary>Lists of classes sort by the text they show.</summary>
        public int CompareTo(DocClass other) => string.Compare(Description, other?.Description, StringComparison.CurrentCulture);
    }

    public class DocFormat : IComparable<DocFormat>
    {
        public const string TitleValue = "Value";
        public const string TitleDescription = "Description";

        public string Value { get; set; }
        public string Description { get; set; }
        public string DocClass { get; set; }

        public DocFormat() { }
        public DocFormat(string value, string description, string docClass) { Value = value; Description = description; DocClass = docClass; }
        /// <summary>The text the lists show and match on.</summary>
        public string ValueDescription => Description;
        public override string ToString() => Description;
        /// <summary>Lists of formats sort by the text they show.</summary>
        public int CompareTo(DocFormat other) => string.Compare(Description, other?.Description, StringComparison.CurrentCulture);
    }

    /// <summary>A document class with one of its formats, as the user picks them for a check-in.</summary>
    public class DocClassFormat
    {
        /// <summary>The members a list shows an item by: the item itself as its value, its text as its description.</summary>
        public const string TitleValue = nameof(Self);
        public const string TitleDescription = nameof(Description);
        public DocClassFormat Self => this;
        public string Description => ToString();
        public DocClass DocClass { get; set; }
        public DocFormat DocFormat { get; set; }

        public DocClassFormat(DocClass docClass, DocFormat docFormat)
        {
            DocClass = docClass;
            DocFormat = docFormat;
        }

        public override string ToString() => DocFormat == null ? DocClass?.ToString() : $"{DocClass} - {DocFormat}";
    }

    /// <summary>A document template of the ERP: the class and format it creates, and the template document it copies.</summary>
    public class DocTemplate
    {
        public string ClassValue { get; set; }
        public string ClassDescription { get; set; }
        public string FormatValue { get; set; }
        public string FormatDescription { get; set; }
        public string LanguageCode { get; set; }
        public string DocTitle { get; set; }
        public string DocTitleInfo { get; set; }
        public string TemplateClassValue { get; set; }
        public string DocNumber { get; set; }
        public string DocSheet { get; set; }
        public string DocRevision { get; set; }
        public string DocRevisionText { get; set; }
        public string FileExtension { get; set; }
    }

    /// <summary>What the current user may do with a document revision, as the ERP reports it.</summary>
    public enum DocAccess { NoAccess, View, Edit, Write, Admin }

    public partial class DataAccess
    {
        /// <summary>A user's media item in the ERP media library.</summary>
        public class UserMediaItemInfo
        {
            public string ItemId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string UserId { get; set; }
            public int ITEM_ID { get; set; }
            public int LIBRARY_ID { get; set; }
            public string MEDIA_TEXT { get; set; }
        }
    }

    /// <summary>An Outlook folder whose new mails are checked in to the ERP, with the defaults the check-in uses.</summary>
    public class WelralinOutlookSync
    {
        public string Name { get; set; }
        public string DocClass { get; set; }
        public string DocFormat { get; set; }
        public string SelectedDocClassVal { get; set; }
        public string SelectedDocClassFormat { get; set; }
        public string ObjectconnectionPassVal { get; set; }
        public string Objectconnection { get; set; }
        public string AlwaysReleaseDocument { get; set; }
        public string Enabled { get; set; }
        public string AlwaysUseDefaultValues { get; set; }
        public string RequireInputs { get; set; }
        public string SelectedEnvironment { get; set; }
        public string FolderPath { get; set; }
        public string LevelHigh { get; set; }
        public string FolderNotExist { get; set; }
        public string Checkinattachment { get; set; }

        /// <summary>The folder's settings as the check-in reads them: flags parsed from their "true"/"false" text.</summary>
        public OutlookSyncCheckinProperties GetSyncProperties()
        {
            bool Flag(string text) => string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            return new OutlookSyncCheckinProperties
            {
                ClassName = SelectedDocClassVal,
                ClassFormat = SelectedDocClassFormat,
                DocFormat = DocFormat,
                ObjectList = Objectconnection,
                AlwaysReleaseDocs = Flag(AlwaysReleaseDocument),
                AlwaysUseDefault = Flag(AlwaysUseDefaultValues),
                CheckinAttachmentsOnly = Flag(Checkinattachment),
                Enabled = Flag(Enabled),
                LevelHigh = Flag(LevelHigh)
            };
        }
    }

    /// <summary>What the automatic check-in of a sync folder's mails uses.</summary>
    public class OutlookSyncCheckinProperties
    {
        public string ClassName { get; set; }
        public string ClassFormat { get; set; }
        public string DocFormat { get; set; }
        public string ObjectList { get; set; }
        public bool AlwaysReleaseDocs { get; set; }
        public bool AlwaysUseDefault { get; set; }
        public bool CheckinAttachmentsOnly { get; set; }
        public bool Enabled { get; set; }
        public bool LevelHigh { get; set; }
    }

    /// <summary>What a task pane keeps per document.</summary>
    public interface ITaskPaneContext
    {
        string DocumentId { get; set; }
    }
}

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// Runs the enclosed Office calls in the en-US culture (Office interop rejects some calls in other cultures)
    /// and puts the thread's culture back when disposed.
    /// </summary>
    public sealed class WelralinSwitchCulture : IDisposable
    {
        private readonly CultureInfo _culture;
        private readonly CultureInfo _uiCulture;

        /// <summary>The culture the thread had before the switch.</summary>
        public CultureInfo CurrentCulture => _culture;

        public WelralinSwitchCulture()
        {
            _culture = Thread.CurrentThread.CurrentCulture;
            _uiCulture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }
}
