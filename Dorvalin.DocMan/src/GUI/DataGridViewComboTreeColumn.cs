using System.Windows.Forms;

namespace Dorvalin.DocMan.GUI
{
    /// <summary>
    /// Represents a combo box column whose cells pick a class and format from a tree.
    /// </summary>
    public class DataGridViewComboTreeColumn : DataGridViewComboBoxColumn 
   {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridViewComboTreeColumn"/> class.
        /// </summary>
        public DataGridViewComboTreeColumn()
        {
            // Every cell in this column is a class and format picker cell.
            CellTemplate = new DataGridViewComboTreeCell();
        }
    }
}
