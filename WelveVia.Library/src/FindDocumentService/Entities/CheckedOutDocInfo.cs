/*
 * Carries the result of checking out a document: local file name, file bytes, an error message,
 * and whether the current user holds the check-out.
 */
namespace WelveVia.Library.FindDocumentService.Entities
{
    public class CheckedOutDocInfo
    {
        public string LocalFileName { get; set; }
        public byte[] FileBytes { get; set; }
        public string ErrorMessage { get; set; }
        public bool IsCheckedOutByYou { get; set; }
    }
}
