/*
 * Holds the input parameters a dialog edits and the OK command that closes it. Incoming parameters
 * are merged with a static cache keyed by ParameterName and shared by every instance. Values
 * entered in an earlier dialog are therefore reused, while ColumnName is refreshed from the
 * caller's input. OK reports true through CloseAction, which the window supplies.
 */
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using WelralinFndWPF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Welralin.GUI.WPF
{
    public class InputParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Entries live for the process and are never removed, so the first object seen for a name
        /// is the one kept.
        /// </summary>
        static readonly List<InputParameter> ParametersListCache = new List<InputParameter>();
        public string OasVersion { get; set; }
        public string DialogTitle => Properties.Resources.dlgParameters_Title;
        public ObservableCollection<InputParameter> ParametersList { get; } = new ObservableCollection<InputParameter>();

        public InputParametersViewModel(IEnumerable<InputParameter> parameters)
        {
            OasVersion = "OAS " + WelralinRegistry.ReadLocalMachine("Configuration", "SetupVersion", "", false, false);

            foreach (var inputParameter in parameters)
            {
                // Example: if an earlier dialog cached "A" with value 5, a new "A" resolves to the
                // cached object. Its value stays 5, and only ColumnName is updated.
                var loadedParameter = ParametersListCache.FirstOrDefault(p => p.ParameterName == inputParameter.ParameterName);
                if (loadedParameter == null)
                {
                    ParametersListCache.Add(inputParameter);
                    loadedParameter = inputParameter;
                }
                else
                {
                    loadedParameter.ColumnName = inputParameter.ColumnName;
                }

                ParametersList.Add(loadedParameter);
            }
        }
        public Action<bool?> CloseAction { get; set; }
        private System.Windows.Input.ICommand _buttonOkCommand;
        public System.Windows.Input.ICommand ButtonOkCommand
        {
            get
            {
                // The command is created once. OK is enabled only when every listed parameter has
                // a non-empty value, and an empty list leaves it enabled because All returns true
                // on an empty sequence.
                return _buttonOkCommand ?? (_buttonOkCommand = new RelayCommand(OnButtonOkCommand, () => ParametersList.All(p => !string.IsNullOrEmpty(p.ParameterValue))));
            }
        }

        private void OnButtonOkCommand()
        {
            CloseAction?.Invoke(true);
        }
    }
}
