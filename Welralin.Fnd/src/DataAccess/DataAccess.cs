/*
 * Runs Oracle-style SQL queries and PL/SQL blocks against PostgreSQL through Npgsql, after
 * OracleText has rewritten their text. Query binds parameters by name, can page the rows and
 * copies them into a DataTable. Execute wraps a block in a temporary function, then creates, calls
 * and drops it in one transaction and copies the output values back into the command's attributes
 * by position. Both methods hold Sync, open the connection lazily, and record their outcome in the
 * one shared DBResult through Succeed or Fail, so callers read QueryStatus after each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using Welralin.Fnd.Base;

namespace Welralin.Fnd.DataAccess
{
    public interface IDbAccessIFS
    {
        string CreateSearchUri(string condition, string orderBy, string columns);
        bool GetFoundationUser();
    }

    // The database session of a WelralinDataAccess: runs queries and PL/SQL blocks through ADO.NET
    // (Npgsql, on the stand-in of the ERP database) and keeps the state of the last statement.
    public class DataAccess : IDbAccessIFS, IDisposable
    {
        /// <summary>
        /// Supplies the connection string and the owner that replaces &amp;AO, and receives UserID
        /// from GetFoundationUser.
        /// </summary>
        public WelralinConnection _oConnection;
        /// <summary>
        /// A single instance whose fields are all overwritten by every Query or Execute, so it must
        /// be read before the next statement runs.
        /// </summary>
        public DBResult _result = new DBResult();
        private NpgsqlConnection _db;
        /// <summary>
        /// Gives each temporary function a new name within the session, e.g. welralin_block_1, then
        /// welralin_block_2.
        /// </summary>
        private int _blocks;
        /// <summary>
        /// Held by Query and Execute so that statements on the single connection never interleave.
        /// </summary>
        internal readonly object Sync = new object();

        public DataAccess(WelralinConnection connection)
        {
            _oConnection = connection;
        }

        public DBResult QueryStatus => _result;

        internal bool IsOpen => _db != null && _db.State == ConnectionState.Open;

        /// <summary>
        /// An open connection is reused; a closed or broken one is disposed and replaced by a new
        /// one built from the current connection string.
        /// </summary>
        internal void Open()
        {
            if (IsOpen)
                return;
            _db?.Dispose();
            _db = new NpgsqlConnection(_oConnection.BuildConnectionString());
            _db.Open();
        }

        internal void Close()
        {
            _db?.Dispose();
            _db = null;
        }

        public void Dispose() => Close();

        private void Succeed()
        {
            _result.Success = true;
            _result.LastErrorMessage = string.Empty;
            _result.LastMessage = string.Empty;
            _result.LastMessage2 = string.Empty;
        }

        /// <summary>
        /// For a PostgresException, LastErrorMessage gets only the server text, and LastMessage2
        /// adds the SQLSTATE and the PL/pgSQL context; other exceptions give Message and the full
        /// ToString. LastMessage keeps the statement text.
        /// </summary>
        private void Fail(Exception ex, string statement)
        {
            var pg = ex as PostgresException;
            _result.Success = false;
            _result.LastErrorMessage = pg != null ? pg.MessageText : ex.Message;
            _result.LastMessage2 = pg != null ? string.Format("{0}: {1}{2}", pg.SqlState, pg.MessageText, string.IsNullOrEmpty(pg.Where) ? "" : "\n" + pg.Where) : ex.ToString();
            _result.LastMessage = statement;
            WelralinDebug.Instance.WriteLine("Statement failed: " + _result.LastErrorMessage + "\n" + statement, WELRALINTraceStatus.DBTRACE_ERROR);
        }

        // Oracle keeps an empty string as NULL; binds do the same here.
        private static object BindValue(object value) =>
            value == null || (value is string s && s.Length == 0) ? DBNull.Value : value;

        // Rows of a query, with the column names in capitals as Oracle gives them; null when it fails.
        internal DataTable Query(string sql, IEnumerable<DBSQLParameter> parameters, int maxRows = 0, int skipRows = 0)
        {
            lock (Sync)
            {
                // Starts as the caller's text so that Fail has a statement to report even when the
                // rewrite throws; after the rewrite it holds the PostgreSQL text.
                string text = sql;
                try
                {
                    Open();
                    var binds = new List<string>();
                    text = OracleText.ToQuery(sql, _oConnection.AppOwner, binds);
                    // Example: maxRows 10 and skipRows 20 give LIMIT 10 OFFSET 20; a negative
                    // skipRows becomes 0, and maxRows 0 turns paging off.
                    if (maxRows > 0)
                        text = string.Format("SELECT * FROM ({0}) sq_rows LIMIT {1} OFFSET {2}", text, maxRows, Math.Max(0, skipRows));
                    using (var cmd = new NpgsqlCommand(text, _db))
                    {
                        // Each name found in the text is bound once. The parameter is matched
                        // without its colon and ignoring case, the last duplicate wins, and a name
                        // with no parameter binds NULL.
                        foreach (string name in binds.Distinct(StringComparer.OrdinalIgnoreCase))
                        {
                            var p = parameters?.LastOrDefault(x => string.Equals(x.Name.TrimStart(':'), name, StringComparison.OrdinalIgnoreCase));
                            object value = BindValue(p?.Value);
                            // Strings and NULL go untyped so that the server takes their type from
                            // where they are used; other values keep the type inferred from their
                            // .NET value.
                            cmd.Parameters.Add(value is string || value == DBNull.Value
                                ? new NpgsqlParameter(name, NpgsqlDbType.Unknown) { Value = value }
                                : new NpgsqlParameter(name, value));
                        }
                        using (var reader = cmd.ExecuteReader())
                        {
                            var table = new DataTable();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string name = reader.GetName(i).ToUpperInvariant();
                                // Unnamed expressions come back as ?column?. Those names and
                                // duplicates get their position appended, e.g. ?COLUMN? at 0
                                // becomes COLUMN0 and a second ID at 3 becomes ID3.
                                if (table.Columns.Contains(name) || name == "?COLUMN?")
                                    name = name.Trim('?') + i;
                                table.Columns.Add(name, reader.GetFieldType(i));
                            }
                            while (reader.Read())
                            {
                                var values = new object[reader.FieldCount];
                                reader.GetValues(values);
                                table.Rows.Add(values);
                            }
                            Succeed();
                            return table;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Fail(ex, text);
                    return null;
                }
            }
        }

        // Runs a PL/SQL block: it becomes a temporary PL/pgSQL function whose parameters are the
        // command's attributes; output attributes get the values the block left in them.
        internal bool Execute(DBCommand command)
        {
            lock (Sync)
            {
                string text = command.GetCommand();
                NpgsqlTransaction tx = null;
                try
                {
                    Open();
                    // Attributes are de-duplicated by name, ignoring the colon and case: each
                    // group keeps the place where the name first appears but takes the last
                    // attribute.
                    var attrs = command.Columns.Cast<DBAttribute>().GroupBy(a => a.Name.TrimStart(':').ToLowerInvariant()).Select(g => g.Last()).ToList();
                    string name = "pg_temp.welralin_block_" + (++_blocks);
                    string body = OracleText.ToBlockBody(text, _oConnection.AppOwner);
                    var outs = attrs.Where(a => a.Direction != WELRALINAttrDirection.Input).ToList();
                    // Input attributes become IN parameters and all others INOUT. The bind_ names
                    // match the ones ToBlockBody writes for :NAME, and this order also fixes the
                    // positional @p0, @p1 binds.
                    string signature = string.Join(", ", attrs.Select(a => (a.Direction == WELRALINAttrDirection.Input ? "IN " : "INOUT ") + OracleText.BindName(a.Name.TrimStart(':')) + " " + SqlType(a.Type)));
                    // Without INOUT parameters the function returns void; with them, PL/pgSQL
                    // returns their final values as one row in declaration order.
                    text = string.Format("CREATE FUNCTION {0}({1}){2} LANGUAGE plpgsql AS $welralin$\n{3}\n$welralin$", name, signature, outs.Count == 0 ? " RETURNS void" : "", body);
                    // Create, call and drop share one transaction, so a failure also rolls back
                    // the function, and the commit makes the block's writes stand.
                    tx = _db.BeginTransaction();
                    using (var create = new NpgsqlCommand(text, _db, tx))
                        create.ExecuteNonQuery();
                    using (var call = new NpgsqlCommand(string.Format("SELECT * FROM {0}({1})", name, string.Join(", ", attrs.Select((a, i) => "@p" + i))), _db, tx))
                    {
                        for (int i = 0; i < attrs.Count; i++)
                            call.Parameters.Add(new NpgsqlParameter("p" + i, DbType(attrs[i].Type)) { Value = BindValue(attrs[i].Value) });
                        using (var reader = call.ExecuteReader())
                        {
                            // outs keeps the order of the INOUT parameters, so column i of the row
                            // belongs to outs[i].
                            if (outs.Count > 0 && reader.Read())
                            {
                                for (int i = 0; i < outs.Count; i++)
                                {
                                    object value = reader.GetValue(i);
                                    // A NULL result becomes null for Binary and ATClob and an
                                    // empty string for every other type.
                                    if (value == DBNull.Value)
                                        value = outs[i].Type == WELRALINAttrType.Binary || outs[i].Type == WELRALINAttrType.ATClob ? null : (object)string.Empty;
                                    outs[i].Value = value;
                                }
                            }
                        }
                    }
                    using (var drop = new NpgsqlCommand("DROP FUNCTION " + name, _db, tx))
                        drop.ExecuteNonQuery();
                    tx.Commit();
                    Succeed();
                    return true;
                }
                catch (Exception ex)
                {
                    // An error raised by the rollback is swallowed so that Fail still records the
                    // original exception.
                    try { tx?.Rollback(); } catch (Exception) { }
                    Fail(ex, text);
                    return false;
                }
            }
        }

        /// <summary>
        /// SqlType and DbType must agree: one types the function's parameters and the other the
        /// binds passed to it.
        /// </summary>
        private static string SqlType(WELRALINAttrType type)
        {
            switch (type)
            {
                case WELRALINAttrType.Binary:
                case WELRALINAttrType.ATClob: return "bytea";
                case WELRALINAttrType.Integer: return "integer";
                case WELRALINAttrType.Number: return "numeric";
                case WELRALINAttrType.Date:
                case WELRALINAttrType.TimeStamp: return "timestamp";
                case WELRALINAttrType.Boolean: return "boolean";
                default: return "text";
            }
        }

        private static NpgsqlDbType DbType(WELRALINAttrType type)
        {
            switch (type)
            {
                case WELRALINAttrType.Binary:
                case WELRALINAttrType.ATClob: return NpgsqlDbType.Bytea;
                case WELRALINAttrType.Integer: return NpgsqlDbType.Integer;
                case WELRALINAttrType.Number: return NpgsqlDbType.Numeric;
                case WELRALINAttrType.Date:
                case WELRALINAttrType.TimeStamp: return NpgsqlDbType.Timestamp;
                case WELRALINAttrType.Boolean: return NpgsqlDbType.Boolean;
                default: return NpgsqlDbType.Text;
            }
        }

        public SavedQueryManager.SavedQueries GetSavedQueryManager(string profileId) =>
            new SavedQueryManager.SavedQueries(this, profileId);

        // The condition (and order) of a search link into the ERP client, escaped for its URL.
        public string CreateSearchUri(string condition, string orderBy, string columns)
        {
            // Example: condition "A = 1" and orderBy "B" give "A%20%3D%201%20ORDER%20BY%20B"; a
            // null condition gives only the order part.
            string search = condition ?? string.Empty;
            if (!string.IsNullOrEmpty(orderBy))
                search += " ORDER BY " + orderBy;
            return Uri.EscapeDataString(search);
        }

        // Reads the session's foundation user into the connection (single sign-on).
        public bool GetFoundationUser()
        {
            // &AO becomes the connection's owner. A failed query, no row, or NULL returns false
            // and leaves UserID unchanged.
            var table = Query("SELECT &AO.Fnd_Session_API.Get_Fnd_User() FROM dual", null);
            if (table == null || table.Rows.Count == 0 || table.Rows[0].IsNull(0))
                return false;
            _oConnection.UserID = table.Rows[0][0].ToString();
            return true;
        }
    }
}
