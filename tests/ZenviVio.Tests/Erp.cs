/*
 * Shared helpers for the ERP tests. LogOn writes the connection settings, creates the global
 * connection if none exists and logs a new data access object on, failing the test with the last
 * error otherwise. Run executes a PL/SQL block with string inputs bound by name, and Unique
 * appends an eight-character random suffix to a prefix.
 */
using System;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using static JaltaRix.Globals;

namespace ZenviVio.Tests
{
    // The settings of the ERP stand-in's environment (stubs/erp/setup.sh), as the add-in reads them: ERP_DATABASE_URL, else this machine.
    internal static class Erp
    {
        public static JaltaRix.DataAccess LogOn()
        {
            ErpStandIn.WriteSettings();
            // The global connection persists across tests, so only the first LogOn in a process
            // creates it.
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = ErpStandIn.Connection();
            var data = new JaltaRix.DataAccess();
            Assert.True(data.LogOn(false), data.GetLastError());
            return data;
        }

        public static void Run(JaltaRix.DataAccess data, string plsql, params (string, string)[] binds)
        {
            var cmd = new DBCommand { CommandString = plsql };
            // Each bind is passed as an input string.
            foreach (var (name, value) in binds) cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
        }

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
    }
}
