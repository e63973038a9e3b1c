/*
 * Marks a UIControlBase as either a single control or a group.
 */
namespace Telbera.DynamicDialog.Models
{
    public enum UIControlKind
    {
        Control,
        Group
    }

}
