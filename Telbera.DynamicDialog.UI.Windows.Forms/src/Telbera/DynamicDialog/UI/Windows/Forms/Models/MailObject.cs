/*
 * Data holder for a mail or attachment shown in a list, with document fields, connected objects
 * and nested attachments. GetAttacmentMatchingTo finds the attachment described by a
 * MailItemProperties entry: by title when the entry describes an Outlook message, otherwise by
 * file name. Attachments is created on first read, so it is never null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welralin.Fnd.Base;
using JaltaRix;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class MailObject
    {
        private IList<MailObject> _attachments;
        public int ID { get; set; }


        public bool IsDisabled { get; set; }

        public bool IsChecked { get; set; }

        public string Title { get; set; }

        public string DocClass { get; set; }

        public string DocFormat { get; set; }

        public string DocRevision { get; set; }

        public string DocNumber { get; set; }

        public string DocSheet { get; set; }

        public string Project { get; set; }

        public string SubProject { get; set; }

        public List<WelralinConnectionObject> ConnectedObjects { get; set; }

        public IList<MailObject> Attachments
        {
            get { return _attachments ?? (_attachments = new List<MailObject>()); }
        }

        public object Content { get; set; }

        public IList<MailItemProperties> MailAndAttachmentsPropertiesList { get; set; }

        public bool IsVisibleFromList { get; set; }

        public MailObject GetAttacmentMatchingTo(MailItemProperties mailItemProperties)
        {
            if (mailItemProperties == null)
            {
                throw new ArgumentNullException("mailItemProperties");
            }

            if (mailItemProperties.IsDescriptionOfOutlookMessage())
            {
                return Attachments.FirstOrDefault(a => a.Title == mailItemProperties.Title);
            }
            
            // Titles of up to 100 characters are compared with FileName and longer ones with
            // UserFileName. For example, a 120-character title matches only when it equals
            // UserFileName. Returns null when nothing matches.
            return Attachments.FirstOrDefault(a => a.Title.Length <= 100 ? a.Title == mailItemProperties.FileName : a.Title == mailItemProperties.UserFileName);
        }
    }
}
