/*
 * Pairs the recently-used object entries with a DataTable of their rows.
 */
using System.Collections.Generic;
using System.Data;

namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    public class RecentlyUsedObjects
    {
        public List<RecentlyUsedProfileValue> ObjectsIdsList { get; set; }
        public DataTable ObjectsDataTable { get; set; }
    }
}
