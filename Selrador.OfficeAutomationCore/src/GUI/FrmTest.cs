/*
 * Hosts a grid and a RefEdit control tied to a given Excel application, and shows each range
 * address the control reports in a message box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JaltaRix.GUI;

namespace Selrador.OfficeAutomationCore.GUI
{
    public class FrmTest : Form
    {
        #region Class Globals

        private IContainer components;
        private RefEdit refTest;
        private DataGridView dgvTest;
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first because refTest only exists afterwards; the Excel
        /// instance passed in then replaces the null AppExcel the designer assigns.
        /// </summary>
        public FrmTest(Microsoft.Office.Interop.Excel.Application app)
        {
            this.InitializeComponent();
            this.refTest.AppExcel = app;
            this.refTest.OnRangeSelected += new RangeSelected(RefTest_OnRangeSelected);
        }
        #endregion


        #region Event Handler

        /// <summary>
        /// Receives the address string raised by refTest and displays it unchanged.
        /// </summary>
        private static void RefTest_OnRangeSelected(string address)
        {
            MessageBox.Show(address);
        }
        private void FrmTest_Load(object sender, EventArgs e)
        {
        }
        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (this.components != null)) this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dgvTest = new System.Windows.Forms.DataGridView();
            this.refTest = new JaltaRix.GUI.RefEdit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTest)).BeginInit();
            this.SuspendLayout();
            //
            // dgvTest
            //
            this.dgvTest.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTest.Location = new System.Drawing.Point(8, 8);
            this.dgvTest.Name = "dgvTest";
            this.dgvTest.Size = new System.Drawing.Size(264, 192);
            this.dgvTest.TabIndex = 1;
            //
            // refTest
            //
            this.refTest.AppExcel = null;
            this.refTest.BackColor = System.Drawing.SystemColors.Control;
            this.refTest.Location = new System.Drawing.Point(8, 208);
            this.refTest.Name = "refTest";
            this.refTest.Size = new System.Drawing.Size(264, 44);
            this.refTest.TabIndex = 0;
            //
            // FrmTest
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.dgvTest);
            this.Controls.Add(this.refTest);
            this.Name = "FrmTest";
            this.Text = "FrmTest";
            this.Load += new System.EventHandler(this.FrmTest_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvTest)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
