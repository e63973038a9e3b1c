/*
 * Ties one dialog entry's key to the Windows Forms control built for it and to the metadata it
 * came from. GeneratedUI walks a list of these to prepare, validate and swap state on each
 * control.
 */
using Telbera.DynamicDialog.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Models
{
    public class DynamicMapping
    {
        public DynamicMapping()
        { }

        public DynamicMapping(string key, ControlHolder windowsFormsControl, UIControl controlMetadata)
        {
            this.Key = key;
            this.WindowsFormsControl = windowsFormsControl;
            this.ControlMetadata = controlMetadata;
        }

        /// <summary>
        /// Only the three-argument constructor sets the key. An instance made with the
        /// parameterless constructor keeps a null Key, and ToString then falls back to the type
        /// name.
        /// </summary>
        public string Key { get; private set; }

        public ControlHolder WindowsFormsControl { get; set; }

        public UIControl ControlMetadata { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Key))
            {
                return this.Key;
            }
            else
            {
                return base.ToString();
            }
        }
    }
}
