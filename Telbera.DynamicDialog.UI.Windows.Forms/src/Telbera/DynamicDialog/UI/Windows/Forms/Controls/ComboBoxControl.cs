/*
 * A drop-down list for generated dialogs whose choices come from the comma-separated items
 * parameter. OnUIReady hooks SelectedIndexChanged to OnChange, fills the list, and selects the
 * entry named in selected_items. GetValue returns the selected item, which GetValue("value") also
 * returns in any letter case. There is no validator, validation always passes, and no state is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Validators;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class ComboBoxControl : ComboBox, IGeneratedControl
    {
        public bool UIReady { get; set; }
        public DynamicMapping DynamicMapping { get; set; }
        public GeneratedUI GeneratedUI { get; set; }

        public void OnUIReady(DynamicMapping dynamicMapping, GeneratedUI ui)
        {
            // The handler is hooked before the items are loaded, so selecting the initial entry
            // below can raise OnChange with the same mapping.
            this.SelectedIndexChanged += (sender, args) =>
            {
                if (OnChange != null)
                    OnChange(dynamicMapping);
            };

            this.Dock = DockStyle.Fill;
            this.AutoSize = true;
            // DropDownList prevents typed text, so the value is one of the items, or null when
            // nothing is selected.
            this.DropDownStyle = ComboBoxStyle.DropDownList;
            // set the items
            string itemsString = dynamicMapping.ControlMetadata.GetParameter("items");
            string selectedItemsString = dynamicMapping.ControlMetadata.GetParameter("selected_items");
            var selectedItems = new List<string>();

            if (!string.IsNullOrEmpty(selectedItemsString))
            {
                selectedItems.AddRange(selectedItemsString.Split(','));
            }
            if (!string.IsNullOrEmpty(itemsString))
            {
                var items = itemsString.Split(',');

                // Each match overwrites SelectedIndex. With items "A,B,C" and selected_items
                // "A,C", the last match wins: C at index 2 is selected.
                for (int i = 0; i < items.Length; i++)
                {
                    Items.Add(items[i]);
                    if (selectedItems.Contains(items[i]))
                    {
                        this.SelectedIndex = i;
                    }
                }
            }

            GeneratedUI = ui;
            UIReady = true;
        }

        public object GetValue()
        {
            return this.SelectedItem;
        }

        public object GetValue(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            // Any other name, including null or empty, returns null.
            if (propertyName.ToLower() == "value")
            {
                return this.GetValue();
            }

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
