/*
 * Exposes worksheet functions to Excel through a COM dual interface. HIDEERROR swaps any listed
 * error code for a replacement value. ADDORUNGET turns its arguments into a single "SELECT ...
 * from dual" call to a database function, run through one DataAccess shared by all instances. Both
 * functions run inside a WelralinSwitchCulture scope that is disposed when the call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using JaltaRix;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace ZenviVio
{
    [Guid("D0836747-580C-493B-9948-C28BB03A5964")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class UserDefinedFunctions
    {
        /// <summary>
        /// Entries are compared with formula.ToString(), so they are integer codes written as
        /// strings.
        /// </summary>
        private static readonly List<string> _errorCodes = new List<string>
        {
            "-2146826259",
            "-2146826281",
            "-2146826273"
        };

        /// <summary>
        /// formula must not be null because ToString is called on it; a null replacement yields an
        /// empty string.
        /// </summary>
        public object HIDEERROR(object formula, object replacement = null)
        {
            using (new JaltaRix.ApplicationAPI.WelralinSwitchCulture())
            {
                return !_errorCodes.Contains(formula.ToString()) ? formula : (replacement ?? string.Empty);
            }
        }

        /// <summary>
        /// Static, so every instance shares one data access object and its log-on.
        /// </summary>
        static readonly DataAccess UDFDataAccess = new DataAccess();
        public object ADDORUNGET(string packageName, string functionName, object functionParams)
        {
            using (new JaltaRix.ApplicationAPI.WelralinSwitchCulture())
            {
                // Both names are placed directly into the SQL text, so a name outside the
                // IsSqlIdentifier pattern returns null before any log-on.
                if (!IsSqlIdentifier(packageName) || !IsSqlIdentifier(functionName))
                    return null;

                // An Array is flattened to its elements, a single value becomes a one-element
                // array, and null means the function is called with no arguments.
                var parameters = functionParams as Array;
                object[] par = parameters != null ? parameters.Cast<object>().ToArray()
                             : functionParams != null ? new[] { functionParams }
                             : null;

                if (UDFDataAccess.LogOn())
                {
                    // Example: package PKG, function FN and arguments "A" and 5 give "SELECT
                    // <AppOwner>.PKG.FN('A', '5') from dual".
                    var sqlQuery = new StringBuilder("SELECT " + Globals.AGlobal._gConnection.AppOwner + "." + packageName + "." + functionName + "(");
                    if (par != null)
                        for (var i = 0; i < par.Count(); i++)
                        {
                            // Strings, ints and doubles each become one quoted argument; any other
                            // element is cast to Range and adds one argument per cell.
                            if (par[i] is string || par[i] is int || par[i] is double)
                                sqlQuery.AppendFormat("'{0}', ", SqlLiteral(par[i]));
                            else
                                foreach (Range cell in ((Range)par[i]).Cells)
                                    sqlQuery.AppendFormat("'{0}', ", SqlLiteral(cell.Value2));
                        }
                    // Removes the separator after the last argument; with no arguments nothing is
                    // removed and the call ends in "()".
                    if (sqlQuery.ToString().EndsWith(", "))
                        sqlQuery.Remove(sqlQuery.ToString().Count() - 2, 2);
                    sqlQuery.Append(") from dual");
                    try
                    {
                        var resultDataTable = UDFDataAccess.RunSqlQuery(sqlQuery.ToString());
                        // Only the first column of the first row is returned; a null table gives
                        // null, and any exception from the query also gives null.
                        return resultDataTable?.Rows[0].ItemArray[0];
                    }
                    catch
                    {
                        return null;
                    }
                }
                return null;
            }
        }

        private static string SqlLiteral(object value)
        {
            // Doubles single quotes, so it's becomes it''s inside its quotes; null becomes the
            // empty argument ''.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        private static bool IsSqlIdentifier(string name)
        {
            // Accepts only ASCII letters, digits, _, $ and #; null or empty is rejected.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_$#]+$");
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            // The base is object, so ToString is the type name, every instance hashes alike and
            // Equals stays reference equality.
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
