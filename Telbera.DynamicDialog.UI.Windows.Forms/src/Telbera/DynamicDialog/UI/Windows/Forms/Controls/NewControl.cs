/*
 * A text box for generated dialogs that accepts only typed digits and control keys and reports its
 * text as its value. Once OnUIReady has run, it raises OnChange with its mapping on every text
 * change.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Extensions;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using System;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class NewControl : TextBox, IGeneratedControl
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Setting Handled drops the key, so letters, spaces and punctuation are rejected.
            // Digits and control characters such as Backspace pass through.
            e.Handled = (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar));
        }
        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            this.DynamicMapping = dynamicMapping;
            this.GeneratedUI = ui;

            // The handler captures the dynamicMapping argument. Each OnUIReady call adds one more
            // handler, so a second call would raise OnChange twice per edit.
            this.TextChanged += (a, b) =>
            {
                if (OnChange != null)
                {
                    OnChange(dynamicMapping);
                }
            };

            this.UIReady = true;
        }

        public object GetValue()
        {
            return this.Text;
        }

        public object GetValue(string propertyName)
        {
            throw new NotImplementedException();
        }

        public IValidator Validator
        {
            // Each read of this property returns a new validator instance.
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return Telbera.DynamicDialog.UI.Windows.Forms.Validators.ValidationHelper.ValidateControl(this, callingControl);
        }

        /// <summary>
        /// This is false, so GetState and RestoreState, which throw, are not to be called.
        /// </summary>
        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            throw new System.NotImplementedException();
        }

        public void RestoreState(IGeneratedControlState state)
        {
            throw new System.NotImplementedException();
        }

        public event Action<DynamicMapping> OnChange;
    }
}
