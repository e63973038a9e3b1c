namespace Jalveza.TemplateBuilder.GUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using JaltaRix;
    using JaltaRix.ApplicationAPI;
    using JaltaRix.GUI;
    using Microsoft.Office.Interop.Excel;
    using Jalveza.TemplateBuilder.Properties;
    using Application = Microsoft.Office.Interop.Excel.Application;
    using Button = System.Windows.Forms.Button;
    using CheckBox = System.Windows.Forms.CheckBox;
    using TextBox = System.Windows.Forms.TextBox;
    using Word = Microsoft.Office.Interop.Word;
    using DataGridView = System.Windows.Forms.DataGridView;
    using DataGridViewAutoSizeColumnMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode;
    using DataGridViewCell = System.Windows.Forms.DataGridViewCell;
    using DataGridViewCellEventArgs = System.Windows.Forms.DataGridViewCellEventArgs;
    using DataGridViewCellMouseEventArgs = System.Windows.Forms.DataGridViewCellMouseEventArgs;
    using DataGridViewEditingControlShowingEventArgs = System.Windows.Forms.DataGridViewEditingControlShowingEventArgs;
    using Control = System.Windows.Forms.Control;
    using Name = Microsoft.Office.Interop.Excel.Name;

    public class FrmVarList : Welralin.Fnd.Base.frmBase
    {
        private const int WritableColumn = 3;

        private readonly List<XmlVariable> _vars;
        private readonly List<QuickReport> _reports;
        private readonly object _application;
        private readonly List<XmlVariable> _updated;
        private readonly AutoCompleteStringCollection _autoComplete = new AutoCompleteStringCollection();

        public List<XmlVariable> Variables => _vars;

        public FrmVarList(object app, List<XmlVariable> vars, List<QuickReport> quickReports)
        {
            InitializeComponent();

            _application = app;

            var excel = app as Application;
            if (excel != null)
            {
                refVars.AppExcel = excel;
                refVars.OnRangeSelected += RefVars_OnRangeSelected;

                using (new WelralinSwitchCulture())
                {
                    foreach (var name in ((_Application)excel).ActiveWorkbook.DefinedNames().Where(n => !n.Name.StartsWith("_xlfn")))
                    {
                        _autoComplete.Add($"={name.Name}");
                    }
                }
            }
            else
            {
                refVars.Visible = false;

                foreach (var docProperty in Globals.AGlobal.DocProperties.PropertyCollection)
                    _autoComplete.Add($"=" + ((Welralin.Fnd.Base.WelralinDocProperty)docProperty).Name);

                var word = app as Word.Application;
                if (word != null && Globals.Merge != null)
                {
                    var count = Globals.Merge.DataSource.Schema.Count;
                    for (var i = 0; i < count; i++)
                        _autoComplete.Add($"=WELVORO_{Globals.Merge.DataSource.Schema[i].Name}");
                }
            }

            _vars = vars;
            _reports = quickReports;

            _updated = new List<XmlVariable>();
            foreach (var xmlVariable in _vars)
            {
                _updated.Add(new XmlVariable { ReportID = xmlVariable.ReportID, ReportName = xmlVariable.ReportName, VarName = xmlVariable.VarName, VarType = xmlVariable.VarType, VarValue = xmlVariable.VarValue });
            }
        }

        private void RefVars_OnRangeSelected(string address)
        {
            if (dgvVarList.SelectedCells.Count > 0)
            {
                dgvVarList.Rows[dgvVarList.SelectedCells[0].RowIndex].Cells[WritableColumn].Value = address;
            }
        }

        private void FrmVarListLoad(object sender, EventArgs e)
        {
            dgvVarList.DataSource = _vars;
            HideColumns();
            Translate();
        }

        private void HideColumns()
        {
            if (dgvVarList.Columns.Count > 0)
            {
                dgvVarList.Columns.RemoveAt(dgvVarList.Columns.Count - 1);
                dgvVarList.Columns[dgvVarList.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            for (int i = 0; i < dgvVarList.Columns.Count - 1; i++)
            {
                dgvVarList.Columns[i].ReadOnly = true;
            }

            if (dgvVarList.Rows.Count > 0 && dgvVarList.Columns.Count > WritableColumn)
            {
                dgvVarList.CurrentCell = dgvVarList[WritableColumn, 0];
            }
        }

        public override void Translate()
        {
            Text = Resources.dlgVarList_Title;
            btnOk.Text = Resources.btnOk_Text;
            btnCancel.Text = Resources.btnCancel_Text;
            dgvVarList.Columns[0].HeaderText = Resources.headerReportId;
            dgvVarList.Columns[1].HeaderText = Resources.headerReportName;
            dgvVarList.Columns[2].HeaderText = Resources.headerVarName;
            dgvVarList.Columns[3].HeaderText = Resources.headerVarValue;
            chbFilterVariables.Text = Resources.chbFilterVariablesText;
        }

        private void DgvVarListEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (dgvVarList.CurrentCellAddress.X != WritableColumn)
            {
                return;
            }

            var box = (TextBox) e.Control;
            box.AutoCompleteCustomSource = _autoComplete;
            box.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            box.AutoCompleteSource = AutoCompleteSource.CustomSource;
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            foreach (XmlVariable variable in _vars.Where(variable => variable.VarValue == null)
                )
            {
                variable.VarValue = string.Empty;
            }
            Close();
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            foreach (XmlVariable variable in _vars)
            {
                XmlVariable undoVar = _updated.Single(var => var.VarName == variable.VarName && var.ReportID == variable.ReportID);
                variable.VarValue = undoVar.VarValue;
            }
            Close();
        }

        private void DgvVarList_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex == 0 && dgvVarList.Columns.Count > WritableColumn)
            {
                dgvVarList[WritableColumn, e.RowIndex].Selected = true;
            }
        }

        private void ChbFilterVariablesCheckedChanged(object sender, EventArgs e)
        {
            if (!chbFilterVariables.Checked)
            {
                dgvVarList.DataSource = _vars;
            }
            else
            {
                var removeList = new List<XmlVariable>();

                if (_application is Word.Application)
                {
                    foreach (var report in _reports)
                    {
                        bool isExist = ((Word._Application)_application).ActiveDocument.ContentControls.Cast<Word.ContentControl>().FirstOrDefault(cc => cc.Title == report.ReportId.ToString()) != null;
                        if (!isExist)
                            removeList.AddRange(_vars.Where(v => v.ReportID == report.ReportId.ToString()).ToList());
                    }
                }
                else if (_application is Application)
                {
                    foreach (var report in _reports.Where(r => r.ReportXmlMap != null))
                    {
                        var isExist = ((_Application)_application).ActiveWorkbook.Tables().FirstOrDefault(t => t.XmlMap != null && t.XmlMap.Name == report.ReportXmlMap?.Name) != null;
                        if (!isExist)
                            removeList.AddRange(_vars.Where(v => v.ReportID == report.ReportId.ToString()).ToList());
                    }
                }

                dgvVarList.DataSource = _vars.FindAll(v => !removeList.Contains(v));
            }

            HideColumns();
        }

        private static readonly SetColumnAndRowOnGrid SetCellMethod = SetGridCell;

        delegate void SetColumnAndRowOnGrid(DataGridView grid, int columnIndex, int rowIndex);

        private static void SetGridCell(DataGridView grid, int columnIndex, int rowIndex)
        {
            grid.CurrentCell = grid.Rows[rowIndex].Cells[columnIndex];
        }

        private void DgvVarListCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex < WritableColumn && e.RowIndex >= 0 &&
                (e.ColumnIndex > 0 || e.RowIndex > 0))
            {
                if (dgvVarList.Columns.Count > WritableColumn)
                {
                    BeginInvoke(SetCellMethod, dgvVarList, WritableColumn, e.RowIndex);
                }
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private StatusStrip statusVarList;
        private DataGridView dgvVarList;
        private Panel panelVarList;
        private RefEdit refVars;
        private Button btnOk;
        private Button btnCancel;
        private CheckBox chbFilterVariables;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmVarList));
            this.statusVarList = new System.Windows.Forms.StatusStrip();
            this.dgvVarList = new System.Windows.Forms.DataGridView();
            this.panelVarList = new System.Windows.Forms.Panel();
            this.chbFilterVariables = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.refVars = new JaltaRix.GUI.RefEdit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvVarList)).BeginInit();
            this.panelVarList.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusVarList
            // 
            this.statusVarList.Location = new System.Drawing.Point(0, 392);
            this.statusVarList.Name = "statusVarList";
            this.statusVarList.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this.statusVarList.Size = new System.Drawing.Size(549, 22);
            this.statusVarList.TabIndex = 1;
            this.statusVarList.Text = "statusStrip1";
            // 
            // dgvVarList
            // 
            this.dgvVarList.AllowUserToResizeRows = false;
            this.dgvVarList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvVarList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvVarList.Location = new System.Drawing.Point(0, 30);
            this.dgvVarList.MultiSelect = false;
            this.dgvVarList.Name = "dgvVarList";
            this.dgvVarList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvVarList.Size = new System.Drawing.Size(526, 269);
            this.dgvVarList.TabIndex = 2;
            this.dgvVarList.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgvVarListCellEnter);
            this.dgvVarList.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DgvVarList_CellMouseUp);
            this.dgvVarList.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.DgvVarListEditingControlShowing);
            // 
            // panelVarList
            // 
            this.panelVarList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelVarList.Controls.Add(this.chbFilterVariables);
            this.panelVarList.Controls.Add(this.dgvVarList);
            this.panelVarList.Location = new System.Drawing.Point(12, 12);
            this.panelVarList.Name = "panelVarList";
            this.panelVarList.Size = new System.Drawing.Size(526, 299);
            this.panelVarList.TabIndex = 3;
            // 
            // chbFilterVariables
            // 
            this.chbFilterVariables.AutoSize = true;
            this.chbFilterVariables.Location = new System.Drawing.Point(9, 3);
            this.chbFilterVariables.Name = "chbFilterVariables";
            this.chbFilterVariables.Size = new System.Drawing.Size(184, 19);
            this.chbFilterVariables.TabIndex = 7;
            this.chbFilterVariables.Text = "Show only mapped variables";
            this.chbFilterVariables.UseVisualStyleBackColor = true;
            this.chbFilterVariables.CheckedChanged += new System.EventHandler(this.ChbFilterVariablesCheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(358, 355);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(87, 27);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.BtnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(451, 355);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // refVars
            // 
            this.refVars.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.refVars.AppExcel = null;
            this.refVars.BackColor = System.Drawing.Color.Transparent;
            this.refVars.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
            ((byte)(204)));
            this.refVars.Location = new System.Drawing.Point(12, 317);
            this.refVars.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.refVars.Name = "refVars";
            this.refVars.Size = new System.Drawing.Size(339, 28);
            this.refVars.TabIndex = 4;
            // 
            // FrmVarList
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(549, 414);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.refVars);
            this.Controls.Add(this.panelVarList);
            this.Controls.Add(this.statusVarList);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmVarList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Input Variables List";
            this.Load += new System.EventHandler(this.FrmVarListLoad);
            ((System.ComponentModel.ISupportInitialize)(this.dgvVarList)).EndInit();
            this.panelVarList.ResumeLayout(false);
            this.panelVarList.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #endregion
    }
}
