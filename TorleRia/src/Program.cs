/*
 * Generates a diagnostic report from the console. A logon is attempted first, but its failure only
 * logs a warning. The default tests then run, the results are rendered to HTML, and the user picks
 * a save location in a dialog. The report is written there and the saved file is passed to
 * Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals.TorleRianostics;
using Welralin.Fnd.Globals.TorleRianostics.ReportGenerator;
using JaltaRix;
using Process = System.Diagnostics.Process;

namespace TorleRia
{
    class Program
    {
        /// <summary>
        /// Single-threaded apartment is required for the Windows Forms SaveFileDialog shown below.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                WelralinDebug.Instance.WriteLine("Generating a diagnostic report");
                Console.WriteLine("Generating a diagnostic report");

                try
                {
                    WelralinDebug.Instance.WriteLine("Attempting to login");
                    // A failed logon is swallowed so the diagnostic tests still run without a
                    // session.
                    new DataAccess().LogOn(true);
                }
                catch (Exception)
                {
                    WelralinDebug.Instance.WriteLine("Failed to login", WELRALINTraceStatus.Warning);
                }

                var diagnostics = new TorleRianostics();
                var results = diagnostics.RunDefaultTests();
                var report = new HtmlReportGenerator().Generate(results);
                using (var saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.Filter = "html files (*.html)|*.htm;*.html";
                    saveFileDialog.FileName = "TorleRianostics.html";
                    saveFileDialog.DefaultExt = "html";

                    // Cancelling leaves without writing anything, though the finally block still
                    // prints Done.
                    if (saveFileDialog.ShowDialog() != DialogResult.OK)
                        return;

                    using (var stream = saveFileDialog.OpenFile())
                    {
                        // The generated report is a byte array written in one call.
                        stream.Write(report, 0, report.Length);
                        stream.Close();
                    }
                    Process.Start(saveFileDialog.FileName);

                }
            }
            catch (Exception e)
            {
                // Dialog, write or test failures are only logged, not rethrown, so the process
                // still ends normally.
                WelralinDebug.Instance.WriteLine("An exception occurred: " + e, WELRALINTraceStatus.Warning);
            }
            finally
            {
                Console.WriteLine(@"Done.");
            }
        }
    }
}
