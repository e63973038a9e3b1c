using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JaltaRix.ApplicationAPI;

namespace Selrador.OfficeAutomationCore.GUI
{
    /// <summary>
    /// Paste special of objects copied in the ERP client ("!IFS.COPYOBJECT" text on the clipboard): the user picks the
    /// fields, and the records are pasted as rows (tab-separated into Word at the selection, cell by cell into Excel
    /// from the active cell).
    /// </summary>
    public class FrmPasteSpecial : Form
    {
        private readonly IApplicationApi _application;
        private readonly List<Dictionary<string, string>> _records;
        private readonly CheckedListBox _fields = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

        public FrmPasteSpecial(IApplicationApi application)
        {
            _application = application;
            _records = ParseRecords(Clipboard.GetText());
            Text = "Paste special";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(320, 360);
            foreach (string field in _records.SelectMany(r => r.Keys).Distinct())
                _fields.Items.Add(field, true);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            ok.Click += (s, e) => Paste(_fields.CheckedItems.Cast<string>().ToList());
            Controls.Add(_fields);
            Controls.Add(ok);
            Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
            AcceptButton = ok;
        }

        /// <summary>The records of the copied text, each as its fields "position:type" with their values, in order.</summary>
        internal static List<Dictionary<string, string>> ParseRecords(string text)
        {
            var records = new List<Dictionary<string, string>>();
            foreach (string record in (text ?? string.Empty).Split(new[] { "$RECORD=!" }, StringSplitOptions.None).Skip(1))
            {
                var fields = new Dictionary<string, string>();
                foreach (string field in record.Split(new[] { "-$" }, StringSplitOptions.None).Select(f => f.Trim()))
                {
                    int colon = field.IndexOf(':'), equals = field.IndexOf('=');
                    if (colon > 0 && equals > colon)
                        fields[field.Substring(0, equals)] = field.Substring(equals + 1).Trim().TrimEnd('-').TrimEnd();
                }
                records.Add(fields);
            }
            return records;
        }

        /// <summary>One line a record, the chosen fields' values separated by tabs.</summary>
        internal static string ToText(List<Dictionary<string, string>> records, IList<string> fields) =>
            string.Join(Environment.NewLine, records.Select(r => string.Join("\t", fields.Select(f => r.TryGetValue(f, out string v) ? v : string.Empty))));

        private void Paste(IList<string> fields)
        {
            object application = _application.Application();
            if (application is Microsoft.Office.Interop.Word.Application word)
            {
                word.Selection.Range.Text = ToText(_records, fields);
            }
            else if (application is Microsoft.Office.Interop.Excel.Application excel)
            {
                var cell = excel.ActiveCell;
                for (int row = 0; row < _records.Count; row++)
                    for (int column = 0; column < fields.Count; column++)
                        cell[row + 1, column + 1].Value2 = _records[row].TryGetValue(fields[column], out string value) ? value : string.Empty;
            }
        }
    }
}
