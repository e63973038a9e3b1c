using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace JaltaRix.ApplicationAPI
{
    public static class ExcelNameHelper
    {
        /// <summary>True for a workbook name that refers to a range of cells (Excel throws on RefersToRange otherwise).</summary>
        public static bool IsNamedRange(this Excel.Name name)
        {
            try { return name.RefersToRange != null; }
            catch (Exception) { return false; }
        }
    }
}
