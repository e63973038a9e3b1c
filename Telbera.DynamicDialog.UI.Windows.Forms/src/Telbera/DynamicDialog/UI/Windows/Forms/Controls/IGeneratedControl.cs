/*
 * Contract for controls in a generated dialog. The host first calls OnUIReady with the mapping and
 * UI. The control then serves values, validation and optional state save and restore, and reports
 * edits through OnChange. In the implementations shown, OnChange is wired only inside OnUIReady.
 */
using System;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public interface IGeneratedControl
    {
        bool UIReady { get; }

        DynamicMapping DynamicMapping { get; }

        GeneratedUI GeneratedUI { get; }

        void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui);

        object GetValue();

        object GetValue(string propertyName);

        IValidator Validator { get; }

        bool ValidateControl(DynamicMapping dynamicMapping, string callingControl);

        /// <summary>
        /// Tells a caller whether GetState and RestoreState are meaningful for this control.
        /// </summary>
        bool SupportsStateOperations { get; }

        IGeneratedControlState GetState();

        void RestoreState(IGeneratedControlState state);

        event Action<DynamicMapping> OnChange;
    }
}
