namespace Alnovex.SignatureManagement.GUI
{
    partial class FrmSignature
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnClose = new System.Windows.Forms.Button();
            this.btnSignDocument = new System.Windows.Forms.Button();
            this.grpWorkFlow = new System.Windows.Forms.GroupBox();
            this.grpOptions = new System.Windows.Forms.GroupBox();
            this.optEntireWorkbook = new System.Windows.Forms.RadioButton();
            this.optActiveWorksheet = new System.Windows.Forms.RadioButton();
            this.lblSignInformation = new System.Windows.Forms.Label();
            this.grpFinalSteps = new System.Windows.Forms.GroupBox();
            this.lblDone6 = new System.Windows.Forms.Label();
            this.lblDone5 = new System.Windows.Forms.Label();
            this.chkStep6 = new System.Windows.Forms.CheckBox();
            this.lblLine6 = new System.Windows.Forms.Label();
            this.chkStep5 = new System.Windows.Forms.CheckBox();
            this.lblLine5 = new System.Windows.Forms.Label();
            this.grpPreview = new System.Windows.Forms.GroupBox();
            this.lblDone4 = new System.Windows.Forms.Label();
            this.lblDone3 = new System.Windows.Forms.Label();
            this.lblDone2 = new System.Windows.Forms.Label();
            this.lblDone1 = new System.Windows.Forms.Label();
            this.chkStep4 = new System.Windows.Forms.CheckBox();
            this.chkStep3 = new System.Windows.Forms.CheckBox();
            this.chkStep2 = new System.Windows.Forms.CheckBox();
            this.chkStep1 = new System.Windows.Forms.CheckBox();
            this.lblLine4 = new System.Windows.Forms.Label();
            this.lblLine1 = new System.Windows.Forms.Label();
            this.lblLine3 = new System.Windows.Forms.Label();
            this.lblLine2 = new System.Windows.Forms.Label();
            this.grpSignature = new System.Windows.Forms.GroupBox();
            this.picSignature = new System.Windows.Forms.PictureBox();
            this.lblSign = new System.Windows.Forms.Label();
            this.grpWorkFlow.SuspendLayout();
            this.grpOptions.SuspendLayout();
            this.grpFinalSteps.SuspendLayout();
            this.grpPreview.SuspendLayout();
            this.grpSignature.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSignature)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClose.Location = new System.Drawing.Point(332, 492);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(80, 27);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnCloseClick);
            // 
            // btnSignDocument
            // 
            this.btnSignDocument.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSignDocument.Location = new System.Drawing.Point(246, 492);
            this.btnSignDocument.Name = "btnSignDocument";
            this.btnSignDocument.Size = new System.Drawing.Size(80, 27);
            this.btnSignDocument.TabIndex = 2;
            this.btnSignDocument.Text = "Run";
            this.btnSignDocument.UseVisualStyleBackColor = true;
            this.btnSignDocument.Click += new System.EventHandler(this.BtnSignDocumentClick);
            // 
            // grpWorkFlow
            // 
            this.grpWorkFlow.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.grpWorkFlow.BackColor = System.Drawing.Color.Transparent;
            this.grpWorkFlow.Controls.Add(this.grpOptions);
            this.grpWorkFlow.Controls.Add(this.lblSignInformation);
            this.grpWorkFlow.Controls.Add(this.grpFinalSteps);
            this.grpWorkFlow.Controls.Add(this.grpPreview);
            this.grpWorkFlow.Controls.Add(this.grpSignature);
            this.grpWorkFlow.Location = new System.Drawing.Point(12, 12);
            this.grpWorkFlow.Name = "grpWorkFlow";
            this.grpWorkFlow.Size = new System.Drawing.Size(398, 461);
            this.grpWorkFlow.TabIndex = 3;
            this.grpWorkFlow.TabStop = false;
            this.grpWorkFlow.Text = "Workflow";
            // 
            // grpOptions
            // 
            this.grpOptions.Controls.Add(this.optEntireWorkbook);
            this.grpOptions.Controls.Add(this.optActiveWorksheet);
            this.grpOptions.Location = new System.Drawing.Point(14, 390);
            this.grpOptions.Name = "grpOptions";
            this.grpOptions.Size = new System.Drawing.Size(370, 64);
            this.grpOptions.TabIndex = 7;
            this.grpOptions.TabStop = false;
            this.grpOptions.Text = "Excel to PDF";
            // 
            // optEntireWorkbook
            // 
            this.optEntireWorkbook.AutoSize = true;
            this.optEntireWorkbook.Location = new System.Drawing.Point(50, 20);
            this.optEntireWorkbook.Name = "optEntireWorkbook";
            this.optEntireWorkbook.Size = new System.Drawing.Size(157, 19);
            this.optEntireWorkbook.TabIndex = 6;
            this.optEntireWorkbook.Text = "Publish entire workbook";
            this.optEntireWorkbook.UseVisualStyleBackColor = true;
            // 
            // optActiveWorksheet
            // 
            this.optActiveWorksheet.AutoSize = true;
            this.optActiveWorksheet.Checked = true;
            this.optActiveWorksheet.Location = new System.Drawing.Point(50, 39);
            this.optActiveWorksheet.Name = "optActiveWorksheet";
            this.optActiveWorksheet.Size = new System.Drawing.Size(245, 19);
            this.optActiveWorksheet.TabIndex = 6;
            this.optActiveWorksheet.TabStop = true;
            this.optActiveWorksheet.Text = "Publish active worksheet (smallest size)";
            this.optActiveWorksheet.UseVisualStyleBackColor = true;
            // 
            // lblSignInformation
            // 
            this.lblSignInformation.BackColor = System.Drawing.Color.Transparent;
            this.lblSignInformation.Location = new System.Drawing.Point(14, 16);
            this.lblSignInformation.Name = "lblSignInformation";
            this.lblSignInformation.Size = new System.Drawing.Size(370, 31);
            this.lblSignInformation.TabIndex = 5;
            this.lblSignInformation.Text = "Tick the work operations you want to test, then click the 'Run' button";
            // 
            // grpFinalSteps
            // 
            this.grpFinalSteps.BackColor = System.Drawing.Color.Transparent;
            this.grpFinalSteps.Controls.Add(this.lblDone6);
            this.grpFinalSteps.Controls.Add(this.lblDone5);
            this.grpFinalSteps.Controls.Add(this.chkStep6);
            this.grpFinalSteps.Controls.Add(this.lblLine6);
            this.grpFinalSteps.Controls.Add(this.chkStep5);
            this.grpFinalSteps.Controls.Add(this.lblLine5);
            this.grpFinalSteps.Location = new System.Drawing.Point(14, 170);
            this.grpFinalSteps.Name = "grpFinalSteps";
            this.grpFinalSteps.Size = new System.Drawing.Size(370, 71);
            this.grpFinalSteps.TabIndex = 4;
            this.grpFinalSteps.TabStop = false;
            this.grpFinalSteps.Text = "Finalize";
            // 
            // lblDone6
            // 
            this.lblDone6.AutoSize = true;
            this.lblDone6.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone6.ForeColor = System.Drawing.Color.Green;
            this.lblDone6.Location = new System.Drawing.Point(301, 41);
            this.lblDone6.Name = "lblDone6";
            this.lblDone6.Size = new System.Drawing.Size(17, 14);
            this.lblDone6.TabIndex = 7;
            this.lblDone6.Text = "√";
            // 
            // lblDone5
            // 
            this.lblDone5.AutoSize = true;
            this.lblDone5.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone5.ForeColor = System.Drawing.Color.Green;
            this.lblDone5.Location = new System.Drawing.Point(301, 21);
            this.lblDone5.Name = "lblDone5";
            this.lblDone5.Size = new System.Drawing.Size(17, 14);
            this.lblDone5.TabIndex = 7;
            this.lblDone5.Text = "√";
            // 
            // chkStep6
            // 
            this.chkStep6.AutoSize = true;
            this.chkStep6.Location = new System.Drawing.Point(50, 40);
            this.chkStep6.Name = "chkStep6";
            this.chkStep6.Size = new System.Drawing.Size(73, 19);
            this.chkStep6.TabIndex = 6;
            this.chkStep6.Text = "Release";
            this.chkStep6.UseVisualStyleBackColor = true;
            this.chkStep6.CheckedChanged += new System.EventHandler(this.ChkStep6CheckedChanged);
            // 
            // lblLine6
            // 
            this.lblLine6.AutoSize = true;
            this.lblLine6.Location = new System.Drawing.Point(72, 41);
            this.lblLine6.Name = "lblLine6";
            this.lblLine6.Size = new System.Drawing.Size(217, 15);
            this.lblLine6.TabIndex = 5;
            this.lblLine6.Text = "......................................................................";
            // 
            // chkStep5
            // 
            this.chkStep5.AutoSize = true;
            this.chkStep5.Location = new System.Drawing.Point(50, 20);
            this.chkStep5.Name = "chkStep5";
            this.chkStep5.Size = new System.Drawing.Size(70, 19);
            this.chkStep5.TabIndex = 6;
            this.chkStep5.Text = "Approve";
            this.chkStep5.UseVisualStyleBackColor = true;
            this.chkStep5.CheckedChanged += new System.EventHandler(this.ChkStep5CheckedChanged);
            // 
            // lblLine5
            // 
            this.lblLine5.AutoSize = true;
            this.lblLine5.Location = new System.Drawing.Point(72, 21);
            this.lblLine5.Name = "lblLine5";
            this.lblLine5.Size = new System.Drawing.Size(217, 15);
            this.lblLine5.TabIndex = 5;
            this.lblLine5.Text = "......................................................................";
            // 
            // grpPreview
            // 
            this.grpPreview.BackColor = System.Drawing.Color.Transparent;
            this.grpPreview.Controls.Add(this.lblDone4);
            this.grpPreview.Controls.Add(this.lblDone3);
            this.grpPreview.Controls.Add(this.lblDone2);
            this.grpPreview.Controls.Add(this.lblDone1);
            this.grpPreview.Controls.Add(this.chkStep4);
            this.grpPreview.Controls.Add(this.chkStep3);
            this.grpPreview.Controls.Add(this.chkStep2);
            this.grpPreview.Controls.Add(this.chkStep1);
            this.grpPreview.Controls.Add(this.lblLine4);
            this.grpPreview.Controls.Add(this.lblLine1);
            this.grpPreview.Controls.Add(this.lblLine3);
            this.grpPreview.Controls.Add(this.lblLine2);
            this.grpPreview.Location = new System.Drawing.Point(14, 54);
            this.grpPreview.Name = "grpPreview";
            this.grpPreview.Size = new System.Drawing.Size(370, 110);
            this.grpPreview.TabIndex = 4;
            this.grpPreview.TabStop = false;
            this.grpPreview.Text = "Preview";
            // 
            // lblDone4
            // 
            this.lblDone4.AutoSize = true;
            this.lblDone4.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone4.ForeColor = System.Drawing.Color.Green;
            this.lblDone4.Location = new System.Drawing.Point(301, 81);
            this.lblDone4.Name = "lblDone4";
            this.lblDone4.Size = new System.Drawing.Size(17, 14);
            this.lblDone4.TabIndex = 7;
            this.lblDone4.Text = "√";
            // 
            // lblDone3
            // 
            this.lblDone3.AutoSize = true;
            this.lblDone3.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone3.ForeColor = System.Drawing.Color.Green;
            this.lblDone3.Location = new System.Drawing.Point(301, 61);
            this.lblDone3.Name = "lblDone3";
            this.lblDone3.Size = new System.Drawing.Size(17, 14);
            this.lblDone3.TabIndex = 7;
            this.lblDone3.Text = "√";
            // 
            // lblDone2
            // 
            this.lblDone2.AutoSize = true;
            this.lblDone2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone2.ForeColor = System.Drawing.Color.Green;
            this.lblDone2.Location = new System.Drawing.Point(301, 40);
            this.lblDone2.Name = "lblDone2";
            this.lblDone2.Size = new System.Drawing.Size(17, 14);
            this.lblDone2.TabIndex = 7;
            this.lblDone2.Text = "√";
            // 
            // lblDone1
            // 
            this.lblDone1.AutoSize = true;
            this.lblDone1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDone1.ForeColor = System.Drawing.Color.Green;
            this.lblDone1.Location = new System.Drawing.Point(301, 20);
            this.lblDone1.Name = "lblDone1";
            this.lblDone1.Size = new System.Drawing.Size(17, 14);
            this.lblDone1.TabIndex = 7;
            this.lblDone1.Text = "√";
            // 
            // chkStep4
            // 
            this.chkStep4.AutoSize = true;
            this.chkStep4.Location = new System.Drawing.Point(50, 80);
            this.chkStep4.Name = "chkStep4";
            this.chkStep4.Size = new System.Drawing.Size(100, 19);
            this.chkStep4.TabIndex = 6;
            this.chkStep4.Text = "Check in files";
            this.chkStep4.UseVisualStyleBackColor = true;
            this.chkStep4.CheckedChanged += new System.EventHandler(this.ChkStep4CheckedChanged);
            // 
            // chkStep3
            // 
            this.chkStep3.AutoSize = true;
            this.chkStep3.Location = new System.Drawing.Point(50, 60);
            this.chkStep3.Name = "chkStep3";
            this.chkStep3.Size = new System.Drawing.Size(140, 19);
            this.chkStep3.TabIndex = 6;
            this.chkStep3.Text = "Open and show PDF";
            this.chkStep3.UseVisualStyleBackColor = true;
            this.chkStep3.CheckedChanged += new System.EventHandler(this.ChkStep3CheckedChanged);
            // 
            // chkStep2
            // 
            this.chkStep2.AutoSize = true;
            this.chkStep2.Location = new System.Drawing.Point(50, 39);
            this.chkStep2.Name = "chkStep2";
            this.chkStep2.Size = new System.Drawing.Size(90, 19);
            this.chkStep2.TabIndex = 6;
            this.chkStep2.Text = "Create PDF";
            this.chkStep2.UseVisualStyleBackColor = true;
            this.chkStep2.CheckedChanged += new System.EventHandler(this.ChkStep2CheckedChanged);
            // 
            // chkStep1
            // 
            this.chkStep1.AutoSize = true;
            this.chkStep1.Location = new System.Drawing.Point(50, 19);
            this.chkStep1.Name = "chkStep1";
            this.chkStep1.Size = new System.Drawing.Size(169, 19);
            this.chkStep1.TabIndex = 6;
            this.chkStep1.Text = "Fetch and insert signature";
            this.chkStep1.UseVisualStyleBackColor = true;
            // 
            // lblLine4
            // 
            this.lblLine4.AutoSize = true;
            this.lblLine4.Location = new System.Drawing.Point(72, 81);
            this.lblLine4.Name = "lblLine4";
            this.lblLine4.Size = new System.Drawing.Size(217, 15);
            this.lblLine4.TabIndex = 5;
            this.lblLine4.Text = "......................................................................";
            // 
            // lblLine1
            // 
            this.lblLine1.AutoSize = true;
            this.lblLine1.Location = new System.Drawing.Point(72, 20);
            this.lblLine1.Name = "lblLine1";
            this.lblLine1.Size = new System.Drawing.Size(217, 15);
            this.lblLine1.TabIndex = 5;
            this.lblLine1.Text = "......................................................................";
            // 
            // lblLine3
            // 
            this.lblLine3.AutoSize = true;
            this.lblLine3.Location = new System.Drawing.Point(72, 61);
            this.lblLine3.Name = "lblLine3";
            this.lblLine3.Size = new System.Drawing.Size(217, 15);
            this.lblLine3.TabIndex = 5;
            this.lblLine3.Text = "......................................................................";
            // 
            // lblLine2
            // 
            this.lblLine2.AutoSize = true;
            this.lblLine2.Location = new System.Drawing.Point(72, 40);
            this.lblLine2.Name = "lblLine2";
            this.lblLine2.Size = new System.Drawing.Size(217, 15);
            this.lblLine2.TabIndex = 5;
            this.lblLine2.Text = "......................................................................";
            // 
            // grpSignature
            // 
            this.grpSignature.BackColor = System.Drawing.Color.Transparent;
            this.grpSignature.Controls.Add(this.picSignature);
            this.grpSignature.Location = new System.Drawing.Point(16, 248);
            this.grpSignature.Name = "grpSignature";
            this.grpSignature.Size = new System.Drawing.Size(370, 136);
            this.grpSignature.TabIndex = 4;
            this.grpSignature.TabStop = false;
            this.grpSignature.Text = "Signature";
            // 
            // picSignature
            // 
            this.picSignature.BackColor = System.Drawing.SystemColors.Control;
            this.picSignature.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.picSignature.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picSignature.Location = new System.Drawing.Point(6, 24);
            this.picSignature.Name = "picSignature";
            this.picSignature.Size = new System.Drawing.Size(358, 104);
            this.picSignature.TabIndex = 5;
            this.picSignature.TabStop = false;
            // 
            // lblSign
            // 
            this.lblSign.BackColor = System.Drawing.Color.Transparent;
            this.lblSign.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSign.Location = new System.Drawing.Point(23, 15);
            this.lblSign.Name = "lblSign";
            this.lblSign.Size = new System.Drawing.Size(380, 36);
            this.lblSign.TabIndex = 4;
            this.lblSign.Text = "Sign the document according to signing workflow, for details, click 'More' below";
            // 
            // FrmSignature
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 531);
            this.Controls.Add(this.grpWorkFlow);
            this.Controls.Add(this.lblSign);
            this.Controls.Add(this.btnSignDocument);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSignature";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "frmSignature";
            this.Load += new System.EventHandler(this.FrmSignatureLoad);
            this.grpWorkFlow.ResumeLayout(false);
            this.grpOptions.ResumeLayout(false);
            this.grpOptions.PerformLayout();
            this.grpFinalSteps.ResumeLayout(false);
            this.grpFinalSteps.PerformLayout();
            this.grpPreview.ResumeLayout(false);
            this.grpPreview.PerformLayout();
            this.grpSignature.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picSignature)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnSignDocument;
        private System.Windows.Forms.GroupBox grpWorkFlow;
        private System.Windows.Forms.Label lblSignInformation;
        private System.Windows.Forms.GroupBox grpSignature;
        private System.Windows.Forms.Label lblSign;
        private System.Windows.Forms.CheckBox chkStep3;
        private System.Windows.Forms.CheckBox chkStep2;
        private System.Windows.Forms.CheckBox chkStep1;
        private System.Windows.Forms.Label lblDone1;
        private System.Windows.Forms.Label lblDone3;
        private System.Windows.Forms.Label lblDone2;
        private System.Windows.Forms.Label lblLine1;
        private System.Windows.Forms.Label lblLine2;
        private System.Windows.Forms.Label lblLine3;
        private System.Windows.Forms.PictureBox picSignature;
        private System.Windows.Forms.GroupBox grpPreview;
        private System.Windows.Forms.GroupBox grpFinalSteps;
        private System.Windows.Forms.CheckBox chkStep4;
        private System.Windows.Forms.Label lblDone5;
        private System.Windows.Forms.CheckBox chkStep5;
        private System.Windows.Forms.Label lblDone4;
        private System.Windows.Forms.Label lblLine4;
        private System.Windows.Forms.Label lblLine5;
        private System.Windows.Forms.Label lblDone6;
        private System.Windows.Forms.CheckBox chkStep6;
        private System.Windows.Forms.Label lblLine6;
        private System.Windows.Forms.GroupBox grpOptions;
        private System.Windows.Forms.RadioButton optEntireWorkbook;
        private System.Windows.Forms.RadioButton optActiveWorksheet;
    }
}
