using System.Windows.Forms;

namespace WindowsFormsUIs.Controls
{
    /// <summary>
    /// The form the dialogs of this part are shown in.
    /// </summary>
    public class WelralinForm : Form
    {
        public WelralinForm()
        {
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
