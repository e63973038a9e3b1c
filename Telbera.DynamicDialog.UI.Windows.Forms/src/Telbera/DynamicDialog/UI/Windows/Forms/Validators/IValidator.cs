/*
 * Contract for a check that decides whether a control's input value passes, given a mapping and a
 * condition.
 */
using System.Windows.Forms;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Validators
{
    public interface IValidator
    {
        bool Validates(Control control, DynamicMapping dependency, Condition condition, object inputValue);
    }
}
