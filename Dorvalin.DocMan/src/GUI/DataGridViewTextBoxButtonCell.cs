using JaltaRix;

namespace Dorvalin.DocMan.GUI
{
    public partial class DataGridViewTextBoxButtonCell
    {
        /// <summary>The ERP access the cell's connection lookups go through.</summary>
        internal DataAccess dataAccess;
    }
}
