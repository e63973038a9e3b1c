namespace WelralinFndWPF.Metadata.Validation.Rules
{
    /// <summary>
    /// The value must be given: not null and, for text, not empty or blank.
    /// </summary>
    public class MandatoryValidationRule : WelralinValidationRule
    {
        public override bool IsValid(object value)
        {
            return value != null && !string.IsNullOrWhiteSpace(value.ToString());
        }
    }
}
