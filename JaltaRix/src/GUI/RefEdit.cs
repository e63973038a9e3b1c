using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace JaltaRix.GUI
{
    public delegate void RangeSelected(string address);
    public delegate void ResizeWindow(bool minimize);

    /// <summary>
    /// A range reference field (as Excel's own): its button folds the host window away so that the user can select cells
    /// in Excel, and a second press takes the selection's address ('Sheet'!$A$1), shows it and reports it.
    /// </summary>
    public class RefEdit : UserControl
    {
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill };
        private readonly Button _button = new Button { Text = "...", Dock = DockStyle.Right, Width = 24 };
        private bool _minimized;

        public Excel.Application AppExcel { get; set; }
        public event RangeSelected OnRangeSelected;
        public event ResizeWindow OnResizeWindow;

        public RefEdit()
        {
            Controls.Add(_text);
            Controls.Add(_button);
            Height = _text.Height;
            _button.Click += (sender, args) => ToggleWindowState();
        }

        public void ToggleWindowState()
        {
            _minimized = !_minimized;
            if (!_minimized && AppExcel?.Selection is Excel.Range range)
            {
                _text.Text = "'" + range.Worksheet.Name.Replace("'", "''") + "'!" + range.get_Address();
                OnRangeSelected?.Invoke(_text.Text);
            }
            OnResizeWindow?.Invoke(_minimized);
        }
    }
}
