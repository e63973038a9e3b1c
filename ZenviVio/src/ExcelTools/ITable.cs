/*
 * Declares the COM surface for an Excel table (ListObject). It covers locating or creating the
 * table, reading and writing cells by row and column index, adding, moving, hiding and deleting
 * columns, adding rows, filtering, formatting and copying, plus row and column counts. Initialize
 * returns the ListObject, and most members take no table argument, so they work on the table the
 * instance already holds. Per-column settings travel as TableProperty objects: Property reads them
 * and SetTableProperty writes them.
 */
using Microsoft.Office.Interop.Excel;
using System.Data;
using System.Runtime.InteropServices;
using Welralin.Fnd.Base;
using dbSet = ZenviVio.DB.DataSet;

namespace ZenviVio.ExcelTools
{
    public interface ITable : IComInterface
    {
        [DispId(0)]
        TableProperty Property(object index);
        [DispId(1)]
        void SetTableProperty(TableProperty property);

        [DispId(2)]
        ListObject Initialize(string name);
        
        /// <summary>
        /// dbSet aliases ZenviVio.DB.DataSet, so ds resolves to ZenviVio.DB.DataSet.DataSet, not to
        /// System.Data.DataSet despite the System.Data import. tableName defaults to null.
        /// </summary>
        [DispId(3)]
        bool Create(object worksheet, object range, dbSet.DataSet ds, string tableName = null);
        [DispId(4)]
        string[] CreateColumnHeadings();
        [DispId(5)]
        bool Exist(string name);
        [DispId(6)]
        ListRow Row(int index);
        [DispId(7)]
        ListRow AddRow(object position = null);
        [DispId(8)]
        int GetColumnIndex(string name);
        [DispId(9)]
        void ClearCommentsAndFormats(bool comments = true, bool formats = true);
        /// <summary>
        /// Identifier 10 is not assigned in this interface; numbering continues at 11.
        /// </summary>
        [DispId(11)]
        void ClearContents(); 
        [DispId(12)]
        bool Copy(object targetCell, string tableName, bool copyHeaders, bool skipEmptyRows, string mandatoryDataCol);
        [DispId(13)]
        void HideColumns();
        [DispId(14)]
        bool SetCellFormat(int rowIndex, int columnIndex, WelralinCellFormat format);
        [DispId(15)]
        bool AddColumn(string name, int position);
        [DispId(16)]
        bool DeleteColumn(object column);
        [DispId(17)]
        object Value(int rowIndex, int columnIndex);
        [DispId(18)]
        bool SetCellValue(int rowIndex, int columnIndex, string value);
        [DispId(19)]
        void HideColumn(object column);
        [DispId(20)]
        void MoveColumnBefore(object column, object beforeColumn);
        [DispId(21)]
        void MoveColumnToEnd(object column);
        [DispId(22)]
        void FilterTable(object filterColumn, object filterValue);
        [DispId(23)]
        void SetProperTableCellFormat();
        [DispId(24)]
        ResultHolder Result { get;  }
        /// <summary>
        /// RowCount, GetMaxRows, LastDataRow, ColumnCount, EndRow and StartRow are get-only ints,
        /// while DataRowCount is a method that takes a mandatory column argument.
        /// </summary>
        [DispId(25)]
        int RowCount { get; }
        [DispId(26)]
        int GetMaxRows { get;  }
        [DispId(27)]
        int LastDataRow { get; }
        [DispId(28)]
        int ColumnCount { get;}
        /// <summary>
        /// ShowTotalsRow is the only settable property in this interface.
        /// </summary>
        [DispId(29)]
        bool ShowTotalsRow { get; set; }
        [DispId(30)]
        int EndRow { get; }
        [DispId(31)]
        int StartRow { get; }
        [DispId(32)]
        int DataRowCount(object mandatoryColumn);
        [DispId(33)]
        void SetCellFormula(int rowIndex, int columnIndex, string formula);
    }
}
