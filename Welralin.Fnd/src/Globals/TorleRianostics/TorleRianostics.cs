/*
 * Runs a fixed series of installation checks and returns one TestResult per check, in the order
 * they run. Each check is a function that returns its detail text on success or throws. Run turns
 * that exception into a failed result, so one failing check never stops the rest. Require turns an
 * empty registry value into such an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.Globals.TorleRianostics
{
    public class TestResult
    {
        public string Name { get; set; }
        public bool Passed { get; set; }
        public string Details { get; set; }
    }

    /// <summary>The diagnostic checks of an installation: settings, folders, log, licence and the ERP session.</summary>
    public class TorleRianostics
    {
        public List<TestResult> RunDefaultTests()
        {
            var results = new List<TestResult>();
            // Run catches every exception type, and Details then holds only e.Message, without the
            // stack.
            void Run(string name, Func<string> test)
            {
                try
                {
                    results.Add(new TestResult { Name = name, Passed = true, Details = test() });
                }
                catch (Exception e)
                {
                    results.Add(new TestResult { Name = name, Passed = false, Details = e.Message });
                }
            }

            // IntPtr.Size is 8 in a 64-bit process, giving "64-bit", and 4 in a 32-bit one.
            Run("Runtime", () => string.Format("{0}, {1}, {2}-bit", Environment.OSVersion, Environment.Version, IntPtr.Size * 8));
            Run("Installed version", () => Require(WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", string.Empty), @"HKLM\" + WelralinRegistry.Root + @"\Configuration\SetupVersion is not set"));
            Run("Environments", () =>
            {
                using (var key = Registry.CurrentUser.OpenSubKey(WelralinRegistry.EnvironmentRoot))
                    return Require(key == null ? string.Empty : string.Join(", ", key.GetSubKeyNames()), "No environment is configured");
            });
            Run("Check-out folder", () =>
            {
                string folder = WelralinRegistry.IFSCheckOutFolder(true);
                if (!Directory.Exists(folder))
                    throw new DirectoryNotFoundException(folder + " does not exist");
                // A file with a random name is written and deleted at once, which proves write
                // access without touching existing files; a failed write or delete fails the check
                // with its exception message.
                string probe = Path.Combine(folder, Path.GetRandomFileName());
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return folder + " is writable";
            });
            Run("Log", () => WelralinDebug.Instance.LogFile + ", trace level " + WelralinDebug.Instance.TraceLevel);
            Run("Licence", () =>
            {
                var license = new WelralinLicense();
                if (!license.ValidateLicense(string.Empty, false))
                    throw new InvalidOperationException("No valid licence key");
                return license.CompanyName;
            });
            Run("ERP session", () =>
            {
                // Reads the connection the whole process shares, so this check passes only after a
                // logon in this process has set Connected.
                var connection = WelralinGlobals.Instance()._gConnection;
                if (connection == null || !connection.Connected)
                    throw new InvalidOperationException("Not logged on");
                return string.Format("{0} on {1} ({2})", connection.UserName, connection.Environment, connection.IFSVersion);
            });
            return results;
        }

        /// <summary>
        /// Maps null or empty input to an exception carrying message; any other value is returned
        /// unchanged.
        /// </summary>
        private static string Require(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException(message);
            return value;
        }
    }
}
