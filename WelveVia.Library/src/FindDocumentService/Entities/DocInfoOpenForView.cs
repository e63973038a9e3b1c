/*
 * Holds a document opened for viewing: its local file name, its bytes, and whether it was
 * streamed.
 */
namespace WelveVia.Library.FindDocumentService.Entities
{
    public class DocInfoOpenForView
    {
        public string LocalFileName { get; set; }
        public byte[] FileBytes { get; set; }
        public bool FileStreamed { get; set; }
    }
}
