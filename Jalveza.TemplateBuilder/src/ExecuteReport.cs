/*
 * Runs reports one at a time through a process-wide singleton. Run refuses duplicates, attaches
 * execution data and queues the report, starting it at once only when nothing is executing.
 * StartNewReportExecution hooks Execution_Disposed to the report's finish action, shows a
 * notification and starts the report on the captured dispatcher. When a report finishes,
 * Execution_Disposed removes it, updates the notification and task pane, and starts the next
 * queued report not marked Skip. Once nothing is left, it raises the finished event and runs a
 * macro. All queues and lists are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;
using Jalveza.TemplateBuilder.Properties;
using Excel = Microsoft.Office.Interop.Excel;
using JaltaRix.ApplicationAPI;

namespace Jalveza.TemplateBuilder.GUI
{
    public sealed class ExecuteReport
    {
        /// <summary>
        /// The one instance handed out by Instance; the private constructor prevents any other.
        /// </summary>
        private static readonly ExecuteReport ExInstance = new ExecuteReport();
        /// <summary>
        /// Replaced on every Instance call; the last task pane passed receives ThreadFinished
        /// counts.
        /// </summary>
        private static IAutomationAssistant _taskPane;
        private static readonly List<string> ReportsBeingProcessed = new List<string>();
        private static readonly List<QuickReport> ExecutingReports = new List<QuickReport>();
        /// <summary>
        /// Reports waiting to start, in arrival order; entries marked Skip are discarded when
        /// dequeued.
        /// </summary>
        private static readonly Queue<QuickReport> ReportsDataToBeExecuted = new Queue<QuickReport>();
        private static readonly Dictionary<QuickReport, object> DelayedReports = new Dictionary<QuickReport, object>();
        /// <summary>
        /// Captured on the thread that first initializes the type; every report is started on this
        /// dispatcher.
        /// </summary>
        private static readonly Dispatcher CurrentDispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Shared field holding the notification of the report started last; finishing updates or
        /// closes this one object.
        /// </summary>
        private WelralinFndWPF.Notifications.Notification simpleNotification;

        private ExecuteReport()
        {
        }
        public void Run(CultureInfo currentCulture, Excel.XmlMap xmlMap, QuickReport report, string query, object isMapped)
        {
            // A report id already running or waiting is refused with a warning, so one report is
            // never queued twice.
            if (ExecutingReports.Any(job => job.ReportId == report.ReportId) || ReportsDataToBeExecuted.Any(job => job.ReportId == report.ReportId))
            {
                OfficeDialog.ShowMessage(string.Format(Resources.wrnReportCurrentlyExecuting, report.ReportId), null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Warning);
                return;
            }

            if (ReportsBeingProcessed.Exists(obj => obj == report.ReportId))
            {
                OfficeDialog.ShowMessage("Report already in process", null, MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Error);
                return;
            }

            report.ExecutionData = new ReportExecutionData(query, xmlMap, currentCulture, isMapped);
            // Added to delayed execution queue
            WelralinDebug.Instance.WriteLine("Report '" + report.ReportName + "' added to delayed execution queue");
            ReportsDataToBeExecuted.Enqueue(report);

            // Start execution if no report execution in progress
            if (ExecutingReports.Count < 1)
                while (ReportsDataToBeExecuted.Count > 0)
                {
                    // Reached only when nothing is executing: skipped entries are dropped until
                    // one report starts, and the rest wait for Execution_Disposed.
                    var r = ReportsDataToBeExecuted.Dequeue();
                    if (r.ExecutionData.Skip)
                        continue;
                    {
                        StartNewReportExecution(r);
                        break;
                    }
                }

            // Fires whenever exactly one report is executing after this call, which includes a
            // report merely queued behind a running one.
            if (ExecutingReports.Count == 1)
                Events.Instance.InvokeOnGridQueriesExecutionStarted();


        }

        public void RemoveExecutingReports(Excel.Workbook wb)
        {
            // Queued reports of this workbook are flagged rather than removed; the dequeue loops
            // discard them.
            foreach (var r in ReportsDataToBeExecuted)
                if (ReferenceEquals(r.ExecutionData.XmlMap.Parent, wb)) r.ExecutionData.Skip = true;
            foreach (var r in ExecutingReports)
                if (ReferenceEquals(r.ExecutionData.XmlMap.Parent, wb))
                {
                    // Running reports of this workbook are marked aborted and asked to cancel.
                    r.Aborted = true;
                    r.CancelRequest();
                }
        }

        private void Execution_Disposed(QuickReport report)
        {
            try
            {
                // Detached first so a later firing of this report's finish action does not run
                // this handler again.
                report.ExecutionFinishedAction -= Execution_Disposed;
                ExecutingReports.Remove(report);

                if (ReportsBeingProcessed.Exists(obj => obj == report.ReportId))
                    ReportsBeingProcessed.Remove(report.ReportId);

                // Remove the cancel button
                report.ReportSubNotification.IsCancelEnabled = false;

                // The count is everything outstanding: running, delayed and queued reports,
                // skipped queued entries included until dequeued.
                _taskPane?.ThreadFinished(report, ExecutingReports.Count + DelayedReports.Count + ReportsDataToBeExecuted.Count);

                if (Globals.Instance != null && Globals.Instance.ApplicationApi != null)
                {
                    if (Globals.Instance.ApplicationApi is ExcelApi || Globals.Instance.ApplicationApi is WordApi || Globals.Instance.ApplicationApi is PowerPointApi )
                    {
                        if (report != null && report.ReportName != null)
                        {
                            // A report whose XmlMap changed closes the notification instead of
                            // showing it as completed.
                            if (!report.XmlMapChanged)
                            {
                                //Notifications
                                simpleNotification.Heading = Resources.executeReportHeaderDone;
                                simpleNotification.Message = null;
                                simpleNotification.SetCompleted(NotificationProgressState.Completed, Resources.executeReportMessageDone);
                                simpleNotification.Timeout = 5000;
                            }
                            else
                            {        
                                simpleNotification?.Close();
                            }
                        }
                    }
                }


                // Force the GC to collect the disposed data
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Start execution of a new report if needed
                while (ReportsDataToBeExecuted.Count > 0)
                {
                    // Starts at most one next report, discarding skipped entries, which keeps
                    // execution sequential.
                    var r = ReportsDataToBeExecuted.Dequeue();

                    if (r.ExecutionData.Skip)
                        continue;

                    StartNewReportExecution(r);
                    break;
                }

                // Only when no report is executing do the finished event and the macro fire; if a
                // next report just started they wait for its completion.
                if (ExecutingReports.Count == 0)
                {
                    Events.Instance.InvokeOnGridQueriesExecutionFinished();
                    Globals.Instance.ApplicationApi.RunMacro("WelralinPostGetInfo", false, "", "", "");
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and the shared notification closed.
                WelralinDebug.Instance.WriteLine(e.ToString(), WELRALINTraceStatus.Error);
                simpleNotification?.Close();
            }
        }

        private void StartNewReportExecution(QuickReport report)
        {
            // Subscribed before starting so a report that finishes during StartExecution still
            // reaches Execution_Disposed.
            report.ExecutionFinishedAction += Execution_Disposed;
            if (Globals.Instance != null && Globals.Instance.ApplicationApi != null)
            {
                if (Globals.Instance.ApplicationApi is ExcelApi || Globals.Instance.ApplicationApi is WordApi || Globals.Instance.ApplicationApi is PowerPointApi)
                {
                    if (report != null && report.ReportName != null)
                    {
                        //Notifications
                        simpleNotification = new WelralinFndWPF.Notifications.Notification(Resources.executeReportHeader, report.ReportName, Resources.executeReportMessage);
                        simpleNotification.Show(-1);
                    }
                }
            }
            report.SetNotification(report.ReportName, Resources.executeReportMessage);
            report.StartExecution(CurrentDispatcher);
            // Added after StartExecution returns; from then on Run's duplicate check and count
            // checks see it.
            ExecutingReports.Add(report);
        }

        /// <summary>
        /// Singleton method
        /// </summary>
        /// <param name="refTaskPane"></param>
        /// <returns></returns>
        public static ExecuteReport Instance(IAutomationAssistant refTaskPane)
        {
            // Each call overwrites the stored task pane, null included, and returns the same
            // instance.
            _taskPane = refTaskPane;
            return ExInstance;
        }
    }

}
