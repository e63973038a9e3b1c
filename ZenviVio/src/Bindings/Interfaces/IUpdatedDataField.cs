/*
 * Declares a dispatch COM interface for one field of an updated row: its column metadata, data
 * type, row state, the Excel cell it sits in, and reading and writing its value or formula.
 */
using System;
using System.Runtime.InteropServices;
using ZenviVio.Bindings.BindingObject;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Bindings.Interfaces
{
    [Guid("E76265B8-577F-40E4-B156-31768936A78C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdatedDataField
    {
        [DispId(0)]
        ColumnMetadata ColumnMetadata { get; set; }

        [DispId(1)]
        DataType FndType { get; set; }

        [DispId(2)]
        RowState RowState { get; set; }

        [DispId(3)]
        object GetValue();

        [DispId(4)]
        void SetValue(object value);

        [DispId(5)]
        Range ExcelCell { get; }

        [DispId(6)]
        void SetFormula(object value);
    }
}
