/*
 * A checked list box for generated dialogs whose items and initial checks come from
 * comma-separated metadata. OnUIReady wires change notification, fills Items from the items
 * parameter, and checks every entry whose text also appears in selected_items. GetValue returns
 * the texts of the checked entries as a string array. The control has no validator, validation
 * always passes, and no state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class CheckedListBox : System.Windows.Forms.CheckedListBox, IGeneratedControl
    {
        public bool UIReady { get; set; }
        public DynamicMapping DynamicMapping { get; set; }
        public GeneratedUI GeneratedUI { get; set; }

        /// <summary>
        /// OnChange is raised when a row is selected and after a box is checked or unchecked.
        /// </summary>
        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            this.SelectedIndexChanged += (sender, args) =>
            {
                if (OnChange != null)
                    OnChange(dynamicMapping);
            };
            // ItemCheck fires before the new check state is applied, so OnChange is posted with
            // BeginInvoke and runs after CheckedItems reflects the change. BeginInvoke needs a
            // window handle, so without one the notification is skipped.
            this.ItemCheck += (sender, args) =>
            {
                if (IsHandleCreated)
                    BeginInvoke(new Action(() =>
                    {
                        if (OnChange != null)
                            OnChange(dynamicMapping);
                    }));
            };

            this.Dock = DockStyle.Fill;
            this.AutoSize = true;
            // set the items
            string itemsString = dynamicMapping.ControlMetadata.GetParameter("items");
            string selectedItemsString = dynamicMapping.ControlMetadata.GetParameter("selected_items");
            var selectedItems = new List<string>();

            if (!string.IsNullOrEmpty(selectedItemsString))
            {
                // Split keeps spaces, so "a, b" yields "a" and " b". Matching against items is
                // exact and case-sensitive.
                selectedItems.AddRange(selectedItemsString.Split(','));
            }
            if (!string.IsNullOrEmpty(itemsString))
            {
                var items = itemsString.Split(',');

                // Example: items "A,B,C" with selected_items "C,A" checks indices 0 and 2. A
                // selected name that is missing from items is ignored. Index i lines up with the
                // row just added only while Items started empty.
                for (int i = 0; i < items.Length; i++)
                {
                    Items.Add(items[i]);
                    if (selectedItems.Contains(items[i]))
                    {
                        this.SetItemChecked(i, true);
                    }
                }
            }

            GeneratedUI = ui;
            UIReady = true;
        }

        public object GetValue()
        {
            // The items are metadata strings, so ToString returns them unchanged. With nothing
            // checked, the array is empty.
            return CheckedItems.Cast<object>().Select(checkedItem => checkedItem.ToString()).ToArray();
        }

        public object GetValue(string propertyName)
        {
            return null;
        }

        public IValidator Validator
        {
            get
            {
                return null;
            }
        }
        public bool ValidateControl(DynamicMapping dynamicMapping, string callingControl)
        {
            return true;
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
