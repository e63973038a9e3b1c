/*
 * Holds the definition of one saved query report and runs it in the background. Report and
 * category names are kept twice, as the raw text given by the caller and as an escaped key, and
 * the escaped pair forms ReportId, which alone decides equality. Column metadata and Excel
 * autofilter settings are stored as compact delimited strings and parsed back by the matching
 * Deserialize methods. StartExecution runs the report on a pool thread and hands completion back
 * through the given dispatcher, where ElapsedTime is set and ExecutionFinishedAction is raised.
 * Cancelling from the notification only takes effect once a request id has been received.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Microsoft.Office.Interop.Excel;
using WelralinFndWPF.Notifications;
using JaltaRix.GUI;

namespace JaltaRix
{
    public partial class QuickReport
    {
        /// <summary>
        /// The raw-name fields stay empty unless a name is explicitly set, and the Original
        /// properties then fall back to the escaped fields.
        /// </summary>
        private string _originalReportName = string.Empty;
        private string _reportName = string.Empty;
        private string _originalCategoryName = string.Empty;
        private string _categoryName = string.Empty;
        private string _sqlExpression = string.Empty;
        private string _sqlExpressionOptimized = string.Empty;
        private string _reportDatabaseId = string.Empty;
        private string _version = string.Empty;
        private string _cleared = string.Empty;

        /// <summary>
        /// Common properties for all types.
        /// </summary>
        public string ReportId => $"{_categoryName}_{_reportName}";
        /// <summary>
        /// Returns the raw name if one was stored, otherwise the escaped one; after ReportName =
        /// "My Report" this gives "My Report" while ReportName gives the escaped "My_Report".
        /// </summary>
        public string OriginalReportName
        {
            get
            {
                if (!string.IsNullOrEmpty(_originalReportName))
                {
                    return _originalReportName;
                }
                else
                {
                    return _reportName;
                }
            }
            set => _originalReportName = value;
        }
        public string ReportName
        {
            get => _reportName;
            // The raw value is stored first, then spaces become underscores and slashes become
            // dashes before XML-key escaping, so "Sales/Q1 Totals" is escaped from
            // "Sales-Q1_Totals". A null value reaches Replace and throws, after OriginalReportName
            // has already been set.
            set
            {
                OriginalReportName = value;
                _reportName = Globals.EscapeXmlKey(value.Replace(' ', '_').Replace('/', '-'));
            }
        }
        public string OriginalCategoryName
        {
            get
            {
                if (!string.IsNullOrEmpty(_originalCategoryName))
                {
                    return _originalCategoryName;
                }
                else
                {
                    return _categoryName;
                }
            }
            set => _originalCategoryName = value;
        }
        public string CategoryName
        {
            get => _categoryName;
            // Unlike ReportName, the category is escaped without the space and slash replacements.
            set
            {
                OriginalCategoryName = value;
                _categoryName = Globals.EscapeXmlKey(value);
            }
        }
        public string SqlExpression
        {
            get => _sqlExpression;
            set => _sqlExpression = value;
        }
        public string SqlExpressionOptimized
        {
            get => _sqlExpressionOptimized;
            set => _sqlExpressionOptimized = value;
        }
        public string ReportDatabaseId
        {
            get => _reportDatabaseId;
            set => _reportDatabaseId = value;
        }
        public string Version
        {
            get => _version;
            set => _version = value;
        }
        public string Cleared
        {
            get => _cleared;
            set => _cleared = value;
        }
        public string Comments { get; set; }

        public bool NoDataLoaded { get; set; }
        public bool DuplicatedColumnsDetected { get; set; }
        public bool OldstyleColumnsDetected { get; set; }

        /// <summary>
        /// Two reports are equal when they have the same type and ReportId, whatever their SQL,
        /// version or columns.
        /// </summary>
        public override bool Equals(object obj)
        {
            return typeof(QuickReport) == obj.GetType() && ReportId == ((QuickReport)obj).ReportId;
        }

        public override int GetHashCode() => ToString().GetHashCode();

        public List<QuickReportExecution> ExecutionList { get; set; }

        /// <summary>
        /// One result column: its key name, data type text and the name as first given; the
        /// constructor takes these in the order name, type, original.
        /// </summary>
        public class ColumnName
        {
            public string Name;
            public string OriginalName;
            public string DataType;

            public ColumnName(string name, string type, string original)
            {
                Name = name;
                DataType = type;
                OriginalName = original;
            }
        }

        public List<ColumnName> ColumnsData { get; private set; }
        /// <summary>
        /// Each column becomes "Name=DataType=OriginalName;" and the whole string is XML-escaped;
        /// columns A (string, original "A x") and B (int) give "A=string=A x;B=int=B;". The parts
        /// must not contain '=' or ';' because DeserializeColumns splits on them.
        /// </summary>
        public string SerializeColumns()
        {
            var result = new StringBuilder();
            foreach (var columnName in ColumnsData)
            {
                result.AppendFormat("{0}={1}={2};", columnName.Name, columnName.DataType, columnName.OriginalName);
            }
            return Globals.EscapeXmlValue(result.ToString());
        }
        /// <summary>
        /// Appends to ColumnsData without clearing it, so calling it twice duplicates the columns.
        /// </summary>
        public void DeserializeColumns(string serialized)
        {
            var columnList = Globals.UnescapeXmlValue(serialized).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var columnData in columnList)
            {
                var columnInfo = columnData.Split('=');
                // Three parts is the current form; two parts is the older form without an original
                // name, where the name is reused as original and OldstyleColumnsDetected is set.
                // Any other part count is dropped.
                if (columnInfo.Length == 3)
                {
                    ColumnsData.Add(new ColumnName(columnInfo[0], columnInfo[1], columnInfo[2]));
                }
                else if (columnInfo.Length == 2)
                {
                    OldstyleColumnsDetected = true;
                    ColumnsData.Add(new ColumnName(columnInfo[0], columnInfo[1], columnInfo[0]));
                }
            }
        }

        /// <summary>
        /// Filters are written only when there is exactly one per column, otherwise an empty string
        /// is returned. Each filter's ToString is followed by "++", so two filters give
        /// "a||b||op++c||d||op++".
        /// </summary>
        public string SerializeFilter()
        {
            if (ExcelFilters == null || ExcelFilters.Length != ColumnsData.Count)
            {
                return string.Empty;
            }
            return ExcelFilters.Aggregate(string.Empty, (current, t) => current + t + "++");
        }
        public void DeserializeFilter(string serialized)
        {
            // Empty entries are removed, so the trailing "++" does not produce an extra filter.
            var filtersSerialized = serialized.Split(new[] { "++" }, StringSplitOptions.RemoveEmptyEntries);
            ExcelFilters = new ExcelFilter[filtersSerialized.Length];
            for (var i = 0; i < filtersSerialized.Length; i++)
            {
                ExcelFilters[i] = new ExcelFilter(filtersSerialized[i]);
            }
            // Sized from ColumnsData, so columns should be deserialized before filters; every
            // entry starts false.
            DisplayTotalRows = new bool[ColumnsData.Count];
        }
        public ExcelFilter[] ExcelFilters;
        public bool[] DisplayTotalRows;

        /// <summary>
        /// Chart
        /// </summary>
        public Workbook ChartWorkbook { get; set; }

        /// <summary>
        /// Standard Quick Report, keeping xmlMap object
        /// </summary>
        public XmlMap ReportXmlMap { get; set; }
        public bool XmlMapChanged { get; set; }

        /// <summary>
        /// The lists are created here so AddExecution and DeserializeColumns can append straight
        /// away.
        /// </summary>
        public QuickReport()
        {
            ExecutionList = new List<QuickReportExecution>();
            ColumnsData = new List<ColumnName>();
            ReportXmlMap = null;
        }

        public void AddExecution(QuickReportExecution execution)
        {
            ExecutionList.Add(execution);
        }

        public void AddExecution(DateTime executionTime, TimeSpan elapsedTime)
        {
            ExecutionList.Add(new QuickReportExecution { ExecutionTime = executionTime, ElapsedTime = elapsedTime });
        }

        /// <summary>
        /// Compares in upper case, so the check ignores case; true if the SQL contains either of
        /// two fixed substrings.
        /// </summary>
        public bool IsWelvoroReport()
        {
            return SqlExpression.ToUpper().Contains("WELVORO") || SqlExpression.ToUpper().Contains("MASS_COM");
        }

        //Check if the version stored in database is the same as the one that is stored in the element
        private bool CheckVersion()
        {
            // Stays empty when no row matches or the query fails.
            var objVersion = string.Empty;

            // Looks up by the raw names, doubling single quotes so they stay inside the SQL
            // literals; O'Neil becomes O''Neil.
            var strSql = $"SELECT OBJVERSION FROM QUICK_REPORT WHERE CATEGORY_DESCRIPTION = '{OriginalCategoryName.Replace("'", "''")}' AND DESCRIPTION = '{OriginalReportName.Replace("'", "''")}'";
            using (var access = new WelralinDataAccess(Globals.AGlobal._gConnection))
            {
                try
                {
                    var sqlResult = access.RunSQLQuery(strSql);
                    // A failed result is turned into an exception so that the catch below logs it
                    // and objVersion stays empty.
                    if (!access.DataAccess._result.Success)
                    {
                        throw new Exception();
                    }

                    if (sqlResult.Rows.Count > 0)
                    {
                        objVersion = sqlResult.Rows[0]["OBJVERSION"].ToString();
                    }
                }
                // If it was not possible to retrieve the column OBJVERSION from database it will throw an exception that needs to be handled
                catch
                {
                    WelralinDebug.Instance.WriteLine($"Impossible to get objversion from database where report name is '{OriginalReportName}' and category name is '{OriginalCategoryName}'", WELRALINTraceStatus.Error);
                }
            }

            // An empty local Version always matches; otherwise it must equal the database value
            // exactly, so a missing row or failed query gives false.
            return string.IsNullOrEmpty(Version) || Version.Equals(objVersion);
        }

        /// <summary>
        /// Set when the server reports the request id; OnCancelCommand acts only when this is
        /// non-empty.
        /// </summary>
        private string RequestId { get; set; }
        public bool Aborted { get; set; }
        public System.Data.DataTable ReportData { get; private set; }
        public DateTime StartTime { get; set; }
        public TimeSpan ElapsedTime { get; set; }

        public SubNotification ReportSubNotification;
        /// <summary>
        /// Each call creates a new sub-notification with a visible cancel button wired to
        /// OnCancelCommand.
        /// </summary>
        public void SetNotification(string subheading, string message)
        {
            ReportSubNotification = Globals.GetInfoNotification.AddSubNotification(subheading, message);
            ReportSubNotification.IsCancelVisible = true;
            ReportSubNotification.CancelCommandAction += OnCancelCommand;
        }


        public ReportExecutionData ExecutionData;
        public delegate void ExecutionFinishedDelegate(QuickReport report);
        public event ExecutionFinishedDelegate ExecutionFinishedAction;

        private CancellationToken _token;
        private CancellationTokenSource _tokenSource;
        private Dispatcher _dispatcher;
        /// <summary>
        /// The dispatcher is stored first because the completion step and both server and cancel
        /// handlers marshal through it. The token passed to StartNew only stops the task from
        /// starting if it is already cancelled. The continuation runs however Run ended, and on the
        /// dispatcher thread computes ElapsedTime, raises ExecutionFinishedAction and disposes the
        /// token source. If scheduling throws OperationCanceledException, the same finishing steps
        /// run on the calling thread instead.
        /// </summary>
        public void StartExecution(Dispatcher dispatcher)
        {
            try
            {
                _dispatcher = dispatcher;
                Aborted = false;
                StartTime = DateTime.Now;
                _tokenSource = new CancellationTokenSource();
                _token = _tokenSource.Token;
                System.Threading.Tasks.Task.Factory.StartNew(Run, _token).ContinueWith((t) =>
                {
                    _dispatcher.BeginInvoke((System.Action) delegate
                    {
                        ElapsedTime = DateTime.Now - StartTime;
                        ExecutionFinishedAction?.Invoke(this);
                        _tokenSource.Dispose();
                    });
                });
            }
            catch(OperationCanceledException)
            {
                ElapsedTime = DateTime.Now - StartTime;
                ExecutionFinishedAction?.Invoke(this);
                _tokenSource.Dispose();
            }
        }

        /// <summary>
        /// Parameterless overload used as the task delegate; it passes false to the other Run
        /// overload.
        /// </summary>
        public void Run()
        {
            Run(false);
        }

        /// <summary>
        /// Stores the request id and, on the dispatcher thread, enables the cancel button unless
        /// the report was already aborted.
        /// </summary>
        private void FrmReportExecution_OnFndServerInvoke(string requestId)
        {
            RequestId = requestId;
            _dispatcher.Invoke(new Func<bool>(() => ReportSubNotification.IsCancelEnabled = !Aborted));
        }
        /// <summary>
        /// Ignored until a request id exists. Aborted is set before the button is disabled so a
        /// later server callback will not enable it again, and CancelRequest runs last.
        /// </summary>
        private void OnCancelCommand()
        {
            if (RequestId.Length > 0)
            {
                Aborted = true;
                _dispatcher.Invoke(new Func<bool>(() => ReportSubNotification.IsCancelEnabled = false));
                CancelRequest();
            }
        }
    }

    /// <summary>
    /// Per-run inputs and results; Skip starts false and ErrorMessage and Xml stay null until set.
    /// </summary>
    public class ReportExecutionData
    {
        public ReportExecutionData(string query, XmlMap map, System.Globalization.CultureInfo cultureInfo, object isMapped)
        {
            Query = query;
            XmlMap = map;
            Culture = cultureInfo;
            IsMapped = isMapped;
            Skip = false;
        }
        public string Query { get; set; }
        public object IsMapped { get; set; }
        public XmlMap XmlMap { get; set; }
        public System.Globalization.CultureInfo Culture { get; set; }
        public bool Skip { get; set; }
        public string ErrorMessage { get; set; }
        public string Xml { get; set; }
    }

    /// <summary>
    /// Type.Missing is the COM marker for an omitted optional argument, so an unset criterion is
    /// left out when passed to Excel; the operator defaults to xlFilterDynamic.
    /// </summary>
    public class ExcelFilter
    {
        public ExcelFilter()
        {
            Criteria1 = Type.Missing;
            Criteria2 = Type.Missing;
            Operator = XlAutoFilterOperator.xlFilterDynamic;
        }
        /// <summary>
        /// Expects "criteria1||criteria2||operator"; any other number of parts keeps the defaults.
        /// A trailing ';' marks an array: "a" gives the string "a", "a;" gives ["a"], "a;b" gives
        /// ["a","b"]. The operator is parsed by enum name, and an unknown name falls back to
        /// xlFilterDynamic.
        /// </summary>
        public ExcelFilter(string serialized)
        {
            Criteria1 = Type.Missing;
            Criteria2 = Type.Missing;
            Operator = XlAutoFilterOperator.xlFilterDynamic;
            var list = serialized.Split(new[] { "||" }, StringSplitOptions.None);
            if (list.Length == 3)
            {
                if (list[0].Length > 0)
                {
                    var isArray = list[0].EndsWith(";");
                    var values = (isArray ? list[0].Substring(0, list[0].Length - 1) : list[0]).Split(new[] { ';' }, StringSplitOptions.None);
                    if (values.Length == 1 && !isArray)
                    {
                        Criteria1 = values[0];
                    }
                    else if (values.Length > 1 || isArray)
                    {
                        Criteria1 = values;
                    }
                }
                if (list[1].Length > 0)
                {
                    var isArray = list[1].EndsWith(";");
                    var values = (isArray ? list[1].Substring(0, list[1].Length - 1) : list[1]).Split(new[] { ';' }, StringSplitOptions.None);
                    if (values.Length == 1 && !isArray)
                    {
                        Criteria2 = values[0];
                    }
                    else if (values.Length > 1 || isArray)
                    {
                        Criteria2 = values;
                    }
                }
                try
                {
                    Operator = (XlAutoFilterOperator)Enum.Parse(typeof(XlAutoFilterOperator), list[2]);
                }
                catch (Exception)
                {
                    Operator = XlAutoFilterOperator.xlFilterDynamic;
                }
            }
        }

        public object Criteria1 { get; set; }

        public object Criteria2 { get; set; }

        public XlAutoFilterOperator Operator { get; set; }

        /// <summary>
        /// The inverse of the parsing constructor. A string criterion is written as is; each array
        /// element is followed by ';', so a one-element array keeps its array marker and ["a","b"]
        /// becomes "a;b;", which parses back to the same array. Type.Missing writes nothing and
        /// parses back to Missing, and non-string elements are written as empty text.
        /// </summary>
        public override string ToString()
        {
            var value1 = string.Empty;
            if (Criteria1 is string)
            {
                value1 = (string)Criteria1;
            }
            else
            {
                {
                    var array = Criteria1 as Array;
                    if (array != null)
                    {
                        value1 = array.Cast<object>().Aggregate(value1, (current, obj) => current + (obj as string) + ";");
                    }
                }
            }
            var value2 = string.Empty;
            if (Criteria2 is string)
            {
                value2 = (string)Criteria2;
            }
            else
            {
                {
                    var array = Criteria2 as Array;
                    if (array != null)
                    {
                        value2 = array.Cast<object>().Aggregate(value2, (current, obj) => current + (obj as string) + ";");
                    }
                }
            }
            var value3 = Operator.ToString();
            return $"{value1}||{value2}||{value3}";
        }
    }

    /// <summary>
    /// One run's start time and duration, as kept in ExecutionList.
    /// </summary>
    public struct QuickReportExecution
    {
        public DateTime ExecutionTime { get; set; }
        public TimeSpan ElapsedTime { get; set; }
    }
}
