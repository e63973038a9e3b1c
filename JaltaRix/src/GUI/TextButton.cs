using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace JaltaRix.GUI
{
    /// <summary>
    /// A text box with a "..." button at its right end (the pick fields of the task panes and dynamic dialogs).
    /// The button raises OnButtonClick where a handler is attached, else the control's Click, as a click in the text does.
    /// </summary>
    public class TextButton : TextBox
    {
        private readonly Button _button = new Button { Text = "...", Dock = DockStyle.Right, Width = 22, Cursor = Cursors.Default, TabStop = false };

        public event Action<object, EventArgs> OnButtonClick;

        public TextButton()
        {
            _button.Click += (sender, args) => { if (OnButtonClick != null) OnButtonClick(this, args); else OnClick(args); };
            Controls.Add(_button);
        }

        public TextButton(IContainer container) : this()
        {
            container?.Add(this);
        }
    }
}
