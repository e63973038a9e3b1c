using System;
using Microsoft.Win32;
using Welralin.Fnd.Library;
using Welralin.Fnd.DataAccess;

// The environment of the ERP stand-in (stubs/erp/setup.sh) as the programs read it: ERP_DATABASE_URL, else this machine.
// Test projects that log on compile this file.
internal static class ErpStandIn
{
    public static void WriteSettings()
    {
        using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
        {
            env.SetValue("DatabaseURL", Environment.GetEnvironmentVariable("ERP_DATABASE_URL") ?? "Host=localhost;Port=5432;Database=erp");
            env.SetValue("AppOwner", "IFSAPP");
            env.SetValue("IFSVersion", "IFS10");
            env.SetValue("User", Environment.GetEnvironmentVariable("ERP_USER") ?? "oasuser");
            env.SetValue("ConfigDefault", "True");
        }
    }

    // A new connection to the environment, not yet logged on.
    public static WelralinConnection Connection() =>
        new WelralinConnection(true, false) { Password = Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser" };
}
