namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
	partial class StateListDummy
	{
		private System.Windows.Forms.ListBox listBox;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listBox = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// listBox
			// 
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.FormattingEnabled = true;
			this.listBox.Location = new System.Drawing.Point(0, 0);
			this.listBox.Name = "listBox";
			this.listBox.Size = new System.Drawing.Size(150, 150);
			this.listBox.TabIndex = 0;
			this.listBox.SelectedIndexChanged += new System.EventHandler(this.listBox_SelectedIndexChanged);
			// 
			// StateListDummy
			// 
			this.Controls.Add(this.listBox);
			this.Name = "StateListDummy";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
