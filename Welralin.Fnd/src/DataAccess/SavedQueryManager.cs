/*
 * Reads a profile's saved searches from the client profile values and turns each into a SQL
 * SELECT. GetSavedQueries runs one query over the profile's SavedQueries sections, taking each
 * entry as name and key and its value as the WHERE text. It looks up the view of the unit named at
 * the end of each section, unless a view name is given. GenerateSqlStatement then builds the
 * statement from the entity and the custom or generated clauses.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welralin.Fnd.DataAccess.SavedQueryManager
{
    // A search saved in the user's profile (section User/Telbera/SavedQueries/<LU>): the entity
    // (view) it searches and the WHERE/ORDER BY it was saved with.
    public class SavedQuery
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public string Entity { get; set; }
        public string DataSourceName { get; set; }
        public string TargetTableName { get; set; }
        public string ProfileSection { get; set; }
        public string SearchSource { get; set; }
        public string Process { get; set; }
        public string Mode { get; set; }
        public string Note { get; set; }
        public bool Global { get; set; }
        public string GeneratedWhereSql { get; set; }
        public string GeneratedOrderBySql { get; set; }
        public SavedQueryCondition Condition { get; set; } = new SavedQueryCondition();

        public string GenerateSqlStatement(string appOwner)
        {
            // Custom clauses win over generated ones, and an empty custom string still wins and
            // then drops the clause. Condition starts as a new instance, so the generated text is
            // used until a custom one is set.
            string where = Condition?.CustomWhereStatement ?? GeneratedWhereSql;
            string order = Condition?.CustomOrderByStatement ?? GeneratedOrderBySql;
            // E.g. appOwner "AO", Entity "X_VIEW" and where "a = 1" give "SELECT * FROM AO.X_VIEW
            // WHERE a = 1".
            return string.Format("SELECT * FROM {0}.{1}{2}{3}", appOwner, Entity,
                string.IsNullOrEmpty(where) ? "" : " WHERE " + where,
                string.IsNullOrEmpty(order) ? "" : " ORDER BY " + order);
        }
    }

    public class SavedQueryCondition
    {
        public string CustomWhereStatement { get; set; }
        public string CustomOrderByStatement { get; set; }
        public List<string> Expressions { get; set; } = new List<string>();
    }

    // The saved searches of one profile, read from the profile values in the database.
    public class SavedQueries
    {
        private readonly DataAccess _dataAccess;
        private readonly string _profileId;

        /// <summary>
        /// Internal, so only code in this assembly creates it, with the data access and profile it
        /// reads from.
        /// </summary>
        internal SavedQueries(DataAccess dataAccess, string profileId)
        {
            _dataAccess = dataAccess;
            _profileId = profileId;
        }

        public List<SavedQuery> GetSavedQueries(string subItem = null, string baseViewName = null)
        {
            // A null subItem becomes "%", so LIKE matches the sections of every unit.
            var parameters = new List<DBSQLParameter>
            {
                new DBSQLParameter("PROFILE_ID", _profileId),
                new DBSQLParameter("SECTION", "User/Telbera/SavedQueries/" + (subItem ?? "%")),
            };
            // Without a view name, the entity is the view of the unit whose name ends the section.
            var table = _dataAccess.Query("SELECT profile_section, profile_entry, profile_value, (SELECT min(d.view_name) FROM &AO.DICTIONARY_SYS_VIEW_TAB d " +
                                          "WHERE profile_section LIKE '%/' || d.lu_name) FROM &AO.FNDRR_CLIENT_PROFILE_VALUE WHERE profile_id = :PROFILE_ID AND profile_section LIKE :SECTION ORDER BY profile_entry", parameters);
            // Returns null rather than an empty list when the query gives no table.
            if (table == null)
                return null;
            // Columns are read by position: 0 is the section, 1 the entry, 2 the value and 3 the
            // looked-up view; baseViewName overrides the view for every row.
            return table.Rows.Cast<System.Data.DataRow>().Select(row => new SavedQuery
            {
                Name = row[1].ToString(),
                Key = row[1].ToString(),
                ProfileSection = row[0].ToString(),
                Entity = baseViewName ?? row[3].ToString(),
                GeneratedWhereSql = row[2].ToString(),
            }).ToList();
        }
    }
}
