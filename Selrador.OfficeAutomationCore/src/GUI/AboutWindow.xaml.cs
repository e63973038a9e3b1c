/*
 * Fills the about window's text fields once, in the constructor, from resources and global state.
 * Nothing refreshes them while the window stays open.
 */
using System.Windows.Interop;
using JaltaRix;
using WelralinFndWPF.Controls;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>The product, the versions of the loaded parts, the connection and the documents checked out.</summary>
    public partial class AboutWindow : WelralinWindow
    {
        public WindowInteropHelper InteropHelper { get; set; }

        public AboutWindow()
        {
            InitializeComponent();
            txtProduct.Text = Properties.Resources.msgOfficeAutomationSuite_Text;
            txtVersions.Text = Globals.AGlobal.Versions;
            // Environment and user name are shown only when a connection exists and reports
            // connected; otherwise the not-connected message appears.
            txtConnection.Text = Globals.AGlobal.Connection != null && Globals.AGlobal.Connection.Connected
                ? Globals.AGlobal.Connection.Environment + " (" + Globals.AGlobal.Connection.UserName + ")"
                : Properties.Resources.msgLoginStatusNotConnected;
            txtCheckedOut.Text = Welralin.GUI.WPF.WelralinLogonViewModel.CheckedOutDocsCount.ToString();
        }
    }
}
