/*
 * Shows a date picker, a caption and a text box in one row, and gives them to the dynamic dialog
 * as a single LetterDate value. Edits in either field raise OnChange only after OnUIReady has
 * stored the mapping and UI, so changes made during setup stay silent. The value can be read whole
 * or by field name. It can also be saved and restored as a state keyed "date" and
 * "sender_receiver".
 */
using System;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Properties;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// The letter's date and its sender or receiver; the check-in hands both to the script as
    /// CommonParams["letter_date"].
    /// </summary>
    public class LetterDateSenderReceiverControl : TableLayoutPanel, IGeneratedControl
    {
        private readonly DateTimePicker _date = new DateTimePicker { Format = DateTimePickerFormat.Short };
        private readonly TextBox _senderReceiver = new TextBox { Width = 300 };

        public LetterDateSenderReceiverControl()
        {
            ColumnCount = 3;
            AutoSize = true;
            Controls.Add(_date, 0, 0);
            Controls.Add(new Label { Text = Resources.strSenderReceiver, AutoSize = true, Anchor = AnchorStyles.Left }, 1, 0);
            Controls.Add(_senderReceiver, 2, 0);
            // Both editors feed RaiseOnChange, which hands this control's DynamicMapping to
            // subscribers such as the validation handler that UIGenerator attaches.
            _date.ValueChanged += (sender, args) => RaiseOnChange();
            _senderReceiver.TextChanged += (sender, args) => RaiseOnChange();
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        /// <summary>
        /// Must run before changes are reported: until it does, RaiseOnChange does nothing and
        /// DynamicMapping is still null.
        /// </summary>
        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;
            UIReady = true;
        }

        private void RaiseOnChange()
        {
            if (UIReady && OnChange != null)
            {
                OnChange(DynamicMapping);
            }
        }

        public void AddToCommonParams()
        {
            CompilerContext.CompilerBase.CommonParams["letter_date"] = GetValue();
        }

        public object GetValue()
        {
            // Value.Date drops the time of day, so the date always reads as midnight of the chosen
            // day.
            return new LetterDate { DateTime = _date.Value.Date, SenderReceiver = _senderReceiver.Text };
        }

        /// <summary>
        /// "date" or "sender_receiver"; any other name gives the LetterDate.
        /// </summary>
        public object GetValue(string propertyName)
        {
            // ToLower makes the names case-insensitive, so "Date" and "DATE" both give the date.
            switch (propertyName.ToLower())
            {
                case "date":
                    return _date.Value.Date;
                case "sender_receiver":
                    return _senderReceiver.Text;
                default:
                    return GetValue();
            }
        }

        public IValidator Validator
        {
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
            // Unlike GetValue, the state keeps the picker's full Value, time of day included.
            state.Put("date", _date.Value);
            state.Put("sender_receiver", _senderReceiver.Text);
            return state;
        }

        public void RestoreState(IGeneratedControlState state)
        {
            if (state != null)
            {
                // A null date keeps the picker's current value rather than failing the cast.
                _date.Value = (DateTime)(state["date"] ?? _date.Value);
                _senderReceiver.Text = (string)state["sender_receiver"];
            }
        }

        public event Action<DynamicMapping> OnChange;
    }
}
