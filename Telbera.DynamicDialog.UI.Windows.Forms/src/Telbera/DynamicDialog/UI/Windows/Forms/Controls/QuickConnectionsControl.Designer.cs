using JaltaRix.GUI;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    public partial class QuickConnectionsControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private TextButton txtFastConnection6;
		private TextButton txtFastConnection4;
		private TextButton txtFastConnection2;
		private TextButton txtFastConnection5;
		private TextButton txtFastConnection3;
		private TextButton txtFastConnection1;
		private System.Windows.Forms.Label lblFastConnection6;
		private System.Windows.Forms.Label lblFastConnection5;
		private System.Windows.Forms.Label lblFastConnection4;
		private System.Windows.Forms.Label lblFastConnection3;
		private System.Windows.Forms.Label lblFastConnection2;
		private System.Windows.Forms.Label lblFastConnection1;
        private System.ComponentModel.IContainer components;

        public QuickConnectionsControl()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }
        
        
        #region Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.txtFastConnection6 = new JaltaRix.GUI.TextButton(this.components);
			this.txtFastConnection4 = new JaltaRix.GUI.TextButton(this.components);
			this.txtFastConnection2 = new JaltaRix.GUI.TextButton(this.components);
			this.txtFastConnection5 = new JaltaRix.GUI.TextButton(this.components);
			this.txtFastConnection3 = new JaltaRix.GUI.TextButton(this.components);
			this.txtFastConnection1 = new JaltaRix.GUI.TextButton(this.components);
			this.lblFastConnection6 = new System.Windows.Forms.Label();
			this.lblFastConnection5 = new System.Windows.Forms.Label();
			this.lblFastConnection4 = new System.Windows.Forms.Label();
			this.lblFastConnection3 = new System.Windows.Forms.Label();
			this.lblFastConnection2 = new System.Windows.Forms.Label();
			this.lblFastConnection1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// txtFastConnection6
			// 
			this.txtFastConnection6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection6.Location = new System.Drawing.Point(121, 137);
			this.txtFastConnection6.Name = "txtFastConnection6";
			this.txtFastConnection6.ReadOnly = true;
			this.txtFastConnection6.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection6.TabIndex = 66;
			this.txtFastConnection6.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// txtFastConnection4
			// 
			this.txtFastConnection4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection4.Location = new System.Drawing.Point(121, 85);
			this.txtFastConnection4.Name = "txtFastConnection4";
			this.txtFastConnection4.ReadOnly = true;
			this.txtFastConnection4.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection4.TabIndex = 65;
			this.txtFastConnection4.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// txtFastConnection2
			// 
			this.txtFastConnection2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection2.Location = new System.Drawing.Point(121, 33);
			this.txtFastConnection2.Name = "txtFastConnection2";
			this.txtFastConnection2.ReadOnly = true;
			this.txtFastConnection2.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection2.TabIndex = 64;
			this.txtFastConnection2.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// txtFastConnection5
			// 
			this.txtFastConnection5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection5.Location = new System.Drawing.Point(121, 111);
			this.txtFastConnection5.Name = "txtFastConnection5";
			this.txtFastConnection5.ReadOnly = true;
			this.txtFastConnection5.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection5.TabIndex = 63;
			this.txtFastConnection5.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// txtFastConnection3
			// 
			this.txtFastConnection3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection3.Location = new System.Drawing.Point(121, 59);
			this.txtFastConnection3.Name = "txtFastConnection3";
			this.txtFastConnection3.ReadOnly = true;
			this.txtFastConnection3.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection3.TabIndex = 62;
			this.txtFastConnection3.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// txtFastConnection1
			// 
			this.txtFastConnection1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.txtFastConnection1.Location = new System.Drawing.Point(121, 7);
			this.txtFastConnection1.Name = "txtFastConnection1";
			this.txtFastConnection1.ReadOnly = true;
			this.txtFastConnection1.Size = new System.Drawing.Size(327, 20);
			this.txtFastConnection1.TabIndex = 61;
			this.txtFastConnection1.Click += new System.EventHandler(this.TxtFastConnectionClick);
			// 
			// lblFastConnection6
			// 
			this.lblFastConnection6.Location = new System.Drawing.Point(6, 136);
			this.lblFastConnection6.Name = "lblFastConnection6";
			this.lblFastConnection6.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection6.TabIndex = 60;
			this.lblFastConnection6.Text = "Fast Connection 6:";
			this.lblFastConnection6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection6.Visible = false;
			// 
			// lblFastConnection5
			// 
			this.lblFastConnection5.Location = new System.Drawing.Point(6, 111);
			this.lblFastConnection5.Name = "lblFastConnection5";
			this.lblFastConnection5.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection5.TabIndex = 59;
			this.lblFastConnection5.Text = "Fast Connection 5:";
			this.lblFastConnection5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection5.Visible = false;
			// 
			// lblFastConnection4
			// 
			this.lblFastConnection4.Location = new System.Drawing.Point(6, 85);
			this.lblFastConnection4.Name = "lblFastConnection4";
			this.lblFastConnection4.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection4.TabIndex = 58;
			this.lblFastConnection4.Text = "Fast Connection 4:";
			this.lblFastConnection4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection4.Visible = false;
			// 
			// lblFastConnection3
			// 
			this.lblFastConnection3.Location = new System.Drawing.Point(6, 59);
			this.lblFastConnection3.Name = "lblFastConnection3";
			this.lblFastConnection3.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection3.TabIndex = 57;
			this.lblFastConnection3.Text = "Fast Connection 3:";
			this.lblFastConnection3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection3.Visible = false;
			// 
			// lblFastConnection2
			// 
			this.lblFastConnection2.Location = new System.Drawing.Point(6, 33);
			this.lblFastConnection2.Name = "lblFastConnection2";
			this.lblFastConnection2.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection2.TabIndex = 56;
			this.lblFastConnection2.Text = "Fast Connection 2:";
			this.lblFastConnection2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection2.Visible = false;
			// 
			// lblFastConnection1
			// 
			this.lblFastConnection1.Location = new System.Drawing.Point(6, 7);
			this.lblFastConnection1.Name = "lblFastConnection1";
			this.lblFastConnection1.Size = new System.Drawing.Size(109, 20);
			this.lblFastConnection1.TabIndex = 55;
			this.lblFastConnection1.Text = "Fast Connection 1:";
			this.lblFastConnection1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblFastConnection1.Visible = false;
			// 
			// QuickConnectionsControl
			// 
			this.Controls.Add(this.txtFastConnection6);
			this.Controls.Add(this.txtFastConnection4);
			this.Controls.Add(this.txtFastConnection2);
			this.Controls.Add(this.txtFastConnection5);
			this.Controls.Add(this.txtFastConnection3);
			this.Controls.Add(this.txtFastConnection1);
			this.Controls.Add(this.lblFastConnection6);
			this.Controls.Add(this.lblFastConnection5);
			this.Controls.Add(this.lblFastConnection4);
			this.Controls.Add(this.lblFastConnection3);
			this.Controls.Add(this.lblFastConnection2);
			this.Controls.Add(this.lblFastConnection1);
			this.Name = "QuickConnectionsControl";
			this.Size = new System.Drawing.Size(459, 180);
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #endregion
    }
}
