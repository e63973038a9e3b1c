/*
 * Defines the contract every host adapter fulfils, so the add-in logic can work on a document
 * without knowing which Office host holds it. Two events report window activation and document
 * closing, and properties carry per-session state such as the original file name and the supported
 * classes and formats. The methods cover saving, closing, properties, fields, custom XML parts,
 * characteristics and signatures. Hosts that lack a feature implement its members as no-ops or
 * neutral returns, as the Outlook adapter does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// What the add-ins ask of the Office host they run in; WordApi, ExcelApi, PowerPointApi and PdfApi implement it.
    /// </summary>
    public interface IApplicationApi
    {
        event Events.WindowActivateDelegate OnWindowActivate;
        event Events.DocumentCloseDelegate OnDocumentClose;

        string OriginalFileName { get; set; }
        bool SaveOperation { get; set; }
        List<DocClass> DocClasses { get; set; }
        List<DocFormat> DocFormats { get; set; }
        ADDOMSOType ApplicationType { get; }
        string FileExtension { get; }
        bool ScreenUpdating { get; set; }
        bool UseDefaultOpener { get; }

        void SubscribeApplicationEvents();
        void GetSupportedIFSObjects();
        void InitializeAllDocuments();
        void OnLogonCleanup();
        bool IsInEditMode();
        void ActivateDocument(object document);
        void SetStateProperty(string val);
        void UpdateRibbon();
        void ResetStatusBar();
        dynamic Application();
        int OfficeVersion();
        int DocumentsCount();
        string DocumentId();
        List<string> DocumentsIdList();
        object CurrentDocument();
        DocumentInfo CurrentDocumentInfo();
        void UpdateDocumentState();
        void UpdateDocumentRevision();
        void UpdateDocumentApproval();

        /// <summary>
        /// These default values apply to every call made through the interface type, even where an
        /// implementation declares the parameters without defaults. The Outlook adapter, for
        /// example, treats a null active as its current mail.
        /// </summary>
        string FileName(object active = null, bool fullname = true);
        bool EnsureSaved(object active = null, bool saveReadonly = true);
        void SaveCopy(string filename);
        void ClearAllCustomXmlParts();
        bool RibbonMinimized();
        void EnsureSavedAs(object active, string filename);
        bool SetSavedState(bool state);
        bool IsSupportedFile(string fileName);
        void Close(object active = null);
        string FileFormat();
        Hashtable Properties();
        IntPtr GetWindowHandle();
        object OpenDocument(string filename, bool startprocess = false);
        void RunMacro(string name, bool showError = false, string arg1 = "", string arg2 = "", string arg3 = "");
        void SetTemplateParameters(WelralinDocumentInfo docInfo);

        string GetDocumentUpdated(object active = null);
        void IncrementDocumentUpdated(string value);
        void SetDocumentUpdated(string value);
        bool ShowFieldCodes();
        void ToggleFieldCodes(bool pressed);

        void AddField(object field);
        void AddHyperLink(string text, string url, string toolTip, bool isDynamic);
        void AddMediaItem(string picPath, ConnectedObject conObj);
        bool GetDocumentInfo();
        bool GetDocumentInfo(bool silent);
        void ClearDocumentInfo();
        void DeleteDocumentProperties(bool all = false);
        void RefreshDocXmlProperties();
        void DeleteCustomPropertiesByLuName(string connectedObjectName);
        void ReplaceAllMappedPropertiesWithStub();
        bool IsConnected(string name);
        string GetConnectedObjectValue(string luName);
        void FillCharacteristics(DataTable characteristics);
        DataTable GetTechnicalCharacteristics();

        /// <summary>
        /// The custom XML members work as a pair. A named document property holds the id of a
        /// custom XML part, and GetCustomXmlPart resolves that id back to the part.
        /// </summary>
        string GetCustomXmlPartProperty(string name);
        void SetCustomXmlPartProperty(string name, string id);
        CustomXMLPart GetCustomXmlPart(string id);
        void UpdateCustomXmlPart(string name, string xml);

        void ShowWaitCursor();
        void ShowNormalCursor();
        /// <summary>
        /// publishAll chooses between the whole document and its active part, as with the Excel
        /// adapter's whole workbook or active sheet. Adapters that cannot export return false.
        /// </summary>
        bool SaveAsPdf(bool publishAll);
        void InsertSignature(string filename);
        void ClearSignature();
    }
}
