/*
 * Owns a generated dialog form and drives its lifecycle. The WelralinForm setter hooks the form's
 * Load event. On load, each mapped control other than an unsupported placeholder is prepared
 * through OnUIReady and given data if it supports data access, and then all controls are validated
 * once. Run and ShowDialog show the form at most once and need GenerationCompleted to be true;
 * ValidateAll needs it too, so the flag must be set before the form loads. StateChanged swaps the
 * saved state of the other controls when one control moves between state ids.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Controls;
using JaltaRix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using WindowsFormsUIs.Controls;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public partial class GeneratedUI
    {
        /// <summary>
        /// Set just before the form is shown by Run or ShowDialog, so one instance can show its
        /// form only once. A second call throws even if the first display failed.
        /// </summary>
        bool _hasBeenRun = false;
        /// <summary>
        /// Caller name that the Load handler passes to ValidateAll to set each control's initial
        /// state.
        /// </summary>
        public const string const_validate_all = "const_validate_all";

        public GeneratedUI()
        {
            Application.EnableVisualStyles();
            DynamicParameters = new Dictionary<string, object>();
        }

        public DataAccess DataAccess { get; set; }

        public GeneratedUI(DataAccess dataAccess)
            : this()
        {
            DataAccess = dataAccess;
        }

        WelralinForm _welralinForm;
        public Telbera.DynamicDialog.Models.DynamicDialog OwnerDynamicDialog { get; set; }
        internal WelralinForm WelralinForm
        {
            get { return _welralinForm; }
            set
            {
                // Each assignment adds a Load subscription on the new form, and the previous form
                // keeps its handler.
                _welralinForm = value;
                _welralinForm.Load += new EventHandler(_welralinForm_Load);
            }
        }

        public List<DynamicMapping> DynamicMappings { get; set; }

        public Dictionary<string, object> DynamicParameters { get; set; }

        public bool GenerationCompleted { get; set; }


        #region Private
        /// <summary>
        /// Controls are loaded with the onload event of the general UI.
        /// </summary>
        private void _welralinForm_Load(object sender, EventArgs e)
        {
            // DynamicMappings and each mapping's WindowsFormsControl must be set before the form
            // loads, because they are used here directly.
            foreach (var dm in DynamicMappings)
            {
                //Skip -unsupported controls
                if (!(dm.WindowsFormsControl.Control is UnsupportedControl))
                {
                    IGeneratedControl guiControl = dm.WindowsFormsControl.Control as IGeneratedControl;
                    IDataAccessControl datAccessControl = dm.WindowsFormsControl.Control as IDataAccessControl;

                    if (guiControl == null)
                    {
                        // A control that is neither a placeholder nor an IGeneratedControl aborts
                        // the whole load with this exception.
                        throw new NotSupportedException("All controls must inherit from IGeneratedControl");
                    }

                    // OnUIReady runs before RefreshData, so a control receives its mapping and
                    // this GeneratedUI before it loads data. The data source is
                    // DataContext.DataAccess, not this instance's DataAccess property.
                    guiControl.OnUIReady(dm, this);

                    if (datAccessControl != null)
                    {
                        datAccessControl.RefreshData(dm.ControlMetadata, DataContext.DataAccess);
                    }
                }
            }

            // Set the initial state for the controls
            ValidateAll(const_validate_all);
        }
        #endregion

        /// <summary>
        /// Lets designer code run the Load handler without showing the form. Any call without
        /// fromDesigner set to true throws.
        /// </summary>
        public void TriggerLoad(bool fromDesigner = false)
        {
            if (!fromDesigner)
            {
                throw new NotSupportedException("This method can only be invoked from designer code.");
            }

            _welralinForm_Load(null, null);
        }

        /// <summary>
        /// Passes each mapping and callerName to its control's ValidateControl. Mappings without a
        /// control, or whose control is not an IGeneratedControl, are skipped, and a null
        /// DynamicMappings list does nothing.
        /// </summary>
        public void ValidateAll(string callerName)
        {
            Log.WriteLine("GeneratedUI::ValidateAll");

            if (!GenerationCompleted)
            {
                throw new NotSupportedException("Cannot validate while the generation is still pending");
            }

            if (this.DynamicMappings != null)
            {
                foreach (DynamicMapping control in this.DynamicMappings)
                {
                    if (control.WindowsFormsControl != null)
                    {
                        IGeneratedControl generatedControl = control.WindowsFormsControl.Control as IGeneratedControl;

                        if (generatedControl != null)
                        {
                            generatedControl.ValidateControl(control, callerName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Application.Run starts a message loop with the form as the main form and returns when
        /// the form closes. ShowDialog instead shows the form modally.
        /// </summary>
        public void Run()
        {
            if (_hasBeenRun)
            {
                throw new NotSupportedException("Cannot run twice, please regenerate the UI");
            }

            if (!this.GenerationCompleted)
            {
                throw new NotSupportedException("The UI has not been generated");
            }

            Application.EnableVisualStyles();

            _hasBeenRun = true;
            Application.Run(WelralinForm);
        }

        [STAThread]
        public void ShowDialog()
        {
            if (_hasBeenRun)
            {
                throw new NotSupportedException("Cannot run twice, please regenerate the UI");
            }

            if (!this.GenerationCompleted)
            {
                throw new NotSupportedException("The UI has not been generated");
            }

            Application.EnableVisualStyles();

            _hasBeenRun = true;            
            WelralinForm.ShowDialog();
        }

        public void StateChanged(Controls.IGeneratedControl control,
            StateManager stateManager, int previousStateId, int currentStateId)
        {
            // The cast throws if the control is not a Control. The changed control is excluded
            // below only if its Name equals its mapping Key.
            string changedControlName = ((Control)(control)).Name;

            List<DynamicMapping> controlsToSaveNewState =
                DynamicMappings.Where(w => w.Key != changedControlName).ToList();

            // save previous state for all controls that are different from the changed control
            if (controlsToSaveNewState.Any())
            {
                Log.WriteLine("State changed for control '{0}'", changedControlName);

                // Example: A changed, and of B and C only B supports state operations. B's current
                // state is stored under previousStateId and saved. B is then restored from the
                // state for currentStateId, if that state has an entry keyed "B".
                State previousState = new State(previousStateId);
                foreach (DynamicMapping dm in controlsToSaveNewState)
                {

                    IGeneratedControl icontrol = dm.WindowsFormsControl.Control as IGeneratedControl;
                    if (icontrol != null && icontrol.SupportsStateOperations)
                    {
                        string key = dm.Key;
                        Models.IGeneratedControlState gcState = icontrol.GetState();
                        previousState.StateCollection.Add(key, gcState);
                    }
                }

                Log.WriteLine("Saving state");
                stateManager.Save(previousState);

                State newState = stateManager.Get(currentStateId);

                // if the new state is not found we go back to the default state
                if (newState == null)
                {
                    // Id -1 is used as the default state.
                    newState = stateManager.Get(-1);
                }

                foreach (DynamicMapping dm in controlsToSaveNewState)
                {
                    IGeneratedControl icontrol = dm.WindowsFormsControl.Control as IGeneratedControl;
                    if (icontrol != null && icontrol.SupportsStateOperations &&
                        newState.StateCollection.ContainsKey(dm.Key))
                    {
                        Models.IGeneratedControlState gcState = newState.StateCollection[dm.Key];
                        icontrol.RestoreState(gcState);
                        Log.WriteLine("Restoring state");
                    }
                }
            }
        }


    }
}
