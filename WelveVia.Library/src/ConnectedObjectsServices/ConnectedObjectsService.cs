/*
 * Builds and runs SQL for browsing objects that can be connected, through the shared
 * DataAccessSingelton, and shapes the results into lists, folder trees, counts and recently used
 * entries. Column metadata for each object is loaded once per object name and kept in a static
 * cache. Saved queries are cached per name and handed out as copies, and the whole cache is
 * dropped when the connection's environment changes. ComposeSelectQuery returns a statement and
 * sets ColumnsConditions, and the caller stores that statement in Query before GetQueryResult,
 * GetFirstLevelFolders or GetFolderChildren read it. Column filters become SQL through
 * FilterManager, and a WPF dialog asks for values when a filter holds &name tokens. When the data
 * layer records a last error it is thrown as an Exception; otherwise a failed load yields null.
 */
namespace WelveVia.Library.ConnectedObjectsServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;

    using Welralin.Fnd.Base;
    using Welralin.Fnd.DataAccess;
    using Welralin.Fnd.DataAccess.SavedQueryManager;
    using Welralin.GUI.WPF;
    using JaltaRix.Helpers.Assertions;

    using WelveVia.Library.ConnectedObjectsServices.Entites;
    using WelveVia.Library.ConnectedObjectsServices.Helpers;
    using WelveVia.Library.Entities;
    using WelveVia.Library.FindDocumentService;

    public class ConnectedObjectsService
    {
        /// <summary>
        /// Table of all connectable objects, filled lazily by GetAllConnectableObjectsDataTable and
        /// shared by every instance.
        /// </summary>
        private static DataTable _cachedAllConnectableObjects = null;

        /// <summary>
        /// Connected objects used for documents; GetConnectedObjectsUsedForDocumentList reloads it
        /// whenever the connection's DB locale differs from Locale.
        /// </summary>
        private static DataTable _cachedConnectedObjectsUsedForDocument = null;

        /// <summary>
        /// Environment that SavedQueriesCache was filled for; GetSavedQueriesList empties the cache
        /// when the connection reports a different one.
        /// </summary>
        private static string currentEnvironment;

        /// <summary>
        /// Default company and site, overwritten by GetColumnConditions each time a company or
        /// contract filter is requested; being static, the last values are visible to every
        /// instance.
        /// </summary>
        public static String userCompany = null;
        public static String userSite = null;
        /// <summary>
        /// DB locale that _cachedConnectedObjectsUsedForDocument was loaded under.
        /// </summary>
        private static String Locale;

        /// <summary>
        /// Each entry maps a folder-like view onto the columns the tree code reads: ParentFolderId
        /// and FolderId link a row to its parent, FolderName and FolderDescription give name and
        /// label, and Mode names the column whose value IsReadOnly tests. A DOC_FOLDER row is
        /// locked when that value is "1", a DOC_SUBJECT row when it is anything but "A", and an
        /// EQUIPMENT_OBJECT row never.
        /// </summary>
        public readonly TreeFolderDefinition[] TreeDefinition = new[]
        {
                                                                             new TreeFolderDefinition
                                                                                 {
                                                                                     ViewName = "DOC_FOLDER",
                                                                                     ParentFolderId = "PARENT_FOLDER_SEQUENCE",
                                                                                     FolderId = "FOLDER_SEQUENCE",
                                                                                     FolderName = "FOLDER_NAME",
                                                                                     FolderDescription = "DESCRIPTION",
                                                                                     FilterDescription = "NVL(instr(DESCRIPTION,'{0}'), 0) = 0",
                                                                                     Mode = "READ_ONLY",
                                                                                     ReadOnlyExpression = "NVL(READ_ONLY, '0') = '1'",
                                                                                     CreateStructure = false,
                                                                                     IsReadOnly = delegate(string val) { return val == "1"; }
                                                                                 },
                                                                             new TreeFolderDefinition
                                                                                 {
                                                                                     ViewName = "DOC_SUBJECT",
                                                                                     ParentFolderId = "PARENT_SUBJECT_NO",
                                                                                     FolderId = "SUBJECT_NO",
                                                                                     FolderName = "SUBJECT_NAME",
                                                                                     FolderDescription = "DESCRIPTION",
                                                                                     FilterDescription = "NVL(instr(DESCRIPTION,'{0}'), 0) = 0",
                                                                                     Mode = "SUBJECT_MODE_DB",
                                                                                     ReadOnlyExpression = "SUBJECT_MODE_DB <> 'A'",
                                                                                     CreateStructure = false,
                                                                                     IsReadOnly = delegate(string val) { return val != "A"; }
                                                                                 },
                                                                             new TreeFolderDefinition
                                                                                 {
                                                                                     ViewName = "EQUIPMENT_OBJECT",
                                                                                     ParentFolderId = "SUP_MCH_CODE",
                                                                                     FolderId = "MCH_CODE",
                                                                                     FolderName = "MCH_CODE",
                                                                                     FolderDescription = "MCH_NAME",
                                                                                     FilterDescription = string.Empty,
                                                                                     Mode = "OPERATIONAL_STATUS_DB",
                                                                                     ReadOnlyExpression = string.Empty,
                                                                                     CreateStructure = false,
                                                                                     IsReadOnly = delegate(string val) { return false; }
                                                                                 },
                                                                         };

        /// <summary>
        /// Keyed by ConnectedObject.ObjectNameValue and shared by all instances; filled by
        /// GetInformationAbout, changed by UpdateMostRecentlyUsedFor and emptied only by
        /// ClearCache.
        /// </summary>
        private static readonly Dictionary<string, ConnectedObjectInformation> ConnectedObjectInformationsCache = new Dictionary<string, ConnectedObjectInformation>();

        /// <summary>
        /// Keyed by luName alone; callers get copies from CopyList, so assigning properties on a
        /// returned query leaves the cached one unchanged.
        /// </summary>
        private static readonly Dictionary<string, List<SavedQuery>> SavedQueriesCache = new Dictionary<string, List<SavedQuery>>();

        /// <summary>
        /// Child query for equipment objects holding the {PARENT_NODE_CONDITION} placeholder; set
        /// by ComposeSelectQuery when the tree folder's view is EQUIPMENT_OBJECT and read by
        /// GetFolderChildren on request.
        /// </summary>
        protected string TemplateSelectForEquipmentObjectChildren;

        /// <summary>
        /// Statement run by GetQueryResult and the folder methods; ComposeSelectQuery returns its
        /// statement without storing it here, so the caller assigns it.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Column names of the last result set, written after every successful GetQueryResult;
        /// JoinQueryColumnsWith throws while it is still null.
        /// </summary>
        public IList<string> QueryColumns { get; set; }

        /// <summary>
        /// Conditions last built by GetColumnConditions through ComposeSelectQuery or
        /// ComposeCountQuery; ComposeSelectQuery can reuse them and GetFolderChildren adds them to
        /// equipment child queries.
        /// </summary>
        public List<string> ColumnsConditions { get; set; }

        // Clears the cached connected object information.
        public static void ClearCache()
        {
            // Only the column information cache is emptied; saved queries and the two static
            // tables are kept.
            ConnectedObjectInformationsCache.Clear();
        }

        /// <summary>
        /// Returns one ConnectedObject per row, built from the row's first three fields, or null
        /// when no table loads and the data layer records no error.
        /// </summary>
        public static IList<ConnectedObject> GetAllConnectableObjectsList()
        {
            // Clearing the cached table first makes every call reload it from the database, so the
            // static cache only spares repeated loads within GetAllConnectableObjectsDataTable
            // itself.
            _cachedAllConnectableObjects = null;
            var allConnectableObjects = GetAllConnectableObjectsDataTable();

            if (allConnectableObjects == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }
            var list = (
                from DataRow row in allConnectableObjects.Rows 
                select new ConnectedObject(row.ItemArray[0].ToString(), row.ItemArray[1].ToString(), row.ItemArray[2].ToString())).ToList();
            return list;
        }

        /// <summary>
        /// Serves the cached table while the DB locale is unchanged, so the list follows the
        /// language the data was loaded in; each row's first three fields become a ConnectedObject.
        /// </summary>
        public static IList<ConnectedObject> GetConnectedObjectsUsedForDocumentList()
        {
            if (_cachedConnectedObjectsUsedForDocument == null || Locale != JaltaRix.Globals.AGlobal._gConnection.DBLocale)
            {
                // Locale is recorded before the load, but a null table leaves the cache empty, so
                // a failed load is retried on the next call anyway.
                Locale = JaltaRix.Globals.AGlobal._gConnection.DBLocale;
                _cachedConnectedObjectsUsedForDocument = DataAccessSingelton.Instance.LoadObjectConnectionDataTable();
                if (_cachedConnectedObjectsUsedForDocument == null)
                {
                    if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                        throw new Exception(DataAccessSingelton.Instance.GetLastError());
                    return null;
                }
            }
            var list = (
                from DataRow row in _cachedConnectedObjectsUsedForDocument.Rows
                select new ConnectedObject(row.ItemArray[0].ToString(), row.ItemArray[1].ToString(), row.ItemArray[2].ToString())).ToList();
            return list;
        }

        /// <summary>
        /// Paged run of Query: count and startIndex go to RunSqlQuery in that order. Returns null
        /// when Query is empty, or when nothing loads without an error.
        /// </summary>
        public IList<DataRowView> GetQueryResult(int startIndex, int count)
        {
            if (string.IsNullOrEmpty(Query))
                return null;
            var tableResult = DataAccessSingelton.Instance.RunSqlQuery(Query, count, startIndex);
            if (tableResult == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }

            var resultList = new List<DataRowView>();
            // A DataTable's IListSource list is its default view, whose items are DataRowView, so
            // each returned item wraps one result row.
            resultList.AddRange(AssertionHelper.AssertCast<DataRowView>(((IListSource)tableResult).GetList()));

            // Column names are recorded after every run so JoinQueryColumnsWith matches the latest
            // result set.
            SetQueryColumns(tableResult);


            return resultList;
        }


        /// <summary>
        /// Runs the whole of Query without paging; otherwise it behaves like the paged overload.
        /// </summary>
        public IList<DataRowView> GetQueryResult()
        {
            if (string.IsNullOrEmpty(Query))
                return null;
            var tableResult = DataAccessSingelton.Instance.RunSqlQuery(Query);
            if (tableResult == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }

            var resultList = new List<DataRowView>();
            resultList.AddRange(AssertionHelper.AssertCast<DataRowView>(((IListSource)tableResult).GetList()));

            SetQueryColumns(tableResult);


            return resultList;
        } 

        /// <summary>
        /// Keeps those columns whose Name occurs in QueryColumns, in the order of columnsToJoin;
        /// for example columns A, B, C against query columns B, C, D give B, C. QueryColumns must
        /// have been set by a GetQueryResult call first.
        /// </summary>
        public List<ConnectedObjectColumn> JoinQueryColumnsWith(IEnumerable<ConnectedObjectColumn> columnsToJoin)
        {
            if (columnsToJoin == null)
                throw new NullReferenceException("columnsToJoin");
            if (QueryColumns == null)
                throw new NullReferenceException("QueryColumns");
            return columnsToJoin.Where(column => QueryColumns.Contains(column.Name)).ToList();
        }

        /// <summary>
        /// Rebuilds the key reference as "KEY=value^" per key and the description as "KEY: value,
        /// "; keys ORDER_NO = 10 and LINE_NO = 2 give "ORDER_NO=10^LINE_NO=2^" and "ORDER_NO: 10,
        /// LINE_NO: 2". Returns true when any key is absent from the row's table.
        /// </summary>
        public bool SetKeyRefFromDataRowFor(ConnectedObject connectedObject, DataRow row)
        {
            connectedObject.ObjectKeyValue = string.Empty;
            connectedObject.ObjectKeyDescription = string.Empty;
            var missing = false;
            foreach (var key in connectedObject.KeyNames)
            {
                if (!row.Table.Columns.Contains(key))
                {
                    missing = true;
                    // An absent key is skipped, so the reference then holds only the keys the row
                    // has.
                    continue;
                }
                connectedObject.ObjectKeyValue += string.Format("{0}={1}^", key, row[key]);
                connectedObject.ObjectKeyDescription += string.Format("{0}: {1}, ", key, row[key]);
            }
            // TrimEnd treats ", " as a set of characters, so it strips every trailing comma and
            // space, including any that end the last value itself.
            connectedObject.ObjectKeyDescription = connectedObject.ObjectKeyDescription?.TrimEnd(", ".ToCharArray());
            return missing;
        }

        /// <summary>
        /// Returns a statement for the object: the saved query's SQL when it yields any, otherwise
        /// one built from the columns and filter conditions. Returns null when the parameter dialog
        /// is cancelled. In tree mode the statement may keep a {PARENT_NODE_CONDITION} placeholder
        /// for the folder methods.
        /// </summary>
        public string ComposeSelectQuery(
            SavedQuery savedQuery, 
            ConnectedObject connectedObject, 
            bool isMatchCase, 
            bool useCompanyFilter, 
            bool useContractFilter, 
            string folderFilter, 
            TreeFolderDefinition treeFolder, 
            bool buildSelectForTreeView, 
            string builtinQuery, 
            bool recreateConditions = true, 
            bool topNodesOnly = true)
        {
            if (savedQuery != null)
            {
                // The saved query's SQL is generated for the application owner and passes through
                // Replace_Stmt_Value like a built statement; an empty result falls through to the
                // built query.
                var savedQueryStatement = savedQuery.GenerateSqlStatement(JaltaRix.Globals.AGlobal._gConnection.AppOwner);
                if (!string.IsNullOrEmpty(savedQueryStatement))
                    return DataAccessSingelton.Instance.Replace_Stmt_Value(savedQueryStatement);
            }
            // Without defined columns every column is selected, so the Mode column and key columns
            // come along anyway.
            var columns = "*";
            if(connectedObject.Columns.Any())
            {
                string objid = String.Empty;
                // The row key column depends on the version: OBJID for versions 7 and 8, otherwise
                // OBJKEY, or both for DOC_FOLDER.
                if(JaltaRix.Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS_VERSION_7 ||
                   JaltaRix.Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.WELRALIN_IFS_VERSION_8)
                {
                    objid = "OBJID";
                }
                else
                {
                    objid = "OBJKEY";
                    if(connectedObject.BaseViewName.ToUpper() == "DOC_FOLDER")
                    {
                        objid = "OBJID, OBJKEY";
                    }
                }
                // The key column is added only when ViewName equals MruViewName, and the tree
                // folder's Mode column so IsReadOnly can read it. Columns DOC_NO, TITLE on version
                // 7 with the DOC_FOLDER definition give "DOC_NO, TITLE, OBJID, READ_ONLY".
                columns = string.Join(", ", connectedObject.Columns.Select(s => s.Name))
                        + (connectedObject.ViewName.Equals(connectedObject.MruViewName) ? ", " + objid : string.Empty)
                        + (treeFolder != null ? ", " + treeFolder.Mode : string.Empty);
            }
            // With recreateConditions false the previous ColumnsConditions are reused, so the
            // parameter dialog is not shown again; a null from GetColumnConditions means it was
            // cancelled.
            ColumnsConditions = recreateConditions ? GetColumnConditions(connectedObject, isMatchCase, useCompanyFilter, useContractFilter) : ColumnsConditions;
            if (ColumnsConditions == null)
                return null;
            // Produces "SELECT cols FROM owner.view"; DISTINCT is added only in tree mode when
            // there are column conditions.
            var selectQuery = new StringBuilder(string.Format("SELECT {1} FROM {2}.{0}", connectedObject.ViewName, (buildSelectForTreeView && treeFolder != null && ColumnsConditions.Any() ? "DISTINCT " + columns : columns), JaltaRix.Globals.AGlobal._gConnection.AppOwner));
            if (buildSelectForTreeView && treeFolder != null)
            {
                bool hasAndCondition = false;
                // With topNodesOnly false the parent column is not restricted at all, and the
                // folder methods find no placeholder to replace.
                if (topNodesOnly)
                {
                    // The parent condition is left as a placeholder; GetFirstLevelFolders puts "is
                    // NULL" in its place and GetFolderChildren puts "= 'id'".
                    selectQuery.AppendFormat(" WHERE {0} {1}", treeFolder.ParentFolderId, "{PARENT_NODE_CONDITION}");
                    hasAndCondition = true;
                }
                // folderFilter joins the statement only in tree mode; the other branches leave it
                // out.
                if (!string.IsNullOrEmpty(folderFilter))
                {
                    if (hasAndCondition)
                        selectQuery.AppendFormat(" AND {0}", folderFilter);
                    else
                        selectQuery.AppendFormat(" WHERE {0}", folderFilter);
                    hasAndCondition = true;
                }
                if (ColumnsConditions.Count > 0)
                {
                    if (hasAndCondition)
                        selectQuery.Append(" AND ");
                    else
                        selectQuery.Append(" WHERE ");
                    selectQuery.Append(string.Join(" AND ", ColumnsConditions.ToArray()));
                }
            }
            else
                if(!string.IsNullOrEmpty(builtinQuery))
                {
                    // The built-in query is used as the source of the select
                    selectQuery.Clear();
                    // The whole statement, column list and owner included, is replaced by
                    // builtinQuery wrapped as a subquery, so the column conditions apply to the
                    // subquery's columns.
                    selectQuery.AppendFormat("SELECT * FROM ({0})", builtinQuery);

                    if(ColumnsConditions.Any())
                    {
                        selectQuery.AppendFormat(" WHERE {0}", String.Join(" AND ", ColumnsConditions.ToArray()));
                    }
                }
                else
                    if (ColumnsConditions.Any())
                        selectQuery.AppendFormat(" WHERE {0}", string.Join(" AND ", ColumnsConditions.ToArray()));
            // Sorting uses the second column.
            if (connectedObject.Columns.Count > 1)
                selectQuery.AppendFormat(" ORDER BY {0}", connectedObject.Columns[1].Name);
            else if (connectedObject.BaseViewName.ToUpper() == "DOC_FOLDER")
            {
                // Only with at most one column: DOC_FOLDER sorts by FOLDER_NAME and CC_CASE by
                // CASE_ID; the ORDER BY is appended after a built-in subquery as well.
                selectQuery.AppendFormat(" ORDER BY FOLDER_NAME");
            }
            else if (connectedObject.BaseViewName.ToUpper() == "CC_CASE")
            {
                selectQuery.AppendFormat(" ORDER BY CASE_ID");
            }
            // The equipment template is kept on the instance so GetFolderChildren can use it when
            // asked for the template.
            if (treeFolder != null && treeFolder.ViewName == "EQUIPMENT_OBJECT")
            {
                // The template uses the same conditions and folder filter as the main statement,
                // turned into a hierarchical query.
                TemplateSelectForEquipmentObjectChildren = ComposeSelectTemplateForEquipmentObjectChildren(ColumnsConditions, folderFilter, treeFolder);
            }
            // Replace_Stmt_Value is the last step for every built statement.
            return DataAccessSingelton.Instance.Replace_Stmt_Value(selectQuery.ToString());
        }

        /// <summary>
        /// Returns cached information when the object name was seen before. Otherwise
        /// SUPPLIER_CUSTOMER_LOV is described from its view columns and every other object from its
        /// object connection entry, and the result is cached.
        /// </summary>
        public ConnectedObjectInformation GetInformationAbout(ConnectedObject connectedObject)
        {
            if (ConnectedObjectInformationsCache.ContainsKey(connectedObject.ObjectNameValue))
                return ConnectedObjectInformationsCache[connectedObject.ObjectNameValue];
            JaltaRix.ConnectedObjectProperties ifsConnectedObject;
            if (connectedObject.ViewName == "SUPPLIER_CUSTOMER_LOV")
                ifsConnectedObject = DataAccessSingelton.Instance.LoadViewColumns(connectedObject.ViewName);
            else
                ifsConnectedObject = DataAccessSingelton.Instance.LoadObjectConnectionColumns(connectedObject.ObjectNameValue);
            if (ifsConnectedObject == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                {
                    var error = DataAccessSingelton.Instance.GetLastError();
                    // A "View missing OBJKEY" error is replaced by the resource message, formatted
                    // with the object name and view name.
                    if (error.Contains("View missing OBJKEY"))
                        error = string.Format(WelveVia.Library.Properties.Resources.msgObjectNotAvailable_Text, connectedObject.ObjectNameValue, connectedObject.ViewName);
                    throw new Exception(error);
                }
                return null;
            }

            // Type metadata is parsed before the columns so each column can receive its entry as
            // it is created.
            var metadataForIfsColumns = ParseIfsMetadata(ifsConnectedObject.ColNames, ifsConnectedObject.ColTypes);

            var lucObject = new ConnectedObjectInformation
                                {
                                    Columns = new List<ConnectedObjectColumn>(),
                                    KeyNames = ifsConnectedObject.KeyNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                                    MruObjIds = ifsConnectedObject.MruObjIds,
                                    ViewName = ifsConnectedObject.ViewName,
                                    MruColumns = new List<ConnectedObjectColumn>(),
                                    MruKeyNames = ifsConnectedObject.MruKeyNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                                    MruViewName = ifsConnectedObject.MruViewName,
                                    BaseViewName = ifsConnectedObject.BaseViewName
                                };
            var columnNames = ifsConnectedObject.ColNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var columnPrompts = ifsConnectedObject.ColPromts.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);

            // Names and prompts pair up by position and extras are ignored: 5 names with 4 prompts
            // give 4 columns.
            var length = Math.Min(columnNames.Length, columnPrompts.Length);
            // Metadata is used only when its entry count equals the paired length. Names "A,B,C"
            // with three prompts and three types qualify; with two prompts the length is 2, not 3,
            // and no column gets metadata.
            bool metaDataAvailableForRestrictions = 
                        metadataForIfsColumns != null
                    && metadataForIfsColumns.Count == length;
            for (var i = 0; i < length; i++)
            {
                var con = new ConnectedObjectColumn(columnNames[i], columnPrompts[i]);

                if(metaDataAvailableForRestrictions)
                {
                    if(metadataForIfsColumns.TryGetValue(columnNames[i], out ConnectedObjectColumnMetadata metadataForIfsColumn)
                        && metadataForIfsColumn != null)
                    {
                        con.FilterValueMetadata = metadataForIfsColumn;
                    }
                }

                // Columns with empty names are dropped after metadata lookup, so they never reach
                // the list.
                if (!string.IsNullOrEmpty(con.Name))
                    lucObject.Columns.Add(con);
            }

            // Recently used columns pair up the same way but carry no type metadata.
            var mruColumnNames = ifsConnectedObject.MruColNames.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var mruColumnPrompts = ifsConnectedObject.MruColPromts.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
            length = Math.Min(mruColumnNames.Length, mruColumnPrompts.Length);
            for (var i = 0; i < length; ++i)
            {
                var con = new ConnectedObjectColumn(mruColumnNames[i], mruColumnPrompts[i]);
                if (!string.IsNullOrEmpty(con.Name))
                    lucObject.MruColumns.Add(con);
            }

            // Stored under the name checked at the top, so later calls for this object skip the
            // database until ClearCache.
            ConnectedObjectInformationsCache.Add(connectedObject.ObjectNameValue, lucObject);
            return lucObject;
        }

        /// <summary>
        /// Names are comma-separated and types caret-separated, each type being
        /// "TYPE(length)/QUALIFIER"; returns null when either string is empty or the counts differ.
        /// Unlike the column split, empty names are kept, and a repeated name makes Add throw.
        /// </summary>
        private Dictionary<string, ConnectedObjectColumnMetadata> ParseIfsMetadata(string names, string types)
        {
            if (string.IsNullOrEmpty(names) || string.IsNullOrEmpty(types)) return null;

            var ifsArrayNames = names.Split(new[] { ',' });
            var ifsArrayTypesMetadata = types.Split(new[] { '^' });

            if (ifsArrayNames.Length != ifsArrayTypesMetadata.Length) return null;

            var metadataForIfsColumns = new Dictionary<string, ConnectedObjectColumnMetadata>(ifsArrayNames.Length);
            for (var i = 0; i < ifsArrayNames.Length; i++)
            {
                var ifsAttributeName = ifsArrayNames[i];
                // "STRING(20)/UPPERCASE" splits into "STRING(20)" and "UPPERCASE".
                var ifsAttributeMetadata = ifsArrayTypesMetadata[i].Split(new[] { '/' });
                var attributeMetadata = ParseFieldMetadata(ifsAttributeMetadata);
                metadataForIfsColumns.Add(ifsAttributeName, attributeMetadata);
            }

            return metadataForIfsColumns;
        }

        /// <summary>
        /// Passes the data layer's recently used entries through without caching.
        /// </summary>
        public IList<WelralinConnectionObject> GetInformationAboutAll()
        {
            return DataAccessSingelton.Instance.GetRecentlyUsedWithProfileEntries();            
        }

        /// <summary>
        /// Serves the cached list while the environment is unchanged; a new environment clears
        /// every entry. baseViewName only matters when the list is loaded.
        /// </summary>
        public List<SavedQuery> GetSavedQueriesList(string luName, string baseViewName)
        {
            if (currentEnvironment == JaltaRix.Globals.AGlobal._gConnection.Environment)
            {
                if (SavedQueriesCache.ContainsKey(luName))
                    return CopyList(SavedQueriesCache[luName]);
            }
            else
                SavedQueriesCache.Clear();
            var savedQueries = DataAccessSingelton.Instance.GetSavedQueries(luName, baseViewName);
            // A null result is stored too, so the same luName keeps returning null until the
            // environment changes.
            SavedQueriesCache[luName] = savedQueries;
            // Recorded after the load so the next call compares against the environment the cache
            // now belongs to.
            currentEnvironment = JaltaRix.Globals.AGlobal._gConnection.Environment;
            return CopyList(SavedQueriesCache[luName]);
        }

        /// <summary>
        /// Creates a new SavedQuery for each entry with the listed properties copied; returns null
        /// for a null list.
        /// </summary>
        private static List<SavedQuery> CopyList(List<SavedQuery> list)
        {
            if (list == null)
                return null;
            var copy = new List<SavedQuery>();
            foreach (SavedQuery savedQuery in list)
            {
                var savedQueryCopy = new SavedQuery
                {
                    Condition = savedQuery.Condition,
                    DataSourceName = savedQuery.DataSourceName,
                    Entity = savedQuery.Entity,
                    GeneratedOrderBySql = savedQuery.GeneratedOrderBySql,
                    GeneratedWhereSql = savedQuery.GeneratedWhereSql,
                    Global = savedQuery.Global,
                    Key = savedQuery.Key,
                    Mode = savedQuery.Mode,
                    Name = savedQuery.Name,
                    Note = savedQuery.Note,
                    Process = savedQuery.Process,
                    ProfileSection = savedQuery.ProfileSection,
                    SearchSource = savedQuery.SearchSource,
                    TargetTableName = savedQuery.TargetTableName
                };
                copy.Add(savedQueryCopy);
            }
            return copy;
        }

        /// <summary>
        /// Runs the count statement: the first row's first field becomes Total and a second row's
        /// becomes Locked. Values parse as float and truncate, so "12" gives 12. Returns null for
        /// an empty statement or a failed load without error.
        /// </summary>
        public TotalResultCount GetResultCount(SavedQuery savedQuery, ConnectedObject connectionView, string folderFilter, bool isMatchCase, bool useCompanyFilter, bool useContractFilter)
        {
            TotalResultCount count = null;
            var query = ComposeCountQuery(savedQuery, connectionView, folderFilter, isMatchCase, useCompanyFilter, useContractFilter);
            if (string.IsNullOrEmpty(query))
                return null;

            using (var result = DataAccessSingelton.Instance.RunSqlQuery(query))
            {
                if (result == null)
                {
                    if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                        throw new Exception(DataAccessSingelton.Instance.GetLastError());
                    return null;
                }
                count = new TotalResultCount();
                float tempcount;
                if (result.Rows.Count > 0)
                {
                    // A failed parse leaves tempcount at 0, so Total becomes 0.
                    float.TryParse(result.Rows[0][0].ToString(), out tempcount);
                    count.Total = (int)tempcount;
                }
                if (result.Rows.Count > 1)
                {
                    float.TryParse(result.Rows[1][0].ToString(), out tempcount);
                    count.Locked = (int)tempcount;
                }
            }
            return count;
        }

        /// <summary>
        /// A saved query with a Name contributes only its generated WHERE text; otherwise
        /// conditions are built as for the select. Returns null without a view name or when the
        /// parameter dialog is cancelled.
        /// </summary>
        private string ComposeCountQuery(SavedQuery savedQuery, ConnectedObject connectedObject, string folderFilter, bool isMatchCase, bool useCompanyFilter, bool useContractFilter)
        {
            if (string.IsNullOrEmpty(connectedObject?.ViewName))
                return null;
            var countQuery = new StringBuilder("SELECT COUNT(*) FROM " + connectedObject.ViewName);
            // Here a saved query counts when it has a Name, whereas ComposeSelectQuery tests the
            // SQL it generates.
            if (savedQuery?.Name != null)
            {
                var whereSql = savedQuery.GeneratedWhereSql;
                if (!string.IsNullOrEmpty(whereSql))
                    countQuery.AppendFormat(" WHERE {0}", whereSql);
                return DataAccessSingelton.Instance.Replace_Stmt_Value(countQuery.ToString());
            }
            // ColumnsConditions is overwritten here and folderFilter is appended to that same
            // list, so later readers of ColumnsConditions see the filter included.
            ColumnsConditions = GetColumnConditions(connectedObject, isMatchCase, useCompanyFilter, useContractFilter);
            if (ColumnsConditions == null)
                return null;
            if (!string.IsNullOrEmpty(folderFilter))
                ColumnsConditions.Add(folderFilter);
                        
            if (ColumnsConditions.Any())
                countQuery.AppendFormat(" WHERE {0}", string.Join(" AND ", ColumnsConditions.ToArray()));
                        
            return DataAccessSingelton.Instance.Replace_Stmt_Value(countQuery.ToString());            
        }

        /// <summary>
        /// Replaces the placeholder with "is NULL" so only rows without a parent are returned as
        /// roots; Query must come from a tree-mode ComposeSelectQuery with topNodesOnly, or it runs
        /// unchanged.
        /// </summary>
        public List<TreeViewFolderItem> GetFirstLevelFolders(TreeFolderDefinition treeFolderDefinition, bool displayFolderDescription)
        {
            if (string.IsNullOrEmpty(Query))
                return null;
            var folders = Query.Replace("{PARENT_NODE_CONDITION}", "is NULL");
            List<TreeViewFolderItem> roots = null;
            var result = DataAccessSingelton.Instance.RunSqlQuery(folders);
            if (result == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }
            roots = new List<TreeViewFolderItem>();
            foreach (DataRow row in result.Rows)
            {
                // The Mode column must be in the result; ComposeSelectQuery adds it when columns
                // are listed.
                var readOnly = treeFolderDefinition.IsReadOnly.Invoke(row[treeFolderDefinition.Mode].ToString());
                var folderName = row[treeFolderDefinition.FolderName].ToString();
                // The description is the label only when asked for, present as a column and
                // non-empty; otherwise the folder name is.
                var folderLabel = displayFolderDescription && result.Columns.Contains(treeFolderDefinition.FolderDescription) && !string.IsNullOrEmpty(row[treeFolderDefinition.FolderDescription].ToString()) ? row[treeFolderDefinition.FolderDescription].ToString() : folderName;
                var folder = new TreeViewFolderItem(folderName, folderLabel, row) { IsLocked = readOnly };
                // Each folder starts with a single null child; its real children come from
                // GetFolderChildren.
                folder.ChildrenFolders.Add(null);
                roots.Add(folder);
            }
            return roots;
        }

        /// <summary>
        /// The parent condition becomes "= 'id'" with quotes doubled, so O'Neil gives = 'O''Neil'.
        /// Throws when folderId or Query is empty.
        /// </summary>
        public List<TreeViewFolderItem> GetFolderChildren(string folderId, TreeFolderDefinition treeFolderDefinition, bool displayFolderDescription, bool useTemplateOfSelectForEquipmentObject = false)
        {
            if (string.IsNullOrEmpty(folderId))
                throw new NoNullAllowedException("Folder is not assigned");
            if (string.IsNullOrEmpty(Query))
                throw new NoNullAllowedException("Query is not composed");
            string condition = string.Format("= '{0}'", folderId.Replace("'", "''"));
            // "is not null" in Query is turned back into the placeholder and the FOLDER_NAME
            // filter moved to PARENT_FOLDER_NAME; Query itself is changed, so later calls and
            // GetFirstLevelFolders see the new text.
            if (Query.Contains("is not null"))
            {
                Query = Query.Replace("is not null", "{PARENT_NODE_CONDITION}");
                Query = Query.Replace("(UPPER(FOLDER_NAME)", "(UPPER(PARENT_FOLDER_NAME)");
            }
            // The flag picks the equipment template from ComposeSelectQuery instead of Query.
            var folders = useTemplateOfSelectForEquipmentObject ? TemplateSelectForEquipmentObjectChildren : Query;
            folders = folders.Replace("{PARENT_NODE_CONDITION}", condition);
            // For DOC_FOLDER views the statement is replaced by a direct lookup on
            // PARENT_FOLDER_SEQUENCE sorted by FOLDER_IDENTIFIER, so Query and column conditions
            // play no part.
            if (treeFolderDefinition.ViewName.ToUpper().Contains("DOC_FOLDER"))
            {
                folders = "SELECT DISTINCT * FROM " + treeFolderDefinition.ViewName;
                folders = folders + string.Format(" WHERE PARENT_FOLDER_SEQUENCE = '{0}' ", folderId.Replace("'", "''")) + "ORDER BY Upper(FOLDER_IDENTIFIER)";
            }
            // For EQUIPMENT_OBJECT views the statement is likewise replaced by a lookup on
            // SUP_MCH_CODE, with ColumnsConditions added, so ColumnsConditions must already be
            // set.
            if (treeFolderDefinition.ViewName.ToUpper().Contains("EQUIPMENT_OBJECT"))
            {
                folders = "SELECT DISTINCT * FROM " + treeFolderDefinition.ViewName;
                folders += string.Format(" WHERE SUP_MCH_CODE = '{0}' ", folderId.Replace("'", "''"));
                if (ColumnsConditions.Count > 0)
                {
                    folders += " AND ";
                    folders += string.Join(" AND ", ColumnsConditions.ToArray());
                }
            }
            // Returns null when no child rows exist, where GetFirstLevelFolders returns an empty
            // list.
            List<TreeViewFolderItem> children = null;
            var result = DataAccessSingelton.Instance.RunSqlQuery(folders);
            if (result == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }
            if (result.Rows.Count > 0)
            {
                children = new List<TreeViewFolderItem>();
                foreach (DataRow row in result.Rows)
                {
                    var readOnly = treeFolderDefinition.IsReadOnly.Invoke(row[treeFolderDefinition.Mode].ToString());
                    var folderItemName = row[treeFolderDefinition.FolderName].ToString();
                    var folderItemLabel = displayFolderDescription && result.Columns.Contains(treeFolderDefinition.FolderDescription) && !string.IsNullOrEmpty(row[treeFolderDefinition.FolderDescription].ToString()) ? row[treeFolderDefinition.FolderDescription].ToString() : folderItemName;
                    var folderItem = new TreeViewFolderItem(folderItemName, folderItemLabel, row) { IsLocked = readOnly };
                    folderItem.ChildrenFolders.Add(null);
                    children.Add(folderItem);
                }
            }
            return children;
        }

        /// <summary>
        /// The key reference comes from the objid and the selected row's OBJKEY, and the
        /// description is loaded from that reference; the last error is checked once, after both
        /// calls.
        /// </summary>
        public void SetKeyRefFromObjIdFor(ConnectedObject connectedObject, string objid)
        {
            var keyRef = connectedObject.SelectedRowObjKey;
            connectedObject.ObjectKeyValue = DataAccessSingelton.Instance.GetKeyReference(connectedObject.ObjectNameValue, objid, keyRef);
            connectedObject.ObjectKeyDescription = DataAccessSingelton.Instance.GetObjectConnectionDescription(connectedObject.ObjectNameValue, connectedObject.ObjectKeyValue);
            if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                throw new Exception(DataAccessSingelton.Instance.GetLastError());
        }

        /// <summary>
        /// Returns null when the object has no recently used ids. Requests the recently used
        /// columns plus OBJKEY, and OBJID on versions 7 or 8; a null table without error still
        /// yields a result with a null table.
        /// </summary>
        public RecentlyUsedObjects GetRecentObjectsFor(ConnectedObject connectedObject)
        {
            if (connectedObject == null)
                throw new ArgumentNullException("connectedObject");
            if (!connectedObject.MruUsedIds.Any())
                return null;
            var objectsIds = connectedObject.MruUsedIds.Select(pv => pv.ObjectId).ToList();
            var columns = connectedObject.MruColumns.Select(s => s.Name).ToList();
            columns.Add("OBJKEY");
            if (JaltaRix.Globals.AGlobal._gConnection.IsIFSVersion7or8)
                columns.Add("OBJID");
            var objectsTable = DataAccessSingelton.Instance.GetRecentlyUsedDataTableFor(connectedObject.ObjectNameValue, connectedObject.MruViewName, columns, objectsIds);
            if (objectsTable == null && !string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                throw new Exception(DataAccessSingelton.Instance.GetLastError());
            var recentlyUsedObjects = new RecentlyUsedObjects
            {
                ObjectsIdsList = connectedObject.MruUsedIds,
                ObjectsDataTable = objectsTable
            };
            return recentlyUsedObjects;
        }

        /// <summary>
        /// Accepts only objects matching the find-document mode; documents for the recently used
        /// ids are loaded through FindDocumentService.
        /// </summary>
        public RecentlyUsedDocuments GetRecentlyUsedDocumentsFor(ConnectedObject connectedObject)
        {
            if (connectedObject == null)
                throw new ArgumentNullException("connectedObject");
            if (!connectedObject.MatchesToFindDocumentMode())
                throw new ArgumentException("DocIssue connected object must be used");
            if (!connectedObject.MruUsedIds.Any())
                return null;
            var objectsIds = connectedObject.MruUsedIds.Select(pv => pv.ObjectId).ToList();
            var docService = new FindDocumentService();
            var result = docService.LoadRecentlyUsedDocumentFor(objectsIds);
            var docs = new RecentlyUsedDocuments()
            {
                DocumentsIdsList = connectedObject.MruUsedIds,
                Documents = result
            };
            return docs;
        }

        /// <summary>
        /// Each value's ToString is sent to the data layer; on a recorded error null is returned
        /// and the cache stays as it was. The returned ids are the same strings joined by ";".
        /// </summary>
        public string UpdateMostRecentlyUsedFor(string luName, List<RecentlyUsedProfileValue> savedObjectsIds)
        {
            var profileValues = savedObjectsIds.Select(profileValue => profileValue.ToString()).ToList();
            DataAccessSingelton.Instance.UpdateMostRecentlyUsedFor(luName, ref profileValues);
            if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                return null;
            var mruObjIds = string.Join(";", savedObjectsIds);
            // Cache entries are keyed by object name, so the cached ids change only when luName
            // equals that key.
            if (ConnectedObjectInformationsCache.ContainsKey(luName))
                ConnectedObjectInformationsCache[luName].MruObjIds = mruObjIds;
            return mruObjIds;
        }

        /// <summary>
        /// Public overload that never adds company or contract conditions.
        /// </summary>
        public List<string> GetColumnConditions(ConnectedObject connectedObject, bool isMatchCase)
        {
            return GetColumnConditions(connectedObject, isMatchCase, false, false);
        }

        private List<string> GetColumnConditions(ConnectedObject connectedObject, bool isMatchCase, bool useCompanyFilter, bool useContractFilter)
        {
            //Parses filter conditions for columns and it's parameters.
            //If an condition filter contains at least one parameter, one message-box is raised for the parameters to be set
            //then it parses the input parameters, and finally it parses the filter itself, returns column-conditions as a list
            List<InputParameter> parameters = new List<InputParameter>();
            List<string> conditions = new List<string>();

            foreach (var col in connectedObject.Columns.Where(col => (!string.IsNullOrEmpty(col.FilterValue))))
            {
                // parse filter conditions for parameters  -- value stored in form &paramName
                string cond = col.FilterValue.Trim();
                // Finds &name tokens and keeps one per distinct token: "&FROM..&TO" gives FROM and
                // TO, "&X;&X" gives X once, while the same name in two columns gives two
                // parameters.
                List<Match> matches = Regex.Matches(cond, @"&[\w_]+").Cast<Match>().GroupBy(m => m.Value).Select(g => g.First()).ToList();
                parameters.AddRange(matches.Select(match => new InputParameter { ColumnName = col.Name, ParameterName = match.Value.Substring(1) }));

                //not showing messages for cells with parameter filters here
                if (matches.Count > 0)
                    continue;

                //Get casing and datatype from Metadata for column
                ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum casing = ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.Normal;
                ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Alphanumeric;
                if (col.FilterValueMetadata?.Restrictions != null)
                {
                    casing = col.FilterValueMetadata.Restrictions.Casing;
                    dataType = col.FilterValueMetadata.Restrictions.DataType;
                }

                // conditions for columns without parameterized filter
                var condition = FilterManager.TransfromToSql(cond, col.Name, isMatchCase, casing, dataType);
                if (condition != null)
                    conditions.Add("(" + condition + ")");                
            }

            // if there are parameters, show parameter window and parse parameter filters
            if (parameters.Count > 0)
            {
                var viewModel = new InputParametersViewModel(parameters);
                // Cancelling or closing the dialog (false or null) makes the whole result null,
                // which callers treat as abort.
                if (ShowParametersDialog(viewModel) != true)
                    return null;
                foreach (var parameter in viewModel.ParametersList)
                {
                    WelveVia.Library.Entities.ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum casing = ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.Normal;
                    WelveVia.Library.Entities.ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Alphanumeric;
                    // First finds the first column with the parameter's name and throws if none
                    // matches.
                    var col = connectedObject.Columns.First(c => c.Name == parameter.ColumnName);
                    if (col.FilterValueMetadata?.Restrictions != null)
                    {
                        casing = col.FilterValueMetadata.Restrictions.Casing;
                        dataType = col.FilterValueMetadata.Restrictions.DataType;
                    }
                    var condition = FilterManager.TransfromToSql(parameter.ParameterValue, parameter.ColumnName, isMatchCase, casing, dataType);
                    if (condition != null)
                        conditions.Add("(" + condition + ")");
                }
            }
            // default Company and Contractfilter in save conditions 
            if (!useCompanyFilter && !useContractFilter)
            { 
                return conditions;
            }
            string companyCondition = null;
            string contractCondition = null;
            // Overwrites the static userCompany and userSite on every call that reaches this line.
            DataAccessSingelton.Instance.GetDefaultCompanyAndSite(out userCompany, out userSite);
            if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                throw new Exception(DataAccessSingelton.Instance.GetLastError());
            // An empty default company turns the company filter off even when requested; quotes in
            // the value are doubled.
            if (!string.IsNullOrEmpty(userCompany))
                companyCondition = string.Format("COMPANY = '{0}'", userCompany.Replace("'", "''"));
            else
                useCompanyFilter = false;
            if (!string.IsNullOrEmpty(userSite))
                contractCondition = string.Format("CONTRACT = '{0}'", userSite.Replace("'", "''"));
            else
                useContractFilter = false;
            if (useCompanyFilter && !string.IsNullOrEmpty(companyCondition))
                conditions.Add(companyCondition);
            if (useContractFilter && !string.IsNullOrEmpty(contractCondition))
                conditions.Add(contractCondition);
            return conditions;
        }

        // The dialog is WPF: it stays in its own method so that the conditions without parameters
        // are built where WPF is absent.
        private static bool? ShowParametersDialog(InputParametersViewModel viewModel) => new InputParametersWindow(viewModel).ShowDialog();

        /// <summary>
        /// Builds "KEY = 'value'" per key from the row, quotes doubled, joined by "and": keys A, B
        /// with 1 and x'y give "A = '1' and B = 'x''y'". Returns the first row's first field from
        /// the recently used view.
        /// </summary>
        public string GetObjIdFor(ConnectedObject connectedObject, DataRow row)
        {
            if (connectedObject == null)
                throw new ArgumentNullException("connectedObject");
            if (row == null)
                throw new ArgumentNullException("row");
            if (connectedObject.MruViewName == null)
                throw new NoNullAllowedException("connectedObject.MruViewName");
            if (connectedObject.KeyNames == null || !connectedObject.KeyNames.Any())
                throw new NoNullAllowedException("connectedObject.KeyNames");
            var keydataNames = connectedObject.KeyNames.Select(key => new { key, value = row[key] }).Select(c => $"{c.key} = '{c.value.ToString().Replace("'", "''")}'").ToList();
            var keyNamesAndValus = string.Join(" and ", keydataNames);
            var query = $"select objid from {JaltaRix.Globals.AGlobal._gConnection.AppOwner}.{connectedObject.MruViewName} where {keyNamesAndValus}";
            var result = DataAccessSingelton.Instance.RunSqlQuery(query);
            if (result == null)
            {
                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
                return null;
            }
            return result.Rows[0][0].ToString();
        }

        /// <summary>
        /// Records the names of the result's columns in their order.
        /// </summary>
        private void SetQueryColumns(DataTable resultTable)
        {
            QueryColumns = resultTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }

        /// <summary>
        /// Element 0 is a type with an optional length in parentheses and element 1 a qualifier;
        /// "NUMBER(10)/DECIMAL" yields Double, length 10, Normal casing. Unknown values keep the
        /// defaults and break into an attached debugger, as do elements beyond the second.
        /// </summary>
        private ConnectedObjectColumnMetadata ParseFieldMetadata(string[] typeMetadata)
        {
            ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Alphanumeric;
            ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum casing = ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.Normal;
            int length = 0;

            for (var i = 0; i < typeMetadata.Length; i++)
            {
                var typeMetadataElement = typeMetadata[i];

                switch (i)
                {
                    case 0:
                        var posLeft = typeMetadataElement.IndexOf("(", StringComparison.Ordinal);
                        var posRight = typeMetadataElement.IndexOf(")", StringComparison.Ordinal);
                        string typeFromMetadata;
                        if (posLeft > -1 && posRight > posLeft)
                        {
                            typeFromMetadata = typeMetadataElement.Substring(0, posLeft);
                            var leftLength = "(".Length;
                            var rightLength = ")".Length;
                            // The length stays 0 when the text in parentheses is not an integer.
                            int.TryParse(typeMetadataElement.Substring(posLeft + leftLength,
                                                                       (posRight -
                                                                        posLeft - leftLength)), out length);

                        }
                        else
                            typeFromMetadata = typeMetadataElement;
                        switch (typeFromMetadata.ToUpper())
                        {
                            case "NUMBER":
                                // NUMBER becomes Integer unless the qualifier DECIMAL later turns
                                // it into Double.
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Integer;
                                break;

                            case "STRING":
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Alphanumeric;
                                break;

                            case "DATE":
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Date;
                                break;

                            case "DATETIME":
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.DateTime;
                                break;

                            case "BOOLEAN":
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Bool;
                                break;

                            default:
                                if (Debugger.IsAttached) Debugger.Break();                                
                                break;
                        }
                        break;

                    case 1:
                        switch (typeMetadataElement.ToUpper())
                        {
                            case "UPPERCASE":
                                casing = ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.Uppercase;
                                break;

                            case "DATE":
                            case "DATETIME":
                                // Date qualifiers leave casing at Normal.
                                casing = ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum.Normal;
                                break;

                            case "DECIMAL":
                                // DECIMAL overrides the type from element 0 whatever it was, which
                                // works because element 0 is always handled first.
                                dataType = ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum.Double;
                                break;

                            default:                                
                                if (Debugger.IsAttached) { Debugger.Break();}
                                break;
                        }
                        break;

                    default:
                        if (Debugger.IsAttached) Debugger.Break();                        
                        break;
                }

            }

            return new ConnectedObjectColumnMetadata(
                new ConnectedObjectColumnMetadata.MetadataRestrictions(dataType, casing, length), null);
        }

        /// <summary>
        /// Produces "SELECT [DISTINCT ]* FROM view WHERE parent {PARENT_NODE_CONDITION}" plus the
        /// folder filter; conditions become START WITH and CONNECT BY PRIOR parent = id. With PRIOR
        /// on the parent column each step moves from a row to its parent, so matching rows bring in
        /// their ancestors.
        /// </summary>
        private string ComposeSelectTemplateForEquipmentObjectChildren(List<string> conditions, string folderFilter, TreeFolderDefinition treeFolder)
        {
            StringBuilder query = new StringBuilder(string.Format("SELECT {1}* FROM {0}", treeFolder.ViewName, conditions.Any() ? "DISTINCT " : string.Empty));
            query.AppendFormat(" WHERE {0} {1}", treeFolder.ParentFolderId, "{PARENT_NODE_CONDITION}");
            if (!string.IsNullOrEmpty(folderFilter))
            {
                query.AppendFormat(" AND {0}", folderFilter);
            }
            if (conditions.Count > 0)
            {
                query.Append(" START WITH ");
                query.Append(string.Join(" AND ", conditions.ToArray()));
                query.AppendFormat(" CONNECT BY PRIOR {0} = {1}", treeFolder.ParentFolderId, treeFolder.FolderId);
            }
            return query.ToString();
        }

        /// <summary>
        /// Throws when not connected; loads the table only while the cache is empty and checks the
        /// last error only after such a load.
        /// </summary>
        private static DataTable GetAllConnectableObjectsDataTable()
        {
            if (!DataAccessSingelton.Instance.IsConnected)
                throw new DataException("Not connected to database");

            if (_cachedAllConnectableObjects == null)
            {
                _cachedAllConnectableObjects = DataAccessSingelton.Instance.LoadObjectConnectionDataTable();

                if (!string.IsNullOrEmpty(DataAccessSingelton.Instance.GetLastError()))
                    throw new Exception(DataAccessSingelton.Instance.GetLastError());
            }
            return _cachedAllConnectableObjects;
        }
    }
}
