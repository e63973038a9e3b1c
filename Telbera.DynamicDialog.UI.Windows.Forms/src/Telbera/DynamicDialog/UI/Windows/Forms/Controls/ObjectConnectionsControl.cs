/*
 * A read-only text button for generated dialogs that lets the user pick linked objects in a modal
 * object connection window. The picked list lives in ObjectsList and is returned as the control's
 * value. After each click it is also published under the "object_connections" key of
 * CompilerBase.CommonParams. The button text then shows the number of links, adding the count from
 * the dialog's first QuickConnectionsControl when one exists. That text change in turn raises
 * OnChange once OnUIReady has supplied a mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using JaltaRix;
using JaltaRix.GUI;
using CompilerContext;
using static Telbera.DynamicDialog.UI.Windows.Forms.CompilerContext;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.Library.Entities;

using Telbera.DynamicDialog.BaseLibrary.Extensions;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using System.Windows;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class ObjectConnectionsControl : TextButton, IGeneratedControl
    {
        #region Public Properties

        /// <summary>
        /// This property returns the list of the Connected objects
        /// </summary>
        public List<Welralin.Fnd.Base.WelralinConnectionObject> ObjectsList { get; set; }

        #endregion

        public TaskPaneMode Mode { get; private set; }

        #region Constructors

        /// <summary>
        /// EnableVisualStyles applies to the whole application, not just to this control.
        /// </summary>
        public ObjectConnectionsControl()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Docks the button to fill its parent and makes its text read-only, so only the picker
        /// changes it. It then wires the click and text-change handlers and resets the shared
        /// "object_connections" parameter to null, so a new control starts with no published links.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // textButton1
            // 
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ReadOnly = true;
            
            this.Click += new EventHandler(textButton1_Click);
            this.TextChanged += new EventHandler(textButton1_TextChanged);
            // 
            // ObjectConnectionsControl
            // 
            this.Name = "ObjectConnectionsControl";
            this.ResumeLayout(false);
            this.PerformLayout();

            // Initialise Compiler Variable.
            CompilerBase.CommonParams["object_connections"] = null;
        }

        private void textButton1_Click(object sender, EventArgs e)
        {
            // The window is seeded with the current list, which is null unless it was set or
            // picked earlier.
            var objectConnectionWindow = new ObjectConnectionWindow(null, false, false, ObjectsList);
            objectConnectionWindow.ShowDialog();

            // Cancelling the window leaves Result null, and the links stay as they were.
            if (objectConnectionWindow.Result != null)
            {
                this.ObjectsList = objectConnectionWindow.Result;
            }

            // The list is published even when the window was cancelled, so after a click the
            // shared parameter always mirrors ObjectsList.
            CompilerBase.CommonParams["object_connections"] = this.ObjectsList;

            // The count text includes quick links when a QuickConnectionsControl exists; otherwise
            // only the linked objects are counted.
            this.SetConnectionsNumber();

            if (this.Mode == TaskPaneMode.Mail)
            {
                throw new NotImplementedException("TODO");
            }
        }

        /// <summary>
        /// Setting Text in SetConnectionsNumber lands here. Before OnUIReady, DynamicMapping is
        /// null and no OnChange is raised.
        /// </summary>
        private void textButton1_TextChanged(object sender, EventArgs e)
        {
            if (OnChange != null && DynamicMapping != null)
            {
                OnChange(DynamicMapping);
            }
        }

        /// <summary>
        /// Returns null before OnUIReady, or when the generated UI has no mappings or no
        /// QuickConnectionsControl. Otherwise it returns the first mapping that holds one.
        /// </summary>
        private DynamicMapping GetQuickConnectionsControl()
        {
            if (this.UIReady && GeneratedUI != null && GeneratedUI.DynamicMappings != null)
            {
                var quickConnectionControlMap = GeneratedUI.DynamicMappings.FirstOrDefault(w => w.WindowsFormsControl.Control is QuickConnectionsControl);
                if (quickConnectionControlMap != null)
                {
                    return quickConnectionControlMap;
                }
            }
            return null;
        }

        public void SetConnectionsNumber()
        {
            var quickControl = GetQuickConnectionsControl();
            if (quickControl != null)
            {
                var quickConnectionsControl = (QuickConnectionsControl) quickControl.WindowsFormsControl.Control;

                int quickConnections = quickConnectionsControl.GetNumberOfConnections();

                SetConnectionsNumber(quickConnections);
            }
            else
            {
                SetConnectionsNumber(0);
            }
        }

        /// <summary>
        /// The resource string is formatted with the sum of links and quick links. Two objects plus
        /// three quick connections shows 5, and a null list counts as zero.
        /// </summary>
        public void SetConnectionsNumber(int quickCount)
        {
            int conNumber = ObjectsList != null ? ObjectsList.Count : 0;

            Text = string.Format(Properties.Resources.txtConnectionsNumber, conNumber + quickCount);
        }

        #region IGeneratedControl Implementation

        public Telbera.DynamicDialog.UI.Windows.Forms.Models.DynamicMapping DynamicMapping { get; private set; }
        public Telbera.DynamicDialog.UI.Windows.Forms.Models.GeneratedUI GeneratedUI { get; private set; }
        public bool UIReady { get; private set; }

        public void OnUIReady(Telbera.DynamicDialog.UI.Windows.Forms.Models.DynamicMapping dynamicMapping, Telbera.DynamicDialog.UI.Windows.Forms.Models.GeneratedUI ui)
        {
            this.DynamicMapping = dynamicMapping;
            this.GeneratedUI = ui;
            this.UIReady = true;
        }

        public object GetValue()
        {
            return this.ObjectsList;
        }

        public object GetValue(string propertyName)
        {
            // The name is matched case-insensitively, so "Value" and "VALUE" also return
            // ObjectsList. Any other name throws NotImplementedException.
            if (propertyName.ToLower() == "value")
            {
                return this.GetValue();
            }

            throw new NotImplementedException();
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(Telbera.DynamicDialog.UI.Windows.Forms.Models.DynamicMapping dynamicMapping, string callingControl)
        {
            return Telbera.DynamicDialog.UI.Windows.Forms.Validators.ValidationHelper.ValidateControl(this, callingControl);
        }

        public enum TaskPaneMode
        {
            View,
            Edit,
            Mail,
            MailCheckInNewRevision
        }

        /// <summary>
        /// This is false, so callers must not invoke GetState or RestoreState, which throw.
        /// </summary>
        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            throw new NotImplementedException();
        }

        public void RestoreState(IGeneratedControlState state)
        {
            throw new NotImplementedException();
        }

        public event Action<Models.DynamicMapping> OnChange;

        #endregion
    }
}
