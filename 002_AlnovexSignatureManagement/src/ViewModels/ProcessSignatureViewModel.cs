namespace Alnovex.SignatureManagement.ViewModels
{
    /// <summary>
    /// Holds no state or behaviour yet; only referenced by a field in Connect.
    /// </summary>
    public class ProcessSignatureViewModel
    {
    }

}
