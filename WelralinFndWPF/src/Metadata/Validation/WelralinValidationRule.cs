namespace WelralinFndWPF.Metadata.Validation
{
    /// <summary>
    /// A rule a field value must pass; Message tells the user what is wrong. Uses no WPF type.
    /// </summary>
    public abstract class WelralinValidationRule
    {
        public string Message { get; set; }

        public abstract bool IsValid(object value);
    }
}
