/*
 * Sends the script box's text as one command on the current connection, and shows either a success
 * text or the last error message. It refuses to run unless signed in.
 */
using System.Windows;
using Welralin.Fnd.DataAccess;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Runs a PL/SQL block on the logged-on connection and shows the outcome.</summary>
    public partial class ScriptExecutionWindow : WelralinWindow
    {
        public ScriptExecutionWindow()
        {
            InitializeComponent();
        }

        private void Execute_Click(object sender, RoutedEventArgs e)
        {
            // A null or disconnected global connection only shows the sign-in message.
            if (JaltaRix.Globals.AGlobal._gConnection == null || !JaltaRix.Globals.AGlobal._gConnection.Connected)
            {
                txtResult.Text = Properties.Resources.text_MustSignInToEnvironment;
                return;
            }
            var dataAccess = new WelralinDataAccess(JaltaRix.Globals.AGlobal._gConnection, 0);
            // The whole text is one command string; nothing here splits it into statements.
            txtResult.Text = dataAccess.RunPLSQLCommand(new DBCommand { CommandString = txtScript.Text })
                ? "Successful execution"
                : dataAccess.DataAccess._result.LastErrorMessage;
        }
    }
}
