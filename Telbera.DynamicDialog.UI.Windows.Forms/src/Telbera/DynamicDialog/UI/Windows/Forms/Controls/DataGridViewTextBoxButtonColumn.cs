/*
 * A grid column whose cells are created from a DataGridViewTextBoxButtonCell template, so every
 * row gets the picker cell.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Properties;
using System.Windows.Forms;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class DataGridViewTextBoxButtonColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextBoxButtonColumn()
        {
            CellTemplate = new DataGridViewTextBoxButtonCell();
        }
    }
}
