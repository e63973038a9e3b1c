namespace Dorvalin.DocMan.GUI
{
    using System;
    using System.Windows.Forms;

    using JaltaRix.GUI;

    public partial class WelralinTaskPane : UserControl, IDocManTaskPane
    {
        /// <summary>
        /// Layout stays suspended until setup ends; six fast-connection boxes share one menu.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnCheckinClose = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.lblTitle = new System.Windows.Forms.Label();
            this.pnlEditMode = new System.Windows.Forms.Panel();
            this.btnCheckinRelease = new System.Windows.Forms.Button();
            this.txtFastConnection6 = new JaltaRix.GUI.TextButton(this.components);
            this.quickConnectionContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.quickConnectionClearItem = new System.Windows.Forms.ToolStripMenuItem();
            this.txtFastConnection4 = new JaltaRix.GUI.TextButton(this.components);
            this.txtFastConnection2 = new JaltaRix.GUI.TextButton(this.components);
            this.txtFastConnection5 = new JaltaRix.GUI.TextButton(this.components);
            this.txtFastConnection3 = new JaltaRix.GUI.TextButton(this.components);
            this.txtFastConnection1 = new JaltaRix.GUI.TextButton(this.components);
            this.groupMain = new System.Windows.Forms.GroupBox();
            this.pbExclamationClass = new System.Windows.Forms.PictureBox();
            this.lblFormat = new System.Windows.Forms.Label();
            this.cboFormat = new System.Windows.Forms.ComboBox();
            this.txtObjectConnection = new JaltaRix.GUI.TextButton(this.components);
            this.pbExclamation = new System.Windows.Forms.PictureBox();
            this.cboClassFormat = new JaltaRix.GUI.ComboTree();
            this.lblClassFormat = new System.Windows.Forms.Label();
            this.lblConnections = new System.Windows.Forms.Label();
            this.lblFastConnection6 = new System.Windows.Forms.Label();
            this.lblFastConnection5 = new System.Windows.Forms.Label();
            this.lblFastConnection4 = new System.Windows.Forms.Label();
            this.lblFastConnection3 = new System.Windows.Forms.Label();
            this.lblFastConnection2 = new System.Windows.Forms.Label();
            this.lblFastConnection1 = new System.Windows.Forms.Label();
            this.grpLetterInfo = new System.Windows.Forms.GroupBox();
            this.pnlSenderField = new System.Windows.Forms.Panel();
            this.dtLetterDate = new System.Windows.Forms.DateTimePicker();
            this.txtSenderReceiver = new JaltaRix.GUI.TextButton(this.components);
            this.picLocalOnly = new System.Windows.Forms.PictureBox();
            this.btnCheckinContinue = new System.Windows.Forms.Button();
            this.pnlViewMode = new System.Windows.Forms.Panel();
            this.lblNotConnected = new System.Windows.Forms.Label();
            this.btnUserDefinedAttributes = new System.Windows.Forms.Button();
            this.grpLocal = new System.Windows.Forms.GroupBox();
            this.lblSizeValue = new System.Windows.Forms.Label();
            this.lblLastsavedValue = new System.Windows.Forms.Label();
            this.grpArchive = new System.Windows.Forms.GroupBox();
            this.picArchive = new System.Windows.Forms.PictureBox();
            this.lblCheckoutDate = new System.Windows.Forms.Label();
            this.lblCheckoutValue = new System.Windows.Forms.Label();
            this.lblCheckoutName = new System.Windows.Forms.Label();
            this.grpState = new System.Windows.Forms.GroupBox();
            this.lblStateValue = new System.Windows.Forms.Label();
            this.lblAccessValue = new System.Windows.Forms.Label();
            this.grpDocId = new System.Windows.Forms.GroupBox();
            this.linkNumberValue = new System.Windows.Forms.LinkLabel();
            this.lblRevisionValue = new System.Windows.Forms.Label();
            this.lblClassValue = new System.Windows.Forms.Label();
            this.lblFormatValue = new System.Windows.Forms.Label();
            this.pnlMailMode = new System.Windows.Forms.Panel();
            this.pnlMailChecked = new System.Windows.Forms.Panel();
            this.lblDocTitle = new System.Windows.Forms.Label();
            this.toolTipButton = new System.Windows.Forms.ToolTip(this.components);
            this.dgvCheckinNewRevs = new Dorvalin.DocMan.GUI.DataGridViewDocManCheckInNewRevision();
            this.colNewRevSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colNewRevImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.colNewRevType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNewRevTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNewRevDocNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNewRevFind = new System.Windows.Forms.DataGridViewImageColumn();
            this.colNewRevRevision = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colNewRevNewValue = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colNewRevText = new Dorvalin.DocMan.GUI.DataGridViewTextBoxButtonColumn();
            this.colNewRevReasonForIssue = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colNewRevLastColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvOutlookItems1 = new Dorvalin.DocMan.GUI.DataGridViewDocMan();
            this.colSelect = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colImage = new System.Windows.Forms.DataGridViewImageColumn();
            this.colType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colTitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colClassFormat = new Dorvalin.DocMan.GUI.DataGridViewComboTreeColumn();
            this.colFormat = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colConnections = new Dorvalin.DocMan.GUI.DataGridViewTextBoxButtonColumn();
            this.colQuickConnections = new Dorvalin.DocMan.GUI.DataGridViewTextBoxButtonColumn();
            this.colNumber = new System.Windows.Forms.DataGridViewLinkColumn();
            this.colFill = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.dataGridViewButtonColumn1 = new System.Windows.Forms.DataGridViewButtonColumn();
            this.pnlEditMode.SuspendLayout();
            this.quickConnectionContextMenu.SuspendLayout();
            this.groupMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbExclamationClass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExclamation)).BeginInit();
            this.grpLetterInfo.SuspendLayout();
            this.pnlSenderField.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLocalOnly)).BeginInit();
            this.pnlViewMode.SuspendLayout();
            this.grpLocal.SuspendLayout();
            this.grpArchive.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picArchive)).BeginInit();
            this.grpState.SuspendLayout();
            this.grpDocId.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCheckinNewRevs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOutlookItems1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCheckinClose
            // 
            this.btnCheckinClose.Image = global::Dorvalin.DocMan.Properties.Resources.img_check_in;
            this.btnCheckinClose.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckinClose.Location = new System.Drawing.Point(713, 8);
            this.btnCheckinClose.Name = "btnCheckinClose";
            this.btnCheckinClose.Size = new System.Drawing.Size(64, 88);
            this.btnCheckinClose.TabIndex = 4;
            this.btnCheckinClose.Tag = "";
            this.btnCheckinClose.Text = "Check In and Close";
            this.btnCheckinClose.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckinClose.UseVisualStyleBackColor = true;
            this.btnCheckinClose.Click += new System.EventHandler(this.BtnCheckinCloseClick);
            // 
            // btnCancel
            // 
            this.btnCancel.Image = global::Dorvalin.DocMan.Properties.Resources.img_document_forbidden;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCancel.Location = new System.Drawing.Point(857, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 88);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancelClick);
            // 
            // txtTitle
            // 
            this.txtTitle.Location = new System.Drawing.Point(149, 17);
            this.txtTitle.MaxLength = 250;
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(380, 20);
            this.txtTitle.TabIndex = 6;
            // 
            // lblTitle
            // 
            this.lblTitle.Location = new System.Drawing.Point(8, 16);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(135, 20);
            this.lblTitle.TabIndex = 7;
            this.lblTitle.Text = "Title:";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pnlEditMode
            // 
            this.pnlEditMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlEditMode.AutoScroll = true;
            this.pnlEditMode.BackColor = System.Drawing.Color.Transparent;
            this.pnlEditMode.Controls.Add(this.btnCheckinRelease);
            this.pnlEditMode.Controls.Add(this.txtFastConnection6);
            this.pnlEditMode.Controls.Add(this.txtFastConnection4);
            this.pnlEditMode.Controls.Add(this.txtFastConnection2);
            this.pnlEditMode.Controls.Add(this.txtFastConnection5);
            this.pnlEditMode.Controls.Add(this.txtFastConnection3);
            this.pnlEditMode.Controls.Add(this.txtFastConnection1);
            this.pnlEditMode.Controls.Add(this.groupMain);
            this.pnlEditMode.Controls.Add(this.lblFastConnection6);
            this.pnlEditMode.Controls.Add(this.lblFastConnection5);
            this.pnlEditMode.Controls.Add(this.lblFastConnection4);
            this.pnlEditMode.Controls.Add(this.lblFastConnection3);
            this.pnlEditMode.Controls.Add(this.lblFastConnection2);
            this.pnlEditMode.Controls.Add(this.lblFastConnection1);
            this.pnlEditMode.Controls.Add(this.grpLetterInfo);
            this.pnlEditMode.Controls.Add(this.picLocalOnly);
            this.pnlEditMode.Controls.Add(this.btnCancel);
            this.pnlEditMode.Controls.Add(this.btnCheckinContinue);
            this.pnlEditMode.Controls.Add(this.btnCheckinClose);
            this.pnlEditMode.Location = new System.Drawing.Point(0, 384);
            this.pnlEditMode.Name = "pnlEditMode";
            this.pnlEditMode.Size = new System.Drawing.Size(1289, 125);
            this.pnlEditMode.TabIndex = 8;
            // 
            // btnCheckinRelease
            // 
            this.btnCheckinRelease.Image = global::Dorvalin.DocMan.Properties.Resources.Check_in_release32;
            this.btnCheckinRelease.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckinRelease.Location = new System.Drawing.Point(785, 8);
            this.btnCheckinRelease.Name = "btnCheckinRelease";
            this.btnCheckinRelease.Size = new System.Drawing.Size(64, 88);
            this.btnCheckinRelease.TabIndex = 55;
            this.btnCheckinRelease.Text = "Check In and Release";
            this.btnCheckinRelease.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckinRelease.UseVisualStyleBackColor = true;
            this.btnCheckinRelease.Click += new System.EventHandler(this.BtnCheckinReleaseClick);
            // 
            // txtFastConnection6
            // 
            this.txtFastConnection6.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection6.Location = new System.Drawing.Point(639, 174);
            this.txtFastConnection6.Name = "txtFastConnection6";
            this.txtFastConnection6.ReadOnly = true;
            this.txtFastConnection6.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection6.TabIndex = 54;
            this.txtFastConnection6.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // quickConnectionContextMenu
            // 
            this.quickConnectionContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.quickConnectionClearItem});
            this.quickConnectionContextMenu.Name = "quickConnectionContextMenu";
            this.quickConnectionContextMenu.Size = new System.Drawing.Size(102, 26);
            this.quickConnectionContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.QuickConnectionContextMenuOpening);
            // 
            // quickConnectionClearItem
            // 
            this.quickConnectionClearItem.Name = "quickConnectionClearItem";
            this.quickConnectionClearItem.Size = new System.Drawing.Size(101, 22);
            this.quickConnectionClearItem.Text = "Clear";
            this.quickConnectionClearItem.Click += new System.EventHandler(this.QuickConnectionClearItemClick);
            // 
            // txtFastConnection4
            // 
            this.txtFastConnection4.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection4.Location = new System.Drawing.Point(639, 150);
            this.txtFastConnection4.Name = "txtFastConnection4";
            this.txtFastConnection4.ReadOnly = true;
            this.txtFastConnection4.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection4.TabIndex = 53;
            this.txtFastConnection4.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // txtFastConnection2
            // 
            this.txtFastConnection2.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection2.Location = new System.Drawing.Point(639, 126);
            this.txtFastConnection2.Name = "txtFastConnection2";
            this.txtFastConnection2.ReadOnly = true;
            this.txtFastConnection2.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection2.TabIndex = 52;
            this.txtFastConnection2.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // txtFastConnection5
            // 
            this.txtFastConnection5.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection5.Location = new System.Drawing.Point(228, 174);
            this.txtFastConnection5.Name = "txtFastConnection5";
            this.txtFastConnection5.ReadOnly = true;
            this.txtFastConnection5.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection5.TabIndex = 51;
            this.txtFastConnection5.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // txtFastConnection3
            // 
            this.txtFastConnection3.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection3.Location = new System.Drawing.Point(228, 150);
            this.txtFastConnection3.Name = "txtFastConnection3";
            this.txtFastConnection3.ReadOnly = true;
            this.txtFastConnection3.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection3.TabIndex = 50;
            this.txtFastConnection3.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // txtFastConnection1
            // 
            this.txtFastConnection1.ContextMenuStrip = this.quickConnectionContextMenu;
            this.txtFastConnection1.Location = new System.Drawing.Point(228, 126);
            this.txtFastConnection1.Name = "txtFastConnection1";
            this.txtFastConnection1.ReadOnly = true;
            this.txtFastConnection1.Size = new System.Drawing.Size(278, 20);
            this.txtFastConnection1.TabIndex = 49;
            this.txtFastConnection1.Click += new System.EventHandler(this.TxtFastConnectionClick);
            // 
            // groupMain
            // 
            this.groupMain.Controls.Add(this.pbExclamationClass);
            this.groupMain.Controls.Add(this.lblFormat);
            this.groupMain.Controls.Add(this.cboFormat);
            this.groupMain.Controls.Add(this.txtObjectConnection);
            this.groupMain.Controls.Add(this.txtTitle);
            this.groupMain.Controls.Add(this.lblTitle);
            this.groupMain.Controls.Add(this.pbExclamation);
            this.groupMain.Controls.Add(this.cboClassFormat);
            this.groupMain.Controls.Add(this.lblClassFormat);
            this.groupMain.Controls.Add(this.lblConnections);
            this.groupMain.Location = new System.Drawing.Point(79, 3);
            this.groupMain.Name = "groupMain";
            this.groupMain.Size = new System.Drawing.Size(552, 117);
            this.groupMain.TabIndex = 48;
            this.groupMain.TabStop = false;
            // 
            // pbExclamationClass
            // 
            this.pbExclamationClass.Image = global::Dorvalin.DocMan.Properties.Resources.exclamation;
            this.pbExclamationClass.Location = new System.Drawing.Point(533, 44);
            this.pbExclamationClass.Name = "pbExclamationClass";
            this.pbExclamationClass.Size = new System.Drawing.Size(12, 12);
            this.pbExclamationClass.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbExclamationClass.TabIndex = 38;
            this.pbExclamationClass.TabStop = false;
            this.pbExclamationClass.Visible = false;
            // 
            // lblFormat
            // 
            this.lblFormat.Location = new System.Drawing.Point(8, 64);
            this.lblFormat.Name = "lblFormat";
            this.lblFormat.Size = new System.Drawing.Size(135, 20);
            this.lblFormat.TabIndex = 37;
            this.lblFormat.Text = "Format:";
            this.lblFormat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboFormat
            // 
            this.cboFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFormat.FormattingEnabled = true;
            this.cboFormat.Location = new System.Drawing.Point(149, 65);
            this.cboFormat.Name = "cboFormat";
            this.cboFormat.Size = new System.Drawing.Size(380, 21);
            this.cboFormat.TabIndex = 36;
            this.cboFormat.SelectedIndexChanged += new System.EventHandler(this.CboFormatSelectedIndexChanged);
            // 
            // txtObjectConnection
            // 
            this.txtObjectConnection.Location = new System.Drawing.Point(149, 89);
            this.txtObjectConnection.Name = "txtObjectConnection";
            this.txtObjectConnection.ReadOnly = true;
            this.txtObjectConnection.Size = new System.Drawing.Size(380, 20);
            this.txtObjectConnection.TabIndex = 35;
            this.txtObjectConnection.Click += new System.EventHandler(this.TxtObjectConnectionClick);
            // 
            // pbExclamation
            // 
            this.pbExclamation.Image = global::Dorvalin.DocMan.Properties.Resources.exclamation;
            this.pbExclamation.Location = new System.Drawing.Point(533, 20);
            this.pbExclamation.Name = "pbExclamation";
            this.pbExclamation.Size = new System.Drawing.Size(12, 12);
            this.pbExclamation.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbExclamation.TabIndex = 32;
            this.pbExclamation.TabStop = false;
            this.pbExclamation.Visible = false;
            // 
            // cboClassFormat
            // 
            this.cboClassFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboClassFormat.FormattingEnabled = true;
            this.cboClassFormat.Location = new System.Drawing.Point(149, 41);
            this.cboClassFormat.Name = "cboClassFormat";
            this.cboClassFormat.Size = new System.Drawing.Size(380, 21);
            this.cboClassFormat.TabIndex = 34;
            this.cboClassFormat.SelectedValueChanged += new System.EventHandler(this.CboClassFormatSelectedValueChanged);
            // 
            // lblClassFormat
            // 
            this.lblClassFormat.Location = new System.Drawing.Point(8, 40);
            this.lblClassFormat.Name = "lblClassFormat";
            this.lblClassFormat.Size = new System.Drawing.Size(135, 20);
            this.lblClassFormat.TabIndex = 33;
            this.lblClassFormat.Text = "Class/Format:";
            this.lblClassFormat.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblConnections
            // 
            this.lblConnections.Location = new System.Drawing.Point(0, 88);
            this.lblConnections.Name = "lblConnections";
            this.lblConnections.Size = new System.Drawing.Size(143, 20);
            this.lblConnections.TabIndex = 3;
            this.lblConnections.Text = "Connected objects:";
            this.lblConnections.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblFastConnection6
            // 
            this.lblFastConnection6.Location = new System.Drawing.Point(506, 174);
            this.lblFastConnection6.Name = "lblFastConnection6";
            this.lblFastConnection6.Size = new System.Drawing.Size(131, 20);
            this.lblFastConnection6.TabIndex = 47;
            this.lblFastConnection6.Text = "Fast Connection 6:";
            this.lblFastConnection6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection6.Visible = false;
            // 
            // lblFastConnection5
            // 
            this.lblFastConnection5.Location = new System.Drawing.Point(38, 174);
            this.lblFastConnection5.Name = "lblFastConnection5";
            this.lblFastConnection5.Size = new System.Drawing.Size(184, 20);
            this.lblFastConnection5.TabIndex = 46;
            this.lblFastConnection5.Text = "Fast Connection 5:";
            this.lblFastConnection5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection5.Visible = false;
            // 
            // lblFastConnection4
            // 
            this.lblFastConnection4.Location = new System.Drawing.Point(503, 150);
            this.lblFastConnection4.Name = "lblFastConnection4";
            this.lblFastConnection4.Size = new System.Drawing.Size(134, 20);
            this.lblFastConnection4.TabIndex = 42;
            this.lblFastConnection4.Text = "Fast Connection 4:";
            this.lblFastConnection4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection4.Visible = false;
            // 
            // lblFastConnection3
            // 
            this.lblFastConnection3.Location = new System.Drawing.Point(38, 150);
            this.lblFastConnection3.Name = "lblFastConnection3";
            this.lblFastConnection3.Size = new System.Drawing.Size(184, 20);
            this.lblFastConnection3.TabIndex = 41;
            this.lblFastConnection3.Text = "Fast Connection 3:";
            this.lblFastConnection3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection3.Visible = false;
            // 
            // lblFastConnection2
            // 
            this.lblFastConnection2.Location = new System.Drawing.Point(503, 126);
            this.lblFastConnection2.Name = "lblFastConnection2";
            this.lblFastConnection2.Size = new System.Drawing.Size(134, 20);
            this.lblFastConnection2.TabIndex = 39;
            this.lblFastConnection2.Text = "Fast Connection 2:";
            this.lblFastConnection2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection2.Visible = false;
            // 
            // lblFastConnection1
            // 
            this.lblFastConnection1.Location = new System.Drawing.Point(41, 126);
            this.lblFastConnection1.Name = "lblFastConnection1";
            this.lblFastConnection1.Size = new System.Drawing.Size(181, 20);
            this.lblFastConnection1.TabIndex = 36;
            this.lblFastConnection1.Text = "Fast Connection 1:";
            this.lblFastConnection1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblFastConnection1.Visible = false;
            // 
            // grpLetterInfo
            // 
            this.grpLetterInfo.Controls.Add(this.pnlSenderField);
            this.grpLetterInfo.Location = new System.Drawing.Point(927, 8);
            this.grpLetterInfo.Name = "grpLetterInfo";
            this.grpLetterInfo.Size = new System.Drawing.Size(204, 88);
            this.grpLetterInfo.TabIndex = 31;
            this.grpLetterInfo.TabStop = false;
            this.grpLetterInfo.Text = "Letter date && Sender/receiver";
            // 
            // pnlSenderField
            // 
            this.pnlSenderField.Controls.Add(this.dtLetterDate);
            this.pnlSenderField.Controls.Add(this.txtSenderReceiver);
            this.pnlSenderField.Location = new System.Drawing.Point(5, 24);
            this.pnlSenderField.Name = "pnlSenderField";
            this.pnlSenderField.Size = new System.Drawing.Size(192, 52);
            this.pnlSenderField.TabIndex = 30;
            // 
            // dtLetterDate
            // 
            this.dtLetterDate.Location = new System.Drawing.Point(6, 4);
            this.dtLetterDate.Name = "dtLetterDate";
            this.dtLetterDate.Size = new System.Drawing.Size(183, 20);
            this.dtLetterDate.TabIndex = 28;
            // 
            // txtSenderReceiver
            // 
            this.txtSenderReceiver.Location = new System.Drawing.Point(6, 28);
            this.txtSenderReceiver.MaxLength = 100;
            this.txtSenderReceiver.Name = "txtSenderReceiver";
            this.txtSenderReceiver.Size = new System.Drawing.Size(183, 20);
            this.txtSenderReceiver.TabIndex = 29;
            this.txtSenderReceiver.Text = "Sender/receiver";
            this.txtSenderReceiver.OnButtonClick += new System.Action<object, System.EventArgs>(this.TxtSenderReceiverEnter_OnButtonClick);
            this.txtSenderReceiver.TextChanged += new System.EventHandler(this.TxtSenderReceiverTextChanged);
            this.txtSenderReceiver.Enter += new System.EventHandler(this.TxtSenderReceiverEnter);
            // 
            // picLocalOnly
            // 
            this.picLocalOnly.Location = new System.Drawing.Point(13, 22);
            this.picLocalOnly.Name = "picLocalOnly";
            this.picLocalOnly.Size = new System.Drawing.Size(57, 58);
            this.picLocalOnly.TabIndex = 25;
            this.picLocalOnly.TabStop = false;
            // 
            // btnCheckinContinue
            // 
            this.btnCheckinContinue.Image = global::Dorvalin.DocMan.Properties.Resources.check_inout;
            this.btnCheckinContinue.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnCheckinContinue.Location = new System.Drawing.Point(641, 8);
            this.btnCheckinContinue.Name = "btnCheckinContinue";
            this.btnCheckinContinue.Size = new System.Drawing.Size(64, 88);
            this.btnCheckinContinue.TabIndex = 4;
            this.btnCheckinContinue.Tag = "";
            this.btnCheckinContinue.Text = "Check In and Continue";
            this.btnCheckinContinue.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnCheckinContinue.UseVisualStyleBackColor = true;
            this.btnCheckinContinue.Click += new System.EventHandler(this.BtnCheckinContinueClick);
            // 
            // pnlViewMode
            // 
            this.pnlViewMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlViewMode.Controls.Add(this.lblNotConnected);
            this.pnlViewMode.Controls.Add(this.btnUserDefinedAttributes);
            this.pnlViewMode.Controls.Add(this.grpLocal);
            this.pnlViewMode.Controls.Add(this.grpArchive);
            this.pnlViewMode.Controls.Add(this.grpState);
            this.pnlViewMode.Controls.Add(this.grpDocId);
            this.pnlViewMode.Location = new System.Drawing.Point(0, 144);
            this.pnlViewMode.Name = "pnlViewMode";
            this.pnlViewMode.Size = new System.Drawing.Size(1289, 101);
            this.pnlViewMode.TabIndex = 9;
            // 
            // lblNotConnected
            // 
            this.lblNotConnected.AutoSize = true;
            this.lblNotConnected.ForeColor = System.Drawing.Color.Red;
            this.lblNotConnected.Location = new System.Drawing.Point(904, 8);
            this.lblNotConnected.Name = "lblNotConnected";
            this.lblNotConnected.Size = new System.Drawing.Size(181, 13);
            this.lblNotConnected.TabIndex = 37;
            this.lblNotConnected.Text = "< Cannot connect to the database > ";
            this.lblNotConnected.Visible = false;
            // 
            // btnUserDefinedAttributes
            // 
            this.btnUserDefinedAttributes.Image = global::Dorvalin.DocMan.Properties.Resources.WorkflowParameters;
            this.btnUserDefinedAttributes.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnUserDefinedAttributes.Location = new System.Drawing.Point(830, 7);
            this.btnUserDefinedAttributes.Name = "btnUserDefinedAttributes";
            this.btnUserDefinedAttributes.Size = new System.Drawing.Size(64, 88);
            this.btnUserDefinedAttributes.TabIndex = 36;
            this.btnUserDefinedAttributes.Tag = "";
            this.btnUserDefinedAttributes.Text = "User Defined Attributes";
            this.btnUserDefinedAttributes.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnUserDefinedAttributes.UseVisualStyleBackColor = true;
            this.btnUserDefinedAttributes.Click += new System.EventHandler(this.BtnUserDefinedAttributesClick);
            // 
            // grpLocal
            // 
            this.grpLocal.Controls.Add(this.lblSizeValue);
            this.grpLocal.Controls.Add(this.lblLastsavedValue);
            this.grpLocal.Location = new System.Drawing.Point(494, 2);
            this.grpLocal.Name = "grpLocal";
            this.grpLocal.Size = new System.Drawing.Size(134, 74);
            this.grpLocal.TabIndex = 35;
            this.grpLocal.TabStop = false;
            this.grpLocal.Text = "Local Disk:";
            // 
            // lblSizeValue
            // 
            this.lblSizeValue.AutoSize = true;
            this.lblSizeValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblSizeValue.Location = new System.Drawing.Point(8, 36);
            this.lblSizeValue.Name = "lblSizeValue";
            this.lblSizeValue.Size = new System.Drawing.Size(46, 13);
            this.lblSizeValue.TabIndex = 1;
            this.lblSizeValue.Text = "File Size";
            // 
            // lblLastsavedValue
            // 
            this.lblLastsavedValue.AutoSize = true;
            this.lblLastsavedValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblLastsavedValue.Location = new System.Drawing.Point(8, 18);
            this.lblLastsavedValue.Name = "lblLastsavedValue";
            this.lblLastsavedValue.Size = new System.Drawing.Size(87, 13);
            this.lblLastsavedValue.TabIndex = 0;
            this.lblLastsavedValue.Text = "Last Saved Date";
            // 
            // grpArchive
            // 
            this.grpArchive.Controls.Add(this.picArchive);
            this.grpArchive.Controls.Add(this.lblCheckoutDate);
            this.grpArchive.Controls.Add(this.lblCheckoutValue);
            this.grpArchive.Controls.Add(this.lblCheckoutName);
            this.grpArchive.Location = new System.Drawing.Point(633, 2);
            this.grpArchive.Name = "grpArchive";
            this.grpArchive.Size = new System.Drawing.Size(191, 74);
            this.grpArchive.TabIndex = 34;
            this.grpArchive.TabStop = false;
            this.grpArchive.Text = "IFS Archive:";
            // 
            // picArchive
            // 
            this.picArchive.Location = new System.Drawing.Point(7, 13);
            this.picArchive.Name = "picArchive";
            this.picArchive.Size = new System.Drawing.Size(57, 58);
            this.picArchive.TabIndex = 33;
            this.picArchive.TabStop = false;
            // 
            // lblCheckoutDate
            // 
            this.lblCheckoutDate.AutoSize = true;
            this.lblCheckoutDate.BackColor = System.Drawing.Color.Transparent;
            this.lblCheckoutDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCheckoutDate.Location = new System.Drawing.Point(70, 54);
            this.lblCheckoutDate.Name = "lblCheckoutDate";
            this.lblCheckoutDate.Size = new System.Drawing.Size(96, 13);
            this.lblCheckoutDate.TabIndex = 32;
            this.lblCheckoutDate.Text = "Checked Out Date";
            // 
            // lblCheckoutValue
            // 
            this.lblCheckoutValue.AutoSize = true;
            this.lblCheckoutValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCheckoutValue.Location = new System.Drawing.Point(70, 18);
            this.lblCheckoutValue.Name = "lblCheckoutValue";
            this.lblCheckoutValue.Size = new System.Drawing.Size(70, 13);
            this.lblCheckoutValue.TabIndex = 30;
            this.lblCheckoutValue.Text = "Checked Out";
            // 
            // lblCheckoutName
            // 
            this.lblCheckoutName.AutoSize = true;
            this.lblCheckoutName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblCheckoutName.Location = new System.Drawing.Point(70, 36);
            this.lblCheckoutName.Name = "lblCheckoutName";
            this.lblCheckoutName.Size = new System.Drawing.Size(101, 13);
            this.lblCheckoutName.TabIndex = 31;
            this.lblCheckoutName.Text = "Checked Out Name";
            // 
            // grpState
            // 
            this.grpState.Controls.Add(this.lblStateValue);
            this.grpState.Controls.Add(this.lblAccessValue);
            this.grpState.Location = new System.Drawing.Point(328, 2);
            this.grpState.Name = "grpState";
            this.grpState.Size = new System.Drawing.Size(160, 74);
            this.grpState.TabIndex = 33;
            this.grpState.TabStop = false;
            this.grpState.Text = "Status:";
            // 
            // lblStateValue
            // 
            this.lblStateValue.AutoSize = true;
            this.lblStateValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblStateValue.Location = new System.Drawing.Point(8, 18);
            this.lblStateValue.Name = "lblStateValue";
            this.lblStateValue.Size = new System.Drawing.Size(84, 13);
            this.lblStateValue.TabIndex = 28;
            this.lblStateValue.Text = "Document State";
            // 
            // lblAccessValue
            // 
            this.lblAccessValue.AutoSize = true;
            this.lblAccessValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblAccessValue.Location = new System.Drawing.Point(8, 36);
            this.lblAccessValue.Name = "lblAccessValue";
            this.lblAccessValue.Size = new System.Drawing.Size(61, 13);
            this.lblAccessValue.TabIndex = 29;
            this.lblAccessValue.Text = "File Access";
            // 
            // grpDocId
            // 
            this.grpDocId.Controls.Add(this.linkNumberValue);
            this.grpDocId.Controls.Add(this.lblRevisionValue);
            this.grpDocId.Controls.Add(this.lblClassValue);
            this.grpDocId.Controls.Add(this.lblFormatValue);
            this.grpDocId.Location = new System.Drawing.Point(8, 2);
            this.grpDocId.Name = "grpDocId";
            this.grpDocId.Size = new System.Drawing.Size(315, 74);
            this.grpDocId.TabIndex = 32;
            this.grpDocId.TabStop = false;
            this.grpDocId.Text = "Document ID:";
            // 
            // linkNumberValue
            // 
            this.linkNumberValue.AutoSize = true;
            this.linkNumberValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkNumberValue.Location = new System.Drawing.Point(8, 54);
            this.linkNumberValue.Name = "linkNumberValue";
            this.linkNumberValue.Size = new System.Drawing.Size(41, 13);
            this.linkNumberValue.TabIndex = 24;
            this.linkNumberValue.TabStop = true;
            this.linkNumberValue.Text = "DocNo";
            this.linkNumberValue.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkNumberLinkClicked);
            // 
            // lblRevisionValue
            // 
            this.lblRevisionValue.AutoSize = true;
            this.lblRevisionValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblRevisionValue.Location = new System.Drawing.Point(80, 54);
            this.lblRevisionValue.Name = "lblRevisionValue";
            this.lblRevisionValue.Size = new System.Drawing.Size(48, 13);
            this.lblRevisionValue.TabIndex = 27;
            this.lblRevisionValue.Text = "Revision";
            // 
            // lblClassValue
            // 
            this.lblClassValue.AutoSize = true;
            this.lblClassValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblClassValue.Location = new System.Drawing.Point(8, 18);
            this.lblClassValue.Name = "lblClassValue";
            this.lblClassValue.Size = new System.Drawing.Size(84, 13);
            this.lblClassValue.TabIndex = 25;
            this.lblClassValue.Text = "Document Class";
            // 
            // lblFormatValue
            // 
            this.lblFormatValue.AutoSize = true;
            this.lblFormatValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblFormatValue.Location = new System.Drawing.Point(8, 36);
            this.lblFormatValue.Name = "lblFormatValue";
            this.lblFormatValue.Size = new System.Drawing.Size(91, 13);
            this.lblFormatValue.TabIndex = 26;
            this.lblFormatValue.Text = "Document Format";
            // 
            // pnlMailMode
            // 
            this.pnlMailMode.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMailMode.Location = new System.Drawing.Point(0, 253);
            this.pnlMailMode.Name = "pnlMailMode";
            this.pnlMailMode.Size = new System.Drawing.Size(1289, 56);
            this.pnlMailMode.TabIndex = 12;
            // 
            // pnlMailChecked
            // 
            this.pnlMailChecked.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMailChecked.Location = new System.Drawing.Point(0, 316);
            this.pnlMailChecked.Name = "pnlMailChecked";
            this.pnlMailChecked.Size = new System.Drawing.Size(1289, 56);
            this.pnlMailChecked.TabIndex = 13;
            // 
            // lblDocTitle
            // 
            this.lblDocTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDocTitle.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.lblDocTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblDocTitle.Location = new System.Drawing.Point(0, 4);
            this.lblDocTitle.Name = "lblDocTitle";
            this.lblDocTitle.Size = new System.Drawing.Size(1287, 21);
            this.lblDocTitle.TabIndex = 35;
            this.lblDocTitle.Text = "Document Title";
            this.lblDocTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dgvCheckinNewRevs
            // 
            this.dgvCheckinNewRevs.AllowUserToAddRows = false;
            this.dgvCheckinNewRevs.AllowUserToDeleteRows = false;
            this.dgvCheckinNewRevs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvCheckinNewRevs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCheckinNewRevs.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colNewRevSelect,
            this.colNewRevImage,
            this.colNewRevType,
            this.colNewRevTitle,
            this.colNewRevDocNumber,
            this.colNewRevFind,
            this.colNewRevRevision,
            this.colNewRevNewValue,
            this.colNewRevText,
            this.colNewRevReasonForIssue,
            this.colNewRevLastColumn});
            this.dgvCheckinNewRevs.Location = new System.Drawing.Point(0, 510);
            this.dgvCheckinNewRevs.MinimumSize = new System.Drawing.Size(0, 32);
            this.dgvCheckinNewRevs.Name = "dgvCheckinNewRevs";
            this.dgvCheckinNewRevs.ParentTaskPane = null;
            this.dgvCheckinNewRevs.RowHeadersVisible = false;
            this.dgvCheckinNewRevs.Size = new System.Drawing.Size(1289, 94);
            this.dgvCheckinNewRevs.TabIndex = 36;
            this.dgvCheckinNewRevs.ImageDoubleClick += new Dorvalin.DocMan.GUI.DataGridViewDocManCheckInNewRevision.ImageDoubleClickEventHandler(this.DgvOutlookItems1ImageDoubleClick);
            this.dgvCheckinNewRevs.LinkClick += new Dorvalin.DocMan.GUI.DataGridViewDocManCheckInNewRevision.LinkClickEventHandler(this.DgvOutlookItems1LinkClick);
            // 
            // colNewRevSelect
            // 
            this.colNewRevSelect.HeaderText = "";
            this.colNewRevSelect.Name = "colNewRevSelect";
            this.colNewRevSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colNewRevSelect.Width = 40;
            // 
            // colNewRevImage
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.NullValue = "null";
            this.colNewRevImage.DefaultCellStyle = dataGridViewCellStyle1;
            this.colNewRevImage.HeaderText = "";
            this.colNewRevImage.Name = "colNewRevImage";
            this.colNewRevImage.ReadOnly = true;
            this.colNewRevImage.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colNewRevImage.Width = 60;
            // 
            // colNewRevType
            // 
            this.colNewRevType.HeaderText = "Type";
            this.colNewRevType.Name = "colNewRevType";
            this.colNewRevType.ReadOnly = true;
            this.colNewRevType.Width = 120;
            // 
            // colNewRevTitle
            // 
            this.colNewRevTitle.HeaderText = "Title";
            this.colNewRevTitle.Name = "colNewRevTitle";
            this.colNewRevTitle.Width = 230;
            // 
            // colNewRevDocNumber
            // 
            this.colNewRevDocNumber.HeaderText = "DocNumber";
            this.colNewRevDocNumber.Name = "colNewRevDocNumber";
            this.colNewRevDocNumber.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colNewRevDocNumber.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.colNewRevDocNumber.Width = 150;
            // 
            // colNewRevFind
            // 
            this.colNewRevFind.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colNewRevFind.HeaderText = "";
            this.colNewRevFind.Name = "colNewRevFind";
            this.colNewRevFind.ReadOnly = true;
            this.colNewRevFind.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colNewRevFind.Width = 30;
            // 
            // colNewRevRevision
            // 
            this.colNewRevRevision.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colNewRevRevision.HeaderText = "Revision";
            this.colNewRevRevision.Name = "colNewRevRevision";
            // 
            // colNewRevNewValue
            // 
            this.colNewRevNewValue.HeaderText = "New revision";
            this.colNewRevNewValue.Name = "colNewRevNewValue";
            this.colNewRevNewValue.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colNewRevNewValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // colNewRevText
            // 
            this.colNewRevText.HeaderText = "Revision Text";
            this.colNewRevText.Name = "colNewRevText";
            this.colNewRevText.Width = 200;
            // 
            // colNewRevReasonForIssue
            // 
            this.colNewRevReasonForIssue.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.colNewRevReasonForIssue.HeaderText = "Reason for issue";
            this.colNewRevReasonForIssue.Name = "colNewRevReasonForIssue";
            this.colNewRevReasonForIssue.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.colNewRevReasonForIssue.Width = 150;
            // 
            // colNewRevLastColumn
            // 
            this.colNewRevLastColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colNewRevLastColumn.HeaderText = "";
            this.colNewRevLastColumn.Name = "colNewRevLastColumn";
            this.colNewRevLastColumn.ReadOnly = true;
            // 
            // dgvOutlookItems1
            // 
            this.dgvOutlookItems1.AllowUserToAddRows = false;
            this.dgvOutlookItems1.AllowUserToDeleteRows = false;
            this.dgvOutlookItems1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvOutlookItems1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvOutlookItems1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSelect,
            this.colImage,
            this.colType,
            this.colTitle,
            this.colClassFormat,
            this.colFormat,
            this.colConnections,
            this.colQuickConnections,
            this.colNumber,
            this.colFill});
            this.dgvOutlookItems1.Location = new System.Drawing.Point(0, 32);
            this.dgvOutlookItems1.MinimumSize = new System.Drawing.Size(0, 32);
            this.dgvOutlookItems1.Name = "dgvOutlookItems1";
            this.dgvOutlookItems1.ParentTaskPane = null;
            this.dgvOutlookItems1.RowHeadersVisible = false;
            this.dgvOutlookItems1.Size = new System.Drawing.Size(1289, 94);
            this.dgvOutlookItems1.TabIndex = 36;
            this.dgvOutlookItems1.ImageDoubleClick += new Dorvalin.DocMan.GUI.DataGridViewDocMan.ImageDoubleClickEventHandler(this.DgvOutlookItems1ImageDoubleClick);
            this.dgvOutlookItems1.LinkClick += new Dorvalin.DocMan.GUI.DataGridViewDocMan.LinkClickEventHandler(this.DgvOutlookItems1LinkClick);
            // 
            // colSelect
            // 
            this.colSelect.HeaderText = "";
            this.colSelect.Name = "colSelect";
            this.colSelect.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSelect.Width = 40;
            // 
            // colImage
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.NullValue = "null";
            this.colImage.DefaultCellStyle = dataGridViewCellStyle2;
            this.colImage.HeaderText = "";
            this.colImage.Name = "colImage";
            this.colImage.ReadOnly = true;
            this.colImage.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colImage.Width = 60;
            // 
            // colType
            // 
            this.colType.HeaderText = "Type";
            this.colType.Name = "colType";
            this.colType.ReadOnly = true;
            this.colType.Width = 120;
            // 
            // colTitle
            // 
            this.colTitle.HeaderText = "Title";
            this.colTitle.Name = "colTitle";
            this.colTitle.Width = 180;
            // 
            // colClassFormat
            // 
            this.colClassFormat.HeaderText = "Class";
            this.colClassFormat.Name = "colClassFormat";
            this.colClassFormat.ReadOnly = true;
            this.colClassFormat.Width = 200;
            // 
            // colFormat
            // 
            this.colFormat.HeaderText = "Format";
            this.colFormat.Name = "colFormat";
            this.colFormat.Width = 180;
            // 
            // colConnections
            // 
            this.colConnections.HeaderText = "Connections";
            this.colConnections.Name = "colConnections";
            this.colConnections.ReadOnly = true;
            this.colConnections.Width = 120;
            // 
            // colQuickConnections
            // 
            this.colQuickConnections.HeaderText = "Quick Connections";
            this.colQuickConnections.Name = "colQuickConnections";
            this.colQuickConnections.ReadOnly = true;
            this.colQuickConnections.Width = 120;
            // 
            // colNumber
            // 
            this.colNumber.HeaderText = "";
            this.colNumber.Name = "colNumber";
            this.colNumber.Width = 80;
            // 
            // colFill
            // 
            this.colFill.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.colFill.HeaderText = "";
            this.colFill.MinimumWidth = 2;
            this.colFill.Name = "colFill";
            // 
            // dataGridViewImageColumn1
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.NullValue = null;
            this.dataGridViewImageColumn1.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewImageColumn1.HeaderText = "";
            this.dataGridViewImageColumn1.ImageLayout = System.Windows.Forms.DataGridViewImageCellLayout.Zoom;
            this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            this.dataGridViewImageColumn1.ReadOnly = true;
            this.dataGridViewImageColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewImageColumn1.Width = 60;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Title";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 140;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.HeaderText = "";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewComboBoxColumn1
            // 
            this.dataGridViewComboBoxColumn1.HeaderText = "Class";
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            this.dataGridViewComboBoxColumn1.Width = 240;
            // 
            // dataGridViewButtonColumn1
            // 
            this.dataGridViewButtonColumn1.HeaderText = "";
            this.dataGridViewButtonColumn1.Name = "dataGridViewButtonColumn1";
            this.dataGridViewButtonColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewButtonColumn1.Text = "Check In";
            this.dataGridViewButtonColumn1.UseColumnTextForButtonValue = true;
            this.dataGridViewButtonColumn1.Width = 80;
            // 
            // WelralinTaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvCheckinNewRevs);
            this.Controls.Add(this.dgvOutlookItems1);
            this.Controls.Add(this.lblDocTitle);
            this.Controls.Add(this.pnlMailMode);
            this.Controls.Add(this.pnlMailChecked);
            this.Controls.Add(this.pnlViewMode);
            this.Controls.Add(this.pnlEditMode);
            this.Name = "WelralinTaskPane";
            this.Size = new System.Drawing.Size(1289, 755);
            this.SizeChanged += new System.EventHandler(this.WelralinTaskPaneSizeChanged);
            this.pnlEditMode.ResumeLayout(false);
            this.pnlEditMode.PerformLayout();
            this.quickConnectionContextMenu.ResumeLayout(false);
            this.groupMain.ResumeLayout(false);
            this.groupMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbExclamationClass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbExclamation)).EndInit();
            this.grpLetterInfo.ResumeLayout(false);
            this.pnlSenderField.ResumeLayout(false);
            this.pnlSenderField.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picLocalOnly)).EndInit();
            this.pnlViewMode.ResumeLayout(false);
            this.pnlViewMode.PerformLayout();
            this.grpLocal.ResumeLayout(false);
            this.grpLocal.PerformLayout();
            this.grpArchive.ResumeLayout(false);
            this.grpArchive.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picArchive)).EndInit();
            this.grpState.ResumeLayout(false);
            this.grpState.PerformLayout();
            this.grpDocId.ResumeLayout(false);
            this.grpDocId.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCheckinNewRevs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvOutlookItems1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
