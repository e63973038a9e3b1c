using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Controls;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Validators
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Enables the control when every condition on it holds for the value of the control it
        /// depends on; a condition whose control is not in the dialog is skipped. Returns false
        /// before OnUIReady.
        /// </summary>
        public static bool ValidateControl(IGeneratedControl control, string callingControl)
        {
            if (!control.UIReady || control.DynamicMapping == null)
            {
                return false;
            }

            bool valid = true;
            foreach (var condition in control.DynamicMapping.ControlMetadata.Conditions)
            {
                var dependency = control.GeneratedUI.DynamicMappings.FirstOrDefault(m => m.Key == condition.DependentOf);
                var dependent = dependency?.WindowsFormsControl.Control as IGeneratedControl;
                if (dependent != null && !control.Validator.Validates((Control)control, dependency, condition, dependent.GetValue()))
                {
                    valid = false;
                    break;
                }
            }

            ((Control)control).Enabled = valid;
            return valid;
        }

        /// <summary>
        /// Reloads the control's data when the control that changed is named by a token of its SQL,
        /// then validates it as any other control.
        /// </summary>
        public static bool ValidateDataAccessControl(IGeneratedControl control, string callingControl)
        {
            var dataAccessControl = control as IDataAccessControl;
            var metadata = control.DynamicMapping?.ControlMetadata;
            if (control.UIReady && dataAccessControl != null && metadata != null && !string.IsNullOrEmpty(metadata.SQL) &&
                metadata.SQL.Contains("[@" + callingControl + "."))
            {
                dataAccessControl.RefreshData(metadata, DataContext.DataAccess);
            }

            return ValidateControl(control, callingControl);
        }
    }
}
