/*
 * A settable data holder for one saved query. Its AutoDual class interface exposes every property
 * to both early- and late-bound COM callers, such as workbook macros.
 */
using System.Runtime.InteropServices;

namespace ZenviVio.DB
{
    /// <summary>
    /// A saved query of the user's profile as DB.GetSavedQueries hands it to macros.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("9E4B6C12-3A5D-4B7F-8C21-6D9E0F1A2B34")]
    public class SavedQuery : IComInterface
    {
        public string Entity { get; set; }
        public string GeneratedOrderBySql { get; set; }
        public string GeneratedWhereSql { get; set; }
        public string GeneratedSql { get; set; }
        public bool Global { get; set; }
        public string Key { get; set; }
        public string Mode { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public string Process { get; set; }
        public string ProfileSection { get; set; }
        public string TargetTableName { get; set; }
    }
}
