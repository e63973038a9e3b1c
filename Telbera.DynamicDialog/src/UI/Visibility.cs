/*
 * Display states for a control; Visible is the default and is left out of the XML.
 */
namespace Telbera.DynamicDialog.UI
{
    public enum Visibility
    {
        Visible,
        Hidden_ReserveSpace,
        Gone,
    }
}
