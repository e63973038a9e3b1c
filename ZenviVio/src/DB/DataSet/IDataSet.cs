/*
 * Declares the COM interface of DataSet. It covers filling from an Excel table or starting empty,
 * row and column counts, and field names and types. It also covers reading rows whole, by index or
 * at the cursor, reading and writing cells by 0-based index, adding columns and appending rows.
 */
using System.Data;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.DB.DataSet
{
    public interface IDataSet : IComInterface
    {
        [DispId(0)]
        void InitializeFromExcel(string tblName);
        [DispId(1)]
        void InitializeEmpty(string tblName);
        [DispId(2)]
        int RowCount { get; }
        [DispId(3)]
        int ColCount { get; }
        [DispId(4)]
        string[] GetFields();
        [DispId(5)]
        DataField[] GetFieldsNamesWithTypes();
        [DispId(6)]
        DataRow[] DataRows();
        [DispId(7)]
        DataRow CurrentRow();
        [DispId(12)]
        DataRow DataRow(int rowIndex);
        [DispId(13)]
        object GetValue(int row, int col);
        [DispId(14)]
        string GetStringValue(int row, int col);
        [DispId(15)]
        bool AddColumn(string colName, DataType colType);

        [DispId(16)]
        void NewRow();

        [DispId(17)]
        bool SetValue(int row, int col, object value);
    }
}
