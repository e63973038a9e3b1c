/*
 * Checked list of document formats. RefreshData rebinds the list from the control's query and
 * pre-checks the rows whose first column equals the dialog parameter dynamic_doc_format. GetValue
 * returns the checked format codes. The doc_format_object property builds a DocFormat from the
 * first checked row and a document class. OnChange fires only after OnUIReady and once the check
 * has taken effect.
 */
using System;
using System.Data;
using System.Linq;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;
using ZenviVio.DocMan;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// The formats of the document class, from the control's SQL (first column the format, last
    /// its description), to be checked; the format of the document being checked in is checked
    /// at start.
    /// </summary>
    public class DocumentFormatControl : System.Windows.Forms.CheckedListBox, IGeneratedControl, IDataAccessControl
    {
        public DocumentFormatControl()
        {
            // A single click toggles an item's check.
            CheckOnClick = true;
            Width = 496;
            // ItemCheck comes before the check changes, so listeners are told once it has.
            ItemCheck += (sender, args) =>
            {
                // No event is raised before OnUIReady, with no listeners, or before the window
                // handle exists, which BeginInvoke needs.
                if (UIReady && OnChange != null && IsHandleCreated)
                {
                    BeginInvoke(new Action(() => OnChange(DynamicMapping)));
                }
            };
        }

        public bool UIReady { get; private set; }
        public DynamicMapping DynamicMapping { get; private set; }
        public GeneratedUI GeneratedUI { get; private set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            DynamicMapping = dynamicMapping;
            GeneratedUI = ui;
            UIReady = true;
        }

        public void RefreshData(UIControl control, JaltaRix.DataAccess dataAccess)
        {
            // A failed query leaves the current items and checks as they are.
            if (!GeneratedControlHelper.TryQuery(GeneratedUI, control, dataAccess, out DataTable data))
            {
                return;
            }

            // Items are cleared before binding, so if binding fails the list stays empty.
            Items.Clear();
            if (!GeneratedControlHelper.BindColumns(this, data))
            {
                return;
            }

            // If the parameter is missing, current is null and compares as an empty string, so any
            // row whose first column is empty or null gets checked.
            GeneratedUI.DynamicParameters.TryGetValue("dynamic_doc_format", out object current);
            foreach (DataRowView row in data.DefaultView)
            {
                // Each item is the DataRowView itself. Values are compared as strings, so a
                // numeric 4 matches "4".
                Items.Add(row, Equals(Convert.ToString(row[0]), Convert.ToString(current)));
            }
        }

        public object GetValue()
        {
            // Returns the checked format codes in list order, or an empty array when none is
            // checked.
            return CheckedItems.Cast<DataRowView>().Select(row => Convert.ToString(row[0])).ToArray();
        }

        /// <summary>
        /// "hasAnyValues": whether a format is checked; "doc_format_object": the first checked
        /// format with the class chosen in the dialog (or the document's class), else null.
        /// </summary>
        public object GetValue(string propertyName)
        {
            switch (propertyName)
            {
                case "hasAnyValues":
                    return CheckedItems.Count > 0;
                case "doc_format_object":
                    // Only the first checked format is used, even when several are checked.
                    var row = CheckedItems.Cast<DataRowView>().FirstOrDefault();
                    if (row == null)
                    {
                        return null;
                    }
                    // The class comes from the first DocumentClassFormatControl in the dialog if
                    // there is one, otherwise from the dynamic_doc_class parameter, otherwise
                    // null, which becomes an empty string.
                    var classControl = GeneratedControlHelper.ControlsOf<DocumentClassFormatControl>(GeneratedUI).FirstOrDefault();
                    object docClass = classControl != null
                        ? classControl.GetValue()
                        : GeneratedUI.DynamicParameters.TryGetValue("dynamic_doc_class", out object value) ? value : null;
                    // The first column gives the format code and the last column its description.
                    return new DocFormat(Convert.ToString(row[0]), Convert.ToString(row[row.Row.Table.Columns.Count - 1]), Convert.ToString(docClass));
                default:
                    // Any other name returns the array of checked codes.
                    return GetValue();
            }
        }

        public IValidator Validator
        {
            get { return new BasicStringValidator(); }
        }

        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return ValidationHelper.ValidateDataAccessControl(this, callingControl);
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
    }
}
