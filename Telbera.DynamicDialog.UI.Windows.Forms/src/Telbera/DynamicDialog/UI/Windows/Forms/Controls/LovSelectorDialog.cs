/*
 * Lets the user pick one row of a DataTable: the constructor loads the table into a searchable
 * presenter and applies the query on Load. Picking a row stores it and sets DialogResult to OK,
 * which ends a modal ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.Library.Entities;
using ZenviVio.Bindings.GUI;
using System.Data;
using WindowsFormsUIs.Controls;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// Modal picker that shows a table and closes with OK as soon as one row is selected.
    /// </summary>
    public class LovSelectorDialog : WelralinForm
    {
        private System.ComponentModel.IContainer components = null;
        private ZenviVio.Bindings.GUI.SearchableDataPresenter searchableDataPresenter;


        public LovSelectorDialog(DataTable input, string query)
        {
            this.InitializeComponent();
            // The presenter exists only after InitializeComponent, which also sets its table to
            // null, so the input must be assigned afterwards.
            this.searchableDataPresenter.InputDataTable = input;
            // Setting DialogResult in the handler closes the dialog, leaving the chosen row in
            // SelectedRow.
            this.searchableDataPresenter.OnDataRowSelected += searchableDataPresenter_OnRowSelected;
            // The search text is set on Load, after the presenter has its data, so the initial
            // query filters the table.
            this.Load += (a, b) =>
            {
                this.searchableDataPresenter.TextInput.Text = query;
            };
        }

        /// <summary>
        /// Null until the row-selected handler runs.
        /// </summary>
        public DataGridViewRow SelectedRow { get; set; }

        private void searchableDataPresenter_OnRowSelected(DataGridViewRow row)
        {
            SelectedRow = row;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Anchoring on all four sides lets the presenter resize with the window while keeping
        /// 12-pixel margins: 437 minus 413 leaves 24 per axis.
        /// </summary>
        private void InitializeComponent()
        {
            this.searchableDataPresenter = new ZenviVio.Bindings.GUI.SearchableDataPresenter();
            this.SuspendLayout();
            // 
            // searchableDataPresenter
            // 
            this.searchableDataPresenter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.searchableDataPresenter.DroppedDown = true;
            this.searchableDataPresenter.HasMultiSelection = false;
            this.searchableDataPresenter.InputDataTable = null;
            this.searchableDataPresenter.Location = new System.Drawing.Point(12, 12);
            this.searchableDataPresenter.Name = "searchableDataPresenter";
            this.searchableDataPresenter.Size = new System.Drawing.Size(413, 221);
            this.searchableDataPresenter.TabIndex = 11;
            this.searchableDataPresenter.TextInCell = null;
            // 
            // LovSelectorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(437, 245);
            this.Controls.Add(this.searchableDataPresenter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "LovSelectorDialog";
            this.Text = "Select a value";
            this.ResumeLayout(false);
        }
    }
}
