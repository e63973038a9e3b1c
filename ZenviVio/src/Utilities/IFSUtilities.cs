/*
 * Converts between an IFS text format and Excel tables. ParseIFSString splits the text at each
 * $RECORD=! marker into records of position:type=value fields, and takes Lu and View from the
 * !IFS.COPYOBJECT header. CreateAndFillTableForExcel writes those records as a header row plus one
 * row per record and wraps them in a table. The first time for a given Lu, it also stores the
 * headers and field prefixes in a custom XML part, whose id is kept in a property named IFS_ plus
 * that Lu. GenerateStringForIFS reads such a part back by id and rebuilds the text for the
 * selected table rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace ZenviVio.Utilities
{
    class IFSUtilities
    {
        /// <summary>
        /// Side effect: the selection is replaced by the table body rows it touches, and only those
        /// rows are written out.
        /// </summary>
        internal static string GenerateStringForIFS(Range selectedCell, string id)
        {
            var excelApp = (Application)selectedCell.Application;
            var wkb = excelApp.ActiveWorkbook;
            var selection = (Range)wkb.Application.Selection;
            var listObjectRange = selectedCell.ListObject.DataBodyRange;
            var intersectedRange = wkb.Application.Intersect(selection.EntireRow, listObjectRange);
            intersectedRange.Select();

            // The part holds the header and RecordField elements written by
            // CreateAndFillTableForExcel; field prefixes were escaped there and are unescaped
            // below.
            var xmlString = wkb.CustomXMLParts.SelectByID(id).XML;
            var xdoc = new XmlDocument();
            xdoc.LoadXml(xmlString);

            var headerNodeList = xdoc.GetElementsByTagName("header");
            var recFldNodeList = xdoc.GetElementsByTagName("RecordField");

            var sbIfsDataString = new StringBuilder();
            foreach (XmlElement header in headerNodeList)
            {
                sbIfsDataString.AppendLine(header.InnerText);
            };

            foreach (Range row in intersectedRange.Rows)
            {
                sbIfsDataString.AppendLine("$RECORD=!");
                // Column i is paired with the i-th RecordField, so the table must have no more
                // columns than stored prefixes. Each line is a prefix such as -$1:NAME= followed
                // by the cell's displayed text.
                for (var i = 0; i < row.Columns.Count; i++)
                {
                    var content = (row.Cells[i + 1, Type.Missing] as Range).Text.ToString();
                    sbIfsDataString.AppendFormat("{0}{1}", UnescapeXmlValue(recFldNodeList[i].InnerText), content);
                    sbIfsDataString.AppendLine();
                }
                // A lone "-" closes each record, matching what GetRecordsList strips when the text
                // is read back.
                sbIfsDataString.AppendLine("-");
            }
            return sbIfsDataString.ToString();
        }

        /// <summary>
        /// Expects the text to start with !IFS.COPYOBJECT and one line break, followed by $LU= and
        /// $VIEW= lines before the first $RECORD=! marker.
        /// </summary>
        internal static IList<IFSRecord> ParseIFSString(string text)
        {
            var recordsList = GetRecordsList(text);
            IList<IFSRecord> records = new List<IFSRecord>();

            var copyObjectStr = text.Substring("!IFS.COPYOBJECT".Count() + 1, text.IndexOf("$RECORD=!") - "!IFS.COPYOBJECT".Count() - 1).Trim();
            // Splitting "$LU=X\n$VIEW=Y" on "=" and newline gives [$LU, X, $VIEW, Y], so index 1
            // is the Lu and index 3 the View. Trim removes any carriage return left by \r\n line
            // ends.
            string[] headers = copyObjectStr.Split(new string[] { "=", "\n" }, StringSplitOptions.None);

            var i = 0;
            foreach (var record in recordsList)
            {
                // Ids are 1-based and follow record order.
                var ifsRecord = new IFSRecord {Id = (++i).ToString()};
                ifsRecord.Values = ParseFromIFSRecord(record);
                ifsRecord.Lu = headers[1].Trim();
                ifsRecord.View = headers[3].Trim();
                records.Add(ifsRecord);
            }
            return records;
        }

        /// <summary>
        /// Fields start with -$, so splitting on it gives pieces like "1:NAME=Bolt", read as
        /// Position 1, Type NAME and Value Bolt. Pieces without both ":" and "=", such as the empty
        /// text before the first -$, are dropped. Value is everything after the first "=", so it
        /// may itself contain "=".
        /// </summary>
        private static IList<IFSObject> ParseFromIFSRecord(string records)
        {
            IList<IFSObject> values = new List<IFSObject>();
            var fieldArr = records.Trim().Split(new[] { "-$" }, StringSplitOptions.None);
            foreach (var recordFld in fieldArr)
            {
                var recordFldTrimmed = recordFld.Trim();
                var value = new IFSObject();
                if (recordFld.IndexOf(":", StringComparison.Ordinal) != -1 && recordFld.IndexOf("=", StringComparison.Ordinal) != -1)
                {
                    var position = recordFldTrimmed.Trim().Substring(0, recordFldTrimmed.IndexOf(":", StringComparison.Ordinal));
                    var type = recordFldTrimmed.Trim().Substring(recordFldTrimmed.IndexOf(":", StringComparison.Ordinal) + 1, recordFldTrimmed.IndexOf("=", StringComparison.Ordinal) - recordFldTrimmed.IndexOf(":", StringComparison.Ordinal) - 1);
                    var valueFld = recordFldTrimmed.Trim().Substring(recordFldTrimmed.IndexOf("=", StringComparison.Ordinal) + 1, recordFldTrimmed.Length - recordFldTrimmed.IndexOf("=", StringComparison.Ordinal) - 1);
                    value.Position = position;
                    value.Type = type;
                    value.Value = valueFld;
                    values.Add(value);
                }
            }
            return values;
        }

        /// <summary>
        /// Returns the body of each record: the text after a $RECORD=! marker and the one character
        /// following it, up to the next marker, with trailing whitespace and one trailing "-"
        /// removed.
        /// </summary>
        private static IList<string> GetRecordsList(string strSource)
        {
            IList<string> list = new List<string>();
            int i;
            var prevIndex = 0;
            for (var index = 0; index < strSource.Length; index++)
            {
                // A marker at position 0 is not counted; in the expected text the header comes
                // before the first marker.
                i = strSource.IndexOf("$RECORD=!", index);
                if (i > 0)
                {
                    // Jumps to the found marker; after the loop's increment, the next search
                    // starts one character past it, so each marker is handled once.
                    index = i;
                    if (prevIndex > 0)
                    {
                        // Skips the 9-character marker plus the line break after it.
                        var ineerStr = prevIndex + "$RECORD=!".Count() + 1;
                        var resultStr = strSource.Substring(ineerStr, i - ineerStr).TrimEnd();
                        // TrimEnd leaves the closing "-" as the last character, which is removed
                        // here.
                        if (resultStr[resultStr.Length - 1] == '-')
                            resultStr = resultStr.Remove(resultStr.Length - 1, 1);
                        list.Add(resultStr);
                    }
                    prevIndex = i;
                }
                
            }
            // The last marker has no successor, so its record runs to the end of the text.
            if (prevIndex > 0)
            {
                var ineerStr = prevIndex + "$RECORD=!".Count() + 1;
                var resultStr = strSource.Substring(ineerStr, strSource.Length - 1 - ineerStr).TrimEnd();
                if (resultStr[resultStr.Length - 1] == '-')
                    resultStr = resultStr.Remove(resultStr.Length - 1, 1);
                list.Add(resultStr);
            }
        
            return list;
        }

        /// <summary>
        /// ifsRecords[0] is the template for column count, Lu, View and field prefixes, so the list
        /// must not be empty. Any failure in the body, including that one, surfaces as a plain
        /// Exception with a fixed message and no inner exception.
        /// </summary>
        internal static void CreateAndFillTableForExcel(IApplicationApi _applicationObject, IList<IFSRecord> ifsRecords)
        {
            try
            {
                var wkb = (Microsoft.Office.Interop.Excel.Workbook)_applicationObject.CurrentDocument();
                var firstCell = ((Application)wkb.Application).ActiveCell;
                var colCount = ifsRecords[0].Values.Count() ;

                // The XML part is written once per Lu; later tables for the same Lu rely on the
                // part whose id is already stored in the IFS_ property.
                if (string.IsNullOrEmpty(((ExcelApi) _applicationObject).GetCustomXmlPartProperty("IFS_" + ifsRecords[0].Lu)))
                {
                    var recordsXmlStr = new StringBuilder();
                    recordsXmlStr.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
                    recordsXmlStr.Append(@"<Root>");
                    recordsXmlStr.AppendFormat("\t<type value=\"{0}\">", ifsRecords[0].Lu);
                    recordsXmlStr.Append("\t\t<headers>");
                    recordsXmlStr.Append("\t\t\t<header>!IFS.COPYOBJECT</header>");
                    recordsXmlStr.AppendFormat("\t\t\t<header>$LU={0}</header>", ifsRecords[0].Lu);
                    recordsXmlStr.AppendFormat("\t\t\t<header>$VIEW={0}</header>", ifsRecords[0].View);
                    recordsXmlStr.Append("\t\t</headers>");
                    recordsXmlStr.Append("\t\t<RecordsFields>");
                    foreach (var ifsObj in ifsRecords[0].Values)
                    {
                        // Types are escaped so that characters such as < or & stay out of the XML
                        // text; for example, A<B is stored as A_lt_B and restored by
                        // UnescapeXmlValue.
                        recordsXmlStr.AppendFormat("\t\t\t<RecordField>-${0}:{1}=</RecordField>", ifsObj.Position, EscapeXmlValue(ifsObj.Type));
                    }
                    recordsXmlStr.Append("\t\t</RecordsFields>");
                    recordsXmlStr.Append("\t</type>");
                    recordsXmlStr.Append(@"</Root>");
                    var part = wkb.CustomXMLParts.Add(recordsXmlStr.ToString());
                    if(_applicationObject is ExcelApi)
                        ((ExcelApi)_applicationObject).SetCustomXmlPartProperty("IFS_" + ifsRecords[0].Lu, part.Id);
                }
                FillHeaders(firstCell, ifsRecords);
                FillContent(firstCell, ifsRecords);
                
                // Starting at the active cell, the table spans the header row plus one row per
                // record, and as many columns as the first record has values; for example, 3
                // records of 4 values give 4 rows by 4 columns.
                var range = wkb.Application.Range[wkb.Application.ActiveCell.Cells[1, 1], wkb.Application.ActiveCell.Cells[ifsRecords.Count + 1, colCount]];
                var table = ((Worksheet)wkb.ActiveSheet).ListObjects.Add(XlListObjectSourceType.xlSrcRange, range, true, XlYesNoGuess.xlYes, range);

                // Reads the body values and writes them back in one block, so every body cell is
                // assigned again after the table exists.
                var oldValue = table.DataBodyRange.Value2;
                table.DataBodyRange.Value2 = oldValue;
                // The name joins Lu, the text !_ID_! and a new Guid, giving each created table its
                // own name.
                table.Name = ifsRecords[0].Lu + "!_ID_!" + Guid.NewGuid();
            }
            catch
            {
                throw new Exception("An exception happend during filling worksheet");
            }
        }

        /// <summary>
        /// Record n goes n rows below the anchor cell, one row high and as wide as that record's
        /// value list; the whole row is set at once from a string array.
        /// </summary>
        private static void FillContent(Range selection, IList<IFSRecord> ifsRecords)
        {
            var i = 0;
            if (ifsRecords.Count > 0)
            {
                foreach (var record in ifsRecords)
                {
                    var cell = selection.Offset[++i].Resize[1, record.Values.Count];
                    string[] content = record.Values.Select(o => o.Value).ToArray();
                    cell.Value2 = content;
                }
            }
        }

        /// <summary>
        /// Headers go in the anchor's own row. For adIfs75 each header reads "Column" plus the
        /// position; every other version uses the field type shortened by stringTrimming.
        /// </summary>
        private static void FillHeaders(Range selection, IList<IFSRecord> ifsRecords)
        {
            var i = 1;
            if (ifsRecords.Count > 0)
            {
                if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.adIfs75)
                {
                    foreach (var record in ifsRecords[0].Values)
                    {
                        selection.Cells[1, i++] = "Column " + record.Position;
                    }
                }
                else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.adIfs8)
                {
                    foreach (var record in ifsRecords[0].Values)
                    {
                        selection.Cells[1, i++] = stringTrimming(record.Type, record.Position, 20, "(");
                    }
                }
                else
                {
                    foreach (var record in ifsRecords[0].Values)
                    {
                        selection.Cells[1, i++] = stringTrimming(record.Type, record.Position, 20, "(");
                    }
                }
            }
        }

        private static string EscapeXmlValue(string value)
        {
            return value.Replace("&", "_amp_").Replace(">", "_gt_").Replace("<", "_lt_").Replace("#", "_sh_");
        }

        private static string UnescapeXmlValue(string value)
        {
            return value.Replace("_amp_", "&").Replace("_gt_", ">").Replace("_lt_", "<").Replace("_sh_", "#");
        }

        /// <summary>
        /// A value is shortened only when it is longer than defaultLength and contains trimTo: the
        /// text before trimTo is kept, then a space and the position are added. Example:
        /// VERY_LONG_DESCRIPTION_TEXT(30) has 30 characters with "(" at index 26, so with position
        /// 5 it becomes VERY_LONG_DESCRIPTION_TEXT 5. Any other value comes back unchanged.
        /// </summary>
        private static string stringTrimming(string value, string position, int defaultLength, string trimTo)
        {
            string result = null;
            if (value.Length > defaultLength)
            {
                var tempLength = value.IndexOf(trimTo);
                if (tempLength != -1)
                {
                    result = value.Substring(0, tempLength) + " " + position;
                }
            }
            return result ?? value;
        }    
    }

    /// <summary>
    /// One field of a record, filled from its position:type=value text.
    /// </summary>
    class IFSObject
    {
        public string Position { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    class IFSRecord
    {
        public string Lu { get; set; }
        public string View { get; set; }
        public string Id { get; set; }
        private IList<IFSObject> _values;
        /// <summary>
        /// Created on first read, so the getter never returns null, even after null has been
        /// assigned.
        /// </summary>
        public IList<IFSObject> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new List<IFSObject>();
                }
                return _values;
            }
            set { _values = value; }
        }
    }

}
