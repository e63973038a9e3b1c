using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Microsoft.Office.Interop.Excel;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using MsoTriState = Microsoft.Office.Core.MsoTriState;
using JaltaRix;
using JaltaRix.Welvoro.Annotations;
using JaltaRix.Welvoro.Api;
using JaltaRix.ApplicationAPI;
using WelralinSwitchCulture = Welralin.Fnd.Base.WelralinSwitchCulture;
using WelralinFndWPF.Notifications;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Office;
using Jalveza.TemplateBuilder.Properties;
using DataTable = System.Data.DataTable;
using static WelralinFndWPF.Controls.WelralinDialog;
using Word = Microsoft.Office.Interop.Word;
using MessageBoxButton = System.Windows.MessageBoxButton;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Services
{
    internal class QuickReportServices
    {
        /// <summary>
        /// Captured once, when the class is first used, so a later change to
        /// Globals.Instance.ApplicationApi is not seen here. Methods branch on its runtime type
        /// (ExcelApi, PowerPointApi or WordApi) and cast CurrentDocument() to the matching interop
        /// type.
        /// </summary>
        private static readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        /// <summary>
        /// Rebuilds the variable list from the "Welralin_InputVariablesId" part, translating stored
        /// report ids through oldReportIds so that variables follow reports whose ids changed in
        /// LoadReportsFromXmlInToReports. Nothing is loaded when the part is missing or the target
        /// list already has entries. A parse or lookup error is logged and ends the loop, keeping
        /// the variables added so far.
        /// </summary>
        internal static void LoadXmlVariablesTo(List<XmlVariable> toXmlCollection, Dictionary<string, string> oldReportIds, List<QuickReport> quickReports)
        {
            string xmlVariableId = _applicationObject.GetCustomXmlPartProperty("Welralin_InputVariablesId");
            var xlmPart = _applicationObject.GetCustomXmlPart(xmlVariableId);
            if (xlmPart != null && toXmlCollection.Count == 0)
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(xlmPart.XML);

                    foreach (XmlNode item in doc.GetElementsByTagName("ReportVariable"))
                    {
                        string repId;

                        XmlElement reportIdNode = item["ReportID"];
                        XmlElement reportNameNode = item["ReportName"];
                        XmlElement variableNameNode = item["VarName"];
                        XmlElement variableValueNode = item["VarValue"];
                        XmlElement variableTypeNode = item["VarType"];

                        // Entries with an empty ReportID are dropped. A missing ReportID element
                        // makes InnerText throw, which the catch below logs.
                        if (!string.IsNullOrEmpty(reportIdNode.InnerText))
                        {
                            // A dictionary holds each key once, so SingleOrDefault returns either
                            // the mapped new id or null. Null or empty falls back to the stored
                            // id: a stored "17" that has a mapping takes the mapped id, while an
                            // unmapped id is kept as it is.
                            repId = oldReportIds.SingleOrDefault(r => r.Key == reportIdNode.InnerText).Value;
                            if (string.IsNullOrEmpty(repId))
                            {
                                repId = reportIdNode.InnerText;
                            }
                            // The double negative means "some report has this id", so variables of
                            // reports not present in quickReports are not loaded.
                            if (!quickReports.All(r => r.ReportId != repId))
                            {
                                var xmlParameter = new XmlVariable
                                {
                                    ReportID = repId,
                                    ReportName = reportNameNode != null ? reportNameNode.InnerText : "",
                                    VarName = variableNameNode != null ? variableNameNode.InnerText : "",
                                    VarValue = variableValueNode != null ? variableValueNode.InnerText : "",
                                    VarType = variableTypeNode != null ? variableTypeNode.InnerText : ""
                                };
                                toXmlCollection.Add(xmlParameter);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    WelralinDebug.Instance.WriteLine(exc.Message, WELRALINTraceStatus.Error);
                }
            }
        }

        /// <summary>
        /// Rebuilds QuickReport objects from the "Welralin_ReportsId" part and, in Excel, binds
        /// each one to the workbook XML map named after its id. Runs only when the part exists and
        /// the target list is empty. A failure is logged and stops the loop, leaving the reports
        /// read so far in the list.
        /// </summary>
        internal static void LoadReportsFromXmlInToReports(List<QuickReport> quickReports, Dictionary<string, string> oldReportIds)
        {
            string xmlVariableId = _applicationObject.GetCustomXmlPartProperty("Welralin_ReportsId");
            var xlmPart = _applicationObject.GetCustomXmlPart(xmlVariableId);
            if (xlmPart != null && quickReports.Count == 0)
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(xlmPart.XML);

                    foreach (XmlNode item in doc.GetElementsByTagName("QuickReport"))
                    {
                        XmlElement reportIdNode = item["ReportId"];
                        XmlElement reportNameNode = item["ReportName"];
                        XmlElement categoryNameNode = item["CategoryName"];
                        XmlElement sqlQueryNode = item["SqlQuery"];
                        XmlElement excelColumnsNode = item["Columns"];
                        XmlElement originalReportNode = item["OriginalReport"];
                        XmlElement originalCategoryNode = item["OriginalCategory"];
                        XmlElement versionNode = item["Version"];
                        XmlElement clearedNode = item["Cleared"];
                        XmlElement excelFilterNode = item["ExcelFilter"];
                        XmlElement databaseIdNode = item["ReportDatabaseId"];

                        // Missing elements become empty strings. Only the original names and the
                        // SQL pass through UnescapeXmlValue, along with the filter below, which
                        // matches the fields that UpdateReportQueriesXml escapes.
                        var report = new QuickReport
                        {
                            ReportName = reportNameNode != null ? reportNameNode.InnerText : string.Empty,
                            CategoryName = categoryNameNode != null ? categoryNameNode.InnerText : string.Empty,
                            OriginalReportName = originalReportNode != null ? Globals.UnescapeXmlValue(originalReportNode.InnerText) : string.Empty,
                            OriginalCategoryName = originalCategoryNode != null ? Globals.UnescapeXmlValue(originalCategoryNode.InnerText) : string.Empty,
                            SqlExpression = sqlQueryNode != null ? Globals.UnescapeXmlValue(sqlQueryNode.InnerText) : string.Empty,
                            Version = versionNode != null ? versionNode.InnerText : string.Empty,
                            Cleared = clearedNode != null ? clearedNode.InnerText : string.Empty,
                            ReportDatabaseId = databaseIdNode != null ? databaseIdNode.InnerText : string.Empty
                        };
                        int num;
                        // The stored ReportId is never assigned to the report, which keeps the id
                        // it was constructed with. When the stored id parses as an integer and the
                        // host is Excel, the old/new pair is recorded for LoadXmlVariablesTo, and
                        // a table's XML map bearing the old name is renamed so that the lookup
                        // below finds it. A repeated old id makes Add throw, which ends loading
                        // through the catch.
                        if (int.TryParse(reportIdNode.InnerText, out num) && _applicationObject is ExcelApi)
                        {
                            string newReportId = report.ReportId;
                            oldReportIds.Add(reportIdNode.InnerText, newReportId);

                            foreach (Worksheet worksheet in ((Workbook)_applicationObject.CurrentDocument()).Sheets)
                            {
                                foreach (ListObject listObject in worksheet.ListObjects)
                                    if (listObject.XmlMap != null && listObject.XmlMap.Name == reportIdNode.InnerText)
                                    {
                                        listObject.XmlMap.Name = newReportId;
                                        break;
                                    }
                            }
                        }

                        // Columns are read without unescaping, while the filter is unescaped
                        // first, mirroring how UpdateReportQueriesXml writes them.
                        if (excelColumnsNode != null)
                            report.DeserializeColumns(excelColumnsNode.InnerText);
                        if (excelFilterNode != null)
                            report.DeserializeFilter(Globals.UnescapeXmlValue(excelFilterNode.InnerText));

                        // Binding is by map name equal to ReportId. When no such map exists,
                        // ReportXmlMap stays unset and CreateXmlMap can create one later.
                        if (_applicationObject is ExcelApi)
                        {
                            foreach (XmlMap xmlMap in ((Workbook)_applicationObject.CurrentDocument()).XmlMaps)
                            {
                                if (report.ReportId == xmlMap.Name)
                                {
                                    report.ReportXmlMap = xmlMap;
                                    break;
                                }
                            }
                        }

                        quickReports.Add(report);
                    }
                }
                catch (Exception exc)
                {
                    WelralinDebug.Instance.WriteLine(exc.Message, WELRALINTraceStatus.Error);
                }
            }
        }

        /// <summary>
        /// Overwrites the "Welralin_InputVariablesId" part with every variable in the list, so an
        /// empty list stores an empty Root. Only VarValue goes through EscapeXmlValue; the other
        /// fields are written as they are. Errors are shown to the user in a dialog rather than
        /// logged.
        /// </summary>
        internal static void UpdateInputVariablesXml(List<XmlVariable> xmlVariables)
        {
            using (new WelralinSwitchCulture())
            {
                try
                {
                    var sbMessage = new StringBuilder();
                    sbMessage.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
                    sbMessage.Append(@"<Root>");
                    foreach (XmlVariable xmlVariable in xmlVariables)
                    {
                        sbMessage.Append(@"<ReportVariable>");
                        sbMessage.AppendFormat(@"<ReportID>{0}</ReportID>", xmlVariable.ReportID);
                        sbMessage.AppendFormat(@"<ReportName>{0}</ReportName>", xmlVariable.ReportName);
                        sbMessage.AppendFormat(@"<VarName>{0}</VarName>", xmlVariable.VarName);
                        sbMessage.AppendFormat(@"<VarType>{0}</VarType>", xmlVariable.VarType);
                        sbMessage.AppendFormat(@"<VarValue>{0}</VarValue>", Globals.EscapeXmlValue(xmlVariable.VarValue));
                        sbMessage.Append(@"</ReportVariable>");
                    }
                    sbMessage.Append(@"</Root>");
                    Globals.Instance.ApplicationApi.UpdateCustomXmlPart("Welralin_InputVariablesId", sbMessage.ToString());
                }
                catch (Exception ex)
                {
                    OfficeDialog.ShowMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// A null or empty list returns before anything is written, so this method never replaces
        /// the stored reports part with an empty one.
        /// </summary>
        internal static void UpdateReportQueriesXml(List<QuickReport> quickReports)
        {
            if (quickReports == null || quickReports.Count == 0) return;
            using (new WelralinSwitchCulture())
            {
                try
                {
                    var sbMessage = new StringBuilder();
                    sbMessage.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
                    sbMessage.Append(@"<Root>");
                    foreach (QuickReport quickReport in quickReports)
                    {
                        sbMessage.Append(@"<QuickReport>");
                        sbMessage.AppendFormat(@"<ReportId>{0}</ReportId>", quickReport.ReportId);
                        sbMessage.AppendFormat(@"<ReportName>{0}</ReportName>", quickReport.ReportName);
                        sbMessage.AppendFormat(@"<CategoryName>{0}</CategoryName>", quickReport.CategoryName);
                        sbMessage.AppendFormat(@"<OriginalReport>{0}</OriginalReport>", Globals.EscapeXmlValue(quickReport.OriginalReportName));
                        sbMessage.AppendFormat(@"<OriginalCategory>{0}</OriginalCategory>", Globals.EscapeXmlValue(quickReport.OriginalCategoryName));
                        sbMessage.AppendFormat(@"<SqlQuery>{0}</SqlQuery>", Globals.EscapeXmlValue(quickReport.SqlExpression));
                        // Columns come from SerializeColumns without escaping, and
                        // LoadReportsFromXmlInToReports reads them back without unescaping. The
                        // filter, by contrast, is escaped here and unescaped on load.
                        sbMessage.AppendFormat(@"<Columns>{0}</Columns>", quickReport.SerializeColumns());
                        sbMessage.AppendFormat(@"<Version>{0}</Version>", quickReport.Version);
                        sbMessage.AppendFormat(@"<Cleared>{0}</Cleared>", quickReport.Cleared);
                        sbMessage.AppendFormat(@"<ReportDatabaseId>{0}</ReportDatabaseId>", quickReport.ReportDatabaseId);
                        sbMessage.AppendFormat(@"<ExcelFilter>{0}</ExcelFilter>", Globals.EscapeXmlValue(quickReport.SerializeFilter()));
                        sbMessage.Append(@"</QuickReport>");
                    }
                    sbMessage.Append(@"</Root>");
                    Globals.Instance.ApplicationApi.UpdateCustomXmlPart("Welralin_ReportsId", sbMessage.ToString());
                }
                catch (Exception ex)
                {
                    OfficeDialog.ShowMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// Excel only, because the current document is cast to Workbook. With remove false, an
        /// existing map named after ReportId is reused. With remove true, that map is deleted so a
        /// new one is generated from the report's current columns; RefreshXmlMapReportLocally
        /// relies on this to apply changed data types. When no map matches, ReportXmlMap keeps its
        /// value. Only a null ReportXmlMap leads to a new map, which is renamed to ReportId so that
        /// later lookups by name find it.
        /// </summary>
        internal static void CreateXmlMap(QuickReport report, bool remove)
        {
            var document = ((Workbook)_applicationObject.CurrentDocument());
            foreach (XmlMap xmlMap in document.XmlMaps)
            {
                if (xmlMap.Name == report.ReportId)
                {
                    if (remove)
                    {
                        xmlMap.Delete();
                        report.ReportXmlMap = null;
                        break;
                    }
                    report.ReportXmlMap = xmlMap;
                    break;
                }
            }
            if (report.ReportXmlMap == null)
            {
                StringBuilder sbReportDef = CreateXsdForXmlMap(report);
                report.ReportXmlMap = document.XmlMaps.Add(sbReportDef.ToString(), Type.Missing);
                report.ReportXmlMap.Name = report.ReportId;
            }
        }

        /// <summary>
        /// Checks for presence only and does not change the document, unlike IsReportMapped. In
        /// Excel, a table bound to the report's map counts only on an unprotected sheet. PowerPoint
        /// needs a table shape named "ADDOTABLE" whose table title is the ReportId. Word needs a
        /// content control titled with the ReportId that contains a table. Any other host gives
        /// false.
        /// </summary>
        internal static bool IsReportMappedLight(QuickReport report)
        {
            if (_applicationObject is ExcelApi)
            {
                using (new WelralinSwitchCulture())
                {
                    foreach (Worksheet worksheet in ((Workbook)_applicationObject.CurrentDocument()).Worksheets)
                    {
                        foreach (ListObject listObject in worksheet.ListObjects)
                            if (listObject.XmlMap != null && listObject.XmlMap.Name == report.ReportId && !worksheet.ProtectContents)
                                return true;
                    }
                }
            }
            else if (_applicationObject is PowerPointApi)
            {
                if (((PowerPoint.Presentation)_applicationObject.CurrentDocument()).Slides.Cast<PowerPoint.Slide>().Any(slide => slide.Shapes.Cast<PowerPoint.Shape>().Any(shape => shape.HasTable == MsoTriState.msoTrue && shape.Name == "ADDOTABLE" &&
                            shape.Table.Title == report.ReportId)))
                    return true;
            }
            else if (_applicationObject is WordApi)
            {
                return ((Word.Document)_applicationObject.CurrentDocument()).ContentControls
                                                                .Cast<Word.ContentControl>()
                                                                .Any(cc => cc.Title == report.ReportId && cc.Range.Tables.Count > 0);
            }

            return false;
        }

        /// <summary>
        /// Returns isMapped and reports further findings through the out flags. In Excel it also
        /// changes the workbook and the report: it records each bound table's total-row state and,
        /// unless ignoreTotals is set, turns that row off. It rewrites column data types from the
        /// cells' number formats and rebuilds the XML map when a type changed. When mappedColumns
        /// is given, it receives every matched column key, with repeats if several tables share the
        /// map.
        /// </summary>
        internal static bool IsReportMapped(QuickReport report, out bool isMapped, out bool hasNamedRanges,
            out bool hasPivotTables, List<QuickReport> quickReports, Notification notification, List<string> mappedColumns = null, bool ignoreTotals = false)
        {
            isMapped = hasNamedRanges = hasPivotTables = false;
            bool protectedDetected = false;
            if (_applicationObject is WordApi)
            {
                if (((Word.Document)_applicationObject.CurrentDocument()).ContentControls.Cast<Word.ContentControl>().Any(cc => cc.Title == report.ReportId && cc.Range.Tables.Count > 0))
                    isMapped = true;
            }
            if (_applicationObject is ExcelApi)
            {
                using (new WelralinSwitchCulture())
                {
                    var document = ((Workbook)_applicationObject.CurrentDocument());
                    // DisplayTotalRows is sized by the number of columns but indexed by the order
                    // of bound tables below, so a table beyond its length is not recorded. For
                    // example, 3 columns and 4 bound tables leave the fourth table's total state
                    // unsaved.
                    if (report.DisplayTotalRows == null)
                        report.DisplayTotalRows = new bool[report.ColumnsData.Count];

                    int i = 0;
                    bool hasColumnDataTypeChange = false;
                    bool isHidden = false;
                    var workSheetNames = new List<string>();
                    foreach (Worksheet worksheet in document.Worksheets)
                        foreach (ListObject listObject in worksheet.ListObjects)
                            if (listObject.XmlMap != null && listObject.XmlMap.Name == report.ReportId)
                            {
                                // A table on a protected sheet does not count as mapped. Its
                                // totals and types are still processed, and it triggers the error
                                // notification further down.
                                if (worksheet.Visible == XlSheetVisibility.xlSheetVeryHidden)
                                    isHidden = true;
                                if (worksheet.ProtectContents)
                                    protectedDetected = true;
                                else
                                    isMapped = true;
                                workSheetNames.Add(listObject.Name);
                                if (report.DisplayTotalRows.Length > i)
                                    report.DisplayTotalRows[i] = listObject.ShowTotals;
                                ++i;
                                if (!ignoreTotals)
                                    listObject.ShowTotals = false;
                                foreach (ListColumn column in listObject.ListColumns)
                                {
                                    if (!string.IsNullOrEmpty(column.XPath.Value))
                                    {
                                        // The key is the last XPath segment, so
                                        // "/Finance/Open_x0020_Orders/AMOUNT" gives "AMOUNT",
                                        // which is compared with the escaped column names in
                                        // ColumnsData.
                                        string xpathKey = column.XPath.Value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Last();
                                        QuickReport.ColumnName reportColumn = report.ColumnsData.FirstOrDefault(c => c.Name == xpathKey);
                                        if (reportColumn != null)
                                        {
                                            if (mappedColumns != null)
                                                mappedColumns.Add(xpathKey);
                                            string numberFormat = column.Range.NumberFormat.ToString();
                                            // Text format ("@") or no format forces "string",
                                            // except for keys containing OBJVERSION, and continue
                                            // skips the checks below. A text-formatted column
                                            // already typed "string" falls through, fails the
                                            // "General" test, and is changed only if it is an
                                            // OBJVERSION column.
                                            if (String.IsNullOrEmpty(numberFormat) || numberFormat == "@")
                                            {
                                                if (!xpathKey.Contains("OBJVERSION") && reportColumn.DataType != "string")
                                                {
                                                    reportColumn.DataType = "string";
                                                    hasColumnDataTypeChange = true;
                                                    continue;
                                                }
                                            }
                                            // Otherwise "General" turns any type other than "byte"
                                            // or "decimal" into "byte", and an OBJVERSION column
                                            // in any other format is forced to "decimal". For
                                            // example, AMOUNT typed "decimal" in General stays as
                                            // it is, while NAME typed "string" in General becomes
                                            // "byte" and marks the map for a rebuild.
                                            if (numberFormat == "General" && (reportColumn.DataType != "byte" && reportColumn.DataType != "decimal"))
                                            {
                                                reportColumn.DataType = "byte";
                                                hasColumnDataTypeChange = true;
                                            }
                                            else if (xpathKey.Contains("OBJVERSION") && reportColumn.DataType != "decimal")
                                            {
                                                reportColumn.DataType = "decimal";
                                                hasColumnDataTypeChange = true;
                                            }
                                        }
                                    }
                                }
                            }

                    // A changed type needs a new map schema, so RefreshXmlMapReportLocally
                    // rebuilds the map, rebinds the columns and saves all reports.
                    if (hasColumnDataTypeChange == true) RefreshXmlMapReportLocally(report, quickReports);

                    // Named ranges count only when a name starts with ReportName + "_RNG" and a
                    // worksheet carries exactly that name. For example, report "Sales" needs a
                    // sheet called "Sales_RNG" and at least one name starting with that text.
                    string fullName = report.ReportName + "_RNG";
                    foreach (Name name in document.Names)
                        if (name.Name.StartsWith(fullName))
                            if (document.Sheets.Cast<Worksheet>().Any(sh => fullName == sh.Name))
                            {
                                hasNamedRanges = true;
                                break;
                            }

                    // workSheetNames holds the bound tables' names, so this flags a pivot table
                    // whose name matches one of the report's tables.
                    foreach (Worksheet worksheet in document.Worksheets)
                        foreach (PivotTable table in (PivotTables)worksheet.PivotTables())
                            if (table.Name != null && workSheetNames.Contains(table.Name))
                                hasPivotTables = true;

                    // After this step, hasPivotTables is false only when a bound table sits on a
                    // very hidden sheet and no pivot table matched; in every other Excel case it
                    // ends true. Non-Excel hosts leave it false.
                    if (!isHidden && !hasPivotTables)
                        hasPivotTables = true;

                    // isMapped stays false here unless another bound table was on an unprotected
                    // sheet. After showing the error, the calling thread sleeps 3000 ms before the
                    // method returns.
                    if (protectedDetected)
                    {
                        notification.Subheading = Resources.loadReportsToastHeader_Aborted;
                        notification.ProgressInfo.Progress = 100;
                        notification.SetCompleted(WelralinFndWPF.Notifications.NotificationProgressState.Error, Resources.errorWorksheetProtected);
                        notification.Show(3000);
                        notification.SubNotifications.Clear();
                        Thread.Sleep(3000);
                    }
                }
            }
            if (_applicationObject is PowerPointApi)
            {
                if (((PowerPoint.Presentation)_applicationObject.CurrentDocument()).Slides.Cast<PowerPoint.Slide>()
                    .Any(slide => slide.Shapes.Cast<PowerPoint.Shape>()
                    .Any(shape => shape.HasTable == MsoTriState.msoTrue && shape.Name == "ADDOTABLE" && shape.Table.Title == report.ReportId)))
                    isMapped = true;
            }

            return isMapped;
        }

        /// <summary>
        /// Asks the database function for the data types of the query's result columns, passing the
        /// SQL as a bound parameter and reading the "result" output. Returns an empty string on any
        /// failure, after a warning dialog. On success, and on a database failure, the status of
        /// this connection is copied into the global data access result so that callers can inspect
        /// it there.
        /// </summary>
        internal static string QuickReportApiGetDataTypes(string query)
        {
            string dataTypes = string.Empty;
            var queryColumns = new DBCommand
            {
                CommandString = ":result := quick_report_api.get_datatypes__(statement_ => :statement_)",
                Columns =
                {
                    new DBAttribute("statement_", query, WELRALINAttrType.STRING, WELRALINAttrDirection.PARAMETER),
                    new DBAttribute("result", string.Empty, WELRALINAttrType.STRING, WELRALINAttrDirection.ADD)
                }
            };

            using (var withdb = new WelralinDataAccess(Globals.AGlobal._gConnection))
            {
                try
                {
                    bool success = withdb.RunPLSQLCommand(queryColumns);
                    // A database failure is turned into an ArgumentException so the first catch
                    // handles it. If RunPLSQLCommand returns false while the status reports
                    // success, the result is left empty and no dialog is shown.
                    if (!withdb.DataAccess._result.Success)
                        throw new ArgumentException("Operation failed, reason:\r\n" + withdb.DataAccess._result.LastErrorMessage + "\r\n" +
                             withdb.DataAccess._result.LastMessage2);

                    if (success)
                    {
                        var columns = (DBSQLParameter)queryColumns.Columns.Cast<DBAttribute>().Single(a => a.Name == "result");
                        dataTypes = columns.Value.ToString();
                        Globals.AGlobal._gDbAccess.DataAccess._result.Success = withdb.DataAccess._result.Success;
                        Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = withdb.DataAccess._result.LastErrorMessage;
                        Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2 = withdb.DataAccess._result.LastMessage2;
                    }
                }
                catch (ArgumentException e)
                {
                    const string message = "Please verify the SQL statement in this report.";
                    WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                    OfficeDialog.ShowMessage(message, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Warning);
                    // The generic hint replaces LastMessage2 before it is copied to the global
                    // status, so callers see the hint rather than the database's second message.
                    withdb.DataAccess._result.LastMessage2 = message;
                    Globals.AGlobal._gDbAccess.DataAccess._result.Success = withdb.DataAccess._result.Success;
                    Globals.AGlobal._gDbAccess.DataAccess._result.LastErrorMessage = withdb.DataAccess._result.LastErrorMessage;
                    Globals.AGlobal._gDbAccess.DataAccess._result.LastMessage2 = withdb.DataAccess._result.LastMessage2;
                }
                catch (Exception e)
                {
                    string message = string.Format("Operation failed, reason:\r\n{0}\r\n{1}", withdb.DataAccess._result.LastErrorMessage,
                        withdb.DataAccess._result.LastMessage2);
                    // If the status still reports success, the failure came from elsewhere, such
                    // as the result lookup or cast, so the exception text is shown instead of the
                    // database messages.
                    message = withdb.DataAccess._result.Success ? e.ToString() : message;
                    WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                    OfficeDialog.ShowMessage(message, null, MessageBoxButton.OK, null, null, MessageBoxIcon.Warning);
                }
            }
            return dataTypes;
        }

        /// <summary>
        /// Refreshes a report from its SQL: it appends the column names and types that the database
        /// reports to ColumnsData and rebuilds the report's input variables. The report's existing
        /// variables are removed first and kept in prevVariables, so a variable the query still
        /// uses gets its old value back and one it no longer uses disappears. Any exception is
        /// logged and leaves the work done so far in place.
        /// </summary>
        internal static void LoadColumns(QuickReport report, List<QuickReport> quickReports, List<XmlVariable> xmlVariables, Notification notification)
        {
            try
            {
                report.DuplicatedColumnsDetected = false;
                List<XmlVariable> prevVariables = xmlVariables.Where(v => v.ReportID == report.ReportId.ToString(CultureInfo.InvariantCulture)).ToList();
                if (prevVariables.Count > 0)
                    xmlVariables.RemoveAll(v => v.ReportID == report.ReportId.ToString(CultureInfo.InvariantCulture));

                // The first line of the reply is skipped. Each following line is expected in the
                // form "name=type", and lines that '=' does not split into exactly two parts are
                // ignored.
                string[] queryColumns = QuickReportApiGetDataTypes(report.SqlExpression).Split('\n');

                if (queryColumns.Length > 1)
                {
                    var duplicatedColumns = new List<string>();
                    for (int i = 1; i < queryColumns.Length; i++)
                    {
                        string[] columnArray = queryColumns[i].Split('=');
                        if (columnArray.Length == 2)
                        {
                            // After trimming, the first character of the left part is dropped, so
                            // a left part of n characters gives a name of n-1 characters.
                            string name = columnArray[0].Trim().Substring(1);
                            string nameEscaped = Globals.EscapeXmlKey(name);
                            // ColumnsData is not cleared here. A name already present, whether
                            // added earlier in this loop or before the call, is recorded as
                            // duplicated and not added again.
                            if (report.ColumnsData.Any(c => c.Name == nameEscaped))
                            {
                                duplicatedColumns.Add(nameEscaped);
                                continue;
                            }
                            string dataType = columnArray[1].Trim().ToLower();
                            // Types become XSD type names for CreateXsdForXmlMap: "number" becomes
                            // "decimal", while "rowid", "other" and "string" become "byte". Any
                            // other type is kept in lower case, so "DATE" becomes "date".
                            if (dataType == "number") dataType = "decimal";
                            else if (dataType == "rowid") dataType = "byte";
                            else if (dataType == "other") dataType = "byte";
                            else if (dataType == "string") dataType = "byte";
                            // The display name takes the casing used in the SQL when the name
                            // appears there in double quotes. For name "TOTAL" and SQL containing
                            // "Total" in quotes, index points at the opening quote and the five
                            // characters after it give Total. A quote at position 0 is not used.
                            var index = report.SqlExpression.IndexOf("\"" + name + "\"", StringComparison.InvariantCultureIgnoreCase);
                            if (index > 0)
                                name = report.SqlExpression.Substring(index + 1, name.Length);
                            report.ColumnsData.Add(new QuickReport.ColumnName(nameEscaped, dataType, name));
                        }
                    }
                    if (duplicatedColumns.Count > 0)
                    {
                        report.DuplicatedColumnsDetected = true;
                        notification.Subheading = Resources.msgDuplicatedColumns_Title;
                        notification.Message = string.Format(Resources.msgDuplicatedColumns_Message, report.ReportName,
                                                             string.Join("; ", duplicatedColumns.ToArray()));
                        notification.Show(5000);
                    }
                }
                // Every "&" followed by word characters is a variable. Matches are taken from the
                // SQL as it was before the replacements below, and repeated occurrences give
                // repeated matches.
                MatchCollection vars = Regex.Matches(report.SqlExpression, @"&[\w]+");

                for (int i = 0; i < vars.Count; i++)
                {
                    var varName = vars[i].Value.Substring(1);
                    // The reserved &AO is not a user variable. With AppOwner "APP", "&AO..ORDERS"
                    // becomes "APP.ORDERS" and any remaining "&AO" becomes "APP". The replacement
                    // is case-sensitive on the matched text and changes report.SqlExpression
                    // itself.
                    if (string.Compare(varName, "ao", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        report.SqlExpression = report.SqlExpression.Replace(vars[i].Value + "..", Globals.AGlobal.Connection.AppOwner + ".")
                                                             .Replace(vars[i].Value, Globals.AGlobal.Connection.AppOwner);
                    }
                    else if (xmlVariables.FirstOrDefault(v => v.VarName.ToUpper() == varName.ToUpper() && v.ReportID == report.ReportId.ToString(CultureInfo.InvariantCulture)) == null)
                    {
                        // Each name is added once per report, with names compared
                        // case-insensitively, and gets type "STRING" and an empty value.
                        var variable = new XmlVariable
                        {
                            ReportID = report.ReportId,
                            ReportName = report.ReportName,
                            VarName = varName,
                            VarValue = "",
                            VarType = "STRING"
                        };
                        // A previous entry that equals the new one under XmlVariable's own
                        // equality supplies its value, which keeps user input across reloads.
                        if (prevVariables.Contains(variable))
                        {
                            variable.VarValue = prevVariables[prevVariables.IndexOf(variable)].VarValue;
                        }
                        xmlVariables.Add(variable);
                    }
                }
            }
            catch (Exception exc)
            {
                WelralinDebug.Instance.WriteLine(exc.ToString(), WELRALINTraceStatus.Error);
            }
        }

        /// <summary>
        /// Reads the report stored in the "Welralin_MailingsId" part. Only the first QuickReport
        /// element is used; the id, columns and filter written by UpdateMailingsQueriesXml are not
        /// read back. Returns null when the part is missing, has no QuickReport element or cannot
        /// be parsed.
        /// </summary>
        internal static QuickReport GetMailingsQuery()
        {
            string xmlId = _applicationObject.GetCustomXmlPartProperty("Welralin_MailingsId");
            var customXmlPart = _applicationObject.GetCustomXmlPart(xmlId);
            if (customXmlPart != null)
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(customXmlPart.XML);

                    foreach (XmlNode item in doc.GetElementsByTagName("QuickReport"))
                    {
                        XmlElement reportNameNode = item["ReportName"];
                        XmlElement categoryNameNode = item["CategoryName"];
                        XmlElement sqlQueryNode = item["SqlQuery"];
                        XmlElement originalReportNode = item["OriginalReport"];
                        XmlElement originalCategoryNode = item["OriginalCategory"];
                        XmlElement versionNode = item["Version"];
                        XmlElement clearedNode = item["Cleared"];
                        XmlElement databaseIdNode = item["ReportDatabaseId"];

                        var report = new QuickReport
                        {
                            ReportName = reportNameNode != null ? reportNameNode.InnerText : string.Empty,
                            CategoryName = categoryNameNode != null ? categoryNameNode.InnerText : string.Empty,
                            OriginalReportName = originalReportNode != null ? Globals.UnescapeXmlValue(originalReportNode.InnerText) : string.Empty,
                            OriginalCategoryName = originalCategoryNode != null ? Globals.UnescapeXmlValue(originalCategoryNode.InnerText) : string.Empty,
                            SqlExpression = sqlQueryNode != null ? Globals.UnescapeXmlValue(sqlQueryNode.InnerText) : string.Empty,
                            Version = versionNode != null ? versionNode.InnerText : string.Empty,
                            Cleared = clearedNode != null ? clearedNode.InnerText : string.Empty,
                            ReportDatabaseId = databaseIdNode != null ? databaseIdNode.InnerText : string.Empty
                        };

                        return report;
                    }
                }
                catch (Exception exc)
                {
                    WelralinDebug.Instance.WriteLine(exc.Message, WELRALINTraceStatus.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Excel only. Brings the report's main data table into line with ColumnsData; that table
        /// is the first one on a very hidden sheet bound to the report's XML map. Unmapped columns
        /// are deleted, report columns with no table column are appended and mapped, and pivot
        /// tables named after the table are refreshed. Does nothing when the report has no map or
        /// no such table exists.
        /// </summary>
        internal static void UpdatePivotTables(QuickReport report)
        {
            if (!(_applicationObject is ExcelApi)) return;
            using (new WelralinSwitchCulture())
            {
                var document = ((Workbook)_applicationObject.CurrentDocument());
                if (report.ReportXmlMap != null)
                {
                    List<QuickReport.ColumnName> newReportColumns = report.ColumnsData.ToList();
                    var removeReportColumns = new List<ListColumn>();
                    ListObject mainQuickReportDataTable = document.SheetsToList()
                                  .Where(ws => ((Worksheet)ws).Visible == XlSheetVisibility.xlSheetVeryHidden)
                                  .SelectMany(worksheet => worksheet.Tables().Where(t => t.XmlMap != null && t.XmlMap == report.ReportXmlMap))
                           .FirstOrDefault();
                    if (mainQuickReportDataTable == null) return;

                    foreach (ListColumn excelColuumn in mainQuickReportDataTable.ListColumns)
                    {
                        // A column with no XPath is not bound to the map, so it is collected for
                        // deletion.
                        if (excelColuumn.XPath.Value == null)
                        {
                            removeReportColumns.Add(excelColuumn);
                            continue;
                        }

                        // A column whose last XPath segment matches a report column already
                        // exists, so that report column is taken out of newReportColumns; whatever
                        // remains is missing from the table.
                        string key = excelColuumn.XPath.Value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();

                        if (!string.IsNullOrEmpty(excelColuumn.XPath.Value) && report.ColumnsData.Any(c => c.Name == key))
                            newReportColumns.Remove(report.ColumnsData.Single(c => c.Name == key));
                    }
                    // Deleting after the loop leaves the ListColumns collection unchanged while it
                    // is being enumerated; each column is looked up again by name.
                    foreach (ListColumn column in removeReportColumns)
                        mainQuickReportDataTable.ListColumns[column.Name].Delete();

                    foreach (QuickReport.ColumnName column in newReportColumns)
                    {
                        ListColumn listColumn = mainQuickReportDataTable.ListColumns.Add();
                        // The path follows the schema from CreateXsdForXmlMap: category root, then
                        // the repeating report element, then the column element. Category
                        // "Finance", report "Open Orders" and column "AMOUNT" give
                        // "/Finance/Open_x0020_Orders/AMOUNT", because XmlConvert.EncodeName
                        // writes a space as "_x0020_".
                        var map = "/" + report.CategoryName + "/" + XmlConvert.EncodeName(report.ReportName) + "/" + column.Name;
                        listColumn.XPath.SetValue(report.ReportXmlMap, map, "", true);
                        listColumn.Name = column.Name;
                    }          
                    
                    // Pivot tables on every sheet are matched by their Name against the table's
                    // DisplayName.
                    foreach (Worksheet worksheet in document.Sheets)
                        foreach (PivotTable table in (PivotTables)worksheet.PivotTables())
                            if (table.Name == mainQuickReportDataTable.DisplayName)
                                table.RefreshTable();
                }
            }
        }

        /// <summary>
        /// Rewrites the mailings part with this report only when the stored part already holds a
        /// report with the same original report and category names; the first match triggers the
        /// rewrite. A missing part or no match leaves the part unchanged, and a parse error is
        /// logged and does the same.
        /// </summary>
        internal static void CheckAndUpdateMailingsQueriesXml(QuickReport report)
        {
            string xmlId = _applicationObject.GetCustomXmlPartProperty("Welralin_MailingsId");
            var customXmlPart = _applicationObject.GetCustomXmlPart(xmlId);
            if (customXmlPart != null)
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(customXmlPart.XML);

                    foreach (XmlNode item in doc.GetElementsByTagName("QuickReport"))
                    {
                        XmlElement originalReportNode = item["OriginalReport"];
                        XmlElement originalCategoryNode = item["OriginalCategory"];

                        string originalReport = originalReportNode != null ? Globals.UnescapeXmlValue(originalReportNode.InnerText) : string.Empty;
                        string originalCategory = originalCategoryNode != null ? Globals.UnescapeXmlValue(originalCategoryNode.InnerText) : string.Empty;

                        if (report.OriginalReportName == originalReport && report.OriginalCategoryName == originalCategory)
                        {
                            UpdateMailingsQueriesXml(report);
                            break;
                        }
                    }
                }
                catch (Exception exc)
                {
                    WelralinDebug.Instance.WriteLine(exc.Message, WELRALINTraceStatus.Error);
                }
            }
        }

        /// <summary>
        /// Word only. Replaces the whole mailings part with a Root holding just this report, in the
        /// element layout UpdateReportQueriesXml uses, so that GetMailingsQuery can read it back.
        /// </summary>
        internal static void UpdateMailingsQueriesXml(QuickReport report)
        {
            if (!(_applicationObject is WordApi)) return;
            using (new WelralinSwitchCulture())
            {
                try
                {
                    var sbMessage = new StringBuilder();
                    sbMessage.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""yes""?>");
                    sbMessage.Append(@"<Root>");
                    sbMessage.Append(@"<QuickReport>");
                    sbMessage.AppendFormat(@"<ReportId>{0}</ReportId>", report.ReportId);
                    sbMessage.AppendFormat(@"<ReportName>{0}</ReportName>", report.ReportName);
                    sbMessage.AppendFormat(@"<CategoryName>{0}</CategoryName>", report.CategoryName);
                    sbMessage.AppendFormat(@"<OriginalReport>{0}</OriginalReport>", Globals.EscapeXmlValue(report.OriginalReportName));
                    sbMessage.AppendFormat(@"<OriginalCategory>{0}</OriginalCategory>", Globals.EscapeXmlValue(report.OriginalCategoryName));
                    sbMessage.AppendFormat(@"<SqlQuery>{0}</SqlQuery>", Globals.EscapeXmlValue(report.SqlExpression));
                    sbMessage.AppendFormat(@"<Columns>{0}</Columns>", report.SerializeColumns());
                    sbMessage.AppendFormat(@"<Version>{0}</Version>", report.Version);
                    sbMessage.AppendFormat(@"<Cleared>{0}</Cleared>", report.Cleared);
                    sbMessage.AppendFormat(@"<ReportDatabaseId>{0}</ReportDatabaseId>", report.ReportDatabaseId);
                    sbMessage.AppendFormat(@"<ExcelFilter>{0}</ExcelFilter>", Globals.EscapeXmlValue(report.SerializeFilter()));
                    sbMessage.Append(@"</QuickReport>");
                    sbMessage.Append(@"</Root>");
                    _applicationObject.UpdateCustomXmlPart("Welralin_MailingsId", sbMessage.ToString());
                }
                catch (Exception ex)
                {
                    OfficeDialog.ShowMessage(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds to a type under construction a property backed by a private field whose name has a
        /// leading underscore: "City" gets field "_City" and methods get_City and set_City. When
        /// mergeId is set, the property carries a MergeIdAttribute built from its parameterless
        /// constructor; Single throws if that attribute type has no such constructor.
        /// </summary>
        internal static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType, bool mergeId)
        {
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, PropertyAttributes.None, propertyType, new[] { propertyType });
            if (mergeId)
            {
                ConstructorInfo mergeIdField = typeof(MergeIdAttribute).GetConstructors().Single(x => x.GetParameters().Any() == false);
                CustomAttributeBuilder mergeIdAttr = new CustomAttributeBuilder(mergeIdField, new object[0]);
                propertyBuilder.SetCustomAttribute(mergeIdAttr);
            }
            // FamANDAssem (2) combined with Family (4) gives 6, the same bits as
            // MethodAttributes.Public, so both accessors are public. SpecialName marks them as
            // property accessors.
            MethodBuilder getPropMthdBldr = tb.DefineMethod("get_" + propertyName, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName, propertyType, Type.EmptyTypes);
            MethodBuilder setPropMthdBldr = tb.DefineMethod("set_" + propertyName, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, new[] { propertyType });

            // The getter loads this, loads the backing field and returns it.
            ILGenerator getIl = getPropMthdBldr.GetILGenerator();
            getIl.Emit(OpCodes.Ldarg_0);
            getIl.Emit(OpCodes.Ldfld, fieldBuilder);
            getIl.Emit(OpCodes.Ret);

            // The setter loads this and the incoming value, stores the value into the backing
            // field and returns.
            ILGenerator setIl = setPropMthdBldr.GetILGenerator();
            setIl.Emit(OpCodes.Ldarg_0);
            setIl.Emit(OpCodes.Ldarg_1);
            setIl.Emit(OpCodes.Stfld, fieldBuilder);
            setIl.Emit(OpCodes.Ret);

            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);
        }

        /// <summary>The report's query with each of its input variables (&amp;NAME) replaced by its value; &amp;AO is left to the data access.</summary>
        internal static string QueryWithInputValues(QuickReport report, List<XmlVariable> xmlVariables)
        {
            // Matching is case-insensitive on the name and exact on ReportID, and tokens with no
            // matching variable stay as written. Values are inserted exactly as GetInputValue
            // returns them, with no quoting, so "&REGION" with value North yields North in the
            // SQL.
            return Regex.Replace(report.SqlExpression, @"&[\w]+", m => xmlVariables.FirstOrDefault(v => v.VarName.ToUpper() == m.Value.Substring(1).ToUpper() && v.ReportID == report.ReportId) is XmlVariable variable
                ? GetInputValue(variable) : m.Value);
        }

        /// <summary>
        /// Resolves one variable's value. A value starting with "=" is a reference: in Excel to a
        /// workbook name, otherwise to a merge field or a document property. In Excel, a value that
        /// looks like a sheet reference (text followed by "!") is read from its first cell.
        /// Anything else is returned literally, and an unresolved "=" reference gives an empty
        /// string.
        /// </summary>
        internal static string GetInputValue(XmlVariable xmlvar)
        {
            if (xmlvar.VarValue.StartsWith("="))
            {
                var varName = xmlvar.VarValue.Substring(1).Trim();
                if (_applicationObject is ExcelApi)
                {
                    Application application = ((Application)_applicationObject.Application());
                    using (new WelralinSwitchCulture())
                    {
                        string result = string.Empty;
                        bool isOldName = true;
                        foreach (Name name in application.Names)
                            if (name.Name == varName)
                            {
                                // A name's Value is a formula. ="EMEA" loses its leading =" and
                                // trailing quote to give EMEA, while =Sheet1!$B$2 loses only the
                                // "=" and becomes a reference that is checked below.
                                result = name.Value.StartsWith("=\"") ? name.Value.Substring(2, name.Value.Length - 3) : name.Value.Substring(1);
                                isOldName = false;
                                break;
                            }
                        // isOldName stays true only when no workbook name matched, and only that
                        // case is logged; a matched name with an empty value falls through
                        // silently.
                        if (string.IsNullOrEmpty(result))
                        {
                            if (isOldName)
                                WelralinDebug.Instance.WriteLine(String.Format(@"Please, check all parameters for variable ""{0}"".", xmlvar.VarName));
                        }
                        else if (Regex.IsMatch(result, @"^'?[^\t\r\n]+'?!"))
                        {
                            try
                            {
                                // Only the top-left cell is read: a DateTime becomes its short
                                // date text and an empty cell an empty string. An invalid
                                // reference makes Range throw, and the result is emptied.
                                Range ranged = application.Range[result];
                                if (ranged.Cells.Count > 0)
                                    result = ranged[1, 1].Value != null
                                            ? ranged[1, 1].Value is DateTime
                                                ? ((DateTime)ranged[1, 1].Value).ToShortDateString()
                                                : ranged[1, 1].Value.ToString()
                                            : string.Empty;
                            }
                            catch
                            {
                                result = string.Empty;
                            }
                        }
                        if (!string.IsNullOrEmpty(result))
                            return result;
                    }
                }
                else
                {
                    // Outside Excel, a name with the "WELVORO_" prefix is shortened and looked up
                    // as a field of the merge record at the navigator's current position. When no
                    // merge is active or no field matches, the shortened name is tried as a
                    // document property.
                    if (varName.StartsWith("WELVORO_"))
                    {
                        varName = varName.Substring(4);
                        if (Globals.Merge != null)
                        {
                            IMergeRecord record = Globals.Merge.DataSource.Records[Globals.Merge.Navigator.Current];
                            PropertyInfo prop = record.Schema.FirstOrDefault(p => p.Name == varName);
                            if (prop != default(PropertyInfo))
                                return record.Fields[prop];
                        }
                    }
                    // A document property counts only when its value text is not empty; otherwise,
                    // outside Excel, the final return gives an empty string.
                    WelralinDocProperty property = Globals.AGlobal.DocProperties.PropertyCollection.Cast<WelralinDocProperty>().FirstOrDefault(prop => prop.Name == varName);
                    if (property != null && !String.IsNullOrEmpty(property.Value.ToString()))
                        return property.Value.ToString();
                }
            }

            // Applies to plain values such as Sheet1!B2 or 'My Sheet'!B2 in Excel; the pattern
            // only requires text before a "!" with no tab or line break. Any failure is ignored,
            // and the final return below decides the result.
            if (Regex.IsMatch(xmlvar.VarValue, @"^'?[^\t\r\n]+'?!") && _applicationObject is ExcelApi)
            {
                Application application = ((Application)_applicationObject.Application());
                try
                {
                    Range ranged = application.Range[xmlvar.VarValue];
                    if (ranged.Cells.Count > 0)
                    {
                        using (new WelralinSwitchCulture())
                            return ranged[1, 1].Value != null
                                ? ranged[1, 1].Value is DateTime
                                    ? ((DateTime)ranged[1, 1].Value).ToShortDateString()
                                    : ranged[1, 1].Value.ToString()
                                : string.Empty;
                    }
                }
                catch
                {
                }
            }

            // "North" is returned as it is, while "=MissingName" gives an empty string, so an
            // unresolved reference is not returned as text.
            return xmlvar.VarValue.StartsWith("=") ? "" : xmlvar.VarValue;
        }

        /// <summary>
        /// Empties report output in the current document while keeping its structure. In Excel,
        /// bound tables are cleared through ExcelServices, certain very hidden sheets are deleted,
        /// "_RNG" named ranges are blanked and pivot tables are refreshed. In PowerPoint, report
        /// tables are cut to a header plus one blank row and chart data tables are emptied. In
        /// Word, report content controls are unlocked, cleared according to report kind, chart data
        /// is emptied, and the controls are locked again when the document property asks for it.
        /// </summary>
        internal static void ClearReportData(List<QuickReport> quickReports)
        {
            if (_applicationObject is ExcelApi)
            {
                var document = ((Workbook)_applicationObject.CurrentDocument());
                using (new WelralinSwitchCulture())
                {
                    var hiddenSheets = new List<Worksheet>();
                    foreach (Worksheet worksheet in document.Worksheets)
                    {
                        // A very hidden sheet is queued for deletion when it holds a table with
                        // neither an XML map nor a range. A table with both is cleared, with its
                        // report looked up by map name; that report is null when no report
                        // matches.
                        foreach (ListObject lo in worksheet.ListObjects)
                            if (lo.XmlMap == null && lo.Range == null)
                            {
                                if (worksheet.Visible == XlSheetVisibility.xlSheetVeryHidden)
                                    hiddenSheets.Add(worksheet);
                            }
                            else if (lo.XmlMap != null && lo.Range != null)
                                ExcelServices.ClearExcelTable(lo, quickReports.FirstOrDefault(r => r.ReportId == lo.XmlMap.Name), quickReports);
                    }

                    // DisplayAlerts is off during deletion so that Excel does not ask for
                    // confirmation, and it is set back to true afterwards.
                    document.Application.DisplayAlerts = false;
                    while (hiddenSheets.Count > 0)
                    {
                        // Each queued sheet is made hidden rather than very hidden before Delete,
                        // and the list is drained from the front until it is empty.
                        hiddenSheets[0].Visible = XlSheetVisibility.xlSheetHidden;
                        hiddenSheets[0].Delete();
                        hiddenSheets.Remove(hiddenSheets[0]);
                    }
                    document.Application.DisplayAlerts = true;

                    // Every name ending in "_RNG" is blanked through the range its RefersTo
                    // formula gives; a name whose reference cannot be resolved is logged and
                    // skipped.
                    foreach (Name name in document.Names)
                        if (name.Name.EndsWith("_RNG"))
                        {
                            try
                            {
                                ((Application)_applicationObject.Application()).Application.Range[name.RefersTo].Value2 = string.Empty;
                            }
                            catch (Exception e)
                            {
                                WelralinDebug.Instance.WriteLine("NamedRange with name: " + name.Name + " haven't right reference. Exception message: " + e.Message, WELRALINTraceStatus.Error);
                            }
                        }

                    // Pivot tables are refreshed so they reflect the emptied sources; a failed
                    // refresh is ignored for that table.
                    foreach (Worksheet worksheet in document.Worksheets)
                        foreach (PivotTable pivotTable in (PivotTables)worksheet.PivotTables())
                            try
                            {
                                pivotTable.RefreshTable();
                            }
                            catch
                            { }
                }
            }
            else if (_applicationObject is PowerPointApi)
            {
                foreach (PowerPoint.Slide slide in ((PowerPoint.Presentation)_applicationObject.CurrentDocument()).Slides)
                    foreach (PowerPoint.Shape shape in slide.Shapes)
                    {
                        if (shape.HasTable == MsoTriState.msoTrue && shape.Name == "ADDOTABLE")
                        {

                            var table = shape.Table;
                            // Row 3 is deleted until two rows remain, so row 1 is kept and row 2
                            // becomes the single blank data row; a 5-row table loses three rows.
                            // Tables of one or two rows are not shortened.
                            while (table.Rows.Count > 2)
                                table.Rows[3].Delete();
                            for (var c = 0; c < table.Columns.Count; c++)
                                table.Rows[2].Cells[c + 1].Shape.TextFrame.TextRange.Text = string.Empty;
                        }
                        else if (shape.HasChart == MsoTriState.msoTrue && shape.Name == "ADDOCHART")
                        {
                            // Only a chart named "ADDOCHART" is emptied, and only when the first
                            // sheet of its data workbook has a first table named "ADDOCHARTTABLE".
                            // The data body is deleted with cells shifted up, and a missing link
                            // anywhere in that chain skips the shape.
                            PowerPoint.Chart chart = shape.Chart;
                            Workbook workbook = chart.ChartData != null ? (Workbook)chart.ChartData.Workbook : null;
                            Worksheet worksheet = workbook != null ? (Worksheet)workbook.Sheets[1] : null;
                            ListObject listObject = (worksheet != null && worksheet.ListObjects.Count > 0) ? worksheet.ListObjects[1] : null;
                            if (listObject != null && listObject.Name == "ADDOCHARTTABLE" && listObject.DataBodyRange != null)
                                listObject.DataBodyRange.Delete(XlDeleteShiftDirection.xlShiftUp);
                        }
                    }
            }
            else if (_applicationObject is WordApi)
            {
                // Screen updating stays off for the whole Word pass and is switched back on at the
                // end.
                var document = (Word.Document)_applicationObject.CurrentDocument();
                document.Application.ScreenUpdating = false;
                // Report tables are content controls with a title and at least one table,
                // excluding those directly inside a control tagged "ADDOBUILDINGBLOCK". Both locks
                // are lifted first so that the clear routines can edit them.
                List<Word.ContentControl> reportContentControls = document.ContentControls
                                                                .Cast<Word.ContentControl>()
                                                                .Where(cc => !string.IsNullOrEmpty(cc.Title) && cc.Range.Tables.Count > 0 && (cc.ParentContentControl == null || cc.ParentContentControl.Tag != "ADDOBUILDINGBLOCK"))
                                                                .ToList();
                foreach (Word.ContentControl cc in reportContentControls)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }
                foreach (Word.ContentControl cc in reportContentControls)
                {
                    // The control's title is the report id, and controls with no matching report
                    // are left untouched.
                    QuickReport report = quickReports.FirstOrDefault(r => r.ReportId == cc.Title);
                    if (report != null)
                        if (report.IsWelvoroReport())
                            WordServices.ClearWordTableWelvoro(document, cc);
                        else
                            WordServices.ClearWordTableRegular(document, cc);
                }
                // The undo history is cleared, and a full garbage collection waits for pending
                // finalizers before the chart pass starts.
                document.UndoClear();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                foreach (Word.InlineShape inlineShape in document.InlineShapes)
                    if (inlineShape.HasChart == MsoTriState.msoTrue)
                    {
                        Word.Chart chart = inlineShape.Chart;
                        Workbook workbook = null;
                        // Reading ChartData.Workbook can throw; the exception is logged and the
                        // chart is skipped as if it had no workbook.
                        try { if (chart.ChartData != null) workbook = (Workbook)chart.ChartData.Workbook; }
                        catch (Exception ex) { WelralinDebug.Instance.WriteLine("Workbook from chart exception: " + ex); }
                        Worksheet worksheet = workbook != null ? (Worksheet)workbook.Sheets[1] : null;
                        ListObject listObject = (worksheet != null && worksheet.ListObjects.Count > 0) ? worksheet.ListObjects[1] : null;
                        if (listObject != null && listObject.Name == "ADDOCHARTTABLE" && listObject.DataBodyRange != null)
                            listObject.DataBodyRange.Delete(XlDeleteShiftDirection.xlShiftUp);
                    }
                try
                {
                    bool lockCCs;
                    // Relocking happens only when the "Welralin_LockBlocks" document property
                    // parses as true; a missing or unparsable value leaves lockCCs false. The
                    // controls are queried again after clearing rather than reusing the earlier
                    // list.
                    bool.TryParse(new WelralinDocument(_applicationObject.Application()).GetCustomProperty(_applicationObject.CurrentDocument(), "Welralin_LockBlocks"), out lockCCs);
                    if (lockCCs)
                    {
                        reportContentControls = document.ContentControls
                                                                .Cast<Word.ContentControl>()
                                                                .Where(cc => !string.IsNullOrEmpty(cc.Title) && cc.Range.Tables.Count > 0 && (cc.ParentContentControl == null || cc.ParentContentControl.Tag != "ADDOBUILDINGBLOCK"))
                                                                .ToList();
                        foreach (Word.ContentControl cc in reportContentControls)
                        {
                            cc.LockContentControl = true;
                            cc.LockContents = true;
                        }
                    }
                }
                catch (Exception exc) 
                {
                    WelralinDebug.Instance.WriteLine("Locking content controls failed. Reason:\n" + exc.Message, WELRALINTraceStatus.Error);
                }
                document.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// Runs the query on a new logged-on connection and returns a 2D array for a named range.
        /// Row 0 holds column names and rows 1 to n hold the values, while rowsCount and
        /// columnsCount give the array's size. When entireReport is false and titles are given,
        /// only columns whose escaped upper-case name appears in seletedItemsTitles are copied.
        /// </summary>
        internal static object[,] GetDataForNamedRange(string query, out int columnsCount, out int rowsCount, List<string> seletedItemsTitles, bool entireReport = true)
        {
            using (var withdb = new WelralinDataAccess(Globals.AGlobal._gConnection))
            {
                withdb.LogOn(false);
                DataTable queryRecordset = withdb.RunSQLQuery(query);
                // A null result gives an empty 0 by 0 array, with both counts set to 0.
                if (queryRecordset == null)
                {
                    columnsCount = rowsCount = 0;
                    return new object[0, 0];
                }
                // One extra row holds the headers, and the column count is at least 1, so 0 rows
                // and 0 columns still give a 1 by 1 array with a null cell.
                rowsCount = queryRecordset.Rows.Count + 1;
                columnsCount = queryRecordset.Columns.Count;
                if (columnsCount == 0)
                    columnsCount = 1;

                // A non-empty selection sets the width to its count; an empty selection falls back
                // to the full report.
                if (!entireReport)
                    if (seletedItemsTitles.Count > 0)
                        columnsCount = seletedItemsTitles.Count;
                    else
                        entireReport = true;

                var output = new object[rowsCount, columnsCount];
                var index = 0;
                for (var i = 0; i < queryRecordset.Columns.Count; i++)
                {
                    // A column name already written to the header row is skipped, and no more
                    // columns are filled once index reaches columnsCount. Columns ID, NAME, ID
                    // over 4 rows give a 5 by 3 array whose third column stays null.
                    bool duplicated = false;
                    for (var j = 0; j < index; j++)
                        if ((string)output[0, j] == queryRecordset.Columns[i].ColumnName)
                        {
                            duplicated = true;
                            break;
                        }
                    if (!duplicated && index < columnsCount)
                    {
                        // Selected titles must be given as upper-case EscapeXmlKey output, because
                        // the column name is converted that way before the lookup.
                        if (entireReport || seletedItemsTitles.Contains(Globals.EscapeXmlKey(queryRecordset.Columns[i].ColumnName).ToUpper()))
                        {
                            output[0, index] = queryRecordset.Columns[i].ColumnName;
                            for (var j = 0; j < queryRecordset.Rows.Count; j++)
                                output[j + 1, index] = queryRecordset.Rows[j][i];
                            ++index;
                        }
                    }
                }

                return output;
            }
        }

        #region --- Excel ---

        /// <summary>
        /// Rebuilds the report's XML map after its column types changed and rebinds the existing
        /// table columns to it. Column XPaths are captured first, because deleting the map in
        /// CreateXmlMap unbinds them. Once the new map exists and all reports are saved, each
        /// captured column is mapped again by its header name or, failing that, by the last segment
        /// of its old XPath.
        /// </summary>
        private static void RefreshXmlMapReportLocally(QuickReport report, List<QuickReport> quickReports)
        {
            if (!(_applicationObject is ExcelApi)) return;
            using (new WelralinSwitchCulture())
            {
                // Keyed by XPath text, so a repeated XPath, as from two tables bound to the same
                // map, makes Add throw.
                var columnsById = new Dictionary<string, ListColumn>();
                var tableObjects = new List<ListObject>();
                var document = ((Workbook)_applicationObject.CurrentDocument());
                if (report.ReportXmlMap != null) tableObjects.AddRange(document.Tables().Where(lo => lo.XmlMap != null && lo.XmlMap.Name == report.ReportXmlMap.Name));
                foreach (ListObject tableObject in tableObjects)
                    foreach (ListColumn column in tableObject.ListColumns)
                    {
                        if (column.XPath != null && !String.IsNullOrEmpty(column.XPath.Value))
                        {
                            columnsById.Add(column.XPath.Value, column);
                        }
                    }
                CreateXmlMap(report, true);
                UpdateReportQueriesXml(quickReports);

                // Alerts are turned off while remapping and restored to their saved value
                // afterwards.
                bool isAlerts = ((Workbook)_applicationObject.CurrentDocument()).Application.DisplayAlerts;
                ((Workbook)_applicationObject.CurrentDocument()).Application.DisplayAlerts = false;
                foreach (KeyValuePair<string, ListColumn> pair in columnsById)
                {
                    // A header that matches a report column maps directly: "AMOUNT" gives
                    // "/Finance/Open_x0020_Orders/AMOUNT". A renamed header such as "Amount (net)"
                    // falls back to its old XPath's last segment, AMOUNT, and is remapped only if
                    // that column still exists.
                    if (report.ColumnsData.Any(c => c.Name == pair.Value.Name))
                    {
                        string map = "/" + report.CategoryName + "/" + XmlConvert.EncodeName(report.ReportName) + "/" + pair.Value.Name;
                        pair.Value.XPath.SetValue(report.ReportXmlMap, map, "", true);
                    }
                    else
                    {
                        int index = pair.Key.LastIndexOf('/');
                        string colName = index >= 0 ? pair.Key.Substring(index + 1) : string.Empty;
                        if (report.ColumnsData.Any(c => c.Name == colName))
                        {
                            string map = "/" + report.CategoryName + "/" + XmlConvert.EncodeName(report.ReportName) + "/" + colName;
                            pair.Value.XPath.SetValue(report.ReportXmlMap, map, "", true);
                        }
                    }
                }
                ((Workbook)_applicationObject.CurrentDocument()).Application.DisplayAlerts = isAlerts;
            }
        }

        /// <summary>
        /// Builds the XSD that CreateXmlMap adds to the workbook. Its root element is named after
        /// the escaped category and contains any number of elements named after the escaped report,
        /// each with one element per column in ColumnsData order. Column names are inserted as
        /// stored, already escaped by LoadColumns, and each DataType must be an XSD built-in type
        /// name.
        /// </summary>
        private static StringBuilder CreateXsdForXmlMap(QuickReport report)
        {
            var sbReportDef = new StringBuilder();
            sbReportDef.Append(@"<?xml version=""1.0"" encoding=""UTF-8"" standalone=""no"" ?>");
            sbReportDef.Append(@"<xsd:schema xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">");
            sbReportDef.AppendFormat(@"<xsd:element name=""{0}"">", Globals.EscapeXmlKey(report.CategoryName));
            sbReportDef.Append("<xsd:complexType>");
            sbReportDef.Append("<xsd:sequence>");
            sbReportDef.AppendFormat(@"<xsd:element minOccurs=""0"" maxOccurs=""unbounded"" name=""{0}"">", Globals.EscapeXmlKey(report.ReportName));
            sbReportDef.Append("<xsd:complexType>");
            sbReportDef.Append("<xsd:sequence>");
            foreach (QuickReport.ColumnName column in report.ColumnsData)
            {
                // "clob" columns become xsd:string, and "blob" columns become xsd:string with
                // default "<BLOB>", written escaped inside the attribute. Every other DataType is
                // used directly, so "decimal" gives type="xsd:decimal".
                if (column.DataType != "blob")
                    sbReportDef.AppendFormat(@"<xsd:element name=""{0}"" type=""xsd:{1}""/>", column.Name, column.DataType != "clob" ? column.DataType : "string");
                else
                    sbReportDef.AppendFormat(@"<xsd:element name=""{0}"" type=""xsd:string"" default=""&lt;BLOB&gt;""/>", column.Name);
            }
            sbReportDef.Append("</xsd:sequence>");
            sbReportDef.Append("</xsd:complexType>");
            sbReportDef.Append("</xsd:element>");
            sbReportDef.Append("</xsd:sequence>");
            sbReportDef.Append("</xsd:complexType>");
            sbReportDef.Append("</xsd:element>");
            sbReportDef.Append("</xsd:schema>");
            return sbReportDef;
        }

        #endregion
    }
}
