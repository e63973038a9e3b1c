/*
 * Text box with a button for a generated dialog. RefreshData caches the rows of the control's
 * query, passing on the GeneratedUI stored by OnUIReady. A button click opens LovSelectorDialog
 * over the cached rows. The picked row sets the stored value and the shown text, then raises
 * OnChange. No state is saved or restored.
 */
using System;
using System.Data;
using System.Windows.Forms;
using JaltaRix.GUI;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// A list of values too long for a drop-down: the button opens a searchable table of the rows
    /// of the control's SQL, filtered by the text typed; the picked row's first column is the
    /// value and its last column the text shown.
    /// </summary>
    public class AdvancedLovControl : TextButton, IGeneratedControl, IDataAccessControl
    {
        /// <summary>
        /// The table from the last successful query; a failed query keeps the previous table.
        /// </summary>
        private DataTable _data;
        /// <summary>
        /// The first-column value of the picked row. It stays null until a row is picked and is set
        /// only by SelectValue, so typing does not change it.
        /// </summary>
        private object _value;

        public AdvancedLovControl()
        {
            Width = 496;
            Click += (sender, args) => SelectValue();
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;
            UIReady = true;
        }

        public void RefreshData(UIControl control, JaltaRix.DataAccess dataAccess)
        {
            if (GeneratedControlHelper.TryQuery(GeneratedUI, control, dataAccess, out DataTable data))
            {
                _data = data;
            }
        }

        private void SelectValue()
        {
            // With no data or no columns, the click does nothing.
            if (_data == null || _data.Columns.Count == 0)
            {
                return;
            }

            // The current text goes to the dialog along with the cached rows.
            using (var dialog = new LovSelectorDialog(_data, Text))
            {
                if (dialog.ShowDialog() == DialogResult.OK && dialog.SelectedRow != null)
                {
                    _value = dialog.SelectedRow.Cells[0].Value;
                    // The last column gives the shown text; with a single column, one column is
                    // both the value and the text.
                    Text = Convert.ToString(dialog.SelectedRow.Cells[_data.Columns.Count - 1].Value);
                    OnChange?.Invoke(DynamicMapping);
                }
            }
        }

        public object GetValue()
        {
            return _value;
        }

        public object GetValue(string propertyName)
        {
            // "text" is matched without regard to case; any other name returns the stored value.
            return propertyName.ToLower() == "text" ? Text : _value;
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateDataAccessControl(this, callingControl);
        }

        /// <summary>
        /// State operations are not supported: GetState returns null and RestoreState ignores its
        /// argument.
        /// </summary>
        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            return null;
        }

        public void RestoreState(IGeneratedControlState state)
        {
        }

        public event Action<DynamicMapping> OnChange;
    }
}
