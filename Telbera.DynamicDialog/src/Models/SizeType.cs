/*
 * Size kinds used by the dialog's row and column styles.
 */
namespace Telbera.DynamicDialog.Models
{
    public enum SizeType
    {
        Absolute,
        Percents,
        AutoSize
    }
}
