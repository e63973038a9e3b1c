/*
 * Declares the COM dispatch interface of a data binding between an SQL statement and an Excel
 * table. Late-bound callers reach every member through its DispId, so these numbers must not
 * change. Initialize or InitializeFromLocal ties the SQL, the target table and a callback name
 * together. The other members fill and update the data, save and resume sessions by key, and
 * report row counts.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Xml.Serialization;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Tasks;
using ZenviVio.Bindings.BindingObject;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using DataTable = System.Data.DataTable;

namespace ZenviVio.Bindings.Interfaces
{
    /// <summary>
    /// This is a dispatch only interface, so the DispIds are the binding contract. 12 and 28 are
    /// not used, and reusing them later would collide with any caller that still uses them.
    /// </summary>
    [Guid("9ED45236-35CF-43CA-9585-3D1EBADFED4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBindingObject
    {
        [DispId(0)]
        ColumnMetadataCollection Metadata { get; }
        [DispId(1)]
        string TargetTableName { get; }
        [DispId(2)]
        string ActiveSheetName { get; }
        [DispId(3)]
        string CallbackMethodName { get; }
        [DispId(4)]
        bool Initialized { get; }
        /// <summary>
        /// Unlike most members here, this one can be both read and written.
        /// </summary>
        [DispId(5)] string Command { get; set; }
        [DispId(6)]
        bool HasMetadata { get; }
        /// <summary>
        /// Null for itemsToHide means no column is hidden.
        /// </summary>
        [DispId(7)]
        bool Initialize(string sql, ListObject targetTable, string callbackMethodName, string itemsToHide = null);
        [DispId(8)]
        void Fill();
        [DispId(9)]
        void Update();
        [DispId(10)]
        void SaveSession(string key);
        [DispId(11)]
        void ResumeSession(string key);
        [DispId(13)]
        bool SessionExists(string key);
        [DispId(14)]
        string[] GetWorkingSessions();
        [DispId(15)]
        void AcceptChanges();
        [DispId(16)]
        string GetColumnDisplayName(string originalColumnName);

        [DispId(17)]
        void ClearMetadata();
        [DispId(18)]
        void RemoveSession(string key);
        [DispId(19)]
        bool HasPendingChanges();
        /// <summary>
        /// Takes the same arguments as Initialize, including the same meaning for a null
        /// itemsToHide.
        /// </summary>
        [DispId(20)]
        bool InitializeFromLocal(string sql, ListObject targetTable, string callbackMethodName, string itemsToHide = null);
        [DispId(21)]
        int RowCount { get; }
        /// <summary>
        /// Can be set as well as read.
        /// </summary>
        [DispId(22)]
        string MetadataSelect { get; set; }
        [DispId(23)]
        bool HasData { get; }

        /// <summary>
        /// This and the next three split RowCount by row state: new, modified, deleted and
        /// unchanged.
        /// </summary>
        [DispId(24)]
        int RowCountNew { get; }
        [DispId(25)]
        int RowCountModified { get; }
        [DispId(26)]
        int RowCountDeleted { get; }
        [DispId(27)]
        int RowCountUnchanged { get; }
        /// <summary>
        /// Returns a single row by its index.
        /// </summary>
        [DispId(29)]
        UpdatedDataRow GetRow(int index);
    }
}
