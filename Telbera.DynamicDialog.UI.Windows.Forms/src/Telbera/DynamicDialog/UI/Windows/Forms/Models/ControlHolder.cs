/*
 * Groups a string key with a label control and an input control. The input control alone drives
 * the enabled state, and the key serves as the text form.
 */
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class ControlHolder
    {
        public ControlHolder()
        {
        }

        public ControlHolder(string key)
        {
            this.Key = key;
        }

        public ControlHolder(string key, Control label, Control control)
        {
            Key = key;
            Label = label;
            Control = control;
        }


        public string Key { get; set; }

        public Control Label { get; set; }

        public Control Control { get; set; }

        /// <summary>
        /// Only the input control's Enabled is read or set, so the label keeps its own state;
        /// Control must be assigned first or access throws a NullReferenceException.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return Control.Enabled;
            }

            set
            {
                Control.Enabled = value;
            }
        }

        /// <summary>
        /// A null or empty key falls back to object.ToString, which gives the type's full name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Key))
            {
                return this.Key;
            }

            return base.ToString();
        }
    }
}
