/*
 * Horizontal alignment of a control; Left is the default and is left out of the XML.
 */
namespace Telbera.DynamicDialog.UI
{
    public enum Alignment
    {
        Left,
        Right,
        Center
    }
}
