/*
 * Captures a signature on a SigPlus tablet control and writes it to the roaming application data
 * folder, both as signature-string text and as an image. Sign starts a capture. Save passes the
 * key box's text and the control to SignatureManager.SetSigSettings, reads the signature string,
 * then writes the text file followed by the image. The signature browse button loads the last
 * saved string back into the control with the key remembered at that save. That makes
 * _encryptionString and _signature state shared between saving and reloading. Captions come from
 * resources when the form loads.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.Fnd.Office;
using JaltaRix;
using ObveMex.SigPlus;

namespace Alnovex.SignatureManagement.GUI
{
    public class frmSignatureAdmin : frmBase
    {
        private IContainer components;
        /// <summary>
        /// Key text captured at the last save; browsing reuses it, and checking the encryption box
        /// puts it back into the key box.
        /// </summary>
        private string _encryptionString = string.Empty;
        /// <summary>
        /// Held only in memory: browsing reloads this value, not the Test.asi file on disk.
        /// </summary>
        private string _signature = string.Empty;
        /// <summary>
        /// Appended to the picture Capture caption in Translate.
        /// </summary>
        private string _elipsis = "...";
        private string _personName = string.Empty;
        private string _personID = string.Empty;
        private string _userID = string.Empty;
        /// <summary>
        /// Empty until Initialize runs; both save methods combine their file names with it.
        /// </summary>
        private string _tmpSignPath = string.Empty;
        private Button btnAbout;
        private Button btnFind;
        private Button btnSave;
        private Button btnClose;
        private Label lblHeader;
        private TabPage tabPersonalInformation;
        private GroupBox groupBox1;
        private GroupBox grpSystemInfo;
        private TextBox txtUserID;
        private TextBox txtLanguage;
        private Label lblLanguage;
        private Label lblUserID;
        private Label lblPersonalID;
        private TextBox txtPersonalID;
        private GroupBox grpPicture;
        private PictureBox picPersonalPicture;
        private Button btnCapturePicture;
        private Button btnPictureBrowse;
        private TextBox txtAddress;
        private TextBox txtEMail;
        private TextBox txtPhoneMobile;
        private Label lblEMailAddress;
        private TextBox txtPhoneWork;
        private Label lblPhoneMobile;
        private Label lblPhoneWork;
        private Label lblAddress;
        private Label lblName;
        private TextBox txtName;
        private TabPage tabSignatures;
        private GroupBox grpInitSignatureImage;
        private TextBox txtInitialsInPrintedLetters;
        private Button btnCaptureInitials;
        private Label lblInitialsInPrintedLetters;
        private Button btnBrowseInitials;
        private PictureBox pictureBox3;
        private Label lblInitialsSignatureImageDescription;
        private GroupBox grpSignatureImage;
        private TextBox txtSignatureInPrintedLetters;
        private Button btnCaptureSignature;
        private Label lblSignatureInPrintedLetters;
        private Label lblSignatureImageDescription;
        private Button btnBrowseSignature;
        private PictureBox pictureBox2;
        private TabControl tabControl1;
        private Button btnInitClear;
        private Button btnSignClear;
        private CheckBox chkUseEncyption;
        private TextBox txtEncryptionKey;
        private Label lblEncryptionKey;
        private CheckBox chkShow;
        /// <summary>
        /// Sits inside grpSignatureImage at (194,26), within pictureBox2's area at (187,20), so the
        /// tablet's drawing shows over that frame.
        /// </summary>
        private WelralinSigPlus sigPlusNET1;

        public frmSignatureAdmin()
        {
            // InitializeComponent must run first, because Initialize sets properties on controls
            // it creates.
            InitializeComponent();
            Initialize();
            // Pressing Enter anywhere on the form clicks Find.
            AcceptButton = btnFind;
        }

        /// <summary>
        /// Captions set in InitializeComponent show until Load runs Translate.
        /// </summary>
        private void frmSignatureAdmin_Load_1(object sender, EventArgs e)
        {
            Translate();
        }

        public string PersonName()
        {
            return _personName;
        }

        public string PersonID()
        {
            return _personID;
        }

        public string UserID()
        {
            return _userID;
        }

        private void Initialize()
        {
            // Starts in the same state that unchecking the encryption box leaves, which matches
            // chkUseEncyption starting unchecked: key empty and box disabled.
            txtEncryptionKey.Text = string.Empty;
            txtEncryptionKey.Enabled = false;
            chkShow.Checked = false;
            // Masking is set explicitly, since assigning false to an unchecked box raises no
            // CheckedChanged event.
            txtEncryptionKey.UseSystemPasswordChar = true;

            // Signatures are written under the roaming application data folder, e.g.
            // "...\AppData\Roaming\Telbera\Signatures"; each save creates the folder if needed.
            _tmpSignPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                        "Telbera", "Signatures");
        }

        public override void Translate()
        {
            try
            {
                // Replaces the title set in InitializeComponent.
                this.Text = Properties.Resources.signCaption_Text;
                btnClose.Text = Properties.Resources.signClose_Text;
                btnAbout.Text = Properties.Resources.signAbout_Text;
                btnCaptureSignature.Text = Properties.Resources.signCapture_Text;
                btnCaptureInitials.Text = Properties.Resources.signCapture_Text;
                // The ellipsis is added in code, so the resource string itself carries none.
                btnCapturePicture.Text = Properties.Resources.signCapturePic_Text + _elipsis;
                btnFind.Text = Properties.Resources.signFind_Text;
                btnSave.Text = Properties.Resources.signSave_Text;
                btnSignClear.Text = Properties.Resources.signBtnClear_Text;
                btnInitClear.Text = Properties.Resources.signBtnClear_Text;
                chkUseEncyption.Text = Properties.Resources.encrUseEncryption_Text;
                chkShow.Text = Properties.Resources.encrShowCharacters_Text;
                lblAddress.Text = Properties.Resources.signAddress_Text;
                lblEMailAddress.Text = Properties.Resources.signEMailAddress_Text;
                lblHeader.Text = Properties.Resources.signHeader_Text;
                lblInitialsInPrintedLetters.Text = Properties.Resources.signInitialsInPrintedLetters_Text;
                lblInitialsSignatureImageDescription.Text = Properties.Resources.signInitialsSignatureImageDescription_Text;
                lblLanguage.Text = Properties.Resources.signLanguage_Text;
                lblName.Text = Properties.Resources.signName_Text;
                lblPersonalID.Text = Properties.Resources.signPersonalID_Text;
                lblPhoneMobile.Text = Properties.Resources.signPhoneMobile_Text;
                lblPhoneWork.Text = Properties.Resources.signPhoneWork_Text;
                lblSignatureImageDescription.Text = Properties.Resources.signSignatureImageDescription_Text;
                lblSignatureInPrintedLetters.Text = Properties.Resources.signSignatureInPrintedLetters_Text;
                lblUserID.Text = Properties.Resources.signUserID_Text;
                lblEncryptionKey.Text = Properties.Resources.encrEncryptionKey_Text;
                grpInitSignatureImage.Text = Properties.Resources.signInitialsSignatureImage_Text;
                grpPicture.Text = Properties.Resources.signPicture_Text;
                grpSignatureImage.Text = Properties.Resources.signSignatureImage_Text;
                grpSystemInfo.Text = Properties.Resources.signSystemInformation_Text;
                // Index 0 and 1 follow the order the tab pages are added in InitializeComponent;
                // reordering them swaps these captions.
                tabControl1.TabPages[0].Text = Properties.Resources.signPersonalInformation_Text;
                tabControl1.TabPages[1].Text = Properties.Resources.signSignatures_Text;
            }
            catch (Exception ex)
            {
                // The exception text is shown before rethrowing, since the form may never appear
                // to report it otherwise.
                MessageBox.Show(ex.Message);
                // Rethrown after the message, so a missing resource stops the form from loading.
                throw;
            }
        }

        /// <summary>
        /// Save from topaz signature to text file and image file
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Settings are applied before GetSigString so the string is produced with the current
            // encryption string.
            _encryptionString = txtEncryptionKey.Text;
            // With encryption unchecked the key box is empty and disabled, so _encryptionString
            // becomes "" and settings are applied with an empty key.
            SignatureManager.SetSigSettings(sigPlusNET1, _encryptionString);

            // Reads whatever the control holds now; after Clear or with no pen strokes, that is
            // the control's empty signature.
            _signature = sigPlusNET1.GetSigString();

            // The text file is written before the image; if that write throws, no image is written
            // for this save.
            SaveSignatureToFile();

            SaveSignatureAsPicture();
        }

        /// <summary>
        /// Always writes to the same Test.asi file, and CreateText replaces any earlier content.
        /// </summary>
        private void SaveSignatureToFile()
        {
            // FileInfo.CreateText cannot create missing directories, so the folder must exist
            // before the writer opens.
            WelralinFile.CreateFolder(_tmpSignPath);

            // Resolves to "<roaming>\Telbera\Signatures\Test.asi", so each save overwrites the
            // previous signature.
            var fileInfo = new FileInfo(Path.Combine(_tmpSignPath, @"Test.asi"));

            // FileInfo.CreateText returns a UTF-8 StreamWriter.
            StreamWriter sw = fileInfo.CreateText();

            sw.Write(_signature);

            // Close flushes the buffered text, so before this call the file on disk can still be
            // empty.
            sw.Close();
        }

        private void SaveSignatureAsPicture()
        {
            WelralinFile.CreateFolder(_tmpSignPath);

            // The image comes from the control's current signature, the same one just read as a
            // string.
            Image image = sigPlusNET1.GetSigImage();

            // A fixed name, like Test.asi, so each save replaces the earlier image.
            String imageFileName = Path.Combine(_tmpSignPath, @"Test.jpg");

            // The ".jpg" extension does not choose the encoder; Image.Save(string) writes the
            // image in its own format.
            image.Save(imageFileName);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Starting a new capture also empties the key box.
        /// </summary>
        private void btnCaptureSignature_Click(object sender, EventArgs e)
        {
            sigPlusNET1.SetTabletState(1);

            // Only the box is emptied; _encryptionString keeps the key from the last save, and
            // checking encryption again brings it back.
            txtEncryptionKey.Text = string.Empty;
            sigPlusNET1.SetSigCompressionMode(0);
        }

        private void btnSignClear_Click(object sender, EventArgs e)
        {
            // Neither _signature nor _encryptionString changes, so browsing after Clear still
            // reloads the last saved signature with its key.
            txtEncryptionKey.Text = string.Empty;

            sigPlusNET1.ClearTablet();
        }

        /// <summary>
        /// Applies the same settings used when saving before loading the string, so it is read back
        /// with the same key. _signature stays empty until the first save.
        /// </summary>
        private void btnBrowseSignature_Click(object sender, EventArgs e)
        {
            SignatureManager.SetSigSettings(sigPlusNET1, _encryptionString);

            // Before any save this passes an empty string into the control.
            sigPlusNET1.SetSigString(_signature);
        }

        private void btnCapturePicture_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Function not implemented yet\n",
                                "Capture",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        private void chkUseEncyption_CheckedChanged(object sender, EventArgs e)
        {
            // Enabling the box before Focus is required, because a disabled TextBox cannot take
            // focus.
            if (chkUseEncyption.Checked)
            {
                txtEncryptionKey.Enabled = true;
                // Checking the box refills it with _encryptionString rather than any text typed
                // earlier; unchecking discards that text.
                txtEncryptionKey.Text = _encryptionString;
                // Moves the cursor into the key box so the user can type or edit the key right
                // away.
                txtEncryptionKey.Focus();
            }
            else
            {
                txtEncryptionKey.Text = "";
                txtEncryptionKey.Enabled = false;
            }
        }

        private void chkShow_CheckedChanged(object sender, EventArgs e)
        {
            // Characters show only while Show is checked.
            txtEncryptionKey.UseSystemPasswordChar = !chkShow.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so it can still be null here.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree, with layout suspended until every child is added and then
        /// resumed. Events are attached here for Save, Close, Sign, Clear, the signature browse
        /// button, picture Capture, both checkboxes and Load. A new handler method does nothing
        /// until it is attached the same way. Tab page order here fixes the indexes Translate uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnAbout = new System.Windows.Forms.Button();
            this.btnFind = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblHeader = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPersonalInformation = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.grpSystemInfo = new System.Windows.Forms.GroupBox();
            this.txtUserID = new System.Windows.Forms.TextBox();
            this.txtLanguage = new System.Windows.Forms.TextBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.lblUserID = new System.Windows.Forms.Label();
            this.lblPersonalID = new System.Windows.Forms.Label();
            this.txtPersonalID = new System.Windows.Forms.TextBox();
            this.grpPicture = new System.Windows.Forms.GroupBox();
            this.picPersonalPicture = new System.Windows.Forms.PictureBox();
            this.btnCapturePicture = new System.Windows.Forms.Button();
            this.btnPictureBrowse = new System.Windows.Forms.Button();
            this.txtAddress = new System.Windows.Forms.TextBox();
            this.txtEMail = new System.Windows.Forms.TextBox();
            this.txtPhoneMobile = new System.Windows.Forms.TextBox();
            this.lblEMailAddress = new System.Windows.Forms.Label();
            this.txtPhoneWork = new System.Windows.Forms.TextBox();
            this.lblPhoneMobile = new System.Windows.Forms.Label();
            this.lblPhoneWork = new System.Windows.Forms.Label();
            this.lblAddress = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.tabSignatures = new System.Windows.Forms.TabPage();
            this.grpInitSignatureImage = new System.Windows.Forms.GroupBox();
            this.btnInitClear = new System.Windows.Forms.Button();
            this.txtInitialsInPrintedLetters = new System.Windows.Forms.TextBox();
            this.btnCaptureInitials = new System.Windows.Forms.Button();
            this.lblInitialsInPrintedLetters = new System.Windows.Forms.Label();
            this.btnBrowseInitials = new System.Windows.Forms.Button();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.lblInitialsSignatureImageDescription = new System.Windows.Forms.Label();
            this.grpSignatureImage = new System.Windows.Forms.GroupBox();
            this.chkShow = new System.Windows.Forms.CheckBox();
            this.chkUseEncyption = new System.Windows.Forms.CheckBox();
            this.btnSignClear = new System.Windows.Forms.Button();
            this.txtEncryptionKey = new System.Windows.Forms.TextBox();
            this.txtSignatureInPrintedLetters = new System.Windows.Forms.TextBox();
            this.lblEncryptionKey = new System.Windows.Forms.Label();
            this.btnCaptureSignature = new System.Windows.Forms.Button();
            this.lblSignatureInPrintedLetters = new System.Windows.Forms.Label();
            this.lblSignatureImageDescription = new System.Windows.Forms.Label();
            this.btnBrowseSignature = new System.Windows.Forms.Button();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.sigPlusNET1 = new ObveMex.SigPlus.WelralinSigPlus();
            this.tabControl1.SuspendLayout();
            this.tabPersonalInformation.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.grpSystemInfo.SuspendLayout();
            this.grpPicture.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picPersonalPicture)).BeginInit();
            this.tabSignatures.SuspendLayout();
            this.grpInitSignatureImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.grpSignatureImage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // btnAbout
            // 
            this.btnAbout.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnAbout.Location = new System.Drawing.Point(17, 451);
            this.btnAbout.Margin = new System.Windows.Forms.Padding(2);
            this.btnAbout.Name = "btnAbout";
            this.btnAbout.Size = new System.Drawing.Size(70, 24);
            this.btnAbout.TabIndex = 7;
            this.btnAbout.Text = "About";
            this.btnAbout.UseVisualStyleBackColor = true;
            // 
            // btnFind
            // 
            this.btnFind.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnFind.Location = new System.Drawing.Point(295, 23);
            this.btnFind.Margin = new System.Windows.Forms.Padding(2);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(52, 24);
            this.btnFind.TabIndex = 9;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnSave.Location = new System.Drawing.Point(513, 451);
            this.btnSave.Margin = new System.Windows.Forms.Padding(2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(70, 24);
            this.btnSave.TabIndex = 10;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnClose
            // 
            this.btnClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnClose.Location = new System.Drawing.Point(588, 451);
            this.btnClose.Margin = new System.Windows.Forms.Padding(2);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(70, 24);
            this.btnClose.TabIndex = 8;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblHeader
            // 
            this.lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.lblHeader.BackColor = System.Drawing.Color.Transparent;
            this.lblHeader.Font = new System.Drawing.Font("Arial", 16.2F);
            this.lblHeader.ForeColor = System.Drawing.Color.DarkSlateGray;
            this.lblHeader.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblHeader.Location = new System.Drawing.Point(218, 13);
            this.lblHeader.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(433, 39);
            this.lblHeader.TabIndex = 6;
            this.lblHeader.Text = "Signature administration prototype";
            this.lblHeader.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPersonalInformation);
            this.tabControl1.Controls.Add(this.tabSignatures);
            this.tabControl1.Location = new System.Drawing.Point(17, 32);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(640, 397);
            this.tabControl1.TabIndex = 5;
            // 
            // tabPersonalInformation
            // 
            this.tabPersonalInformation.Controls.Add(this.groupBox1);
            this.tabPersonalInformation.Location = new System.Drawing.Point(4, 24);
            this.tabPersonalInformation.Margin = new System.Windows.Forms.Padding(2);
            this.tabPersonalInformation.Name = "tabPersonalInformation";
            this.tabPersonalInformation.Padding = new System.Windows.Forms.Padding(2);
            this.tabPersonalInformation.Size = new System.Drawing.Size(632, 369);
            this.tabPersonalInformation.TabIndex = 0;
            this.tabPersonalInformation.Text = "Personal information";
            this.tabPersonalInformation.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.Transparent;
            this.groupBox1.Controls.Add(this.grpSystemInfo);
            this.groupBox1.Controls.Add(this.btnFind);
            this.groupBox1.Controls.Add(this.grpPicture);
            this.groupBox1.Controls.Add(this.txtAddress);
            this.groupBox1.Controls.Add(this.txtEMail);
            this.groupBox1.Controls.Add(this.txtPhoneMobile);
            this.groupBox1.Controls.Add(this.lblEMailAddress);
            this.groupBox1.Controls.Add(this.txtPhoneWork);
            this.groupBox1.Controls.Add(this.lblPhoneMobile);
            this.groupBox1.Controls.Add(this.lblPhoneWork);
            this.groupBox1.Controls.Add(this.lblAddress);
            this.groupBox1.Controls.Add(this.lblName);
            this.groupBox1.Controls.Add(this.txtName);
            this.groupBox1.Location = new System.Drawing.Point(15, 12);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(602, 343);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            // 
            // grpSystemInfo
            // 
            this.grpSystemInfo.BackColor = System.Drawing.Color.Transparent;
            this.grpSystemInfo.Controls.Add(this.txtUserID);
            this.grpSystemInfo.Controls.Add(this.txtLanguage);
            this.grpSystemInfo.Controls.Add(this.lblLanguage);
            this.grpSystemInfo.Controls.Add(this.lblUserID);
            this.grpSystemInfo.Controls.Add(this.lblPersonalID);
            this.grpSystemInfo.Controls.Add(this.txtPersonalID);
            this.grpSystemInfo.Location = new System.Drawing.Point(352, 211);
            this.grpSystemInfo.Margin = new System.Windows.Forms.Padding(2);
            this.grpSystemInfo.Name = "grpSystemInfo";
            this.grpSystemInfo.Padding = new System.Windows.Forms.Padding(2);
            this.grpSystemInfo.Size = new System.Drawing.Size(236, 117);
            this.grpSystemInfo.TabIndex = 4;
            this.grpSystemInfo.TabStop = false;
            this.grpSystemInfo.Text = "System information";
            // 
            // txtUserID
            // 
            this.txtUserID.Enabled = false;
            this.txtUserID.Location = new System.Drawing.Point(100, 32);
            this.txtUserID.Margin = new System.Windows.Forms.Padding(2);
            this.txtUserID.Name = "txtUserID";
            this.txtUserID.Size = new System.Drawing.Size(125, 21);
            this.txtUserID.TabIndex = 1;
            // 
            // txtLanguage
            // 
            this.txtLanguage.Enabled = false;
            this.txtLanguage.Location = new System.Drawing.Point(100, 82);
            this.txtLanguage.Margin = new System.Windows.Forms.Padding(2);
            this.txtLanguage.Name = "txtLanguage";
            this.txtLanguage.Size = new System.Drawing.Size(125, 21);
            this.txtLanguage.TabIndex = 1;
            // 
            // lblLanguage
            // 
            this.lblLanguage.AutoSize = true;
            this.lblLanguage.BackColor = System.Drawing.Color.Transparent;
            this.lblLanguage.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblLanguage.Location = new System.Drawing.Point(8, 84);
            this.lblLanguage.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(66, 15);
            this.lblLanguage.TabIndex = 0;
            this.lblLanguage.Text = "Language:";
            // 
            // lblUserID
            // 
            this.lblUserID.AutoSize = true;
            this.lblUserID.BackColor = System.Drawing.Color.Transparent;
            this.lblUserID.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblUserID.Location = new System.Drawing.Point(8, 35);
            this.lblUserID.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblUserID.Name = "lblUserID";
            this.lblUserID.Size = new System.Drawing.Size(52, 15);
            this.lblUserID.TabIndex = 0;
            this.lblUserID.Text = "User ID:";
            // 
            // lblPersonalID
            // 
            this.lblPersonalID.AutoSize = true;
            this.lblPersonalID.BackColor = System.Drawing.Color.Transparent;
            this.lblPersonalID.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblPersonalID.Location = new System.Drawing.Point(8, 59);
            this.lblPersonalID.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPersonalID.Name = "lblPersonalID";
            this.lblPersonalID.Size = new System.Drawing.Size(75, 15);
            this.lblPersonalID.TabIndex = 0;
            this.lblPersonalID.Text = "Personal ID:";
            // 
            // txtPersonalID
            // 
            this.txtPersonalID.Enabled = false;
            this.txtPersonalID.Location = new System.Drawing.Point(100, 57);
            this.txtPersonalID.Margin = new System.Windows.Forms.Padding(2);
            this.txtPersonalID.Name = "txtPersonalID";
            this.txtPersonalID.Size = new System.Drawing.Size(125, 21);
            this.txtPersonalID.TabIndex = 1;
            // 
            // grpPicture
            // 
            this.grpPicture.Controls.Add(this.picPersonalPicture);
            this.grpPicture.Controls.Add(this.btnCapturePicture);
            this.grpPicture.Controls.Add(this.btnPictureBrowse);
            this.grpPicture.Location = new System.Drawing.Point(352, 20);
            this.grpPicture.Margin = new System.Windows.Forms.Padding(2);
            this.grpPicture.Name = "grpPicture";
            this.grpPicture.Padding = new System.Windows.Forms.Padding(2);
            this.grpPicture.Size = new System.Drawing.Size(236, 183);
            this.grpPicture.TabIndex = 4;
            this.grpPicture.TabStop = false;
            this.grpPicture.Text = "Picture";
            // 
            // picPersonalPicture
            // 
            this.picPersonalPicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picPersonalPicture.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.picPersonalPicture.Location = new System.Drawing.Point(17, 20);
            this.picPersonalPicture.Margin = new System.Windows.Forms.Padding(2);
            this.picPersonalPicture.Name = "picPersonalPicture";
            this.picPersonalPicture.Size = new System.Drawing.Size(96, 138);
            this.picPersonalPicture.TabIndex = 2;
            this.picPersonalPicture.TabStop = false;
            // 
            // btnCapturePicture
            // 
            this.btnCapturePicture.AutoEllipsis = true;
            this.btnCapturePicture.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCapturePicture.Location = new System.Drawing.Point(119, 47);
            this.btnCapturePicture.Margin = new System.Windows.Forms.Padding(2);
            this.btnCapturePicture.Name = "btnCapturePicture";
            this.btnCapturePicture.Size = new System.Drawing.Size(70, 24);
            this.btnCapturePicture.TabIndex = 4;
            this.btnCapturePicture.Text = "Capture";
            this.btnCapturePicture.UseVisualStyleBackColor = true;
            this.btnCapturePicture.Click += new System.EventHandler(this.btnCapturePicture_Click);
            // 
            // btnPictureBrowse
            // 
            this.btnPictureBrowse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnPictureBrowse.Location = new System.Drawing.Point(119, 20);
            this.btnPictureBrowse.Margin = new System.Windows.Forms.Padding(2);
            this.btnPictureBrowse.Name = "btnPictureBrowse";
            this.btnPictureBrowse.Size = new System.Drawing.Size(24, 22);
            this.btnPictureBrowse.TabIndex = 3;
            this.btnPictureBrowse.Text = "...";
            this.btnPictureBrowse.UseVisualStyleBackColor = true;
            // 
            // txtAddress
            // 
            this.txtAddress.Location = new System.Drawing.Point(124, 53);
            this.txtAddress.Margin = new System.Windows.Forms.Padding(2);
            this.txtAddress.Multiline = true;
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new System.Drawing.Size(167, 70);
            this.txtAddress.TabIndex = 1;
            // 
            // txtEMail
            // 
            this.txtEMail.Location = new System.Drawing.Point(124, 127);
            this.txtEMail.Margin = new System.Windows.Forms.Padding(2);
            this.txtEMail.Name = "txtEMail";
            this.txtEMail.Size = new System.Drawing.Size(167, 21);
            this.txtEMail.TabIndex = 1;
            // 
            // txtPhoneMobile
            // 
            this.txtPhoneMobile.Location = new System.Drawing.Point(124, 179);
            this.txtPhoneMobile.Margin = new System.Windows.Forms.Padding(2);
            this.txtPhoneMobile.Name = "txtPhoneMobile";
            this.txtPhoneMobile.Size = new System.Drawing.Size(107, 21);
            this.txtPhoneMobile.TabIndex = 1;
            // 
            // lblEMailAddress
            // 
            this.lblEMailAddress.AutoSize = true;
            this.lblEMailAddress.BackColor = System.Drawing.Color.Transparent;
            this.lblEMailAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblEMailAddress.Location = new System.Drawing.Point(19, 130);
            this.lblEMailAddress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblEMailAddress.Name = "lblEMailAddress";
            this.lblEMailAddress.Size = new System.Drawing.Size(95, 15);
            this.lblEMailAddress.TabIndex = 0;
            this.lblEMailAddress.Text = "E-mail address:";
            // 
            // txtPhoneWork
            // 
            this.txtPhoneWork.Location = new System.Drawing.Point(124, 152);
            this.txtPhoneWork.Margin = new System.Windows.Forms.Padding(2);
            this.txtPhoneWork.Name = "txtPhoneWork";
            this.txtPhoneWork.Size = new System.Drawing.Size(107, 21);
            this.txtPhoneWork.TabIndex = 1;
            // 
            // lblPhoneMobile
            // 
            this.lblPhoneMobile.AutoSize = true;
            this.lblPhoneMobile.BackColor = System.Drawing.Color.Transparent;
            this.lblPhoneMobile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblPhoneMobile.Location = new System.Drawing.Point(19, 182);
            this.lblPhoneMobile.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPhoneMobile.Name = "lblPhoneMobile";
            this.lblPhoneMobile.Size = new System.Drawing.Size(87, 15);
            this.lblPhoneMobile.TabIndex = 0;
            this.lblPhoneMobile.Text = "Phone mobile:";
            // 
            // lblPhoneWork
            // 
            this.lblPhoneWork.AutoSize = true;
            this.lblPhoneWork.BackColor = System.Drawing.Color.Transparent;
            this.lblPhoneWork.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblPhoneWork.Location = new System.Drawing.Point(19, 156);
            this.lblPhoneWork.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblPhoneWork.Name = "lblPhoneWork";
            this.lblPhoneWork.Size = new System.Drawing.Size(75, 15);
            this.lblPhoneWork.TabIndex = 0;
            this.lblPhoneWork.Text = "Phone work:";
            // 
            // lblAddress
            // 
            this.lblAddress.AutoSize = true;
            this.lblAddress.BackColor = System.Drawing.Color.Transparent;
            this.lblAddress.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblAddress.Location = new System.Drawing.Point(19, 55);
            this.lblAddress.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.Size = new System.Drawing.Size(56, 15);
            this.lblAddress.TabIndex = 0;
            this.lblAddress.Text = "Address:";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.BackColor = System.Drawing.Color.Transparent;
            this.lblName.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblName.Location = new System.Drawing.Point(19, 29);
            this.lblName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(44, 15);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Name:";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(124, 27);
            this.txtName.Margin = new System.Windows.Forms.Padding(2);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(167, 21);
            this.txtName.TabIndex = 1;
            // 
            // tabSignatures
            // 
            this.tabSignatures.Controls.Add(this.grpInitSignatureImage);
            this.tabSignatures.Controls.Add(this.grpSignatureImage);
            this.tabSignatures.Location = new System.Drawing.Point(4, 24);
            this.tabSignatures.Margin = new System.Windows.Forms.Padding(2);
            this.tabSignatures.Name = "tabSignatures";
            this.tabSignatures.Padding = new System.Windows.Forms.Padding(2);
            this.tabSignatures.Size = new System.Drawing.Size(632, 369);
            this.tabSignatures.TabIndex = 1;
            this.tabSignatures.Text = "Signatures";
            this.tabSignatures.UseVisualStyleBackColor = true;
            // 
            // grpInitSignatureImage
            // 
            this.grpInitSignatureImage.Controls.Add(this.btnInitClear);
            this.grpInitSignatureImage.Controls.Add(this.txtInitialsInPrintedLetters);
            this.grpInitSignatureImage.Controls.Add(this.btnCaptureInitials);
            this.grpInitSignatureImage.Controls.Add(this.lblInitialsInPrintedLetters);
            this.grpInitSignatureImage.Controls.Add(this.btnBrowseInitials);
            this.grpInitSignatureImage.Controls.Add(this.pictureBox3);
            this.grpInitSignatureImage.Controls.Add(this.lblInitialsSignatureImageDescription);
            this.grpInitSignatureImage.Location = new System.Drawing.Point(14, 216);
            this.grpInitSignatureImage.Margin = new System.Windows.Forms.Padding(2);
            this.grpInitSignatureImage.Name = "grpInitSignatureImage";
            this.grpInitSignatureImage.Padding = new System.Windows.Forms.Padding(2);
            this.grpInitSignatureImage.Size = new System.Drawing.Size(604, 122);
            this.grpInitSignatureImage.TabIndex = 0;
            this.grpInitSignatureImage.TabStop = false;
            this.grpInitSignatureImage.Text = "Initials signature image";
            // 
            // btnInitClear
            // 
            this.btnInitClear.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnInitClear.Location = new System.Drawing.Point(510, 78);
            this.btnInitClear.Margin = new System.Windows.Forms.Padding(2);
            this.btnInitClear.Name = "btnInitClear";
            this.btnInitClear.Size = new System.Drawing.Size(70, 24);
            this.btnInitClear.TabIndex = 12;
            this.btnInitClear.Text = "Clear";
            this.btnInitClear.UseVisualStyleBackColor = true;
            // 
            // txtInitialsInPrintedLetters
            // 
            this.txtInitialsInPrintedLetters.Location = new System.Drawing.Point(350, 87);
            this.txtInitialsInPrintedLetters.Margin = new System.Windows.Forms.Padding(2);
            this.txtInitialsInPrintedLetters.Name = "txtInitialsInPrintedLetters";
            this.txtInitialsInPrintedLetters.Size = new System.Drawing.Size(53, 21);
            this.txtInitialsInPrintedLetters.TabIndex = 7;
            // 
            // btnCaptureInitials
            // 
            this.btnCaptureInitials.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCaptureInitials.Location = new System.Drawing.Point(510, 48);
            this.btnCaptureInitials.Margin = new System.Windows.Forms.Padding(2);
            this.btnCaptureInitials.Name = "btnCaptureInitials";
            this.btnCaptureInitials.Size = new System.Drawing.Size(70, 24);
            this.btnCaptureInitials.TabIndex = 6;
            this.btnCaptureInitials.Text = "Sign";
            this.btnCaptureInitials.UseVisualStyleBackColor = true;
            // 
            // lblInitialsInPrintedLetters
            // 
            this.lblInitialsInPrintedLetters.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblInitialsInPrintedLetters.Location = new System.Drawing.Point(13, 89);
            this.lblInitialsInPrintedLetters.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblInitialsInPrintedLetters.Name = "lblInitialsInPrintedLetters";
            this.lblInitialsInPrintedLetters.Size = new System.Drawing.Size(219, 17);
            this.lblInitialsInPrintedLetters.TabIndex = 5;
            this.lblInitialsInPrintedLetters.Text = "Signature initials in printed letters:";
            // 
            // btnBrowseInitials
            // 
            this.btnBrowseInitials.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnBrowseInitials.Location = new System.Drawing.Point(510, 22);
            this.btnBrowseInitials.Margin = new System.Windows.Forms.Padding(2);
            this.btnBrowseInitials.Name = "btnBrowseInitials";
            this.btnBrowseInitials.Size = new System.Drawing.Size(24, 22);
            this.btnBrowseInitials.TabIndex = 4;
            this.btnBrowseInitials.Text = "...";
            this.btnBrowseInitials.UseVisualStyleBackColor = true;
            // 
            // pictureBox3
            // 
            this.pictureBox3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox3.Location = new System.Drawing.Point(423, 22);
            this.pictureBox3.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(81, 85);
            this.pictureBox3.TabIndex = 0;
            this.pictureBox3.TabStop = false;
            // 
            // lblInitialsSignatureImageDescription
            // 
            this.lblInitialsSignatureImageDescription.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblInitialsSignatureImageDescription.Location = new System.Drawing.Point(13, 22);
            this.lblInitialsSignatureImageDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblInitialsSignatureImageDescription.Name = "lblInitialsSignatureImageDescription";
            this.lblInitialsSignatureImageDescription.Size = new System.Drawing.Size(390, 44);
            this.lblInitialsSignatureImageDescription.TabIndex = 5;
            this.lblInitialsSignatureImageDescription.Text = "Personal initials signature image, fetch it from file or enter it using signature " +
                "tablet";
            // 
            // grpSignatureImage
            // 
            this.grpSignatureImage.Controls.Add(this.sigPlusNET1);
            this.grpSignatureImage.Controls.Add(this.chkShow);
            this.grpSignatureImage.Controls.Add(this.chkUseEncyption);
            this.grpSignatureImage.Controls.Add(this.btnSignClear);
            this.grpSignatureImage.Controls.Add(this.txtEncryptionKey);
            this.grpSignatureImage.Controls.Add(this.txtSignatureInPrintedLetters);
            this.grpSignatureImage.Controls.Add(this.lblEncryptionKey);
            this.grpSignatureImage.Controls.Add(this.btnCaptureSignature);
            this.grpSignatureImage.Controls.Add(this.lblSignatureInPrintedLetters);
            this.grpSignatureImage.Controls.Add(this.lblSignatureImageDescription);
            this.grpSignatureImage.Controls.Add(this.btnBrowseSignature);
            this.grpSignatureImage.Controls.Add(this.pictureBox2);
            this.grpSignatureImage.Location = new System.Drawing.Point(14, 15);
            this.grpSignatureImage.Margin = new System.Windows.Forms.Padding(2);
            this.grpSignatureImage.Name = "grpSignatureImage";
            this.grpSignatureImage.Padding = new System.Windows.Forms.Padding(2);
            this.grpSignatureImage.Size = new System.Drawing.Size(604, 195);
            this.grpSignatureImage.TabIndex = 0;
            this.grpSignatureImage.TabStop = false;
            this.grpSignatureImage.Text = "Signature image";
            // 
            // chkShow
            // 
            this.chkShow.AutoSize = true;
            this.chkShow.Location = new System.Drawing.Point(187, 167);
            this.chkShow.Margin = new System.Windows.Forms.Padding(2);
            this.chkShow.Name = "chkShow";
            this.chkShow.Size = new System.Drawing.Size(84, 19);
            this.chkShow.TabIndex = 14;
            this.chkShow.Text = "Show char";
            this.chkShow.UseVisualStyleBackColor = true;
            this.chkShow.CheckedChanged += new System.EventHandler(this.chkShow_CheckedChanged);
            // 
            // chkUseEncyption
            // 
            this.chkUseEncyption.AutoSize = true;
            this.chkUseEncyption.Location = new System.Drawing.Point(510, 143);
            this.chkUseEncyption.Margin = new System.Windows.Forms.Padding(2);
            this.chkUseEncyption.Name = "chkUseEncyption";
            this.chkUseEncyption.Size = new System.Drawing.Size(66, 19);
            this.chkUseEncyption.TabIndex = 13;
            this.chkUseEncyption.Text = "Encrypt";
            this.chkUseEncyption.UseVisualStyleBackColor = true;
            this.chkUseEncyption.CheckedChanged += new System.EventHandler(this.chkUseEncyption_CheckedChanged);
            // 
            // btnSignClear
            // 
            this.btnSignClear.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnSignClear.Location = new System.Drawing.Point(510, 78);
            this.btnSignClear.Margin = new System.Windows.Forms.Padding(2);
            this.btnSignClear.Name = "btnSignClear";
            this.btnSignClear.Size = new System.Drawing.Size(70, 24);
            this.btnSignClear.TabIndex = 12;
            this.btnSignClear.Text = "Clear";
            this.btnSignClear.UseVisualStyleBackColor = true;
            this.btnSignClear.Click += new System.EventHandler(this.btnSignClear_Click);
            // 
            // txtEncryptionKey
            // 
            this.txtEncryptionKey.Location = new System.Drawing.Point(187, 141);
            this.txtEncryptionKey.Margin = new System.Windows.Forms.Padding(2);
            this.txtEncryptionKey.Name = "txtEncryptionKey";
            this.txtEncryptionKey.Size = new System.Drawing.Size(315, 21);
            this.txtEncryptionKey.TabIndex = 7;
            // 
            // txtSignatureInPrintedLetters
            // 
            this.txtSignatureInPrintedLetters.Location = new System.Drawing.Point(187, 114);
            this.txtSignatureInPrintedLetters.Margin = new System.Windows.Forms.Padding(2);
            this.txtSignatureInPrintedLetters.Name = "txtSignatureInPrintedLetters";
            this.txtSignatureInPrintedLetters.Size = new System.Drawing.Size(315, 21);
            this.txtSignatureInPrintedLetters.TabIndex = 7;
            // 
            // lblEncryptionKey
            // 
            this.lblEncryptionKey.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblEncryptionKey.Location = new System.Drawing.Point(13, 143);
            this.lblEncryptionKey.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblEncryptionKey.Name = "lblEncryptionKey";
            this.lblEncryptionKey.Size = new System.Drawing.Size(170, 17);
            this.lblEncryptionKey.TabIndex = 5;
            this.lblEncryptionKey.Text = "Encryption key:";
            // 
            // btnCaptureSignature
            // 
            this.btnCaptureSignature.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnCaptureSignature.Location = new System.Drawing.Point(510, 48);
            this.btnCaptureSignature.Margin = new System.Windows.Forms.Padding(2);
            this.btnCaptureSignature.Name = "btnCaptureSignature";
            this.btnCaptureSignature.Size = new System.Drawing.Size(70, 24);
            this.btnCaptureSignature.TabIndex = 6;
            this.btnCaptureSignature.Text = "Sign";
            this.btnCaptureSignature.UseVisualStyleBackColor = true;
            this.btnCaptureSignature.Click += new System.EventHandler(this.btnCaptureSignature_Click);
            // 
            // lblSignatureInPrintedLetters
            // 
            this.lblSignatureInPrintedLetters.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSignatureInPrintedLetters.Location = new System.Drawing.Point(13, 118);
            this.lblSignatureInPrintedLetters.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSignatureInPrintedLetters.Name = "lblSignatureInPrintedLetters";
            this.lblSignatureInPrintedLetters.Size = new System.Drawing.Size(170, 17);
            this.lblSignatureInPrintedLetters.TabIndex = 5;
            this.lblSignatureInPrintedLetters.Text = "Signature in printed letters:";
            // 
            // lblSignatureImageDescription
            // 
            this.lblSignatureImageDescription.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSignatureImageDescription.Location = new System.Drawing.Point(13, 22);
            this.lblSignatureImageDescription.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSignatureImageDescription.Name = "lblSignatureImageDescription";
            this.lblSignatureImageDescription.Size = new System.Drawing.Size(170, 85);
            this.lblSignatureImageDescription.TabIndex = 5;
            this.lblSignatureImageDescription.Text = "Personal signature image, fetch it from file or enter it using signature tablet";
            // 
            // btnBrowseSignature
            // 
            this.btnBrowseSignature.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnBrowseSignature.Location = new System.Drawing.Point(510, 22);
            this.btnBrowseSignature.Margin = new System.Windows.Forms.Padding(2);
            this.btnBrowseSignature.Name = "btnBrowseSignature";
            this.btnBrowseSignature.Size = new System.Drawing.Size(24, 22);
            this.btnBrowseSignature.TabIndex = 4;
            this.btnBrowseSignature.Text = "...";
            this.btnBrowseSignature.UseVisualStyleBackColor = true;
            this.btnBrowseSignature.Click += new System.EventHandler(this.btnBrowseSignature_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox2.Location = new System.Drawing.Point(187, 20);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(316, 89);
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // sigPlusNET1
            // 
            this.sigPlusNET1.Location = new System.Drawing.Point(194, 26);
            this.sigPlusNET1.Name = "sigPlusNET1";
            this.sigPlusNET1.Size = new System.Drawing.Size(302, 76);
            this.sigPlusNET1.TabIndex = 15;
            this.sigPlusNET1.Text = "sigPlusNET1";
            // 
            // frmSignatureAdmin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(677, 493);
            this.Controls.Add(this.btnAbout);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.tabControl1);
            this.Name = "frmSignatureAdmin";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Telbera Signature Administration";
            this.Load += new System.EventHandler(this.frmSignatureAdmin_Load_1);
            this.tabControl1.ResumeLayout(false);
            this.tabPersonalInformation.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.grpSystemInfo.ResumeLayout(false);
            this.grpSystemInfo.PerformLayout();
            this.grpPicture.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picPersonalPicture)).EndInit();
            this.tabSignatures.ResumeLayout(false);
            this.grpInitSignatureImage.ResumeLayout(false);
            this.grpInitSignatureImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.grpSignatureImage.ResumeLayout(false);
            this.grpSignatureImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
