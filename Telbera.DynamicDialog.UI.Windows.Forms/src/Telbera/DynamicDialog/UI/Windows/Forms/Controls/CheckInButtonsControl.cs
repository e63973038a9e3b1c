/*
 * A single button that runs a configured OnCheckInClick script when clicked. OnUIReady builds the
 * button and reads that script, throwing ArgumentException when it is null or empty, so a mapping
 * without it fails at setup. The click handler repeats the check, then parses the script for
 * dynamic tokens and evaluates it, discarding the result. The control carries no value or state:
 * both GetValue overloads and GetState return null, and SupportsStateOperations is false.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class CheckInButtonsControl : UserControl, IGeneratedControl
    {
        private IValidator _validator;
        private string _onCheckInClickSource;

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }
        
        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            InitializeComponent();

            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;

            _onCheckInClickSource = DynamicMapping.ControlMetadata.GetParameter("OnCheckInClick");

            // Throwing here leaves UIReady false for a mapping without the script.
            if(string.IsNullOrEmpty(_onCheckInClickSource))
            {
                throw new ArgumentException("OnCheckInClick callback is required");
            }

            Task.Factory.StartNew(() =>
            {
                CompilerContext.CShell.Interrupt();
            });

            UIReady = true;
        }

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
            get { return _validator ?? (_validator = new BasicStringValidator()); }
        }
        /// <summary>
        /// Validation goes through ValidationHelper with the lazily created BasicStringValidator;
        /// the dynamicMapping argument is not used.
        /// </summary>
        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            // check basic validation
            return ValidationHelper.ValidateControl(this, callingControl);
        }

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

        public void InvokeOnChange(DynamicMapping mappingData)
        {
            if (OnChange != null)
                OnChange(mappingData);
        }

        private void buttonCheckIn_Click(object sender, EventArgs e)
        {
            // The same check as in OnUIReady is made again before each run.
            if (string.IsNullOrEmpty(_onCheckInClickSource))
            {
                throw new ArgumentException("OnCheckInClick callback is required");
            }

            // If token parsing fails, the click has no effect. The evaluation result is ignored
            // because this control has no value to show.
            var parsedResult = DynamicTokensParser.ParseDynamicTokens(GeneratedUI, _onCheckInClickSource);
            if (parsedResult.SuccessfullyParsed)
            {
                CompilerContext.EvaluateCode(parsedResult.ParserResults);
            }
        }
    }
}
