/*
 * A caption label for generated dialogs. When the UI is ready it takes its text from the mapping's
 * "text" parameter, and it contributes no value, no validator and no saved state to the dialog.
 */
using Telbera.DynamicDialog.BaseLibrary.Extensions;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using System;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class LabelControl : Label, IGeneratedControl
    {
        public bool UIReady { get; set; }
        public Models.DynamicMapping DynamicMapping { get; set; }
        public Models.GeneratedUI GeneratedUI { get; set; }

        public void OnUIReady(Models.DynamicMapping dynamicMapping, Models.GeneratedUI ui)
        {
            // An absent or empty text parameter leaves whatever Text the label already had.
            var text = dynamicMapping.ControlMetadata.GetParameter("text");
            if (!string.IsNullOrEmpty(text))
            {
                this.Text = text;
            }
            this.GeneratedUI = ui;
            this.UIReady = true;
        }

        /// <summary>
        /// A label holds no input, so both GetValue overloads return null and ValidateControl
        /// always passes.
        /// </summary>
        public object GetValue()
        {
            return null;
        }

        public object GetValue(string propertyName)
        {
            return null;
        }

        public IValidator Validator
        {
            get { return null; }
        }

        public bool ValidateControl(Models.DynamicMapping dynamicMapping, string callingControl)
        {
            return true;
        }
        /// <summary>
        /// Callers must check this false flag before calling GetState or RestoreState, which both
        /// throw.
        /// </summary>
        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            throw new NotImplementedException();
        }

        public void RestoreState(IGeneratedControlState state)
        {
            throw new NotImplementedException();
        }

        public event Action<Models.DynamicMapping> OnChange;
    }
}
