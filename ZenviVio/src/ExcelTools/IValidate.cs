/*
 * Declares cell validation helpers for COM. They cover a drop-down built from a named data range,
 * length, mandatory and data type checks, upper-casing, and record status bookkeeping. Most checks
 * take statusText and valid by ref, so each call can overwrite the caller's variables and one pair
 * can pass through several checks in turn.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;
using MsExcel = Microsoft.Office.Interop.Excel;

namespace ZenviVio.ExcelTools
{
    public interface IValidate : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }
        [DispId(1)]
        string AddCombo(object rangeToValidate, string dataRangeName, 
            string inputTitle, string inputMessage, string errorTitle, string errorMessage);

        [DispId(2)]
        void CellStringLength(object cell, int maxLength, ref string statusText, ref bool valid);

        /// <summary>
        /// CellInitiate works from a ListRow and a column name, returns an int, and can also
        /// rewrite statusText.
        /// </summary>
        [DispId(3)]
        int CellInitiate(MsExcel.ListRow listRow, string columnName, ref string statusText);

        [DispId(4)]
        void CellMandatory(object cell, ref string statusText, ref bool valid);

        [DispId(5)]
        void CellDataType(object cell, DataType dataType, ref string statusText, ref bool valid);
        
        /// <summary>
        /// validCell, validRecord and recordStatus are passed by ref but fieldStatus by value, so
        /// only the two flags and the record text can come back changed.
        /// </summary>
        [DispId(6)]
        void SetFieldAndRecordStatus(object cell, ref bool validCell, ref bool validRecord, string fieldStatus, ref string recordStatus);


        [DispId(7)]
        void CellUpper(object cell);
    }
}
