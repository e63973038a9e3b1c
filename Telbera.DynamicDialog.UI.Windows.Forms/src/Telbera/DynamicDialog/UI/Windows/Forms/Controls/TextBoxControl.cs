/*
 * Provides a text box for a generated dialog that fills itself with default text when OnUIReady
 * runs. It shows that text in gray and reports an empty value until it first gets focus. User
 * edits are mirrored into an EmailList mapped under 'mails_control'. SetValue and the TextChanged
 * handler share _isValueChangedFromControl so that programmatic changes are not pushed back to
 * that list. OnUIReady must run before SupportsStateOperations is read, since that reads
 * GeneratedUI.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class TextBoxControl : TextBox, IGeneratedControl
    {
        private IValidator _validator;

        public TextBoxControl()
        {
        }

        public bool UIReady { get; private set; }

        public DynamicMapping DynamicMapping { get; private set; }

        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;
            UIReady = true;

            // A parsed 'default_text' becomes the text, with the caret at its end. A failed parse
            // clears defaultValue, so nothing is shown unless the next step supplies a value.
            // These assignments happen before TextChanged is subscribed, so they raise no
            // OnChange.
            string defaultValue = dynamicMapping.ControlMetadata.GetParameter("default_text");

            if (!string.IsNullOrEmpty(defaultValue))
            {
                var parseResult = DynamicTokensParser.ParseDynamicTokens(ui, defaultValue);
                defaultValue = parseResult.SuccessfullyParsed ? parseResult.ParserResults : null;

                if (parseResult.SuccessfullyParsed)
                {
                    this.Text = parseResult.ParserResults;

                    this.SelectionStart = Text.Length;
                }
            }

            if (ui.DynamicParameters.Count > 0)
            {
                // A 'default_text_filename' dynamic parameter overrides the default text and is
                // assigned without moving the caret.
                if (ui.DynamicParameters.Any(o => o.Key == "default_text_filename"))
                {
                    defaultValue = ui.DynamicParameters["default_text_filename"].ToString();
                }
            }

            if (!string.IsNullOrEmpty(defaultValue))
            {
                this.Text = defaultValue;
            }

            // Until first focus, GetValue returns an empty string even though the default text is
            // visible.
            isEnabled = false;

            ForeColor = System.Drawing.Color.Gray;
            // Runs on every focus, so OnChange is raised each time the box is entered, edited or
            // not.
            GotFocus += (object sender, EventArgs args) => 
            { 
                ForeColor = System.Drawing.Color.Black;

                isEnabled = true;

                if (OnChange != null)
                {
                    OnChange(DynamicMapping);
                }

                return; 
            };


            TextChanged += (object o, EventArgs e) =>
            {
                // The mapping is looked up on every change, and the text goes to the EmailList as
                // its 'title' only for changes not made through SetValue.
                var controlMapping = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "mails_control");

                if (!_isValueChangedFromControl)
                {
                    if (controlMapping != null)
                    {
                        var control = controlMapping.WindowsFormsControl.Control as IGeneratedControl;

                        if (control is EmailList)
                        {
                            (control as EmailList).SetValue("title", Text);
                        }
                    }
                }

                // The flag covers one TextChanged event and is cleared here whichever path ran.
                _isValueChangedFromControl = false;

                if (OnChange != null)
                {
                    OnChange(DynamicMapping);
                }

                return;
            };
        }

        private bool _isValueChangedFromControl = false;
        private bool isEnabled;

        public object GetValue()
        {
            if(isEnabled)
                return Text;

            return string.Empty;
        }

        public void SetValue(string value)
        {
            _isValueChangedFromControl = true;

            Text = value;

            this.SelectionStart = Text.Length;
        }

        public object GetValue(string propertyName)
        {
            // Accepts 'value' in any letter case, such as 'Value'. Any other name throws
            // NotImplementedException, and a null name throws on ToLower.
            if (propertyName.ToLower() == "value")
                return GetValue();

            throw new NotImplementedException();
        }

        public IValidator Validator
        {
            get 
            {
                // Created on first access and reused afterwards.
                if (_validator == null)
                { 
                    _validator = new BasicStringValidator(); 
                } 
                
                return _validator;
            }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateControl(this, callingControl);
        }

        public bool SupportsStateOperations 
        { 
            get 
            {
                // Compares case-sensitively, so only the exact string 'OUTLOOK' turns state
                // support off.
                if (GeneratedUI.DynamicParameters.ContainsKey("Application") &&
                    GeneratedUI.DynamicParameters["Application"].ToString() == "OUTLOOK")
                {
                    return false;
                }

                return true;
            } 
        }

        public IGeneratedControlState GetState()
        {
            var state = new IGeneratedControlState();

            // Stores GetValue, so a box that was never focused saves an empty string rather than
            // its shown default.
            state.Put("value", GetValue());

            return state;
        }

        public void RestoreState(IGeneratedControlState state)
        {
            if (state == null)
            {
                return;
            }

            Text = (string)state["value"];
        }

        public event Action<DynamicMapping> OnChange;
    }
}
