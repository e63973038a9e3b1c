using System;
using JaltaRix;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using DataAccess = JaltaRix.DataAccess;

namespace Dorvalin.DocMan.Tests
{
    // The session on the ERP stand-in (stubs/erp/setup.sh; ERP_DATABASE_URL names another database) and the test's own rows there.
    internal static class Erp
    {
        public static DataAccess LogOn()
        {
            ErpStandIn.WriteSettings();
            if (Globals.AGlobal._gConnection?.Connected != true)
            {
                Globals.AGlobal._gConnection = ErpStandIn.Connection();
                Globals.AGlobal._gDbAccess = null;
            }
            var data = new DataAccess();
            Assert.True(data.LogOn(false), data.GetLastError());
            return data;
        }

        /// <summary>Runs a PL/SQL block whose binds :A, :B, … take the values in order.</summary>
        public static void Execute(this DataAccess data, string plsql, params string[] values)
        {
            var cmd = new DBCommand { CommandString = plsql };
            for (int i = 0; i < values.Length; i++)
                cmd.Columns.Add(new DBAttribute(((char)('A' + i)).ToString(), values[i], WELRALINAttrType.String, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
        }
    }
}
