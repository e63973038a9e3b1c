/*
 * A grid text cell that paints a square image at its right edge. When clicked in a column named
 * "ConObjects", it opens a modal object connection picker owned by the host application window.
 * The chosen links are kept in ObjectsList and summarised as a count in the cell's Value, and
 * IsRowUpdated records that the picker was opened. Rows whose State cell carries the tag
 * "checkedin" ignore clicks.
 */
using Telbera.DynamicDialog.UI.Windows.Forms.Properties;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public class DataGridViewTextBoxButtonCell : DataGridViewTextBoxCell
    {
        /// <summary>
        /// Set to true on every picker visit, including a cancelled one; nothing in this class sets
        /// it back to false.
        /// </summary>
        public bool IsRowUpdated { get; set; }
        public List<Welralin.Fnd.Base.WelralinConnectionObject> ObjectsList;

        /// <summary>
        /// The image is a square whose side equals the cell height, right-aligned with a 1-pixel
        /// inset. For a cell at X=100, Width=200 and Height=20 it is drawn at X=279 and covers 279
        /// to 298, over whatever text base.Paint drew there.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
           DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
           DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
           DataGridViewPaintParts paintParts)
        {

            // Paint the base content
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState,
              value, formattedValue, errorText, cellStyle,
              advancedBorderStyle, paintParts);

            // Draw the icon
            graphics.DrawImage(Resources.zoom_2, cellBounds.X + cellBounds.Width - cellBounds.Height - 1, cellBounds.Y, cellBounds.Height, cellBounds.Height);
        }

        /// <summary>
        /// Entering and leaving the cell both invalidate it, so the grid repaints the cell on hover
        /// changes.
        /// </summary>
        protected override void OnMouseEnter(int rowIndex)
        {
            DataGridView.InvalidateCell(this);
        }
        protected override void OnMouseLeave(int rowIndex)
        {
            DataGridView.InvalidateCell(this);
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            var row = DataGridView.Rows[RowIndex];
            var state = string.Empty;
            // The grid must have a column named State, or the cells indexer throws
            // ArgumentException.
            if (row.Cells["State"].Tag != null)
            {
                state = row.Cells["State"].Tag.ToString();
            }
            if (state != "checkedin")
            {
                if (OwningColumn.Name == "ConObjects")
                {
                    var objectConnectionWindow = new WelveVia.UI.Windows.ObjectConnectionWindow.ObjectConnectionWindow(null, false, false, ObjectsList);

                    var helper = new WindowInteropHelper(objectConnectionWindow);
                    helper.Owner = JaltaRix.Globals.Instance.ApplicationApi.GetWindowHandle();
                    objectConnectionWindow.ShowDialog();

                    IsRowUpdated = true;
                    // Cancelling the picker leaves Result null, and the links stay as they were.
                    if (objectConnectionWindow.Result != null)
                    {
                        ObjectsList = objectConnectionWindow.Result;
                    }
                    // A cell without links is shown as "0 connected objects".
                    Value = $"{(ObjectsList != null ? ObjectsList.Count : 0)} connected objects";
                }
            }
        }
    }
}
