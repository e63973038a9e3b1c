/*
 * Exposes two worksheet functions through COM. HIDEERROR replaces any of three listed error values
 * with a replacement. ADDORUNGET checks the package and function names, builds a SELECT that calls
 * AppOwner.package.function with every argument quoted as text, runs it on a shared
 * JaltaRix.DataAccess and returns the first cell of the result. Each public function runs inside a
 * WelralinSwitchCulture scope, which is disposed when the function returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Interop.Excel;

namespace DalraBex
{
    [Guid("7B18FE43-AD36-42B6-9E43-258917AD3F3A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Obsolete("Please, use UserDefinedFunctions class from the ZenviVio component.")]
    public class UserDefinedFunctions
    {
        /// <summary>
        /// These are matched as text against formula.ToString(), so a value matches only if its
        /// string form is exactly one of these.
        /// </summary>
        private static readonly List<string> _errorCodes = new List<string> { "-2146826259", "-2146826281", "-2146826273" };

        public object HIDEERROR(object formula, object replacement = null)
        {
            using (new WelralinSwitchCulture())
            {
                // Without a replacement, a matched value becomes an empty string; any other value
                // is passed through unchanged.
                return _errorCodes.Contains(formula.ToString()) ? (replacement ?? string.Empty) : formula;
            }
        }

        /// <summary>
        /// A single static instance shared by all objects; LogOn is called again on every
        /// ADDORUNGET call.
        /// </summary>
        private static readonly JaltaRix.DataAccess UDFDataAccess = new JaltaRix.DataAccess();
        public object ADDORUNGET(string packageName, string functionName, object functionParams)
        {
            using (new WelralinSwitchCulture())
            {
                var parameters = functionParams as Array;
                // An array argument is flattened to object[], a single value becomes a one-element
                // array, and null means the function is called with no arguments.
                var par = parameters != null ? parameters.Cast<object>().ToArray() : (functionParams != null ? new[] { functionParams } : null);

                if(UDFDataAccess.LogOn() && IsPlainIdentifier(packageName) && IsPlainIdentifier(functionName))
                {
                    var sql = new StringBuilder("SELECT " + JaltaRix.Globals.AGlobal._gConnection.AppOwner + "." + packageName + "." + functionName + "(");
                    if (par != null)
                    {
                        for (var i = 0; i < par?.Count(); i++)
                        {
                            // Strings, ints and doubles are quoted with embedded quotes doubled;
                            // any other value is read as a Range and each of its cells is added,
                            // with empty cells as ''.
                            if (par[i] is string || par[i] is int || par[i] is double)
                            {
                                sql.AppendFormat("'{0}', ", par[i].ToString().Replace("'", "''"));
                            }
                            else
                            {
                                foreach (Range c in ((Range)par[i]).Cells) sql.AppendFormat("'{0}', ", c.Value2 == null ? string.Empty : c.Value2.ToString().Replace("'", "''"));
                            }
                        }
                    }
                    // Drops the separator after the last argument; two arguments give "SELECT
                    // o.p.f('1', 'x') from dual".
                    if (sql.ToString().EndsWith(", "))
                    {
                        sql.Remove(sql.ToString().Count() - 2, 2);
                    }
                    sql.Append(") from dual");
                    try
                    {
                        var dtDataTable = UDFDataAccess.RunSqlQuery(sql.ToString());
                        // Returns only the first column of the first row; a null table or any
                        // exception gives null.
                        return dtDataTable == null ? null : dtDataTable.Rows[0].ItemArray[0];
                    }
                    catch
                    {
                        return null;
                    }
                }
            }

            // Reached when LogOn fails or either name fails IsPlainIdentifier.
            return null;
        }

        private static bool IsPlainIdentifier(string name)
        {
            // "PKG_1" passes, while "1PKG" and "a.b" fail.
            return !string.IsNullOrEmpty(name) && char.IsLetter(name[0]) && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '$' || ch == '#');
        }

        /// <summary>
        /// These three overrides keep base behaviour but are hidden from COM clients.
        /// </summary>
        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }

        private delegate bool EnumChildCallback(int hwnd, ref int lParam);
    }
}
