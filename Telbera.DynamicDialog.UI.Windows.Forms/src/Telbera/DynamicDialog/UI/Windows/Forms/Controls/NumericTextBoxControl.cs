/*
 * Provides a WinForms text box for numeric entry in a generated dialog. OnKeyPress filters typed
 * characters against the current culture's digit and sign symbols, and IntValue and DecimalValue
 * parse the text on demand. The IGeneratedControl members expose the raw text as both the value
 * and the state. OnChange can only fire after OnUIReady, since that is where TextChanged is wired
 * to it.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class NumericTextBoxControl : TextBox, IGeneratedControl
    {
        private bool allowSpace;

        public NumericTextBoxControl()
        {
            Location = new System.Drawing.Point(3, 0);
            Size = new System.Drawing.Size(500, 21);
        }

        /// <summary>
        /// Runs the base handler first, then suppresses any key other than a digit, the culture's
        /// decimal or group separator, its negative sign, backspace, or a space while AllowSpace is
        /// true.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // Retrieve the known symbols for the current Locale
            NumberFormatInfo numberFormatInfo = CultureInfo.CurrentCulture.NumberFormat;
            string decimalSeparator = numberFormatInfo.NumberDecimalSeparator;
            string groupSeparator = numberFormatInfo.NumberGroupSeparator;
            string negativeSign = numberFormatInfo.NegativeSign;

            // Each symbol is compared as a whole string to the one typed character, so a separator
            // longer than one character never matches. Under a culture with decimal ',' and group
            // '.', both keys are accepted.
            string keyInput = e.KeyChar.ToString(CultureInfo.InvariantCulture);

            if (Char.IsDigit(e.KeyChar))
            {
                // Digits are OK
            }
            else if (keyInput.Equals(decimalSeparator) || keyInput.Equals(groupSeparator) ||
                     keyInput.Equals(negativeSign))
            {
                // Separators and the negative sign are OK
            }
            else if (e.KeyChar == '\b')
            {
                // Backspace key is OK
            }
            else
            {
                if (!allowSpace || e.KeyChar != ' ')
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Int32.Parse throws on empty text and on text that is not an integer in the current
        /// culture, such as '1.5' or '--2', which the key filter lets through.
        /// </summary>
        public int IntValue
        {
            get
            {
                return Int32.Parse(Text);
            }
        }

        public decimal DecimalValue
        {
            get
            {
                return decimal.Parse(Text);
            }
        }

        public bool AllowSpace
        {
            get
            {
                return allowSpace;
            }
            set
            {
                allowSpace = value;
            }
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;
            UIReady = true;
            // The handler is added each time OnUIReady runs, so a second call makes OnChange fire
            // twice per edit.
            TextChanged += (sender, args) => OnChange?.Invoke(DynamicMapping);
        }

        public object GetValue()
        {
            return Text;
        }

        public object GetValue(string propertyName)
        {
            return Text;
        }

        public IValidator Validator
        {
            // Returns a new validator on every access.
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateControl(this, callingControl);
        }

        public bool SupportsStateOperations
        {
            get { return true; }
        }

        public IGeneratedControlState GetState()
        {
            var state = new IGeneratedControlState();
            state.Put("value", Text);
            return state;
        }

        public void RestoreState(IGeneratedControlState state)
        {
            // A null state assigns null to Text; a stored non-string value makes the cast throw.
            Text = (string)state?["value"];
        }

        public event Action<DynamicMapping> OnChange;
    }
}
