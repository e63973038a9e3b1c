// JaltaRix's Excel helpers that ZenviVio and the template builder call (namespace JaltaRix, as its callers import it).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace JaltaRix
{
    public static class ExcelExtensions
    {
        public static IEnumerable<ListObject> Tables(this Workbook workbook)
        {
            return workbook.SheetsToList().SelectMany(ws => ws.ListObjects.Cast<ListObject>()).ToList();
        }

        public static IEnumerable<ListObject> Tables(this Worksheet worksheet) => worksheet.ListObjects.Cast<ListObject>().ToList();

        public static IEnumerable<Name> DefinedNames(this Workbook workbook)
        {
            return workbook.Names.Cast<Name>().ToList();
        }

        public static List<Worksheet> SheetsToList(this Workbook workbook)
        {
            return workbook.Worksheets.OfType<Worksheet>().ToList();
        }

        public static bool IsListObject(this object value) => value is ListObject;

        public static bool IsRange(this object value) => value is Range;

        /// <summary>
        /// True when no cell of the range holds a value or an empty text.
        /// </summary>
        public static bool IsEmpty(this Range range)
        {
            return range.Cells.Cast<Range>().All(c => c.Value2 == null || (c.Value2 is string s && s.Length == 0));
        }

        public static string AddressExternal(this Range range)
        {
            return (string)range.get_Address(External: true);
        }

        public static object Value(this Range range) => range.get_Value();

        /// <summary>
        /// A workbook's range by defined name, "Sheet!A1" reference or address on the active sheet.
        /// </summary>
        public static Range Range(this Workbook workbook, string reference)
        {
            var name = workbook.DefinedNames().FirstOrDefault(n => string.Equals(n.Name, reference, StringComparison.OrdinalIgnoreCase));
            if (name != null)
                return name.RefersToRange;
            int bang = reference.LastIndexOf('!');
            Worksheet sheet = bang < 0 ? (Worksheet)workbook.ActiveSheet
                : workbook.SheetsToList().Single(ws => ws.Name == reference.Substring(0, bang).Trim('=', '\''));
            return sheet.Range[bang < 0 ? reference : reference.Substring(bang + 1)];
        }
    }
}
