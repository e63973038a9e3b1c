/*
 * Declares a Label subtype that adds no members or behavior.
 */
using Label = System.Windows.Forms.Label;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class UnsupportedControl : Label
    {
        public UnsupportedControl()
        {
        }
    }
}
