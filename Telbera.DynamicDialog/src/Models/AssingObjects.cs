/*
 * Plain holder of two string values with public setters.
 */
namespace Telbera.DynamicDialog.Models
{
    public class AssingObjects
    {
        public string TextBoxValue1 { get; set; }
        public string TextBoxValue2 { get; set; }

    }
}
