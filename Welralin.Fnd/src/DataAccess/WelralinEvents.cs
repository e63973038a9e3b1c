namespace Welralin.Fnd.DataAccess
{
    public delegate void DocumentStreamingDelegate(long percent);

    // Progress of a document file sent to or read from the server's file storage.
    public class WelralinEvents
    {
        public static WelralinEvents Instance { get; } = new WelralinEvents();

        public event DocumentStreamingDelegate OnDocumentStreaming;

        public void InvokeOnDocumentStreaming(long percent) => OnDocumentStreaming?.Invoke(percent);
    }
}
