/*
 * Provides the database work for documents. It checks which mail entry ids are recorded as
 * document issue references, and reads, adds and removes links between a document revision and
 * other objects. It also lists reasons for issue per document class and fetches list-of-values
 * column metadata for a view. Most methods first call LogOn and return null, false or an empty
 * list, or do nothing, when it fails; GetReasonForIssueList goes straight to Ada instead. Queries
 * embed values as literals with single quotes doubled, while writes and SetLovProperties pass
 * named bind attributes through ExecuteDbCommand, all prefixed with the connection's AppOwner
 * schema.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Logic.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace JaltaRix
{
    public partial class DataAccess
    {
        #region public memebers

        /// <summary>
        /// Static, so one value is shared by every DataAccess instance; none of these methods reads
        /// it.
        /// </summary>
        public static bool IsOfficeApp { get; set; }

        /// <summary>
        /// Returns the subset of entryIds found in DOC_ISSUE_REFERENCE, rebuilt as DESCRIPTION5
        /// followed by DESCRIPTION4, so an id longer than 100 characters is matched across both
        /// columns. Returns an empty list when logon fails or entryIds is empty. Queries run in
        /// batches, and DISTINCT only removes duplicates within one batch.
        /// </summary>
        public List<string> IsCheckedInMail(List<string> entryIds)
        {
            List<string> entries = new List<string>();
            if (LogOn() && entryIds.Count > 0)
            {
                List<string> tempIds = new List<string>();
                List<string> ids = new List<string>();
                foreach (string id in entryIds)
                {
                    // Ids of 100 characters or less fit in DESCRIPTION5 alone; longer ones are
                    // stored split at 100 characters and need the two-column match below.
                    if (id.Length > 100)
                    {
                        tempIds.Add(id);
                        continue;
                    }
                    ids.Add(id);
                }

                StringBuilder text = new StringBuilder();
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                int startIndex = 0;

                #region first process the smaller entryIds. 
                // Each pass builds and runs one query; startIndex carries on from where the
                // previous batch stopped.
                while (startIndex < ids.Count)
                {
                    text.Length = 0;
                    text.AppendFormat("SELECT DISTINCT DESCRIPTION5 || NVL(DESCRIPTION4, '') AS entryId FROM {0}.DOC_ISSUE_REFERENCE WHERE ", appOwner);
                    text.Append("DESCRIPTION5 IN (");

                    // The length is checked before each append, so a batch always takes at least
                    // one id and may run past 63500 by one entry. For example, 2000 ids of about
                    // 40 characters give roughly 1400 ids in the first query and the rest in a
                    // second.
                    while (text.Length < 63500 && startIndex < ids.Count)
                    {
                        // Single quotes are doubled because the id is embedded as a string
                        // literal.
                        text.AppendFormat("'{0}', ", ids[startIndex].Replace("'", "''"));
                        startIndex++;
                    }

                    // Remove last ', ' and add remainnig ')'
                    text.Length -= 2;
                    // Closes the IN list opened above.
                    text.Append(")");

                    using (var tbl = RunSqlQuery(text.ToString()))
                    {
                        if (tbl != null)
                        {
                            // Rows whose entryId is null are skipped.
                            entries.AddRange(tbl.Rows.Cast<DataRow>()
                                .Where(row => !row.IsNull(0))
                                .Select(row => row[0].ToString()));
                        }
                    }
                }
                #endregion

                #region next process the larger entryIds
                // Reset so the long ids are batched from their own first element.
                startIndex = 0;
                while (startIndex < tempIds.Count)
                {
                    text.Length = 0;
                    text.AppendFormat("SELECT DISTINCT DESCRIPTION5 || NVL(DESCRIPTION4, '') AS entryId FROM {0}.DOC_ISSUE_REFERENCE WHERE ", appOwner);

                    while (text.Length < 63500 && startIndex < tempIds.Count)
                    {
                        // For a 130-character id, the first 100 characters are compared with
                        // DESCRIPTION5 and the remaining 30 with DESCRIPTION4; the pairs are
                        // joined with OR.
                        text.AppendFormat("(DESCRIPTION5 = '{0}' AND DESCRIPTION4 = '{1}') OR ", tempIds[startIndex].Substring(0, 100).Replace("'", "''"), tempIds[startIndex].Substring(100).Replace("'", "''"));
                        startIndex++;
                    }

                    // Remove last ') OR ' and add remainnig ')'
                    text.Length -= 5;
                    // The five removed characters were ") OR " after the last pair, so this
                    // restores that pair's closing parenthesis.
                    text.Append(")");

                    using (var tbl = RunSqlQuery(text.ToString()))
                    {
                        if (tbl != null)
                        {
                            entries.AddRange(tbl.Rows.Cast<DataRow>()
                                .Where(row => !row.IsNull(0))
                                .Select(row => row[0].ToString()));
                        }
                    }
                }
                #endregion

                tempIds = null;
                ids = null;
                text = null;
            }

            return entries;
        }

        /// <summary>
        /// Lists each object connected to the document revision with the logical unit and instance
        /// descriptions from OBJECT_CONNECTION_SYS. Returns null when class, number, sheet or
        /// revision is null or empty, or when logon fails.
        /// </summary>
        public DataTable LoadObjectConnections(WelralinDocumentInfo doc)
        {
            if (string.IsNullOrEmpty(doc.Class) || string.IsNullOrEmpty(doc.No) || string.IsNullOrEmpty(doc.Sheet) || string.IsNullOrEmpty(doc.Rev))
                return null;

            if (LogOn())
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder text = new StringBuilder();
                text.AppendFormat("SELECT {0}.OBJECT_CONNECTION_SYS.Get_Logical_Unit_Description(LU_NAME) LU_NAME_DESC, ", appOwner);
                text.AppendFormat("{0}.OBJECT_CONNECTION_SYS.Get_Instance_Description(LU_NAME, NULL, KEY_REF) INSTANCE_DESC ", appOwner);
                text.AppendFormat("FROM {0}.DOC_REFERENCE_OBJECT ", appOwner);
                // All four key values are embedded as literals with single quotes doubled.
                text.AppendFormat("WHERE DOC_CLASS = '{0}' AND DOC_NO = '{1}' AND DOC_SHEET = '{2}' AND DOC_REV = '{3}' ", doc.Class.Replace("'", "''"), doc.No.Replace("'", "''"), doc.Sheet.Replace("'", "''"), doc.Rev.Replace("'", "''"));
                return RunSqlQuery(text.ToString());
            }

            return null;
        }

        /// <summary>
        /// Same guards as LoadObjectConnections, but the SQL comes from the GetObjectConnections
        /// resource text, whose {AppOwner}, {docClass}, {docNo}, {docSheet} and {docRev}
        /// placeholders are filled in here. StringBuilder.Replace changes every occurrence of a
        /// placeholder.
        /// </summary>
        public DataTable GetObjectConnections(WelralinDocumentInfo doc)
        {
            if (string.IsNullOrEmpty(doc.Class) || string.IsNullOrEmpty(doc.No) || string.IsNullOrEmpty(doc.Sheet) || string.IsNullOrEmpty(doc.Rev))
                return null;

            if (LogOn())
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder text = new StringBuilder(Resources.GetObjectConnections);
                text.Replace("{AppOwner}", appOwner);
                text.Replace("{docClass}", doc.Class.Replace("'", "''"));
                text.Replace("{docNo}", doc.No.Replace("'", "''"));
                text.Replace("{docSheet}", doc.Sheet.Replace("'", "''"));
                text.Replace("{docRev}", doc.Rev.Replace("'", "''"));
                return RunSqlQuery(text.ToString());
            }

            return null;
        }

        /// <summary>
        /// Returns reason codes and descriptions for a document class, ordered by code. No logon
        /// check is made here. A null docclass gives an empty quoted literal in the WHERE clause.
        /// </summary>
        public DataTable GetReasonForIssueList(string docclass)
        {
            string sql = "select REASON_FOR_ISSUE,DESCRIPTION from " + Globals.AGlobal._gConnection.AppOwner + ".DOC_CLASS_REASON_FOR_ISSUE_LOV where Doc_class = '" + (docclass == null ? null : docclass.Replace("'", "''")) + "' order by REASON_FOR_ISSUE";
            // The query has no bind variables, so parameters left on Ada from an earlier call are
            // cleared first.
            Ada.Parameters.Clear();
            return Ada.RunSQLQuery(sql);
        }

        /// <summary>
        /// Links an object, given by logical unit name and key reference, to the document revision
        /// through the AddObjectConnection resource statement, with every value passed as a bind
        /// attribute. Does nothing if logon fails.
        /// </summary>
        public void AddObjectConnection(WelralinDocumentInfo doc, string luName, string keyRef)
        {
            if (LogOn())
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                StringBuilder text = new StringBuilder(Resources.AddObjectConnection);

                // Only key references without "_TYPE_DB" get the extra LIKE check on
                // Key_Ref_Temp_. Otherwise the marker stays in the text as an SQL comment and has
                // no effect.
                if (!keyRef.Contains("_TYPE_DB"))
                {
                    text.Replace("/*CHECK_KEY_REF*/", "AND :KEY_REF_ LIKE Key_Ref_Temp_ ");
                }

                text.Replace("{AppOwner}", appOwner);

                DBCommand command = new DBCommand
                {
                    CommandString = text.ToString()
                };
                command.Columns.Add(new DBAttribute("DOC_CLASS_", doc.Class, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_NO_", doc.No, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_SHEET_", doc.Sheet, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_REV_", doc.Rev, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("LU_NAME_", luName, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("KEY_REF_", keyRef, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                // Category is sent empty and the object type is fixed to VIEW.
                command.Columns.Add(new DBAttribute("CATEGORY_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("OBJ_TYPE_", "VIEW", WELRALINAttrType.String, WELRALINAttrDirection.Input));

                // The recently used list is only updated when the command succeeds.
                if (ExecuteDbCommand(command))
                {
                    UpdateRecentlyUsed(doc);
                }
            }
        }
        /// <summary>
        /// Removes the link through DOC_REFERENCE_OBJECT_API.Remove_Doc_Ref. The result of
        /// ExecuteDbCommand is not checked and, unlike AddObjectConnection, the recently used list
        /// is not updated.
        /// </summary>
        public void RemoveObjectConnection(WelralinDocumentInfo doc, string luName, string keyRef)
        {
            if (LogOn())
            {
                string appOwner = Globals.AGlobal._gConnection.AppOwner;
                string commandString = string.Format("{0}.DOC_REFERENCE_OBJECT_API.Remove_Doc_Ref(:DOC_CLASS_, :DOC_NO_, :DOC_SHEET_, :DOC_REV_, :LU_NAME_, :KEY_REF_);", appOwner);

                DBCommand command = new DBCommand
                {
                    CommandString = commandString
                };
                command.Columns.Add(new DBAttribute("DOC_CLASS_", doc.Class, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_NO_", doc.No, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_SHEET_", doc.Sheet, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("DOC_REV_", doc.Rev, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("LU_NAME_", luName, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                command.Columns.Add(new DBAttribute("KEY_REF_", keyRef, WELRALINAttrType.String, WELRALINAttrDirection.Input));

                ExecuteDbCommand(command);
            }
        }

        /// <summary>
        /// Fetches list-of-values metadata for lov.ViewName in one anonymous PL/SQL block and
        /// passes key names, column names, prompts and the key reference to lov.SetColumns. Returns
        /// true whenever the command runs, whatever values come back. Returns false when logon
        /// fails, lov is null or the command fails.
        /// </summary>
        public bool SetLovProperties(ConnectedView lov)
        {
            if (LogOn() && lov != null)
            {
                // The validity_mode_ argument is passed for every version except 422, 5 and Apps9.
                bool visibleValidityMode = Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersion422 &&
                                        Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersion5 &&
                                        Globals.AGlobal._gConnection.IFSVersion != ADDOIFSVersion.IFSVersionApps9;
                // return_parent_keys is a local PL/SQL variable set to true inside the block, not
                // a bind attribute.
                StringBuilder text = new StringBuilder("declare return_parent_keys boolean; begin return_parent_keys := true; ");

                // Apps9 calls the double-underscore variant, which is also the only one given
                // return_parent_keys_ further on.
                text.Append(Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFSVersionApps9 ? "reference_sys.get_lov_properties__(" : "reference_sys.get_lov_properties_(");
                text.Append("view_name_ => :view_name_, key_names_ => :key_names_, col_names_ => :col_names_, col_prompts_ => :col_prompts_, col_types_ => :col_types_, col_refs_ => :col_refs_, col_db_names_ => :col_db_names_, sort_info_ => :sort_info_");
                
                if (visibleValidityMode)
                    text.Append(", validity_mode_ => :validity_mode_");

                text.Append(Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFSVersionApps9 ? ", return_parent_keys_ => return_parent_keys); " : "); ");
                // After the properties call, the same block looks up the view's logical unit and
                // writes its key reference into key_ref_.
                text.Append("Client_Sys.Get_Key_Reference(:key_ref_, Dictionary_Sys.Get_Logical_Unit(:view_name_, 'VIEW')); end;");

                DBCommand cmd = new DBCommand
                {
                    CommandString = text.ToString()
                };
                // The outputs are read back by position below, so the order of these Columns.Add
                // calls must not change: key names 1, column names 2, prompts 3, db names 6, key
                // reference 8. validity_mode_ is added last so that this optional column does not
                // shift those positions.
                cmd.Columns.Add(new DBAttribute("view_name_", lov.ViewName, WELRALINAttrType.String, WELRALINAttrDirection.Input));
                cmd.Columns.Add(new DBAttribute("key_names_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("col_names_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("col_prompts_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("col_types_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("col_refs_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("col_db_names_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("sort_info_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                cmd.Columns.Add(new DBAttribute("key_ref_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));
                if (visibleValidityMode)
                    cmd.Columns.Add(new DBAttribute("validity_mode_", string.Empty, WELRALINAttrType.String, WELRALINAttrDirection.Output));

                if (ExecuteDbCommand(cmd))
                {
                    // col_types_, col_refs_, sort_info_ and validity_mode_ are bound but never
                    // read.
                    string key_names_ = ((DBAttribute)cmd.Columns[1]).Value.ToString();
                    string col_names_ = ((DBAttribute)cmd.Columns[2]).Value.ToString();
                    string col_prompts_ = ((DBAttribute)cmd.Columns[3]).Value.ToString();
                    string keyRef = ((DBAttribute)cmd.Columns[8]).Value.ToString();

                    string colDbNames = ((DBAttribute)cmd.Columns[6]).Value.ToString();
                    if (!string.IsNullOrEmpty(colDbNames))
                    {
                        foreach (string colDBName in colDbNames.Split(new[] { "^" }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // Drops the last three characters of each "^"-separated db name and
                            // replaces every occurrence of the result in the key names with the
                            // full name. For example, "STATE_DB" turns "STATE" into "STATE_DB".
                            key_names_ = key_names_.Replace(colDBName.Substring(0, colDBName.Length - "_DB".Length), colDBName);
                        }
                    }
                    // If key names, column names or prompts come back empty, the columns are cleared
                    // but the key reference is still applied.
                    if (!string.IsNullOrEmpty(key_names_) && !string.IsNullOrEmpty(col_names_) && !string.IsNullOrEmpty(col_prompts_))
                    {
                        lov.SetColumns(key_names_, col_names_, col_prompts_, keyRef);
                    }
                    else
                    {
                        lov.SetColumns(string.Empty, string.Empty, string.Empty, keyRef);
                    }

                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
