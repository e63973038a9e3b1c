using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// The dynamic dialog designer (registry Configuration\DynamicDialogDesigner = true): edits the
    /// dynamicdialog.xml beside the add-in, the local dialog definition that check-in new reads first.
    /// Save checks that the text is a dialog definition before it writes the file.
    /// </summary>
    public class Designer : Form
    {
        private readonly TextBox _text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, WordWrap = false };

        public Designer()
        {
            Text = "Dynamic dialog designer";
            Width = 800;
            Height = 600;
            var save = new Button { Text = "Save", Dock = DockStyle.Bottom };
            save.Click += (s, e) => Save();
            Controls.Add(_text);
            Controls.Add(save);
            if (File.Exists(FilePath))
                _text.Text = File.ReadAllText(FilePath);
        }

        public static string FilePath => Path.Combine(
            Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) ?? "",
            "dynamicdialog.xml");

        private void Save()
        {
            var temp = Path.GetTempFileName();
            try
            {
                File.WriteAllText(temp, _text.Text);
                Telbera.DynamicDialog.Models.DynamicDialog.Deserialize(temp);
                File.Copy(temp, FilePath, true);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text);
            }
            finally
            {
                File.Delete(temp);
            }
        }
    }
}
