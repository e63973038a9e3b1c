/*
 * Groups three button-style check boxes into one exclusive choice between text, 2D and 1D, tagged
 * "Text", "2D" and "1D". A single shared handler reacts to every check change. It keeps one choice
 * on, unchecks the other two, records the choice in SelectedButton and forwards the change through
 * ButtonsStateChangedEvent. IsImageModeActivated is read back from the check states.
 */
using System;
using System.Windows.Forms;
using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.GUI
{
    public partial class ButtonsGroupBarCode : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Raised only when a button becomes checked, with that button as sender.
        /// </summary>
        public event EventHandler ButtonsStateChangedEvent;
        public string SelectedButton 
        { 
            get => _selectedButton;
            set
            {
                _selectedButton = value;
                if (_selectedButton == "QR")
                    cbQRCode.CheckState = CheckState.Checked;
            }
        }

        private string _selectedButton;

        public bool IsImageModeActivated
        {
            get
            {
                // Recomputed from the controls on each read: true when 2D or 1D is checked, false
                // when only text is.
                _isImageModeActivated =
                    cbQRCode.CheckState == CheckState.Checked || cbBarcode.CheckState == CheckState.Checked;
                return _isImageModeActivated;
            }
            set => _isImageModeActivated = value;
        }

        private bool _isImageModeActivated;

        public ButtonsGroupBarCode()
        {
            InitializeComponent();
        }

        private void BarCodeButtonsCheckedChanged(object sender, EventArgs e)
        {
            var checkButton = (CheckBox)sender;
            // Clearing the last image choice re-checks text so one mode stays selected. An
            // unchecked text button is also re-checked when neither image mode is on.
            if (!checkButton.Checked && !cbQRCode.Checked && !cbBarcode.Checked)
                cbTextOnly.Checked = true;

            if (!checkButton.Checked)
                return;

            checkButton.BackgroundImage = Resources.backgroundPressed;
            var str = checkButton.Tag.ToString();
            switch (str)
            {
                case "Text":
                    // Unchecking the others re-enters this handler with Checked false. For
                    // example, choosing Text while 2D is on clears 1D, then 2D, and that second
                    // call sets text, which is already checked, so nothing more fires.
                    cbQRCode.Checked = cbBarcode.Checked = false;
                    cbBarcode.BackgroundImage = cbQRCode.BackgroundImage = null;
                    SelectedButton = "Text";
                    break;
                case "2D":
                    cbTextOnly.Checked = cbBarcode.Checked = false;
                    cbBarcode.BackgroundImage = cbTextOnly.BackgroundImage = null;
                    SelectedButton = "2D";
                    break;
                case "1D":
                    cbTextOnly.Checked = cbQRCode.Checked = false;
                    cbQRCode.BackgroundImage = cbTextOnly.BackgroundImage = null;
                    SelectedButton = "1D";
                    break;
            }

            RaiseButtonsStateChangedEvent(sender, e);
        }

        private void RaiseButtonsStateChangedEvent(object sender, EventArgs args)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null invocation.
            var buttonsStateChangedEvent = ButtonsStateChangedEvent;
            buttonsStateChangedEvent?.Invoke(sender, args);
        }

        internal void Translate()
        {
            cbTextOnly.Text = Resources.cbTextOnly_Text;
            cbQRCode.Text = Resources.cbQRCode_Text;
            cbBarcode.Text = Resources.cbBarcode_Text;

        }
    }
}
