namespace Alnovex.SignatureManagement.ViewModels
{
    /// <summary>
    /// The rest of the signing dialog's view model is in ProcessSignatureViewModel.Steps.cs.
    /// </summary>
    public partial class ProcessSignatureViewModel
    {
    }

    /// <summary>A step's progress; the order matters, the view model compares states with &gt;.</summary>
    public enum StepState { NotStarted, Started, Failed, Succeeded }

    public enum DocState { Release, Approve, Checkin }

}
