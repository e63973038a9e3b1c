/*
 * Declares what other code can ask of the automation assistant. It is set up from an Office
 * CustomTaskPane and an application API, and can be shown or hidden. It reloads or clears building
 * blocks, reports, media, hyperlinks and input variables. It tracks document and context ids, and
 * signals report loading through OnReportsLoaded.
 */
using System;
using JaltaRix;

namespace Jalveza.TemplateBuilder.GUI
{
    public interface IAutomationAssistant
    {
        void ReloadBuildingBlocks();
        void ClearBuildingBlocks();
        bool ReportsReloading { get; set; }

        void FocusPictureControl(string title, bool focus);
        void FillTreeControl(bool clear = true);
        void ClearMediaTab();
        void ClearHyperlinks();
        void DeletePictureControl(string title);
        void PreviewWelvoroReports(bool generating);
        void RunAction(Action action);
        bool MultiSelect { get; set; }
        void LoadCategories();
        bool Visible { get; set; }
        object Translate();
        void ReloadReportData();
        string DocumentId { get; set; }
        void ReleaseTaskPaneObject();
        bool RemoveContextId(string id);
        void SetContextId(string docId);
        void SetVisible(bool pressed);
        event JaltaRix.Globals.ReportsLoadedDelegate OnReportsLoaded;
        void ClearReportData();
        void CleanUnmappedReports();
        void RefreshXmlMap();
        AutomationAssistantContext Context { get; }
        void Initialize(Microsoft.Office.Core.CustomTaskPane ctp, JaltaRix.ApplicationAPI.IApplicationApi applicationObject);
        /// <summary>
        /// Receives a finished report together with the number of reports still outstanding.
        /// </summary>
        void ThreadFinished(QuickReport report, int reportsLeft);
        void HidePanel();
        void ExpandDocumentProperties();
        void RemoveMedia();
        bool InputVariablesExist(string id);
        void RemoveInputVariables(string id);
    }
}
