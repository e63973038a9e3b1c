/*
 * Gives shared database access and reads dialog startup conditions. A single DataAccess is created
 * and logged on the first time the property is read, and is reused after that. The conditions
 * query is taken from a resource and formatted with the connection's app owner. It returns
 * name/value pairs along with a profile id.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Properties;
using JaltaRix;
using static JaltaRix.Globals;
using System.Collections.Generic;
using System.Data;

namespace Telbera.DynamicDialog.UI.Windows.Forms
{
    public static partial class DataContext
    {
        private static DataAccess _dataAccess;

        public static DataAccess DataAccess
        {
            get
            {
                // The instance is stored before LogOn runs, so LogOn is called only on the first
                // read.
                if (_dataAccess == null)
                {
                    _dataAccess = new DataAccess();
                    _dataAccess.LogOn();
                }
                return _dataAccess;
            }
        }

        public static Dictionary<string, string> GetDialogStartupConditions(out string profile_id, DataAccess da = null)
        {
            profile_id = string.Empty;
            // Callers may pass their own DataAccess; otherwise the shared, logged-on instance is
            // used.
            if (da == null)
            {
                da = DataAccess;
            }

            DataTable table = da.RunSqlQuery(string.Format(Resources.DialogStartupConditions_sql, AGlobal._gConnection.AppOwner));

            Dictionary<string, string> result = new Dictionary<string, string>();
            if (table != null)
            {
                foreach (DataRow dr in table.Rows)
                {
                    // Only rows with exactly three columns count: name, value and profile id. Rows
                    // of any other width are skipped, and a null table gives an empty dictionary.
                    if (dr.ItemArray.Length == 3)
                    {
                        string columnName = dr.ItemArray[0].ToString();
                        string columnValue = dr.ItemArray[1].ToString();
                        // The profile id comes from the first row whose third column is non-empty.
                        if (string.IsNullOrEmpty(profile_id))
                        {
                            profile_id = dr.ItemArray[2].ToString();
                        }
                        // A repeated name makes Add throw, and the exception leaves this method.
                        result.Add(columnName, columnValue);
                    }
                }
            }
            return result;
        }
    }
}
