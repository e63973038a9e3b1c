/*
 * Declares a late-bindable Excel helper surface. It covers sheet protection, creation, deletion
 * and visibility, hiding columns and rows, deleting rows, cell comments, named properties, status
 * bar text, lookups, formulas and loading report data into sheets. Sheets, cells and ranges are
 * passed as object, so callers need no interop types. The one exception is ClearComment, which
 * takes a typed Range.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.WPF;
using ZenviVio.Dictionary;
using ZenviVio.Properties;
using ZenviVio.Utilities;
using Microsoft.Office.Interop.Excel;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace ZenviVio.ExcelTools
{
    public interface IExcel : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }
        [DispId(1)]
        bool ProtectSheet(object sheet);
        [DispId(2)]
        bool UnprotectSheet(object sheet);
        [DispId(3)]
        bool SheetExist(string sheetName);
        [DispId(4)]
        bool ClearSheet(object sheet);
        [DispId(5)]
        bool CreateSheet(string sheetName);
        [DispId(6)]
        bool DeleteSheet(object sheet);
        [DispId(7)]
        bool UnhideAllSheets();
        [DispId(8)]
        bool HideSheet(object sheet);
        [DispId(9)]
        void HideColumn(object sheet, object colRef);
        [DispId(10)]
        void UnhideColumn(object sheet, object colRef);
        [DispId(11)]
        bool UnhideColumns(object sheet);
        [DispId(12)]
        bool UnhideRows(object worksheet);
        [DispId(13)]
        void UnhideSheet(object worksheet);
        [DispId(14)]
        bool DeleteEntireRows(object tableOrRange);
        [DispId(15)]
        bool IsLogonPossible();
        [DispId(16)]
        bool DeleteEntireEmptyRows(object table, string mandatoryColumnName);
        /// <summary>
        /// Numbering resumes at 19; identifiers 17 and 18 are not assigned to any member of this
        /// interface.
        /// </summary>
        [DispId(19)]
        bool HideError(object cell, object replacement);
        [DispId(20)]
        string GetComment(object cell, bool supressAuthorName);
        [DispId(21)]
        void SetComment(object cell, string text);
        /// <summary>
        /// The Obsolete attribute gives C# callers a compile warning that points them to
        /// ClearComments. This form takes a typed Range, while ClearComments takes an object.
        /// </summary>
        [Obsolete("Use method ClearComments instead of ClearComment")]
        [DispId(22)]
        void ClearComment(Microsoft.Office.Interop.Excel.Range cell);
        [DispId(23)]
        void ClearComments(object range);
        [DispId(24)]
        string StripComment(object cell);
        /// <summary>
        /// SetProperty and GetProperty form a string pair keyed by property name; IWord declares
        /// the same pair with identical signatures.
        /// </summary>
        [DispId(25)]
        void SetProperty(string propertyName, string value);
        [DispId(26)]
        string GetProperty(string propertyName);
        /// <summary>
        /// StatusBarText takes a display time in seconds and returns an int. SetApplicStatusText
        /// instead takes the ApplicProperties record that IDictionary.GetApplicProperty returns,
        /// together with a TextColor.
        /// </summary>
        [DispId(27)]
        int StatusBarText(string statusText, int secondsToDisplay);
        [DispId(28)]
        void SetApplicStatusText(ApplicProperties appProp, string statusText, TextColor color);
        [DispId(29)]
        void ClearStatusBar();
        [DispId(30)]
        object GetLookupValue(object indexValue, object range, int lookupColumnIndex);
        [DispId(31)]
        void SetCellFormula(object cell, string formula);
        /// <summary>
        /// Both loaders return a string, and their startRowIndex defaults to 1. LoadReportData
        /// names a stored report by category and name and takes its parameters as one object.
        /// LoadReportDataSql takes the query text and a combined sheet and range name.
        /// </summary>
        [DispId(32)]
        string LoadReportData(string categoryName, string reportName, object reportParameters, int startRowIndex = 1);
        [DispId(33)]
        void ShowSheetsWithReports(bool visible);
        [DispId(34)]
        string LoadReportDataSql(string sqlQuery, string sheetAndRangeName, int startRowIndex = 1, bool setTextColumns = false);
    }
}
