using System.Runtime.InteropServices;

namespace ZenviVio.ExcelTools
{
    /// <summary>
    /// Table column_s type
    /// Contains table column name and it is hidden or not  
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B41DAB8B-174D-4d98-B4C0-A4967873FE70")]
    [ComSourceInterfaces(typeof(ITableProperty))]
    [ComVisible(false)]
    public sealed class TableProperty : ITableProperty
    {
        /// <summary>
        /// Gets or sets name of the column.
        /// </summary>
        /// <value>
        /// The name of the column.
        /// </value>
        public string ColumnName { get; set; }

        /// <summary>
        /// Gets or sets the column description.
        /// </summary>
        /// <value>
        /// The column description.
        /// </value>
        public string ColumnDescription { get; set; }

        /// <summary>
        /// Gets or sets the lov sheet.
        /// </summary>
        /// <value>
        /// The lov sheet.
        /// </value>
        public string LovSheet { get; set; }

        /// <summary>
        /// Gets or sets the lov range.
        /// </summary>
        /// <value>
        /// The lov range.
        /// </value>
        public string LovRange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TableProperty" /> is hidden.
        /// </summary>
        /// <value>
        /// <c>true</c> if hidden; otherwise, <c>false</c>.
        /// </value>
        public bool ColumnHidden { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [validate to lov].
        /// </summary>
        /// <value>
        /// <c>true</c> if [validate to lov]; otherwise, <c>false</c>.
        /// </value>
        public bool ColumnLov { get; set; }
    }
}
