/*
 * Two passes write database values into the active document as custom properties for a connected
 * object named by its LU. The regular pass builds a key-bound select on the object's view. The
 * custom pass reads a query kept in a custom XML part, whose id is held in the document property
 * <LU>_XML_GUID, and swaps its {APPOWNER} placeholder for the connection's owner. Both passes end
 * in AddProperties, which fills the shared global parameter list from the object's keys and key
 * reference, runs the query and renames the columns under the pass's prefix.
 * GetDefaultCustomQuery, SaveQueryToXml and DeleteQueryFromXml maintain the stored query that the
 * custom pass later reads.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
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
        /// <summary>
        /// The host adapter through which the custom XML parts, their id properties and the
        /// connected objects' key references are reached.
        /// </summary>
        private readonly IApplicationApi _api;
        private readonly object _notification;

        public UnSupportedObjectsService(IApplicationApi api, Notification notification)
        {
            _api = api;
            _notification = notification;
        }

        /// <summary>
        /// The prefix alone decides which pass a property came from; IsUnsupportedDocProperty
        /// accepts either prefix.
        /// </summary>
        public static bool IsCustomProp(WelralinDocProperty prop) => prop.Name.StartsWith("Custom_");
        public static bool IsRegularProp(WelralinDocProperty prop) => prop.Name.StartsWith("DocConn_");
        public static bool IsUnsupportedDocProperty(WelralinDocProperty prop) => IsCustomProp(prop) || IsRegularProp(prop);

        /// <summary>Splits prefix + LU name + "_" + column; false where name does not have that form.</summary>
        public static bool ParsePropertyName(string name, string prefix, out string connObName, out string prefixOfGroup)
        {
            // Both outputs are null whenever the method returns false.
            connObName = prefixOfGroup = null;
            // Example: "DocConn_PROJECT_NAME" with prefix "DocConn_" (length 8) finds the next
            // underscore at index 15. A name without the prefix gets -1.
            int end = name.StartsWith(prefix) ? name.IndexOf('_', prefix.Length) : -1;
            // Rejects a missing prefix, a name with no underscore after the LU part (-1), and an
            // empty LU part such as "DocConn__X", where the underscore sits at the prefix length.
            if (end <= prefix.Length) return false;
            // The LU name ends at the first underscore after the prefix: "DocConn_PROJECT_NAME"
            // gives "PROJECT" and a group prefix of "DocConn_PROJECT".
            connObName = name.Substring(prefix.Length, end - prefix.Length);
            prefixOfGroup = prefix + connObName;
            return true;
        }

        /// <summary>Puts NULL in place of each bind variable (:NAME), so a query can be run without its values.</summary>
        public static string ReplaceBindVariables(string query) => Regex.Replace(query ?? string.Empty, @"(?<![:\w]):\w+", "NULL");

        /// <summary>
        /// Returns the text of the stored Query element, or an empty string when no part is found
        /// for the id in &lt;LU&gt;_XML_GUID.
        /// </summary>
        public string GetQueryFromXml(string luName)
        {
            var part = _api.GetCustomXmlPart(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"));
            return part == null ? string.Empty : XElement.Parse(part.XML).Value;
        }

        /// <summary>
        /// XElement escapes characters such as &lt; and &amp; in the query, so GetQueryFromXml
        /// reads back the exact text through Value.
        /// </summary>
        public void SaveQueryToXml(string luName, string query) => _api.UpdateCustomXmlPart(luName + "_XML_GUID", new XElement("Query", query).ToString());

        /// <summary>
        /// Deletes only the part. The &lt;LU&gt;_XML_GUID property stays, so HasCustomQuery can
        /// still answer true afterwards.
        /// </summary>
        public void DeleteQueryFromXml(string luName) => _api.GetCustomXmlPart(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"))?.Delete();

        /// <summary>A query of the object's view that names each column Custom_LU_COLUMN, bound to the object's keys; null on failure.</summary>
        public string GetDefaultCustomQuery(string luName)
        {
            ConnectedObject co = ConnectedObjectCollection.GetOrAddConnectedObjectByName(luName);
            WelralinDataAccess data = Globals.AGlobal._gDbAccess;
            // A view and at least one key are required, because the generated where clause binds
            // every key.
            if (co == null || data == null || string.IsNullOrEmpty(co.ViewName) || co.Keys.Length == 0) return null;
            // The parameter list belongs to the global data access, so values left by an earlier
            // query are cleared first.
            data.Parameters.Clear();
            // "where 1 = 0" returns no rows, only the view's column list, which is all that the
            // aliases need.
            using (DataTable table = data.RunSQLQuery($"select * from {Globals.AGlobal._gConnection.AppOwner}.{co.ViewName} where 1 = 0"))
            {
                // A failed run is detected through the data access result as well as a null table.
                if (table == null || !data.DataAccess._result.Success) return null;
                // Example: LU PROJECT and column NAME give "t.NAME Custom_PROJECT_NAME".
                string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => $"t.{c.ColumnName} Custom_{luName}_{c.ColumnName}"));
                // The doubled braces emit a literal {APPOWNER}, which AddCustomProperties replaces
                // when the query runs. Keys COMPANY and ID give "where t.COMPANY = :COMPANY and
                // t.ID = :ID".
                return $"select {columns} from {{APPOWNER}}.{co.ViewName} t where " + string.Join(" and ", co.Keys.Select(k => $"t.{k} = :{k}"));
            }
        }

        /// <summary>
        /// Tests only that the id property is non-empty, not that the part still exists.
        /// </summary>
        public bool HasCustomQuery(string luName) => !string.IsNullOrEmpty(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"));

        /// <summary>
        /// The four public overloads reduce both connection types to the LU name.
        /// </summary>
        public void AddRegularProperties(WelralinConnectedObjects connection, object doc, WelralinDocument aDoc) => AddRegularProperties(connection.Lu_Name, doc, aDoc);
        public void AddRegularProperties(ConnectedObject connectedObject, object doc, WelralinDocument aDoc) => AddRegularProperties(connectedObject.Lu_Name, doc, aDoc);
        public void AddCustomProperties(WelralinConnectedObjects connection, object doc, WelralinDocument aDoc) => AddCustomProperties(connection.Lu_Name, doc, aDoc);
        public void AddCustomProperties(ConnectedObject connectedObject, object doc, WelralinDocument aDoc) => AddCustomProperties(connectedObject.Lu_Name, doc, aDoc);

        private void AddRegularProperties(string luName, object doc, WelralinDocument aDoc)
        {
            ConnectedObject co = ConnectedObjectCollection.GetOrAddConnectedObjectByName(luName);
            // An empty key reference means no object is connected, so nothing is queried.
            string keyRef = _api.GetConnectedObjectValue(luName);
            if (co == null || string.IsNullOrEmpty(co.ViewName) || string.IsNullOrEmpty(keyRef) || co.Keys.Length == 0) return;
            // Unlike the custom query, the owner is put in at once and the columns stay unaliased,
            // so the prefix is added after the run.
            string sql = $"select * from {Globals.AGlobal._gConnection.AppOwner}.{co.ViewName} where " + string.Join(" and ", co.Keys.Select(k => $"{k} = :{k}"));
            AddProperties(sql, $"DocConn_{luName}_", co, keyRef, doc, aDoc);
        }

        private void AddCustomProperties(string luName, object doc, WelralinDocument aDoc)
        {
            // The property is checked before the part lookup; a missing part or key reference
            // still ends the pass quietly.
            if (!HasCustomQuery(luName)) return;
            var part = _api.GetCustomXmlPart(_api.GetCustomXmlPartProperty(luName + "_XML_GUID"));
            string keyRef = _api.GetConnectedObjectValue(luName);
            if (part == null || string.IsNullOrEmpty(keyRef)) return;
            string sql = XElement.Parse(part.XML).Value.Replace("{APPOWNER}", Globals.AGlobal._gConnection.AppOwner);
            // The connected object may be null here, in which case AddProperties binds no keys.
            AddProperties(sql, $"Custom_{luName}_", ConnectedObjectCollection.GetOrAddConnectedObjectByName(luName), keyRef, doc, aDoc);
        }

        /// <summary>Writes the first row under prefix + column; a query's own aliases of that form come back upper-cased and get the prefix's case.</summary>
        private static void AddProperties(string sql, string prefix, ConnectedObject co, string keyRef, object doc, WelralinDocument aDoc)
        {
            // Without the global data access there is nothing to run and no property changes.
            WelralinDataAccess data = Globals.AGlobal._gDbAccess;
            if (data == null) return;
            data.Parameters.Clear();
            // Only keys whose :KEY appears in the SQL are bound, so a custom query that leaves out
            // a key gets no unused parameter.
            foreach (string key in co?.Keys ?? new string[0])
                if (sql.Contains(":" + key)) data.Parameters.Add(new DBSQLParameter(key, WelralinClientSys.GetKeyReferenceValue(key, keyRef)));
            try
            {
                // Failures in the query or in writing the properties are logged as warnings, and
                // the Get Info run carries on.
                using (DataTable table = data.RunSQLQuery(sql))
                {
                    // With no rows, nothing is written and earlier values stay in the document.
                    if (table != null && table.Rows.Count > 0)
                    {
                        // Example with prefix "Custom_PROJECT_": a column "CUSTOM_PROJECT_NAME"
                        // matches ignoring case and becomes "Custom_PROJECT_NAME", and a plain
                        // "NAME" becomes "Custom_PROJECT_NAME" too.
                        foreach (DataColumn column in table.Columns)
                            column.ColumnName = prefix + (column.ColumnName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? column.ColumnName.Substring(prefix.Length) : column.ColumnName);
                        aDoc.AddCustomPropertyColl(ref doc, table, ref Globals.AGlobal._docProp);
                    }
                }
            }
            catch (Exception ex)
            {
                // A null connected object leaves the LU name blank in the message.
                WelralinDebug.Instance.WriteLine($"Get Info for {co?.Lu_Name} failed: {ex.Message}", WELRALINTraceStatus.Warning);
            }
        }
    }
}
