/*
 * Plain container for the search criteria passed to the document queries. The data-access helpers
 * bind the key attribute text, content text, key reference, logical unit name, date range and
 * application type name as named query parameters. In GetDocuments, MaxRows and SkipLines select a
 * paged query run.
 */
using Welralin.Fnd.Base;
using System;
using System.Collections.Generic;

namespace WelveVia.Library.FindDocumentService.Entities
{
    public class SearchOptions 
    {
        public string SearchKeyAttribText { get; set; }
        public string SearchOraContentText { get; set; }
        public string SearchKeyRef { get; set; }
        public ADDOMSOType ApplicationType { get; set; }
        public string ReleaseLevel { get; set; }
        public string LuName { get; set; }
        /// <summary>
        /// In GetDocuments, a value of zero or less runs the query without paging, and SkipLines is
        /// then ignored.
        /// </summary>
        public int MaxRows { get; set; }
        public int SkipLines { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public bool UseTimeSpan { get; set; }
        public bool UseAnyTime { get; set; }
        public List<string> ExtraWhereConditions { get; set; }
        public string PreDefinedCondition { get; set; }
        public bool UserInvolved { get; set; }
        public string ExtraOrderByStatement { get; set; }
        public string ViewName { get; set; }
        public bool DateRefer { get; set; }
    }
}
