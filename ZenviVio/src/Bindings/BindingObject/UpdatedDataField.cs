/*
 * Represents one cell of a bound table row and links a column of the owner's session metadata to
 * its Excel cell and to the owner's mirror DataTable. ExcelCell finds the cell by the column's
 * position among the visible metadata columns. Value reads that cell and falls back to a stored
 * value. SetValue and SetFormula write to the cell with Excel events turned off. They then copy
 * the result into the mirror row that Owner.GetMirrorRowIndex maps RowReference to.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using JaltaRix;
using ZenviVio.Bindings.Interfaces;
using Microsoft.Office.Interop.Excel;
using Type = System.Type;

namespace ZenviVio.Bindings.BindingObject
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComSourceInterfaces(typeof(IUpdatedDataField))]
    [Guid("B7F36D73-2CD0-45A7-A7D6-FBA95B3E3ACE")]
    public class UpdatedDataField : IUpdatedDataField
    {
        #region Properties

        public BindingObject Owner { get; set; }
        public int RowReference { get; set; }

        /// <summary>
        /// The position counts only visible columns. With columns 0 to 3 and column 1 hidden,
        /// ColReference 3 sits at index 2, so the cell is Cells[RowReference + 1, 3] because Cells
        /// is 1-based. A hidden column gives null. Each read computes this again.
        /// </summary>
        public Range ExcelCell
        {
            get
            {
                using (new ApplicationAPI.WelralinSwitchCulture())
                {
                    var index = Owner.CurrentSession.SessionMetadata.Where(meta => meta.VisibleInExcel).ToList()
                        .IndexOf(Owner.CurrentSession.SessionMetadata[ColReference]);
                    return index == -1 ? null : (Range) Owner.TargetTableRange.Cells[RowReference + 1, index + 1];
                }
            }
        }


        public int ColReference { get; set; }
        public ColumnMetadata ColumnMetadata { get; set; }

        public object Value
        {
            get
            {
                try
                {
                    // A formula cell returns its evaluated Value(). Any failure here is ignored,
                    // and the next block decides the result.
                    if (ExcelCell != null && ExcelCell.HasFormula)
                        return ExcelCell.Value();
                }
                catch
                {
                }
                try
                {
                    // Without a cell, the stored _value is returned when its text is non-empty;
                    // otherwise the result is an empty string. The catch applies the same fallback
                    // when reading the cell throws.
                    return ExcelCell != null
                        ? ExcelCell.Value
                        : !string.IsNullOrEmpty(_value.ToString())
                            ? _value
                            : string.Empty;
                }
                catch
                {
                    return !string.IsNullOrEmpty(_value.ToString())
                        ? _value
                        : string.Empty;
                }
            }
            // Only sets the stored value. Nothing reaches Excel or the mirror table.
            set => _value = value;
        }

        public object GetValue()
        {
            return Value;
        }

        public void SetFormula(object value)
        {
            _setValue(value, true);
        }

        public void SetValue(object value)
        {
            _setValue(value);
        }

        private object _value;

        private void _setValue(object value, bool isFormula = false)
        {
            using (new ApplicationAPI.WelralinSwitchCulture())
            {
                try
                {
                    // Events stay off while writing so that Excel change handlers don't react. The
                    // finally block turns them back on even when a write fails.
                    Globals.Instance.ApplicationApi.Application().Application.EnableEvents = false;
                    _value = value;
                    var index = Owner.CurrentSession.SessionMetadata.Where(meta => meta.VisibleInExcel).ToList()
                        .IndexOf(Owner.CurrentSession.SessionMetadata[ColReference]);
                    if (index == -1) //Work-around for hidden columns
                        index = Owner.CurrentSession.SessionMetadata.IndexOf(ColumnMetadata);
                    // For a hidden column, the fallback index is never written to, because both
                    // writes below also require ColumnMetadata.VisibleInExcel.
                    var excelCell = (Range) Owner.TargetTableRange.Cells[RowReference + 1, index + 1];
                    if (isFormula)
                    {
                        if (excelCell != null && ColumnMetadata.VisibleInExcel)
                            excelCell.FormulaR1C1 = value;
                    }
                    else
                    {
                        if (excelCell != null && ColumnMetadata.VisibleInExcel)
                            excelCell.Value = value;
                    }

                    // The formula path copies the cell's computed value, and only for a visible
                    // cell. The plain path stores the given value even for a hidden column. Rows
                    // marked Deleted are skipped, since a deleted DataRow rejects field writes.
                    var refRow = Owner.GetMirrorRowIndex(RowReference);
                    if (isFormula)
                    {
                        if (excelCell != null && ColumnMetadata.VisibleInExcel && Owner.CurrentSession.MirrorDataTable.Rows[refRow].RowState !=
                            DataRowState.Deleted)
                            Owner.CurrentSession.MirrorDataTable.Rows[refRow][ColReference] =
                                excelCell.Value;
                    }
                    else
                    {
                        if (Owner.CurrentSession.MirrorDataTable.Rows[refRow].RowState != DataRowState.Deleted)
                            Owner.CurrentSession.MirrorDataTable.Rows[refRow][ColReference] =
                                value;
                    }
                }
                catch (Exception)
                {
                    // Any failure, whether from the cell or from the mirror table, reaches callers
                    // as this ArgumentException.
                    throw new ArgumentException("Something went wrong @UpdatedDataRow.Value_set");
                }
                finally
                {
                    Globals.Instance.ApplicationApi.Application().Application.EnableEvents = true;
                }
            }
        }

        public DataType FndType { get; set; }

        public RowState RowState { get; set; }

        #endregion
    }
}
