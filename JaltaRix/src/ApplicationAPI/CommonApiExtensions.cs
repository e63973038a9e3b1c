/*
 * Fills a DocumentInfo's connected-object list from the database and reports the outcome through
 * the WelralinCommonApi Result. RowCount and DisplayErrorMessage are reset and the list is emptied
 * before anything else. The query then runs on the shared global data access, with the document's
 * class, number, sheet and revision bound as parameters. Every early return therefore leaves
 * RowCount at zero and the list empty.
 */
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Office;
using Welralin.Fnd.Logic.Properties;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>The object-connection lookup the host adapters run through WelralinCommonApi (it fills 012's DocumentInfo).</summary>
    public static class CommonApiExtensions
    {
        /// <summary>Reads the document's object connections into info.ConnectedObjectsList; Result.RowCount is their number.</summary>
        public static void GetConnectedObjects(this WelralinCommonApi api, ref DocumentInfo info)
        {
            api.Result.RowCount = 0;
            api.Result.DisplayErrorMessage = string.Empty;
            info.ConnectedObjectsList.Clear();
            WelralinGlobals globals = WelralinGlobals.Instance();
            if (globals._gDbAccess == null || globals._gConnection == null) return;
            // The owner name is spliced into the SQL text. Each quoted key placeholder, quotes
            // included, becomes a bind variable such as :DOC_NO, whose value comes from the
            // parameters added below.
            string sql = Resources.GetObjectConnections.Replace("{AppOwner}", globals._gConnection.AppOwner)
                .Replace("'{docClass}'", ":DOC_CLASS").Replace("'{docNo}'", ":DOC_NO").Replace("'{docSheet}'", ":DOC_SHEET").Replace("'{docRev}'", ":DOC_REV");
            // The parameter collection belongs to the shared global access object, so it is
            // cleared before this query's four values are added.
            globals._gDbAccess.Parameters.Clear();
            globals._gDbAccess.Parameters.Add(new DBSQLParameter("DOC_CLASS", info.DocClass));
            globals._gDbAccess.Parameters.Add(new DBSQLParameter("DOC_NO", info.DocNumber));
            globals._gDbAccess.Parameters.Add(new DBSQLParameter("DOC_SHEET", info.DocSheet));
            globals._gDbAccess.Parameters.Add(new DBSQLParameter("DOC_REV", info.DocRevision));
            DataTable table = globals._gDbAccess.RunSQLQuery(sql);
            // The status is read from the access object after the query, so it describes this run.
            // Its LastMessage2 is preferred for display, with LastErrorMessage used when that is
            // empty.
            DBResult status = globals._gDbAccess.DataAccess._result;
            if (table == null || !status.Success)
            {
                api.Result.DisplayErrorMessage = status.LastMessage2 == string.Empty ? status.LastErrorMessage : status.LastMessage2;
                return;
            }
            foreach (DataRow row in table.Rows)
                info.ConnectedObjectsList.Add(new WelralinConnectedObjects
                {
                    Lu_Name = row["LU_NAME"].ToString(), Key_Ref = row["KEY_REF"].ToString(),
                    LuDescription = row["LU_DESCRIPTION"].ToString(), InstanceDescription = row["INSTANCE_DESCRIPTION"].ToString(),
                });
            // RowCount is set only after every row has become a WelralinConnectedObjects entry, so
            // it equals the list's length.
            api.Result.RowCount = table.Rows.Count;
        }
    }
}
