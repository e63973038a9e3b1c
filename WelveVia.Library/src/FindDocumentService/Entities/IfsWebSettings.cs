/*
 * Pairs a URL with a process name as plain settable values.
 */
namespace WelveVia.Library.FindDocumentService.Entities
{
    public class IfsWebSettings
    {
        public string URL { get; set; }
        public string ProcessName { get; set; }
    }
}
