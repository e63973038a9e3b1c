/*
 * Extends DocInfoBase with revision data: language, view access, comments, reason for issue and
 * revision date. The combined display strings are computed on each read and raise no change
 * events.
 */
using System;

namespace WelveVia.Library.FindDocumentService.Entities
{
    public class DocInfoRevision : DocInfoBase
    {
        public string LanguageCode { get; set; }
        public string ViewAccess { get; set; }
        public string RevisionComments { get; set; }
        public string ReasonForIssue { get; set; }
        public string ReasonForIssueDescription { get; set; }
        public DateTime RevisionDate { get; set; }
        public string NoTitleRev => $"{No} - {Title} {Rev}";
        public string NoRev => $"{No} - {Rev}";
        public string ReasonForIssuePlusDescription
        {
            get
            {
                // With no reason, returns an empty string. With a reason but no description,
                // returns the reason alone. With both, returns "reason - description", e.g. "R1 -
                // Minor".
                if (!string.IsNullOrEmpty(ReasonForIssue))
                {
                    return !string.IsNullOrEmpty(ReasonForIssueDescription) ? $"{ReasonForIssue} - {ReasonForIssueDescription}" : ReasonForIssue;
                }

                return string.Empty;
            }
        }
    }
}
