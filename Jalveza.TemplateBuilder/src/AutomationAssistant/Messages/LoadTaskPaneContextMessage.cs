/*
 * Message object that carries one document identifier, set by the constructor and left writable
 * afterwards.
 */
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages
{
    internal class LoadTaskPaneContextMessage
    {
        public string DocumentId { get; set; }

        public LoadTaskPaneContextMessage(string documentId)
        {
            DocumentId = documentId;
        }
    }
}
