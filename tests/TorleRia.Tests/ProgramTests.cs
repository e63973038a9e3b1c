/*
 * Runs the built TorleRia.exe under mono as a separate process and drives its save dialog with
 * xdotool. The test first stores the ERP settings, a protected password and automatic logon under
 * the current user's registry, so the program logs on by itself. It then types a report path into
 * the dialog and reads the saved HTML report, whose rows show which checks passed. The registry
 * values and the report file are removed in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Welralin.Fnd.Library;
using Xunit;

namespace TorleRia.Tests
{
    /// <summary>Runs TorleRia.exe as its user does (under Mono, on the test's X display) and answers its save dialog with xdotool.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Polls once a second, up to 60 times, for a window whose name matches Save, then focuses
        /// it and sends each answer as an xdotool argument line. It returns the program's standard
        /// output once the program exits within 60 seconds.
        /// </summary>
        private static string Run(params string[] answers)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TorleRia.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var program = Process.Start(start))
            {
                string window = null;
                for (int i = 0; i < 60 && string.IsNullOrEmpty(window); i++)
                {
                    Thread.Sleep(1000);
                    // xdotool prints one window id per line, and the first is taken; an empty
                    // result keeps the loop polling.
                    window = Xdotool("search --name Save").Split('\n')[0].Trim();
                }
                Assert.False(string.IsNullOrEmpty(window), "the save dialog did not open");
                Thread.Sleep(1000);
                Xdotool("windowfocus --sync " + window);
                foreach (string answer in answers)
                    Xdotool(answer);
                Assert.True(program.WaitForExit(60000), "the program did not end");
                return program.StandardOutput.ReadToEnd();
            }
        }

        private static string Xdotool(string arguments)
        {
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // xdotool.
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Main_LogsOnWithTheStoredPasswordAndSavesTheReportWhereTheUserPicks()
        {
            string report = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            ErpStandIn.WriteSettings();
            var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn");
            // The password comes from ERP_PASSWORD, with a fixed fallback, and is stored under
            // PasswordHash after DataProtection.Protect.
            env.SetValue("PasswordHash", DataProtection.Protect(Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser"));
            env.SetValue("AutomaticLogon", "True");
            // Flush writes the values out before the program process starts and reads the
            // registry.
            env.Flush();
            try
            {
                // Types the report path with a 20 ms delay between keys, then presses Return to
                // confirm the dialog.
                string output = Run("type --delay 20 " + report, "key Return");
                Assert.Contains("Done.", output);
                string html = File.ReadAllText(report);
                // The report is an HTML table with one row per check, coloured green for Passed
                // and red for Failed; the licence check is expected to fail here.
                Assert.Contains("<td>Runtime</td><td style=\"color:green\">Passed</td>", html);
                Assert.Contains("<td>Licence</td><td style=\"color:red\">Failed</td>", html);
                Assert.Contains("<td>ERP session</td><td style=\"color:green\">Passed</td>", html);
            }
            finally
            {
                env.DeleteValue("PasswordHash");
                env.DeleteValue("AutomaticLogon");
                env.Dispose();
                File.Delete(report);
            }
        }
    }
}
