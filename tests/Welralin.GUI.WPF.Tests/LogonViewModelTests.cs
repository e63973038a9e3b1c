/*
 * Tests WelralinLogonViewModel against environment settings written to the current user's registry
 * before the view model is built. The view model is created only after the settings exist, so its
 * constructor reads them. OpenOnStoredEnvironment stores a "GuiTest" environment with a protected
 * password, names it as the last used environment under LogonInfo and clears the global
 * connection. Dispose deletes both test keys and writes back the last used environment that was
 * read when the instance was built. xUnit builds a new instance for each test, so each test puts
 * back what it found.
 */
using System;
using Microsoft.Win32;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.GUI.WPF;
using Xunit;
using Res = Welralin.GUI.WPF.Properties.Resources;

namespace Welralin.GUI.WPF.Tests
{
    // The logon view model on the settings as the programs keep them (HKCU environments, LogonInfo).
    // Logging on itself (PerformLogon, PrepareLogon) shows WPF toasts and dialogs and does not run under Mono.
    public class LogonViewModelTests : IDisposable
    {
        /// <summary>
        /// The same text is stored as both DatabaseURL and ServerURL, so the tests can compare
        /// DatabaseUrl, the Custom copy and the stored environment against this one value.
        /// </summary>
        private const string Url = "Host=localhost;Port=5432;Database=erp";

        // The settings are shared with the other tests: the last used environment is put back.
        private readonly object _lastUsed = Registry.CurrentUser.OpenSubKey(WelralinRegistry.Root + @"\LogonInfo")?.GetValue("Environment");

        public void Dispose()
        {
            // Passing false lets a missing key pass without an exception, because each test
            // creates only one of the two keys. When no last used value existed, an empty string
            // is written back rather than the value being removed.
            Registry.CurrentUser.DeleteSubKeyTree(WelralinRegistry.EnvironmentRoot + @"\GuiTest", false);
            Registry.CurrentUser.DeleteSubKeyTree(WelralinRegistry.AutomationServerEnvironmentRoot + @"\GuiTestAis", false);
            WelralinRegistry.WriteCurrentUser("LogonInfo", "Environment", _lastUsed ?? string.Empty);
        }

        private static WelralinLogonViewModel OpenOnStoredEnvironment()
        {
            // The key is named "GuiTest" but LogonInfo names "guitest". The tests compare names
            // ignoring case, so the view model must match them ignoring case too.
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\GuiTest"))
            {
                env.SetValue("DatabaseURL", Url);
                env.SetValue("ServerURL", Url);
                env.SetValue("AppOwner", "IFSAPP");
                env.SetValue("IFSVersion", "IFS10");
                env.SetValue("User", "oasuser");
                // Only the protected form of the password is stored. The view model must unprotect
                // it to show "oasuser" as Password.
                env.SetValue("PasswordHash", DataProtection.Protect("oasuser"));
                env.SetValue("AutomaticLogon", "True");
            }
            WelralinRegistry.WriteCurrentUser("LogonInfo", "Environment", "guitest");
            // The global connection is cleared so the view model starts unconnected; the first
            // test expects the not-connected status text.
            WelralinGlobals.Instance()._gConnection = null;
            // CloseAction gets an empty handler, so nothing is closed when the view model calls
            // it.
            return new WelralinLogonViewModel { CloseAction = ok => { } };
        }

        [Fact]
        public void Opens_on_the_last_used_environment_with_its_stored_credentials()
        {
            var vm = OpenOnStoredEnvironment();

            Assert.Equal("guitest", vm.SelectedEnvironment.Name, StringComparer.OrdinalIgnoreCase);
            Assert.Equal("oasuser", vm.Username);
            Assert.Equal("oasuser", vm.Password);
            Assert.True(vm.RememberPassword);
            Assert.True(vm.AutomaticLogon);
            Assert.Equal(Url, vm.DatabaseUrl);
            Assert.Equal(Res.lblStatusNotConnected_Text, vm.ConnectionStatus);
        }

        [Fact]
        public void The_Automation_Server_logon_opens_on_its_own_environments_first_and_on_reopening()
        {
            // This environment lives under AutomationServerEnvironmentRoot, not EnvironmentRoot,
            // and holds only a URL and a user.
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.AutomationServerEnvironmentRoot + @"\GuiTestAis"))
            {
                env.SetValue("DatabaseURL", Url);
                env.SetValue("User", "aisuser");
            }
            WelralinRegistry.WriteCurrentUser("LogonInfo", "Environment", "guitestais");
            WelralinGlobals.Instance()._gConnection = null;

            // Two instances are built with the same argument. The second one checks that reopening
            // still selects the automation server environment named in LogonInfo.
            foreach (var vm in new[] { new WelralinLogonViewModel("Telbera Automation Server"), new WelralinLogonViewModel("Telbera Automation Server") })
            {
                Assert.Equal("guitestais", vm.SelectedEnvironment.Name, StringComparer.OrdinalIgnoreCase);
                Assert.Equal("aisuser", vm.Username);
            }
        }

        [Fact]
        public void Editing_a_configured_environment_works_on_a_Custom_copy()
        {
            var vm = OpenOnStoredEnvironment();
            var stored = vm.SelectedEnvironment;

            // Changing the URL of a configured environment makes the view model select a new
            // "Custom" entry. That entry takes the new URL as both DatabaseURL and ServerURL,
            // keeps the user and password, and has an empty ConfigDefault. The object held in
            // stored keeps the original Url.
            vm.DatabaseUrl = "Host=elsewhere";

            var custom = vm.SelectedEnvironment;
            Assert.Equal("Custom", custom.Name);
            Assert.Contains(custom, vm.Environments);
            Assert.Equal("Host=elsewhere", custom.DatabaseURL);
            Assert.Equal("Host=elsewhere", custom.ServerURL);
            Assert.Equal("oasuser", custom.User);
            Assert.Equal("oasuser", DataProtection.Unprotect(custom.PasswordHash));
            Assert.Equal(string.Empty, custom.ConfigDefault);
            Assert.Equal(Url, stored.DatabaseURL);
            Assert.True(vm.CustomEnvironmentChanged);
            Assert.True(vm.SaveCustomEnvironmentOK);
        }

        [Fact]
        public void Clearing_blanks_a_Custom_copy_and_leaves_the_stored_environment()
        {
            var vm = OpenOnStoredEnvironment();
            var stored = vm.SelectedEnvironment;

            // The command is run with a null parameter. It selects a blank Custom entry, and the
            // version falls back to "IFSCloud" rather than the stored "IFS10".
            vm.ClearEnvironmentCommand.Execute(null);

            Assert.Equal("Custom", vm.SelectedEnvironment.Name);
            Assert.Equal(string.Empty, vm.SelectedEnvironment.DatabaseURL);
            Assert.Equal(string.Empty, vm.Username);
            Assert.Equal(string.Empty, vm.Password);
            Assert.False(vm.RememberPassword);
            Assert.Equal("IFSCloud", vm.SelectedIfsVersion);
            Assert.Equal(Url, stored.DatabaseURL);
            Assert.Equal("oasuser", stored.User);
        }

        [Fact]
        public void Single_sign_on_hides_the_credentials_and_gives_them_back_when_turned_off()
        {
            var vm = OpenOnStoredEnvironment();

            // With single sign-on on, the user and password fields show resource placeholder texts
            // and are disabled, and automatic logon is disabled too. Turning it off brings back
            // "oasuser" in both fields, so the view model keeps the stored values aside while
            // single sign-on is on.
            vm.SingleSignon = true;
            Assert.Equal(Res.msgNoUserName, vm.Username);
            Assert.Equal(Res.msgNoPassword, vm.Password);
            Assert.False(vm.IsUsernamePasswordEnabled);
            Assert.False(vm.AutomaticLogonEnabled);

            vm.SingleSignon = false;
            Assert.Equal("oasuser", vm.Username);
            Assert.Equal("oasuser", vm.Password);
            Assert.True(vm.IsUsernamePasswordEnabled);
        }
    }
}
