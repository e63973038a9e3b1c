using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    partial class ComboBoxControl
    {
    }
}
