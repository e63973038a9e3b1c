/*
 * A text box paired with a button: the control's value is the read-only text, and clicking the
 * button fills it. OnUIReady builds the child controls and reads the OnButtonClick parameter and
 * the Application entry that the click handler depends on. On click, an "OUTLOOK" application type
 * takes the selected item from the EmailList mapped as mails_control and shows a preview number
 * generated for it. Any other type parses the OnButtonClick source for dynamic tokens, evaluates
 * it, and shows the result when it is a string. The text also travels through GetState and
 * RestoreState under the key "value".
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using JaltaRix;
using static JaltaRix.Globals;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class ButtonAndLabelControl : UserControl, IGeneratedControl
    {
        private IValidator _validator;
        private string _onButtonClickSource;

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            // Child controls are built here, when the generated UI hands over its mapping, and not
            // when the control is constructed.
            InitializeComponent();

            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;

            // This script source is used only by the non-Outlook branch of the click handler, and
            // an empty value is not rejected here.
            _onButtonClickSource = DynamicMapping.ControlMetadata.GetParameter("OnButtonClick");

            // Without an Application entry, _applictionType stays null, so every click takes the
            // script branch.
            if (GeneratedUI.DynamicParameters.ContainsKey("Application"))
              _applictionType = GeneratedUI.DynamicParameters["Application"].ToString();

            // The interrupt is requested on a separate task that is not awaited, so OnUIReady
            // returns and sets UIReady without waiting for it.
            Task.Factory.StartNew(() =>
            {
                CompilerContext.CShell.Interrupt();
            });

            UIReady = true;
        }

        public object GetValue()
        {
            return textBoxValue.Text;
        }

        /// <summary>
        /// Every name other than id, length and etc returns the same text as GetValue().
        /// </summary>
        public object GetValue(string propertyName)
        {
            if (propertyName == "id" || propertyName == "length" || propertyName == "etc")
            {
                return "todo";
            }

            return GetValue();
        }

        public bool SupportsStateOperations
        {
            get { return true; }
        }

        public IGeneratedControlState GetState()
        {
            // The text is stored under "value", the key RestoreState reads back with a cast to
            // string.
            var state = new IGeneratedControlState();
            state.Put("value", GetValue());

            return state;
        }

        public void RestoreState(IGeneratedControlState state)
        {
            textBoxValue.Text = (string)state["value"];
        }

        public IValidator Validator
        {
            // One BasicStringValidator is created on first read and reused afterwards.
            get { return _validator ?? (_validator = new BasicStringValidator()); }
        }

        /// <summary>
        /// The text stays as it is while the basic validation runs.
        /// </summary>
        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            // check basic validation
            return ValidationHelper.ValidateControl(this, callingControl);
        }

        public event Action<DynamicMapping> OnChange;

        public void InvokeOnChange(DynamicMapping mappingData)
        {
            if (OnChange != null)
                OnChange(mappingData);
        }

        private string _applictionType;
        private void btnButton_Click(object sender, EventArgs e)
        {
            if (this._applictionType == "OUTLOOK")
            {
                // Looks up the mapping whose Key is mails_control. When there is none, or its
                // control is not an EmailList, the click does nothing.
                var mappingControl = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "mails_control");
                if (mappingControl != null)
                {
                    var mailControl = mappingControl.WindowsFormsControl.Control as IGeneratedControl;
                    if (mailControl is EmailList)
                    {
                        var mailList = mailControl as EmailList;
                        mailList.SaveCurrentRowState();
                        var value = mailList.GetValue("selecteditem");
                        var docNumber = CheckInHelper.GeneratePreviewNumber(value);
                        // The text changes only when the shared data-access result reports success
                        // after GeneratePreviewNumber; otherwise the box keeps its previous text.
                        if (((WelralinDataAccessBase)AGlobal._gDbAccess).DataAccess._result.Success)
                        {
                            Helpers.InvokeOnUIThread(this, () =>
                            {
                                this.textBoxValue.Text = docNumber;
                            });
                        }
                    }
                }
            }
            else
            {
                // If parsing fails, or the evaluated result is null or not a string, the text box
                // keeps its current content.
                var parsedResult = DynamicTokensParser.ParseDynamicTokens(GeneratedUI, _onButtonClickSource);
                if (parsedResult.SuccessfullyParsed)
                {
                    var result = CompilerContext.EvaluateCode(parsedResult.ParserResults);
                    if (result != null)
                    {
                        var doc = result as string;
                        if (doc != null)
                        {
                            Helpers.InvokeOnUIThread(this, () =>
                            {
                                this.textBoxValue.Text = doc;
                            });
                        }
                    }
                }
            }
        }
    }
}
