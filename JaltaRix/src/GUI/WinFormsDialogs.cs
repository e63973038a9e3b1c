using System;
using System.Drawing;
using System.Windows.Forms;

namespace JaltaRix.GUI
{
    /// <summary>A native window handle (an Office window) as the owner of a WinForms dialog.</summary>
    public sealed class Win32Window : IWin32Window, IDisposable
    {
        public Win32Window(IntPtr handle) { Handle = handle; }
        public IntPtr Handle { get; private set; }
        public void Dispose() { Handle = IntPtr.Zero; }
    }

    /// <summary>Asks for the key of an encrypted signature.</summary>
    public class FrmEncryptionKey : Form
    {
        private readonly TextBox _key = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };

        public string EncryptionKey => _key.Text;

        public FrmEncryptionKey()
        {
            Text = Properties.Resources.frmEncryptionKey_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(320, 110);
            var show = new CheckBox { Text = Properties.Resources.frmEncryptionKey_ShowCharacters, Dock = DockStyle.Top };
            show.CheckedChanged += (s, e) => _key.UseSystemPasswordChar = !show.Checked;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(show);
            Controls.Add(_key);
            Controls.Add(new Label { Text = Properties.Resources.frmEncryptionKey_Label, Dock = DockStyle.Top });
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }

    /// <summary>Shows an ERP web page in a window of its own, owned by the Office window.</summary>
    public class PageRunner
    {
        public void ShowScreen(string url, IntPtr owner, Size size, string title)
        {
            using (var form = new Form { Text = title, ClientSize = size, StartPosition = FormStartPosition.CenterParent })
            using (var browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true })
            using (var ownerWindow = new Win32Window(owner))
            {
                form.Controls.Add(browser);
                browser.Navigate(url);
                form.ShowDialog(ownerWindow);
            }
        }
    }
}
