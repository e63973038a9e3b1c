/*
 * Holds an operation outcome as a success flag and an error message; the generic form also carries
 * a typed result.
 */
namespace WelveVia.Library.FindDocumentService.Entities
{
    public class OperationResult<T>
    {
       public bool Succeed { get; set; }
       public string ErrorMessage { get; set; }
       public T Result { get; set; }
    }
    public class OperationResult
    {
        public bool Succeed { get; set; }
        public string ErrorMessage { get; set; }
    }
}
