using System.Windows.Forms;

namespace Welralin.Fnd.Base
{
    /// <summary>The framework's WinForms dialog: centred on its owner, scaled by font, without taskbar button.</summary>
    public class frmBase : Form
    {
        public frmBase()
        {
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Font;
            ShowInTaskbar = false;
        }

        /// <summary>Sets the texts of the form in the user's language; each form overrides it.</summary>
        public virtual void Translate() { }
    }
}
