namespace JaltaRix
{
    /// <summary>
    /// Has no state or behaviour; constructing it does nothing.
    /// </summary>
    public class OfficeDialog
    {
        public OfficeDialog()
        {
        }
    }
}
