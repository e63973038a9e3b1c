/*
 * Pairs the recently-used document entries with the DocInfo records loaded for them.
 */
using System.Collections.Generic;
using WelveVia.Library.FindDocumentService.Entities;

namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    public class RecentlyUsedDocuments
    {
        public List<RecentlyUsedProfileValue> DocumentsIdsList { get; set; }
        public List<DocInfo> Documents { get; set; }
    }
}
