namespace Dorvalin.DocMan.GUI.DocManTaskPane.Messages
{
    /// <summary>
    /// This message transports the data to load the TaskPane context.
    /// </summary>
    internal class LoadTaskPaneContextMessage
    {
        /// <summary>
        /// The id of the document, where the context to load is connected to.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Only carries the id; receivers look the context up themselves.
        /// </summary>
        public LoadTaskPaneContextMessage(string documentId)
        {
            DocumentId = documentId;
        }
    }
}
