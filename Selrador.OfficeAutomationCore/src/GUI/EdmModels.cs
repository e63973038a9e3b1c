using System;
using System.Data;
using Welralin.Fnd.Base;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>A template file in the working folder, named Class--Format--Language--Title.DOCX.</summary>
    public class LocalDocument
    {
        public string Class { get; set; }
        public string Format { get; set; }
        public string Language { get; set; }
        public string Title { get; set; }
        public string FullName { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
    }

    /// <summary>An EDM file template of the archive (EDM_FILE_TEMPLATE with its Doc_Issue title).</summary>
    public class EDMFile
    {
        public string Class { get; set; }
        public string Number { get; set; }
        public string Format { get; set; }
        public string Title { get; set; }
        public string Language { get; set; }
    }

    /// <summary>The file of an EDM template as downloaded by Methods.GetTemplate.</summary>
    public class Template
    {
        public string DocClass { get; set; }
        public string DocNumber { get; set; }
        public byte[] FileData { get; set; }
        public string FileName { get; set; }
        public DateTime LastUpdated { get; set; }
    }

    /// <summary>The allowed class/format pairs and language codes for a new EDM entry.</summary>
    public class ClassFormatLanguage
    {
        public DataTable DTClassFormat { get; set; }
        public DataTable DTLanguage { get; set; }
    }

    public class DocumentPropertItem
    {
        public string DocPropertyName { get; set; }
        public string DocPropertyValue { get; set; }
        public WELRALINAttrType DocWelralinAttrType { get; set; }
        public WELRALINAttrDirection DocWelralinAttrDirection { get; set; }
    }

    /// <summary>Sent when the Options window reloads, for example after a switch of environment.</summary>
    public class ReloadOptionsWindowMessage
    {
    }

    /// <summary>The text of an EDM run's report, shown by ReportEDM.</summary>
    public class ReportEDMViewModel
    {
        public string ReportDetails { get; set; }
        public ReportEDM ReportEDMView { get; set; }
    }
}
