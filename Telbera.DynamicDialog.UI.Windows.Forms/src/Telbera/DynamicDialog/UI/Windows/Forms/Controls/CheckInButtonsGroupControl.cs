/*
 * A WinForms strip of four buttons (check in and close, check in and continue, check in and
 * release, cancel) that a generated dialog hosts through IGeneratedControl. OnUIReady must run
 * first: it builds the buttons, picks icons from the host version, and reads dynamic parameters
 * and control metadata to hide, disable or relabel buttons and to choose the click script.
 * ValidateControl checks this mapping's conditions against the controls they depend on and enables
 * or disables the three check-in buttons to match. A check-in click records the button and puts
 * its name into the script in place of "[@button]". It then parses and evaluates the script,
 * stores the outcome in "checkin_result", and either closes the parent form or, for "OUTLOOK",
 * locks the buttons and turns Cancel into Close.
 */
using System;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.Models;
using System.Linq;
using System.Threading.Tasks;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// The value this control reports through GetValue is the CheckInButton of the last click, so
    /// the dialog can tell which action ended it.
    /// </summary>
    public class CheckInButtonsGroupControl : UserControl, IGeneratedControl
    {
        /// <summary>
        /// Created on first use by the Validator property.
        /// </summary>
        private IValidator _validator;

        private string _onButtonsClickSource;
        /// <summary>
        /// Read from the "docState" metadata parameter; CheckInHandler sets it to "RELEASE" when it
        /// is empty.
        /// </summary>
        private string _documentState;
        /// <summary>
        /// Null when the "Application" parameter is absent, which sends OnUIReady into its default
        /// branch.
        /// </summary>
        private string _applictionType;
        private string _actionType;

        private Button btnCheckInAndClose;
        private Button btnCheckInAndContinue;
        private Button btnCheckInAndRelease;
        private Button btnCancel;

        /// <summary>
        /// Starts as the enum default, CheckInAndContinue (0), so GetValue returns
        /// CheckInAndContinue until some button is clicked.
        /// </summary>
        private CheckInButton _buttonClicked;

        /// <summary>
        /// Called from OnUIReady rather than a constructor, so the buttons do not exist before
        /// OnUIReady; Hide, Disable and the click handlers depend on it having run. All four
        /// buttons dock left and are added in reverse, which puts the last added,
        /// btnCheckInAndClose, furthest left: Close, Continue, Release, Cancel. OnUIReady
        /// overwrites the images set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCheckInAndClose = new System.Windows.Forms.Button();
            this.btnCheckInAndContinue = new System.Windows.Forms.Button();
            this.btnCheckInAndRelease = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            // 
            // btnCheckInAndClose
            // 
            this.btnCheckInAndClose.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCheckInAndClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckInAndClose.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.check_in;
            this.btnCheckInAndClose.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckInAndClose.Location = new System.Drawing.Point(0, 0);
            this.btnCheckInAndClose.Margin = new System.Windows.Forms.Padding(3, 3, 10, 3);
            this.btnCheckInAndClose.Name = "btnCheckInAndClose";
            this.btnCheckInAndClose.Size = new System.Drawing.Size(60, 88);
            this.btnCheckInAndClose.TabIndex = 1;
            this.btnCheckInAndClose.Text = "Check In and close";
            this.btnCheckInAndClose.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckInAndClose.UseVisualStyleBackColor = true;
            this.btnCheckInAndClose.Click += new System.EventHandler(this.btnCheckInAndClose_Click);
            // 
            // btnCheckInAndContinue
            // 
            this.btnCheckInAndContinue.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCheckInAndContinue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckInAndContinue.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.check_inout;
            this.btnCheckInAndContinue.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckInAndContinue.Location = new System.Drawing.Point(60, 0);
            this.btnCheckInAndContinue.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.btnCheckInAndContinue.Name = "btnCheckInAndContinue";
            this.btnCheckInAndContinue.Size = new System.Drawing.Size(60, 88);
            this.btnCheckInAndContinue.TabIndex = 0;
            this.btnCheckInAndContinue.Text = "Check In and Continue";
            this.btnCheckInAndContinue.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckInAndContinue.UseVisualStyleBackColor = true;
            this.btnCheckInAndContinue.Click += new System.EventHandler(this.btnCheckInAndContinue_Click);
            // 
            // btnCheckInAndRelease
            // 
            this.btnCheckInAndRelease.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCheckInAndRelease.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCheckInAndRelease.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.Check_in_release32;
            this.btnCheckInAndRelease.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckInAndRelease.Location = new System.Drawing.Point(120, 0);
            this.btnCheckInAndRelease.Margin = new System.Windows.Forms.Padding(10, 3, 10, 3);
            this.btnCheckInAndRelease.Name = "btnCheckInAndRelease";
            this.btnCheckInAndRelease.Size = new System.Drawing.Size(60, 88);
            this.btnCheckInAndRelease.TabIndex = 2;
            this.btnCheckInAndRelease.Text = "Check In and Release";
            this.btnCheckInAndRelease.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckInAndRelease.UseVisualStyleBackColor = true;
            this.btnCheckInAndRelease.Click += new System.EventHandler(this.btnCheckInAndRelease_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Dock = System.Windows.Forms.DockStyle.Left;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.document_forbidden;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCancel.Location = new System.Drawing.Point(180, 0);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(60, 88);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            // 
            // CheckInButtonsGroupControl
            // 

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCheckInAndRelease);
            this.Controls.Add(this.btnCheckInAndContinue);
            this.Controls.Add(this.btnCheckInAndClose);
            this.MaximumSize = new System.Drawing.Size(260, 88);
            this.Name = "CheckInButtonsGroupControl";
            this.Size = new System.Drawing.Size(241, 88);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Set only as the last step of OnUIReady; if the missing-callback exception is thrown it
        /// stays false and ValidateControl returns false.
        /// </summary>
        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        /// <summary>
        /// Order matters: the buttons are built before they are configured, the callback check runs
        /// after all button changes, and UIReady is set last.
        /// </summary>
        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            InitializeComponent();

            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;

            // A null ApplicationApi or a version below 15 falls through to the older icon set.
            if (JaltaRix.Globals.Instance.ApplicationApi != null &&
                JaltaRix.Globals.Instance.ApplicationApi.OfficeVersion() >= 15)
            {
                btnCheckInAndClose.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.CheckInO13;
                btnCheckInAndContinue.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.CheckInAndOutO13;
                btnCheckInAndRelease.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.CheckInAndReleaseO13;
                btnCancel.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.CancelO13;

            }
            else
            {
                btnCheckInAndClose.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.check_in;
                btnCheckInAndContinue.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.check_inout;
                btnCheckInAndRelease.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.Check_in_release;
                btnCancel.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.document_forbidden;
            }
            #region set buttons state config
            if( GeneratedUI.DynamicParameters.ContainsKey("Application"))
            {
                _applictionType = GeneratedUI.DynamicParameters["Application"].ToString();
            }
            // Needs both the "OUTLOOK" application value and a non-empty Outlook-specific script;
            // "OUTLOOK" without that parameter drops to the default branch and uses
            // "OnCheckInButtonsGroupClick" with all buttons kept.
            if ( _applictionType == "OUTLOOK" && !string.IsNullOrEmpty(DynamicMapping.ControlMetadata.GetParameter("OnCheckInButtonsGroupClickFromOutlook")))
            {
                Hide(CheckInButton.CheckInAndClose);
                btnCheckInAndContinue.Text = "Check In";
                btnCheckInAndContinue.Image = global::Telbera.DynamicDialog.UI.Windows.Forms.Properties.Resources.check_in;
                _onButtonsClickSource = DynamicMapping.ControlMetadata.GetParameter("OnCheckInButtonsGroupClickFromOutlook");
            }
            else if(_applictionType == "Acrobat")
            {
                // With "Acrobat" the ActionType parameter is not read, so the create-from-template
                // relabeling never applies there.
                Hide(CheckInButton.CheckInAndContinue);
                _onButtonsClickSource = DynamicMapping.ControlMetadata.GetParameter("OnCheckInButtonsGroupClick");
            }
            else
            {
                _onButtonsClickSource = DynamicMapping.ControlMetadata.GetParameter("OnCheckInButtonsGroupClick");
                if(GeneratedUI.DynamicParameters.ContainsKey("ActionType"))
                {
                    _actionType = GeneratedUI.DynamicParameters["ActionType"].ToString();
                }
                // A missing "ActionType" parameter leaves _actionType null, so the template case
                // is skipped.
                if (_actionType == "CreateFromTemplate")
                {
                    // Permanent, so later Enabled = true assignments from ValidateControl are
                    // switched back off by the handler Disable attaches.
                    Disable(CheckInButton.CheckInAndClose,true);
                    Disable(CheckInButton.CheckInAndRelease,true);
                    btnCheckInAndContinue.Text = "Create Document";
                }
            }
            // check if user has rights to release
            if (JaltaRix.Globals.Instance.ConfigObjects == null ||
                JaltaRix.Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnOfficeCheckInRelease") == false)
            {
                // Runs after the application branch, so the release button is hidden for every
                // application when the config list is null or lacks the release item.
                Hide(CheckInButton.CheckInAndRelease);
            }
            _documentState = DynamicMapping.ControlMetadata.GetParameter("docState");
            // Compared exactly against "false"; a value such as "False" leaves the button visible.
            if( GeneratedUI.DynamicParameters.ContainsKey("checkinandcontinue_visible") && GeneratedUI.DynamicParameters["checkinandcontinue_visible"].ToString() == "false")
            {
                Hide(CheckInButton.CheckInAndContinue);
            }
            #endregion
            // Checked after all buttons are configured, so a failure leaves them set up but
            // UIReady false.
            if (string.IsNullOrEmpty(_onButtonsClickSource))
            {
                throw new ArgumentException("OnCheckInButtonsGroupClick callback is required");
            }
            // Started on a task and not awaited, so OnUIReady does not wait for it and an
            // exception thrown inside it does not surface here.
            Task.Factory.StartNew(() =>
            {
                CompilerContext.CShell.Interrupt();
            });
            UIReady = true;
        }

        public object GetValue()
        {
            return _buttonClicked;
        }

        /// <summary>
        /// Unknown values are ignored; a hidden button stays hidden because nothing here sets
        /// Visible back to true.
        /// </summary>
        public void Hide (CheckInButton button)
        {
            switch (button)
            {
                case CheckInButton.Cancel:
                    btnCancel.Visible = false;
                    break;
                case CheckInButton.CheckInAndClose:
                    btnCheckInAndClose.Visible = false;
                    break;
                case CheckInButton.CheckInAndContinue:
                    btnCheckInAndContinue.Visible = false;
                    break;
                case CheckInButton.CheckInAndRelease:
                    btnCheckInAndRelease.Visible = false;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// With permanent set, an EnabledChanged handler forces Enabled back to false whenever
        /// anything turns the button on. The lambda is not stored, so this cannot be undone, and
        /// each repeated call adds another handler.
        /// </summary>
        public void Disable(CheckInButton button, bool permanent = true)
        {
            switch (button)
            {
                case CheckInButton.Cancel:
                    btnCancel.Enabled = false;
                    if (permanent)
                    {
                        btnCancel.EnabledChanged += (a, b) => { btnCancel.Enabled = false; };
                    }
                    break;
                case CheckInButton.CheckInAndClose:
                    btnCheckInAndClose.Enabled = false;
                    if (permanent)
                    {
                        btnCheckInAndClose.EnabledChanged += (a, b) => { btnCheckInAndClose.Enabled = false; };
                    }
                    break;
                case CheckInButton.CheckInAndContinue:
                    btnCheckInAndContinue.Enabled = false;
                    if (permanent)
                    {
                        btnCheckInAndContinue.EnabledChanged += (a, b) => { btnCheckInAndContinue.Enabled = false; };
                    }
                    break;
                case CheckInButton.CheckInAndRelease:
                    btnCheckInAndRelease.Enabled = false;
                    if (permanent)
                    {
                        btnCheckInAndRelease.EnabledChanged += (a, b) => { btnCheckInAndRelease.Enabled = false; };
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Named-property reads are not offered by this control and always throw.
        /// </summary>
        public object GetValue(string propertyName)
        {
            throw new NotSupportedException();
        }

        public IValidator Validator
        {
            get
            {
                // Built lazily and cached, so each ValidateControl call reuses one
                // BasicStringValidator.
                return _validator ?? (_validator = new BasicStringValidator());
            }
        }

        /// <summary>
        /// Returns false only before OnUIReady has finished; otherwise it returns true, and the
        /// condition result goes into the buttons' Enabled state instead. The conditions are read
        /// from the DynamicMapping property, not from the parameter.
        /// </summary>
        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            if (!UIReady)
            {
                return false;
            }
            // Null means no condition was actually evaluated; it becomes false below.
            bool? finishIsValid = null;
            if (DynamicMapping.ControlMetadata.Conditions.Count == 0)
            {
                finishIsValid = true;
            }
            else
            {
                foreach (var condition in DynamicMapping.ControlMetadata.Conditions)
                {
                    // Once a condition yields false the rest are skipped, so the result is false
                    // if any evaluated condition fails. Conditions whose dependent control is
                    // missing or not an IGeneratedControl leave the value unchanged. Example:
                    // [missing, passes] gives true, while [missing] alone stays null and ends as
                    // false.
                    if (finishIsValid == null || finishIsValid == true)
                    {
                        var conditionCache = condition;
                        var dependOnControlMapping = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == conditionCache.DependentOf);
                        if (dependOnControlMapping != null)
                        {
                            var generatedControl = dependOnControlMapping.WindowsFormsControl.Control as IGeneratedControl;
                            if (generatedControl != null)
                            {
                                object value;
                                // An email list under "OUTLOOK" reports whether every title is
                                // filled, and a format control reports whether any format is
                                // checked, instead of their usual value.
                                if (generatedControl is EmailList && _applictionType == "OUTLOOK")
                                {
                                    value = generatedControl.GetValue("isAllTitlesFilled");
                                }
                                else if (generatedControl is DocumentFormatControl)
                                {
                                    // check if we have any formats checked
                                    value = generatedControl.GetValue("hasAnyValues");
                                }
                                else
                                {
                                    value = generatedControl.GetValue();
                                }
                                finishIsValid = Validator.Validates(DynamicMapping.WindowsFormsControl.Control, dependOnControlMapping, condition, value);
                            }
                        }
                    }
                }
            }
            if (finishIsValid == null )
            {
                finishIsValid = false;
            }
            // After a successful Outlook check-in relabels Cancel to "Close", validation stops
            // touching the check-in buttons, so they stay disabled.
            if (btnCancel.Text != "Close")
            {
                btnCheckInAndClose.Enabled = (bool)finishIsValid;
                btnCheckInAndRelease.Enabled = (bool)finishIsValid;

                btnCheckInAndContinue.Enabled = (bool)finishIsValid;
            }
            return true;
        }
        /// <summary>
        /// No state is kept: GetState returns null and RestoreState does nothing.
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

        /// <summary>
        /// Raises OnChange only when a handler is attached; nothing in this control calls it.
        /// </summary>
        public void InvokeOnChange(DynamicMapping mappingData)
        {
            if (OnChange != null)
            {
                OnChange(mappingData);
            }
        }

        private void btnCheckInAndClose_Click(object sender, EventArgs e)
        {
            // Must be set before CheckInHandler, which switches on it to pick the placeholder
            // text.
            _buttonClicked = CheckInButton.CheckInAndClose;
            CheckInHandler();

        }

        private void btnCheckInAndContinue_Click(object sender, EventArgs e)
        {
            _buttonClicked = CheckInButton.CheckInAndContinue;
            CheckInHandler();
        }

        private void btnCheckInAndRelease_Click(object sender, EventArgs e)
        {
            _buttonClicked = CheckInButton.CheckInAndRelease;
            CheckInHandler();
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes the form without running the script; GetValue then reports Cancel.
            _buttonClicked = CheckInButton.Cancel;
            ParentForm.Close();

        }
        private void CheckInHandler()
        {
            if (string.IsNullOrEmpty(_onButtonsClickSource))
            {
                throw new ArgumentException("OnCheckInButtonsGroupClick callback is required");
            }
            if (string.IsNullOrEmpty(_documentState))
            {
                _documentState = "RELEASE";
            }
            // The letter date control pushes its values into the common parameters first, so the
            // script tokens parsed below can use them.
            DynamicMapping dialogDateMapping = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "letter_date");
            if (dialogDateMapping != null)
            {
                var generatedControl = dialogDateMapping.WindowsFormsControl.Control as IGeneratedControl;
                if (generatedControl is LetterDateSenderReceiverControl)
                {
                    (generatedControl as LetterDateSenderReceiverControl).AddToCommonParams();
                }
            }
            DynamicTokensParser.DynamicTokensParserResult onCloseResult;
            // Works on a copy so the stored script keeps its placeholder. Example:
            // "Run([@button])" with CheckInAndRelease becomes "Run(CheckInAndRelease)"; Replace
            // changes every occurrence.
            string clickSource = _onButtonsClickSource;
            // Cancel never reaches here, since its click closes the form directly.
            switch (_buttonClicked)
            {

                case CheckInButton.CheckInAndContinue:
                    // The email list saves its current row and publishes its values before
                    // parsing, so the script sees the latest edits.
                    if (_applictionType == "OUTLOOK")
                    {
                        var dynamMapEMail = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "mails_control");
                        if (dynamMapEMail != null)
                        {
                            var generatedEMail = dynamMapEMail.WindowsFormsControl.Control as IGeneratedControl;
                            if (generatedEMail is EmailList)
                            {
                                var emailContrl = generatedEMail as EmailList;
                                emailContrl.SaveCurrentRowState();
                                emailContrl.AddToCommonParams();
                            }
                        }
                    }
                    clickSource = clickSource.Replace("[@button]", "CheckInAndContinue");
                    break;
                case CheckInButton.CheckInAndClose:
                    clickSource = clickSource.Replace("[@button]", "CheckInAndClose");
                    break;
                case CheckInButton.CheckInAndRelease:
                    if (_applictionType == "OUTLOOK")
                    {
                        var dynamMapEMail = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "mails_control");
                        if (dynamMapEMail != null)
                        {
                            var generatedEMail = dynamMapEMail.WindowsFormsControl.Control as IGeneratedControl;
                            if (generatedEMail is EmailList)
                            {
                                var emailContrl = generatedEMail as EmailList;
                                emailContrl.SaveCurrentRowState();
                                emailContrl.AddToCommonParams();
                            }
                        }
                    }
                    clickSource = clickSource.Replace("[@button]", "CheckInAndRelease");
                    break;
            }
            onCloseResult = DynamicTokensParser.ParseDynamicTokens(GeneratedUI, clickSource);
            if (onCloseResult.SuccessfullyParsed)

            {
                // Project choices are written to the current user's registry under "DynamicDialog"
                // only when parsing succeeded.
                if(GeneratedUI.DynamicParameters.ContainsKey("project_display"))
                {
                    Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser("DynamicDialog", "ProjectDisplay", GeneratedUI.DynamicParameters["project_display"],false,"");
                }
                if (GeneratedUI.DynamicParameters.ContainsKey("project_value"))
                {
                    Welralin.Fnd.Library.WelralinRegistry.WriteCurrentUser("DynamicDialog", "ProjectValue", GeneratedUI.DynamicParameters["project_value"],false,"");
                }
                var resultOfCheckin = CompilerContext.EvaluateCode(onCloseResult.ParserResults);
                // Stored as a string so the check below and later readers of DynamicParameters see
                // the same value.
                GeneratedUI.DynamicParameters["checkin_result"] = Convert.ToString(resultOfCheckin);
            }
            // The result is read from DynamicParameters, so when parsing fails, the value left
            // from an earlier check-in, if any, decides whether the dialog closes; with none it
            // stays open.
            if (GeneratedUI.DynamicParameters.TryGetValue("checkin_result", out object checkinResult) && Convert.ToString(checkinResult) != "error")
            {
                // For Outlook the dialog stays open: the check-in buttons are locked, Cancel
                // becomes Close, and the email rows refresh. Any result other than "error",
                // including an empty string, counts as success.
                if (_applictionType == "OUTLOOK")
                {
                    btnCheckInAndClose.Enabled = false;
                    btnCheckInAndRelease.Enabled = false;
                    btnCheckInAndContinue.Enabled = false;
                    btnCancel.Text = "Close";
                    var dynamMapEMail = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.Key == "mails_control");
                    if (dynamMapEMail != null)
                    {
                        var generatedEMail = dynamMapEMail.WindowsFormsControl.Control as IGeneratedControl;
                        if (generatedEMail is EmailList)
                        {
                            var emailCntrl = generatedEMail as EmailList;
                            emailCntrl.UpdateRowsState();
                        }

                    }
                }
                else
                {
                    ParentForm.Close();
                }
            }
        }

        /// <summary>
        /// CheckInAndContinue is 0 and therefore also the default of an unset field.
        /// </summary>
        public enum CheckInButton
        {
            CheckInAndContinue = 0,
            CheckInAndClose = 1,
            CheckInAndRelease = 2,
            Cancel = 3
        }
    }
}
