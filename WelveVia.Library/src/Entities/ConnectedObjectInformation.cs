using System.Collections.Generic;

namespace WelveVia.Library.Entities
{
    /// <summary>
    /// What ConnectedObjectsService.GetInformationAbout reads for one object type: its columns, keys,
    /// views and the ids of the objects the user used last.
    /// </summary>
    public class ConnectedObjectInformation
    {
        public List<ConnectedObjectColumn> Columns { get; set; }
        public List<ConnectedObjectColumn> MruColumns { get; set; }
        public string[] KeyNames { get; set; }
        public string[] MruKeyNames { get; set; }
        public string MruObjIds { get; set; }
        public string ViewName { get; set; }
        public string MruViewName { get; set; }
        public string BaseViewName { get; set; }
    }
}
