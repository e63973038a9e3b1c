/*
 * A list box for generated dialogs whose items come from a SQL query. RefreshData resolves dynamic
 * tokens in the control's SQL against the generated UI, runs the query through the supplied data
 * access object, and lists each row's NAME column. Its value is the selected item, and each
 * selection change raises OnChange with its mapping.
 */
using Telbera.DynamicDialog.BaseLibrary.Extensions;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using JaltaRix;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class NewListControl : ListBox, IGeneratedControl, IDataAccessControl
    {
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            // OnChange is raised even before OnUIReady, in which case the mapping passed is null.
            if (OnChange != null)
            {
                OnChange(DynamicMapping);
            }
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            this.DynamicMapping = dynamicMapping;
            this.GeneratedUI = ui;
            this.UIReady = true;
        }

        public object GetValue()
        {
            // This is the NAME cell object of the selected row, or null when nothing is selected.
            return this.SelectedItem;
        }

        public object GetValue(string propertyName)
        {
            throw new NotImplementedException();
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return Telbera.DynamicDialog.UI.Windows.Forms.Validators.ValidationHelper.ValidateDataAccessControl(this, callingControl);
        }

        public bool SupportsStateOperations
        {
            get { return false; }
        }

        public IGeneratedControlState GetState()
        {
            throw new System.NotImplementedException();
        }

        public void RestoreState(IGeneratedControlState state)
        {
            throw new System.NotImplementedException();
        }

        public event Action<DynamicMapping> OnChange;

        public void RefreshData(UIControl control, JaltaRix.DataAccess dataAccess)
        {
            // With no SQL, or with SQL that fails to parse, the method returns before clearing, so
            // the current items stay.
            if (string.IsNullOrEmpty(control.SQL))
            {
                return;
            }

            var parserResults = DynamicTokensParser.ParseDynamicTokens(this.GeneratedUI, control.SQL);
            if (!parserResults.SuccessfullyParsed)
            {
                return;
            }
            var data = dataAccess.RunSqlQuery(parserResults.ParserResults);

            // Items are cleared before the result is checked, so a null result or one without a
            // NAME column leaves the list empty.
            this.Items.Clear();

            if (data == null || !data.Columns.Contains("NAME"))
            {
                return;
            }

            // For example, three rows named A, B and C give the items A, B and C in query order.
            for (int i = 0; i < data.Rows.Count; i++)
            {
                var row = data.Rows[i];
                Items.Add(row["NAME"]);
            }
        }
    }
}
