/*
 * Declares a dispatch COM interface for one updated row: the Excel Range it covers, its row state,
 * field lookup by column name through an indexer or Get, enumeration whole or by index and count,
 * and AcceptChanges.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using ZenviVio.Bindings.BindingObject;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.Interfaces
{
    [Guid("5B862DE9-C09E-4CE6-B93D-825600BC0171")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdatedDataRow
    {
        [DispId(0)]
        Range ExcelRow { get; set; }

        [DispId(1)]
        new UpdatedDataField this[string columnName] { get; }

        [DispId(2)]
        void AcceptChanges();

        int ColumnCount { get; }

        [DispId(3)]
        RowState RowState { get; set; }

        new IEnumerator GetEnumerator();

        IEnumerator GetEnumerator(int index, int count);

        [DispId(4)]
        UpdatedDataField Get(string columnName);
    }
}
