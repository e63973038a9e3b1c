/*
 * Converts a UIControl into a UI element of type T: its label, its input, or a fallback for
 * unsupported types.
 */
using Telbera.DynamicDialog.Models;

namespace Telbera.DynamicDialog
{
    public interface IUIControlConverter<T>
    {
        T GetLabelControl(UIControl dynamicControl);
        T ConvertType(UIControl dynamicControl);
        T GetUnsupportedControl(UIControl dynamicControl);
    }
}
