using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using WelralinFndWPF.Notifications;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// Get Info for connected objects that have no lookup of their own: the row of the object's view becomes
    /// document properties ("regular"), and a query the template stores for the object in a custom XML part
    /// (property &lt;LU&gt;_XML_GUID) adds its columns too ("custom").
    /// </summary>
    public class UnSupportedObjectsService
    {
        private readonly IApplicationApi _api;
        private readonly object _notification;

        public UnSupportedObjectsService(IApplicationApi api, Notification notification)
        {
            _api = api;
            _notification = notification;
        }

        public bool HasCustomQuery(string luName) => !string.IsNullOrEmpty(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"));

        public void AddRegularProperties(WelralinConnectedObjects connection, object doc, WelralinDocument aDoc) => AddRegularProperties(connection.Lu_Name, doc, aDoc);
        public void AddRegularProperties(ConnectedObject connectedObject, object doc, WelralinDocument aDoc) => AddRegularProperties(connectedObject.Lu_Name, doc, aDoc);
        public void AddCustomProperties(WelralinConnectedObjects connection, object doc, WelralinDocument aDoc) => AddCustomProperties(connection.Lu_Name, doc, aDoc);
        public void AddCustomProperties(ConnectedObject connectedObject, object doc, WelralinDocument aDoc) => AddCustomProperties(connectedObject.Lu_Name, doc, aDoc);

        private void AddRegularProperties(string luName, object doc, WelralinDocument aDoc)
        {
            ConnectedObject co = ConnectedObjectCollection.GetOrAddConnectedObjectByName(luName);
            string keyRef = _api.GetConnectedObjectValue(luName);
            if (co == null || string.IsNullOrEmpty(co.ViewName) || string.IsNullOrEmpty(keyRef) || co.Keys.Length == 0) return;
            string sql = $"select * from {Globals.AGlobal._gConnection.AppOwner}.{co.ViewName} where " + string.Join(" and ", co.Keys.Select(k => $"{k} = :{k}"));
            AddProperties(sql, co, keyRef, doc, aDoc);
        }

        private void AddCustomProperties(string luName, object doc, WelralinDocument aDoc)
        {
            if (!HasCustomQuery(luName)) return;
            var part = _api.GetCustomXmlPart(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"));
            string keyRef = _api.GetConnectedObjectValue(luName);
            if (part == null || string.IsNullOrEmpty(keyRef)) return;
            string sql = XElement.Parse(part.XML).Value.Replace("{APPOWNER}", Globals.AGlobal._gConnection.AppOwner);
            AddProperties(sql, ConnectedObjectCollection.GetOrAddConnectedObjectByName(luName), keyRef, doc, aDoc);
        }

        private static void AddProperties(string sql, ConnectedObject co, string keyRef, object doc, WelralinDocument aDoc)
        {
            WelralinDataAccess data = Globals.AGlobal._gDbAccess;
            if (data == null) return;
            data.Parameters.Clear();
            foreach (string key in co?.Keys ?? new string[0])
                if (sql.Contains(":" + key)) data.Parameters.Add(new DBSQLParameter(key, WelralinClientSys.GetKeyReferenceValue(key, keyRef)));
            try
            {
                using (DataTable table = data.RunSQLQuery(sql))
                {
                    if (table != null && table.Rows.Count > 0)
                        aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                }
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine($"Get Info for {co?.Lu_Name} failed: {ex.Message}", WELRALINTraceStatus.Warning);
            }
        }
    }
}
