using System;
using System.Data;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;

namespace JaltaRix
{
    // Running a quick report: its query goes to the ERP on the thread StartExecution gives it.
    public partial class QuickReport
    {
        /// <summary>
        /// Runs the report's query into ReportData. Unless ignoreVersion, a report changed in the ERP since it was
        /// stored in the document is not run. Failures end up in ExecutionData.ErrorMessage.
        /// </summary>
        private void Run(bool ignoreVersion)
        {
            if (ExecutionData == null || ExecutionData.Skip) return;
            ExecutionData.ErrorMessage = null;
            if (!ignoreVersion && !CheckVersion())
            {
                ExecutionData.ErrorMessage = Properties.Resources.msgReportExecutionFailed;
                return;
            }
            using (var access = new WelralinDataAccess(Globals.AGlobal._gConnection))
            {
                FrmReportExecution_OnFndServerInvoke(ReportId);
                DataTable table = access.RunSQLQuery(ExecutionData.Query);
                if (Aborted || _token.IsCancellationRequested)
                {
                    table?.Dispose();
                    return;
                }
                if (!access.DataAccess._result.Success)
                {
                    ExecutionData.ErrorMessage = access.DataAccess._result.LastErrorMessage;
                    WelralinDebug.Instance.WriteLine($"Report {ReportId} failed: {ExecutionData.ErrorMessage}", WELRALINTraceStatus.Error);
                    return;
                }
                ReportData = table;
                NoDataLoaded = table == null || table.Rows.Count == 0;
            }
        }

        /// <summary>Stops waiting for the running query; its result is thrown away.</summary>
        public void CancelRequest()
        {
            _tokenSource?.Cancel();
        }
    }
}
