namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    partial class CheckInButtonsControl
    {
        private System.Windows.Forms.Button buttonCheckIn;

        private void InitializeComponent()
        {
            this.buttonCheckIn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCheckIn
            // 
            this.buttonCheckIn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonCheckIn.Location = new System.Drawing.Point(0, 0);
            this.buttonCheckIn.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.buttonCheckIn.Name = "buttonCheckIn";
            this.buttonCheckIn.Size = new System.Drawing.Size(150, 22);
            this.buttonCheckIn.TabIndex = 0;
            this.buttonCheckIn.Text = "Preview document number";
            this.buttonCheckIn.UseVisualStyleBackColor = true;
            this.buttonCheckIn.Click += new System.EventHandler(this.buttonCheckIn_Click);
            // 
            // CheckInButtonsControl
            // 
            this.Controls.Add(this.buttonCheckIn);
            this.MaximumSize = new System.Drawing.Size(2048, 22);
            this.Name = "CheckInButtonsControl";
            this.Size = new System.Drawing.Size(150, 22);
            this.ResumeLayout(false);
        }
    }
}
