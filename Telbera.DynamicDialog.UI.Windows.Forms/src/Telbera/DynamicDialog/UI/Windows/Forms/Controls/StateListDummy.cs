/*
 * Lists state names from a comma-separated dynamic parameter and, on each selection change after
 * setup, reports the old and new list index to GeneratedUI.StateChanged together with its own
 * StateManager. previousIndex carries the last reported index so each call describes one
 * transition. GetValue throws, validation always passes and no state is saved.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// States are read from the 'state_list_tester_states' parameter.
    /// </summary>
    public partial class StateListDummy : UserControl, IGeneratedControl
    {
        private string STATES_KEY = "state_list_tester_states";

        private readonly StateManager stateManager = new StateManager();

        /// <summary>
        /// Starts at -1, the SelectedIndex a ListBox has with nothing selected, so the first report
        /// goes from -1.
        /// </summary>
        private int previousIndex = -1;

        public StateListDummy()
        {
            InitializeComponent();
        }

        public bool UIReady { get; private set; }

        public DynamicMapping DynamicMapping { get; private set; }
        public Models.GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, Models.GeneratedUI ui)
        {
            GeneratedUI = ui;
            DynamicMapping = dynamicMapping;

            // For example "open,closed" adds two items; Split keeps spaces and empty pieces, so
            // "a,,b" adds an empty middle item.
            if (ui.DynamicParameters.ContainsKey(STATES_KEY))
            {
                string states = ui.DynamicParameters[STATES_KEY].ToString();

                if (states != null && !string.IsNullOrEmpty(states))
                {
                    var splitStates = states.Split(',');
                    foreach (var state in splitStates)
                    {
                        listBox.Items.Add(state);
                    }
                }
            }

            // Set after the items are added, so any selection change raised while filling is
            // ignored by the list handler.
            UIReady = true;
        }

        public object GetValue()
        {
            throw new System.NotImplementedException();
        }

        public object GetValue(string propertyName)
        {
            throw new System.NotImplementedException();
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return true;
        }

        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public Models.IGeneratedControlState GetState()
        {
            return null;
        }

        public void RestoreState(Models.IGeneratedControlState state)
        {
        }

        public event Action<DynamicMapping> OnChange;

        /// <summary>
        /// Raises OnChange only when a handler is attached.
        /// </summary>
        protected virtual void OnOnChange(DynamicMapping obj)
        {
            if (OnChange != null)
            {
                OnChange(obj);
            }
        }

        private void listBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Before OnUIReady, GeneratedUI is still null, so changes are skipped.
            if (!UIReady)
                return;

            GeneratedUI.StateChanged(this, stateManager, previousIndex, listBox.SelectedIndex);

            previousIndex = listBox.SelectedIndex;
        }
    }
}
