using System.Text.RegularExpressions;

namespace JaltaRix.Helpers
{
    public static class NewDocumentRevisionHelper
    {
        /// <summary>
        /// The revision after the given one: its last run of digits counted up, keeping leading zeros ("A1" gives "A2",
        /// "B09" gives "B10"); a revision without digits gets its last letter moved on ("A" gives "B"), or "1" appended.
        /// </summary>
        public static string CreateNewRevisionFrom(string revision)
        {
            if (string.IsNullOrEmpty(revision)) return "1";
            Match digits = Regex.Match(revision, @"\d+(?=\D*$)");
            if (digits.Success)
            {
                string next = (ulong.Parse(digits.Value) + 1).ToString().PadLeft(digits.Length, '0');
                return revision.Substring(0, digits.Index) + next + revision.Substring(digits.Index + digits.Length);
            }
            char last = revision[revision.Length - 1];
            return char.IsLetter(last) && char.ToUpperInvariant(last) != 'Z' ? revision.Substring(0, revision.Length - 1) + (char)(last + 1) : revision + "1";
        }
    }
}
