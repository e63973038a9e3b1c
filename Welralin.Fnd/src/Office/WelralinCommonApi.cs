using System;
using System.Collections.Generic;
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Logic.Properties;

namespace Welralin.Fnd.Office
{
    /// <summary>
    /// Lookups shared by the Office hosts: the information of a logical unit (the current user's person,
    /// an employee, a supplier, ...) is read from the server and written into the document's properties.
    /// </summary>
    public class WelralinCommonApi
    {
        public class ApiResult
        {
            public int RowCount { get; set; }
            public string DisplayErrorMessage { get; set; } = string.Empty;
        }

        // The query of each logical unit for IFS 7/8, IFS 9 and IFS 10 and later.
        private static readonly Dictionary<string, string[]> Queries = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Person", new[] { nameof(Resources.SelectPersIdentity), nameof(Resources.SelectPersIdentityInfo9), nameof(Resources.SelectPersIdentityInfoIfs10) } },
            { "Employee", new[] { nameof(Resources.SelectEmployeeInfoOfUser), nameof(Resources.SelectEmployeeInfoOfUser), nameof(Resources.SelectEmployeeInfoOfUser) } },
            { "Project", new[] { nameof(Resources.SelectProject), nameof(Resources.SelectProject), nameof(Resources.SelectProject) } },
            { "Supplier", new[] { nameof(Resources.SelectSupplierInfo), nameof(Resources.SelectSupplierInfo), nameof(Resources.SelectSupplierInfo) } },
        };

        private readonly WelralinDocument _document;

        public WelralinCommonApi(object application, WelralinDocument document) => _document = document ?? new WelralinDocument(application);

        /// <summary>The row count and error text of the last lookup.</summary>
        public ApiResult Result { get; private set; } = new ApiResult();

        /// <summary>
        /// Reads the logical unit's row (parameters, such as "{PROJECT_ID}", bind the query's variables
        /// of their names, :PROJECT_ID) and writes its columns into the document's custom properties.
        /// </summary>
        public void GetLUInformation(string luName, Dictionary<string, string> parameters, object doc)
        {
            Result = new ApiResult();
            WelralinGlobals globals = WelralinGlobals.Instance();
            if (!Queries.TryGetValue(luName ?? string.Empty, out string[] keys))
            {
                Result.DisplayErrorMessage = $"No query for the logical unit '{luName}'.";
                return;
            }
            if (globals._gDbAccess == null || globals._gConnection == null)
            {
                Result.DisplayErrorMessage = "Not connected.";
                return;
            }
            ADDOIFSVersion version = globals._gConnection.IFSVersion;
            string sql = Resources.ResourceManager.GetString(keys[version >= ADDOIFSVersion.IFS10 ? 2 : version == ADDOIFSVersion.IFS9 ? 1 : 0])
                .Replace("{APPOWNER}", globals._gConnection.AppOwner)
                .Replace("{IFSAPP}", globals._gConnection.AppOwner)
                .Replace("{USERID}", Escape(globals._gConnection.UserID))
                .Replace("{ROWNUMBER}", "1");
            globals._gDbAccess.Parameters.Clear();
            foreach (KeyValuePair<string, string> parameter in parameters ?? new Dictionary<string, string>())
                globals._gDbAccess.Parameters.Add(new DBSQLParameter(parameter.Key.Trim('{', '}'), parameter.Value));

            using (DataTable table = globals._gDbAccess.RunSQLQuery(sql))
            {
                DBResult status = globals._gDbAccess.DataAccess._result;
                if (!status.Success)
                {
                    Result.DisplayErrorMessage = status.LastMessage2 == string.Empty ? status.LastErrorMessage : status.LastMessage2;
                    return;
                }
                _document.AddCustomPropertyColl(ref doc, table, ref globals._docProp);
                Result.RowCount = table?.Rows.Count ?? 0;
            }
        }

        private static string Escape(string value) => (value ?? string.Empty).Replace("'", "''");
    }
}
