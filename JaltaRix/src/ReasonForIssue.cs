/*
 * Pairs a reason with its description and joins them as "reason - description", or gives an empty
 * string when the reason is empty.
 */
namespace JaltaRix
{
    public class ReasonForIssue
    {
        /// <summary>
        /// Creates a new ReasonForIssue instance.
        /// </summary>
        public ReasonForIssue(string reason, string desc)
        {
            Reason = reason;
            Description = desc;
        }

        public string Reason { get; set; }
        public string Description { get; set; }

        public string ReasonDescription => string.IsNullOrEmpty(Reason) ? string.Empty : Reason + " - " + Description;
    }
}
