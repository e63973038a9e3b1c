/*
 * Inserts one row into the client profile value table for the current connection's profile ID,
 * from the section, entry and value typed. The outcome is reported in the result text. Nothing is
 * written unless the session exists and is connected.
 */
using System.Windows;
using Welralin.Fnd.DataAccess;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>Writes an entry into the logged-on user's client profile (section, entry, value).</summary>
    public partial class SaveProfileWindow : WelralinWindow
    {
        public SaveProfileWindow()
        {
            InitializeComponent();
            Title = Properties.Resources.text_NewProfile;
            lblSection.Text = Properties.Resources.text_ProfileSection;
            lblEntry.Text = Properties.Resources.text_ProfileEntry;
            lblValue.Text = Properties.Resources.text_ProfileValue;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var connection = JaltaRix.Globals.AGlobal._gConnection;
            // A null or disconnected connection only shows the sign-in message; no insert is
            // attempted.
            if (connection == null || !connection.Connected)
            {
                txtResult.Text = Properties.Resources.text_MustSignInToEnvironment;
                return;
            }
            var dataAccess = new WelralinDataAccess(connection, 0);
            // The typed values are bound as parameters, not joined into the SQL text; they are
            // passed as typed, empty text included.
            dataAccess.Parameters.Add(new DBSQLParameter("PROFILE_ID", connection.ProfileID));
            dataAccess.Parameters.Add(new DBSQLParameter("SECTION", txtSection.Text));
            dataAccess.Parameters.Add(new DBSQLParameter("ENTRY", txtEntry.Text));
            dataAccess.Parameters.Add(new DBSQLParameter("VALUE", txtValue.Text));
            dataAccess.RunSQLQuery("INSERT INTO &AO.FNDRR_CLIENT_PROFILE_VALUE (profile_id, profile_section, profile_entry, profile_value) VALUES (:PROFILE_ID, :SECTION, :ENTRY, :VALUE)", true);
            // Success is read from the access object's result after the call. On failure, its last
            // error message replaces the confirmation text.
            txtResult.Text = dataAccess.DataAccess._result.Success ? Properties.Resources.text_CreateNewProfileEntry : dataAccess.DataAccess._result.LastErrorMessage;
        }
    }
}
