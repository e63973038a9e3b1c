namespace Jalveza.TemplateBuilder.GUI
{
    partial class ButtonsGroupBarCode
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.cbTextOnly = new System.Windows.Forms.CheckBox();
            this.cbBarcode = new System.Windows.Forms.CheckBox();
            this.cbQRCode = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cbTextOnly
            // 
            this.cbTextOnly.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbTextOnly.BackgroundImage = global::Jalveza.TemplateBuilder.Properties.Resources.backgroundPressed;
            this.cbTextOnly.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbTextOnly.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbTextOnly.FlatAppearance.BorderSize = 0;
            this.cbTextOnly.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbTextOnly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbTextOnly.Image = global::Jalveza.TemplateBuilder.Properties.Resources.MailMergeMergeFieldInsert;
            this.cbTextOnly.Location = new System.Drawing.Point(5, 5);
            this.cbTextOnly.Margin = new System.Windows.Forms.Padding(5);
            this.cbTextOnly.Name = "cbTextOnly";
            this.cbTextOnly.Size = new System.Drawing.Size(55, 60);
            this.cbTextOnly.TabIndex = 61;
            this.cbTextOnly.Tag = "Text";
            this.cbTextOnly.Text = "Text";
            this.cbTextOnly.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.cbTextOnly.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.cbTextOnly.UseVisualStyleBackColor = true;
            this.cbTextOnly.CheckedChanged += new System.EventHandler(this.BarCodeButtonsCheckedChanged);
            // 
            // cbBarcode
            // 
            this.cbBarcode.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbBarcode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbBarcode.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbBarcode.FlatAppearance.BorderSize = 0;
            this.cbBarcode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbBarcode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbBarcode.Image = global::Jalveza.TemplateBuilder.Properties.Resources.BarcodeType;
            this.cbBarcode.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.cbBarcode.Location = new System.Drawing.Point(135, 4);
            this.cbBarcode.Margin = new System.Windows.Forms.Padding(5);
            this.cbBarcode.Name = "cbBarcode";
            this.cbBarcode.Size = new System.Drawing.Size(55, 60);
            this.cbBarcode.TabIndex = 63;
            this.cbBarcode.Tag = "1D";
            this.cbBarcode.Text = "1D";
            this.cbBarcode.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.cbBarcode.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.cbBarcode.UseVisualStyleBackColor = true;
            this.cbBarcode.CheckedChanged += new System.EventHandler(this.BarCodeButtonsCheckedChanged);
            // 
            // cbQRCode
            // 
            this.cbQRCode.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbQRCode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbQRCode.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbQRCode.FlatAppearance.BorderSize = 0;
            this.cbQRCode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cbQRCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbQRCode.Image = global::Jalveza.TemplateBuilder.Properties.Resources.QRCodeType;
            this.cbQRCode.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.cbQRCode.Location = new System.Drawing.Point(70, 4);
            this.cbQRCode.Margin = new System.Windows.Forms.Padding(5);
            this.cbQRCode.Name = "cbQRCode";
            this.cbQRCode.Size = new System.Drawing.Size(55, 60);
            this.cbQRCode.TabIndex = 62;
            this.cbQRCode.Tag = "2D";
            this.cbQRCode.Text = "2D";
            this.cbQRCode.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.cbQRCode.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.cbQRCode.UseVisualStyleBackColor = true;
            this.cbQRCode.CheckedChanged += new System.EventHandler(this.BarCodeButtonsCheckedChanged);
            // 
            // ButtonsGroupBarCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbTextOnly);
            this.Controls.Add(this.cbBarcode);
            this.Controls.Add(this.cbQRCode);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "ButtonsGroupBarCode";
            this.Size = new System.Drawing.Size(216, 69);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox cbTextOnly;
        private System.Windows.Forms.CheckBox cbBarcode;
        private System.Windows.Forms.CheckBox cbQRCode;
    }
}
