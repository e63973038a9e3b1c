using System;
using System.Data;
using System.Windows.Forms;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// Drop-down list of the rows of the control's SQL (tokens filled from the dialog): the first
    /// column is the value, the last one the text shown. The SQL runs again when a control that
    /// one of its tokens names changes. The base of the list-of-values controls.
    /// </summary>
    public abstract class LovControl : ComboBox, IGeneratedControl, IDataAccessControl
    {
        protected LovControl()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Width = 496;
            SelectedIndexChanged += (sender, args) => OnSelectionChanged();
        }

        /// <summary>
        /// The dynamic parameter whose value is selected when the rows are loaded.
        /// </summary>
        protected virtual string DefaultValueParameter
        {
            get { return null; }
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
            if (!GeneratedControlHelper.TryQuery(GeneratedUI, control, dataAccess, out DataTable data))
            {
                return;
            }

            DataSource = null;
            if (!GeneratedControlHelper.BindColumns(this, data))
            {
                return;
            }

            DataSource = data;
            SelectedIndex = -1;
            if (DefaultValueParameter != null && GeneratedUI.DynamicParameters.TryGetValue(DefaultValueParameter, out object defaultValue))
            {
                SelectedValue = Convert.ToString(defaultValue);
            }
        }

        protected virtual void OnSelectionChanged()
        {
            if (UIReady && OnChange != null)
            {
                OnChange(DynamicMapping);
            }
        }

        public object GetValue()
        {
            return SelectedIndex < 0 ? null : SelectedValue;
        }

        /// <summary>
        /// "value" is the first column; any other name is a column of the selected row.
        /// </summary>
        public object GetValue(string propertyName)
        {
            var row = SelectedItem as DataRowView;
            if (propertyName.ToLower() == "value" || row == null)
            {
                return GetValue();
            }
            return row.Row.Table.Columns.Contains(propertyName) ? row[propertyName] : null;
        }

        public virtual IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateDataAccessControl(this, callingControl);
        }

        public bool SupportsStateOperations
        {
            get { return true; }
        }

        public IGeneratedControlState GetState()
        {
            var state = new IGeneratedControlState();
            state.Put("value", GetValue());
            return state;
        }

        public void RestoreState(IGeneratedControlState state)
        {
            if (state != null)
            {
                SelectedValue = state["value"] ?? string.Empty;
            }
        }

        public event Action<DynamicMapping> OnChange;
    }

    public class TwoColumnLovControl : LovControl
    {
    }

    /// <summary>
    /// The document class; the class of the document being checked in is preselected.
    /// </summary>
    public class DocumentClassFormatControl : LovControl
    {
        protected override string DefaultValueParameter
        {
            get { return "dynamic_doc_class"; }
        }
    }

    /// <summary>
    /// The project: the choice goes to the dynamic parameters project_value and project_display,
    /// which the check-in keeps for the next dialog.
    /// </summary>
    public class PtLov : LovControl
    {
        protected override string DefaultValueParameter
        {
            get { return "project_value"; }
        }

        protected override void OnSelectionChanged()
        {
            if (UIReady && SelectedIndex >= 0)
            {
                GeneratedUI.DynamicParameters["project_value"] = SelectedValue;
                GeneratedUI.DynamicParameters["project_display"] = Text;
            }
            base.OnSelectionChanged();
        }
    }

    public class WorkPackageControl : LovControl
    {
        public override IValidator Validator
        {
            get { return new WorkPackageValidator(); }
        }
    }
}
