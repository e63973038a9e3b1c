namespace Dorvalin.DocMan.GUI
{
    /// <summary>What the pane shows: a document's properties, a check-in form, or the mails of Outlook.</summary>
    public enum TaskPaneMode
    {
        DocumentProperties,
        CheckInNew,
        CheckInNewRevision,
        Mail,
        MailCheckInNewRevision
    }

    /// <summary>The task pane as Connect drives it, whether the WinForms pane (Outlook) or the WPF one.</summary>
    public interface IDocManTaskPane
    {
        bool Visible { get; set; }
        TaskPaneMode Mode { get; set; }
        string DocumentId { get; set; }
        void SetContextId(string id);
        void ResetContext();
        void NotifyLogOn();
        void ReleaseTaskPaneObject();
        void SetVisible();
        void SetVisible(bool visible);
        void SetVisible(bool visible, bool refresh);
        void SetVisible(bool visible, TaskPaneMode mode);
    }
}
