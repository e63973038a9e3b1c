/*
 * Holds settings for one table column: its name and description, a hidden flag, and a ColumnLov
 * flag alongside the LovSheet and LovRange strings. ITable reads these records with Property and
 * writes them with SetTableProperty.
 */
using Welralin.Fnd.Base;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
namespace ZenviVio.ExcelTools
{
    public interface ITableProperty : IComInterface
    {
        [DispId(0)]
        string ColumnName { get; set; }
        [DispId(1)]
        string ColumnDescription { get; set; }
        [DispId(2)]
        string LovSheet { get; set; }
        [DispId(3)]
        string LovRange { get; set; }
        [DispId(4)]
        bool ColumnHidden { get; set; }
        [DispId(5)]
        bool ColumnLov { get; set; }
    }
}
