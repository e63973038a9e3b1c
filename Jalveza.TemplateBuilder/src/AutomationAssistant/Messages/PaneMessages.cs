/*
 * Declares the messages that the pane's view models exchange over the Messenger. Each class
 * carries only data. The empty classes are signals whose type alone is the message, and the others
 * hold what the receiver needs. Most take their values through the constructor and expose
 * read-only properties. A few expose setters and are filled with object initializers, as
 * PropertiesTreeItem does when it sends DocumentPropertySelectedMessage. The nested namespaces
 * group the messages by the tab that uses them: properties, building blocks and grid queries.
 */
using JaltaRix;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using WelralinFndWPF.Notifications;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages
{
    // The messages the pane's view models send one another on the pane's own Messenger.
    internal class GlobalObjectsInitializedMessage
    {
        public Notification Notification { get; }
        /// <summary>
        /// Carries a Notification along with the signal that the global objects are ready.
        /// </summary>
        public GlobalObjectsInitializedMessage(Notification notification) { Notification = notification; }
    }

    internal class SaveTaskPaneContextMessage
    {
        public string DocumentId { get; }
        /// <summary>
        /// DocumentId names the document whose pane context is to be saved.
        /// </summary>
        public SaveTaskPaneContextMessage(string documentId) { DocumentId = documentId; }
    }

    /// <summary>
    /// Has no members; receivers react to its type alone.
    /// </summary>
    internal class PanelIsHiddenMessage { }

    namespace PropertiesTabMessages
    {
        internal class DocumentPropertySelectedMessage
        {
            public PropertiesTreeItem SelectionItem { get; set; }
            /// <summary>
            /// Null when the selected node has no connected object name; otherwise it is the object
            /// found by prefix or name.
            /// </summary>
            public ConnectedObject ConnectedObject { get; set; }
        }

        internal class FillDocumentPropertiesInProperiesTreeMessage
        {
            public bool ShouldToClearTree { get; }
            /// <summary>
            /// ShouldToClearTree is passed through unchanged; the message does not act on it.
            /// </summary>
            public FillDocumentPropertiesInProperiesTreeMessage(bool shouldToClearTree) { ShouldToClearTree = shouldToClearTree; }
        }

        internal class ExpandPropertiesTreeMessage { }

        internal class EditCustomQueryInPropertiesTreeMessage
        {
            public string ConnectedObjectName { get; }
            public PropertiesTreeItemType ItemType { get; }
            /// <summary>
            /// Both values are set once here and cannot change afterwards.
            /// </summary>
            public EditCustomQueryInPropertiesTreeMessage(string connectedObjectName, PropertiesTreeItemType itemType)
            {
                ConnectedObjectName = connectedObjectName;
                ItemType = itemType;
            }
        }

        internal class ClearMediaTabMessage { }

        internal class ClearHyperlinksMessage { }
    }

    namespace DocumentBlocks
    {
        internal class ReloadBuildingBlocksMessage { }

        internal class ClearBuildingBlocksMessage { }
    }

    namespace GridQueryMessages
    {
        /// <summary>
        /// The properties are settable, so a sender fills in only what it has.
        /// </summary>
        internal class TriggerReportLoadingMessage
        {
            public QuickReport Report { get; set; }
            public string SqlEpression { get; set; }
            public bool IsMapped { get; set; }
        }

        internal class ReportLoadingCompletedMessage { }

        internal class EditSelectedReportMessage
        {
            public QuickReport Report { get; set; }
        }

        internal class PreviewWelvoroReportsMessage
        {
            public bool Generating { get; }
            public PreviewWelvoroReportsMessage(bool generating) { Generating = generating; }
        }

        internal class LoadCategoriesMessage { }

        internal class ReloadReportDataMessage { }

        internal class ClearReportsMessage { }

        internal class CleanUnmappedReports
        {
            public bool Silent { get; }
            public CleanUnmappedReports(bool silent) { Silent = silent; }
        }

        internal class RefreshXmlMapMessage { }

        internal class ReportLoadedByExecuteReportToolMessage
        {
            public QuickReport Report { get; }
            public int ReportsLeft { get; }
            /// <summary>
            /// ReportsLeft is stored as given; nothing here counts or checks it.
            /// </summary>
            public ReportLoadedByExecuteReportToolMessage(QuickReport report, int reportsLeft)
            {
                Report = report;
                ReportsLeft = reportsLeft;
            }
        }
    }
}
