/*
 * Declares the COM interfaces for a database session and for saved queries. The session logs on
 * and off and reports whether it is logged on. It runs SQL into a DataSet and runs commands,
 * either generally or as new, modify or remove operations, each returning a bool, with a Result
 * holder alongside. It also gives server and help URLs. A saved query carries its entity, name,
 * key, mode, note, target table and generated SQL parts.
 */
using System.Runtime.InteropServices;
using ZenviVio.DB.DataSet;
using ZenviVio.DB.DBCommand;

namespace ZenviVio.DB
{
    public interface IDB : IComInterface
    {
        [DispId(0)]
        bool LogOn();

        /// <summary>
        /// The DataSet is passed by ref, so an implementation may replace the caller's reference
        /// instead of only filling the object given.
        /// </summary>
        [DispId(1)]
        bool ExecuteSQL(string sqlQuery, ref DataSet.DataSet ds);

        [DispId(2)]
        bool ExecuteCommand(DBCommand.DBCommand command);

        [DispId(3)]
        ResultHolder Result { get; }

        [DispId(4)]
        bool LoggedOn { get; }

        [DispId(5)]
        bool ExecuteNew(DBCommand.DBCommand command);

        [DispId(6)]
        bool ExecuteModify(DBCommand.DBCommand command);

        [DispId(7)]
        bool ExecuteRemove(DBCommand.DBCommand command);

        [DispId(8)]
        bool LogOff();

        [DispId(9)]
        SavedQuery[] GetSavedQueries();

        [DispId(10)]
        SavedQuery[] GetSavedQueriesByLu(string lu);

        [DispId(11)]
        string GetExtendedServerUrl();

        [DispId(12)]
        bool IsLogInToDefaultDatabase();

        [DispId(13)]
        string GetHelpUrl();
    }

    [GuidAttribute("482C7B7E-591A-4F24-AD91-87590A209944")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISavedQuery : IComInterface
    {
        [DispId(0)]
        string Entity { get; set; }

        [DispId(1)]
        string GeneratedOrderBySql { get; set; }

        [DispId(2)]
        string GeneratedWhereSql { get; set; }

        [DispId(3)]
        bool Global { get; set; }

        [DispId(4)]
        string Key { get; set; }

        [DispId(5)]
        string Mode { get; set; }

        [DispId(6)]
        string Name { get; set; }

        [DispId(7)]
        string Note { get; set; }

        [DispId(8)]
        string Process { get; set; }

        [DispId(9)]
        string ProfileSection { get; set; }

        [DispId(10)]
        string TargetTableName { get; set; }
        [DispId(11)]
        string GeneratedSql { get; set; }
    }

}
