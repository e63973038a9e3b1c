/*
 * Extends DocInfoBase with language, responsibility, history and hit-rate fields for one search
 * hit. NoRev, ClassFullDescription and LastActionFullDescription are computed again from other
 * properties each time they are read.
 */
using System;

namespace WelveVia.Library.FindDocumentService.Entities
{
    /// <summary>
    /// A search hit. LastHandled is the date of the last history line; the last-action text comes
    /// from the '^'-separated CreatedBy value.
    /// </summary>
    public class DocInfo : DocInfoBase
    {
        public string Language { get; set; }
        public DateTime LastHandled { get; set; }
        public string LastAction { get; set; }
        public string Responsible { get; set; }
        public string ResponsibleSign { get; set; }
        private string _createdBy;
        public string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                // Only a real change to CreatedBy raises an event, and that event is for
                // LastActionFullDescription, the property derived from it; no event names
                // CreatedBy itself.
                if (_createdBy != value)
                {
                    _createdBy = value;
                    RaisePropertyChanged(() => LastActionFullDescription);
                }
            }
        }


        public string CheckedOutSign { get; set; }
        public string HitRate { get; set; }
        public string NoRev => $"{No} - {Rev}";
        public string LastActionFullDescription => ParseCreateBy();
        public string ClassFullDescription => $"{Class} - {ClassDescription}";

        /// <summary>
        /// Builds the text only when CreatedBy splits into exactly four parts. For example,
        /// "u^t^g^n" becomes "t - g by u (note: n)". Three or five parts, or an empty value, give
        /// an empty string.
        /// </summary>
        private string ParseCreateBy()
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(CreatedBy))
                return result;

            //syntax connected_user ^ crated_on ^ user_groups ^ note_text\x0d

            var fields = CreatedBy.Split('^');

            if (fields.Length == 4)
            {
                var user = fields[0];
                var crated_on = fields[1];
                var user_groups = fields[2];
                var note_text = fields[3];

                result = $"{crated_on} - {user_groups} by {user} (note: {note_text})";
            }

            return result;


        }

    }
}
