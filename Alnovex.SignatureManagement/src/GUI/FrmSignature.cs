/*
 * Runs a document-signing workflow from a dialog. The user ticks steps, and Run executes them in a
 * fixed order: insert a signature image, save the document as PDF, open that PDF, then at most one
 * of check-in, approve or release. Each step marks its row with a green tick or a red X. The
 * shared flag _bProcessFailed stops the remaining steps once one fails. The checkbox handlers keep
 * the ticked steps consistent with one another. Signature images are rebuilt in a per-user AppData
 * folder from a stored signature or from the user's name, with a "preliminary" variant drawn over
 * the base image.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;
using Welralin.Fnd.Logic;
using WelralinFndWPF.Controls;
using Alnovex.SignatureManagement.Properties;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using DataAccess = JaltaRix.DataAccess;
using ObveMex;
using static JaltaRix.Globals;
using Resources = Alnovex.SignatureManagement.Properties.Resources;

namespace Alnovex.SignatureManagement.GUI
{
    public partial class FrmSignature : frmBase
    {
        /// <summary>
        /// Maps to the action string passed to CheckInExisting in PerformAction: Release becomes
        /// "RELEASE", Approve becomes "APPROVE", and Checkin becomes an empty string.
        /// </summary>
        private enum DocAction { Checkin, Approve, Release};

        private WelralinDataAccess _aData;
        private readonly IApplicationApi _applicationObject;
        private readonly WelralinGlobals _aGlobal = AGlobal;
        private string _filepathPdf = string.Empty;
        /// <summary>
        /// Set by any failing step and read by BtnSignDocumentClick to skip the later steps;
        /// nothing in this class clears it again.
        /// </summary>
        private bool _bProcessFailed;
        private const string SSuccessSymbol = "√";
        private const string SFailureSymbol = "X";
        private const int HeightMinimum = 500;
        private const int HeightExpanded = 570;
        /// <summary>
        /// Ratio of the screen's vertical DPI to 96, for example 1.5 at 144 dpi;
        /// CreateSignatureFiles divides the stored-signature watermark font size by it.
        /// </summary>
        private readonly float _kDpi = 1f;
        /// <summary>
        /// Both user fields are filled from the personal-identity query in CreateSignatureFiles;
        /// LoadSignatureFromDb depends on _userIdentity being set there first.
        /// </summary>
        private string _userName = string.Empty;
        private string _userIdentity = string.Empty;

        public FrmSignature(IApplicationApi application)
        {
            InitializeComponent();
            // Measured after InitializeComponent, because CreateGraphics needs the form's handle.
            using (var g = CreateGraphics()) { _kDpi = g.DpiY / 96.0f; }
            _applicationObject = application;
            Initialize();
            // The Excel-to-PDF options start hidden and are shown, with a taller form, only when
            // the host is not a word processor.
            grpOptions.Visible = false;
            if (_applicationObject.ApplicationType != ADDOMSOType.WORDPROCESSING)
            {
                EnableOptions();
            }
        }

        private void FrmSignatureLoad(object sender, EventArgs e)
        {
            Translate();
            // Rebuilds both signature images when the dialog opens and inserts the preliminary
            // one, so the document shows a marked signature before anything is run.
            InsertSignature(true, true);
        }

        private void Initialize()
        {
            lblDone1.Visible = false;
            lblDone2.Visible = false;
            lblDone3.Visible = false;
            lblDone4.Visible = false;
            lblDone5.Visible = false;
            lblDone6.Visible = false;
            lblLine1.Visible = false;
            lblLine2.Visible = false;
            lblLine3.Visible = false;
            lblLine4.Visible = false;
            lblLine5.Visible = false;
            lblLine6.Visible = false;
            // Blank placeholder at the signature size until CreateSignatureFiles assigns a real
            // image.
            picSignature.BackgroundImage = new Bitmap(SignatureManager.SignatureWidth, SignatureManager.SignatureHeight);

            // Runs after the handlers are wired, so restoring saved ticks also fires their
            // CheckedChanged rules.
            LoadSettings();
            Height = HeightMinimum;
        }

        private void BtnCloseClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs steps 1 to 3 in order, each only while nothing has failed. It then runs only the
        /// highest final step ticked, with Release before Approve before Check-in. If approve or
        /// release was requested and something failed after step 1 ran, the preliminary signature
        /// is reinserted, the state is reset to "Preliminary" and the document is saved. On full
        /// success Run is disabled. Any exception shows an error and leaves the dialog open.
        /// </summary>
        private void BtnSignDocumentClick(object sender, EventArgs e)
        {
            try
            {
                if (chkStep1.Checked)
                {
                    // The final, unmarked image is inserted only when approve or release follows;
                    // a plain check-in keeps the preliminary one.
                    Step1(!chkStep6.Checked && !chkStep5.Checked);
                    if (!_bProcessFailed && (chkStep6.Checked || chkStep5.Checked))
                    {
                        // The state property is written before check-in, so it is included in the
                        // saved document that PerformAction sends.
                        _applicationObject.SetStateProperty(chkStep6.Checked ? "Released" : "Approved");
                    }
                }
                if (chkStep2.Checked && !_bProcessFailed)
                {
                    Step2();
                }
                if (chkStep3.Checked && !_bProcessFailed)
                {
                    Step3();
                }
                if (!_bProcessFailed)
                {
                    if (chkStep6.Checked)
                    {
                        Step6();
                    }
                    else if (chkStep5.Checked)
                    {
                        Step5();
                    }
                    else if (chkStep4.Checked)
                    {
                        Step4();
                    }
                    if (!_bProcessFailed)
                    {
                        btnSignDocument.Enabled = false;
                    }
                    else if (chkStep6.Checked || chkStep5.Checked)
                    {
                        InsertSignature(false, true);
                        _applicationObject.SetStateProperty("Preliminary");
                        _applicationObject.EnsureSaved(null, true);
                    }
                }
                else if (chkStep1.Checked && (chkStep6.Checked || chkStep5.Checked))
                {
                    InsertSignature(false, true);
                    _applicationObject.SetStateProperty("Preliminary");
                    _applicationObject.EnsureSaved(null, true);
                }
                // Repaints the tick and X markers before the two-second pause; the sleep blocks
                // the UI thread, so without Update the results might not appear before the dialog
                // closes.
                Update();
                Thread.Sleep(2000);
                btnClose.PerformClick();
            }
            catch (Exception exception)
            {
                WelralinDialog.ShowMessage(string.Format(Resources.signError_Text, exception.Message), icon: WelralinDialog.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Inserts the final image when preliminary is false, otherwise the preliminary one; the
        /// row shows the outcome.
        /// </summary>
        private void Step1(bool preliminary)
        {
            if (InsertSignature(true, preliminary))
            {
                lblDone1.Text = SSuccessSymbol;
                lblDone1.ForeColor = Color.Green;
            }
            else
            {
                lblDone1.Text = SFailureSymbol;
                lblDone1.ForeColor = Color.Red;
                _bProcessFailed = true;
            }
            lblLine1.Visible = true;
            lblDone1.Visible = true;
        }

        private void Step2()
        {
            if (GeneratePdf())
            {
                lblDone2.Text = SSuccessSymbol;
                lblDone2.ForeColor = Color.Green;
            }
            else
            {
                lblDone2.Text = SFailureSymbol;
                lblDone2.ForeColor = Color.Red;
                _bProcessFailed = true;
            }
            lblLine2.Visible = true;
            lblDone2.Visible = true;
        }

        private void Step3()
        {
            if (ShowPdf())
            {
                lblDone3.Text = SSuccessSymbol;
                lblDone3.ForeColor = Color.Green;
            }
            else
            {
                lblDone3.Text = SFailureSymbol;
                lblDone3.ForeColor = Color.Red;
                _bProcessFailed = true;
            }
            lblLine3.Visible = true;
            lblDone3.Visible = true;
        }

        private void Step4()
        {
            if (PerformAction(DocAction.Checkin))
            {
                lblDone4.Text = SSuccessSymbol;
                lblDone4.ForeColor = Color.Green;
            }
            else
            {
                lblDone4.Text = SFailureSymbol;
                lblDone4.ForeColor = Color.Red;
                _bProcessFailed = true;
            }
            lblLine4.Visible = true;
            lblDone4.Visible = true;
        }

        private void Step5()
        {
            if (PerformAction(DocAction.Approve))
            {
                lblDone5.Text = SSuccessSymbol;
                lblDone5.ForeColor = Color.Green;
            }
            else
            {
                lblDone5.Text = SFailureSymbol;
                lblDone5.ForeColor = Color.Red;
                _bProcessFailed = true;
            }
            lblLine5.Visible = true;
            lblDone5.Visible = true;
        }

        /// <summary>
        /// Release also marks the Approve row with the same outcome, since ticking Release forces
        /// Approve on as well.
        /// </summary>
        private void Step6()
        {
            if (PerformAction(DocAction.Release))
            {
                lblDone6.Text = SSuccessSymbol;
                lblDone6.ForeColor = Color.Green;
                lblDone5.Text = SSuccessSymbol;
                lblDone5.ForeColor = Color.Green;
            }
            else
            {
                lblDone6.Text = SFailureSymbol;
                lblDone6.ForeColor = Color.Red;
                _bProcessFailed = true;
                lblDone5.Text = SFailureSymbol;
                lblDone5.ForeColor = Color.Red;
            }
            lblLine6.Visible = true;
            lblDone6.Visible = true;
            lblLine5.Visible = true;
            lblDone5.Visible = true;
        }

        /// <summary>
        /// Returns false without touching the document when the folder check or the image creation
        /// fails. Otherwise it asks the host to insert file2 (preliminary) or file1 (final).
        /// </summary>
        private bool InsertSignature(bool load, bool preliminary)
        {
            var applicationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var folder = Path.Combine(applicationPath, "Telbera", "Signatures");
            var file1 = Path.Combine(folder, "Image.jpg");
            var file2 = Path.Combine(folder, "ImagePreliminary.jpg");
            if (!CheckTempFolder(folder, file1, file2)) return false;
            load = load || !File.Exists(file1) || !File.Exists(file2);
            if (load)
            {
                if (!CreateSignatureFiles(file1, file2)) return false;
            }
            _applicationObject.InsertSignature(preliminary ? file2 : file1);
            return true;
        }

        /// <summary>
        /// Proves the folder is writable by writing and deleting a test file, then removes both old
        /// signature images. Any exception is logged as a warning and shown to the user, and the
        /// method returns false.
        /// </summary>
        private bool CheckTempFolder(string folder, string file1, string file2)
        {
            var bRetval = false;

            var testFile = folder + @"\Testfile.txt";

            try
            {
                Directory.CreateDirectory(folder);
                using (var sw = new StreamWriter(testFile)) sw.Write("It works!");
                if (File.Exists(testFile)) File.Delete(testFile);
                if (File.Exists(file1)) File.Delete(file1);
                if (File.Exists(file2)) File.Delete(file2);
                bRetval = true;
            }
            catch (Exception ex)
            {
                var error = string.Format(Resources.signTemporaryPathError, folder, ex.Message);
                WelralinDebug.Instance.WriteLine(error, WELRALINTraceStatus.Warning);
                WelralinDialog.ShowMessage(error, icon: WelralinDialog.MessageBoxIcon.Error);
            }

            return bRetval;
        }

        private bool GeneratePdf()
        {
            // For word-processing documents the options are hidden and optEntireWorkbook stays
            // unchecked, so false is passed.
            return _applicationObject.SaveAsPdf(optEntireWorkbook.Checked);
        }

        /// <summary>
        /// Hands the derived PDF path to Process.Start; fails when the PDF from step 2 is not
        /// there.
        /// </summary>
        private bool ShowPdf()
        {
            var success = true;
            if (PdfExists())
            {
                Process.Start(_filepathPdf);
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Derives the PDF path once and caches it for the dialog's lifetime, for example
        /// C:\Docs\Report.xlsx becomes C:\Docs\Report.PDF.
        /// </summary>
        private bool PdfExists()
        {
            var exists = false;

            if (_filepathPdf == "")
            {
                _filepathPdf = _applicationObject.FileName(null, true);
                _filepathPdf = Path.ChangeExtension(_filepathPdf, "PDF");
            }

            if (File.Exists(_filepathPdf))
            {
                exists = true;
            }

            return exists;
        }

        /// <summary>
        /// Only steps 1 to 4 are restored, and only the exact value "Yes" ticks a box; Approve and
        /// Release always start unticked. Step 4 is read last, so when it is "Yes" its handler
        /// ticks and locks steps 1 and 2 and clears step 3.
        /// </summary>
        private void LoadSettings()
        {
            chkStep1.Checked = ("Yes" == WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step1", false));
            chkStep2.Checked = ("Yes" == WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step2", false));
            chkStep3.Checked = ("Yes" == WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step3", false));
            chkStep4.Checked = ("Yes" == WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step4", false));
        }

        private void ChkStep2CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opening the PDF cannot be combined with approve or release. Clearing those boxes runs
        /// their unticked branches, which re-enable step 4.
        /// </summary>
        private void ChkStep3CheckedChanged(object sender, EventArgs e)
        {
            if (chkStep3.Checked)
            {
                chkStep5.Checked = false;
                chkStep6.Checked = false;
            }
        }
 
        /// <summary>
        /// Approve requires signature, PDF and check-in, and excludes opening the PDF. Ticking step
        /// 4 here also runs ChkStep4CheckedChanged when it was unticked. When unticked, only step 4
        /// is re-enabled; steps 1 to 3 stay locked until step 4 is unticked, whose handler frees
        /// them.
        /// </summary>
        private void ChkStep5CheckedChanged(object sender, EventArgs e)
        {
            if (chkStep5.Checked)
            {
                chkStep1.Checked = true;
                chkStep2.Checked = true;
                chkStep3.Checked = false;
                chkStep4.Checked = true;
                chkStep1.Enabled = false;
                chkStep2.Enabled = false;
                chkStep3.Enabled = false;
                chkStep4.Enabled = false;
            }
            else
            {
                chkStep4.Enabled = true;
            }
        }

        /// <summary>
        /// Release implies Approve, so ticking step 5 here also runs ChkStep5CheckedChanged.
        /// Unticking Release also unticks Approve, and that branch re-enables step 4.
        /// </summary>
        private void ChkStep6CheckedChanged(object sender, EventArgs e)
        {
            if (chkStep6.Checked)
            {
                chkStep1.Checked = true;
                chkStep2.Checked = true;
                chkStep3.Checked = false;
                chkStep4.Checked = true;
                chkStep5.Checked = true;
                chkStep1.Enabled = false;
                chkStep2.Enabled = false;
                chkStep3.Enabled = false;
                chkStep4.Enabled = false;
                chkStep5.Enabled = false;
            }
            else
            {
                chkStep5.Checked = false;
                chkStep4.Enabled = true;
                chkStep5.Enabled = true;
            }
        }

        /// <summary>
        /// Check-in requires the signature and the PDF, and excludes opening the PDF; all three are
        /// locked while it is ticked.
        /// </summary>
        private void ChkStep4CheckedChanged(object sender, EventArgs e)
        {

            if (chkStep4.Checked)
            {
                chkStep1.Checked = true;
                chkStep2.Checked = true;
                chkStep3.Checked = false;          
                chkStep1.Enabled = false;
                chkStep2.Enabled = false;
                chkStep3.Enabled = false;
            }
            else
            {
                chkStep1.Enabled = true;
                chkStep2.Enabled = true;
                chkStep3.Enabled = true;
            }
        }

        private string LoadSignatureFromDb()
        {
            var info = SignatureEditorDataContext.LoadUserMediaItemInfo(_userIdentity);
            // A media text of 80 characters or fewer counts as no stored signature, so the caller
            // falls back to drawing the user's name.
            if (info != null && info.MEDIA_TEXT.Length > 80) return info.MEDIA_TEXT;
            return null;
        }

        /// <summary>
        /// Looks up the current user's name and identity, then writes two images: the unmarked
        /// signature to original and a copy with a red rotated preliminary text to preliminary. A
        /// failed or empty query shows an error and returns false. Exceptions from the
        /// stored-signature branch are not caught here.
        /// </summary>
        private bool CreateSignatureFiles(string original, string preliminary)
        {
            var bRetval = false;

            if (_aData == null) _aData = _aGlobal._gDbAccess;
            _aData.Parameters.Clear();
            var ifsApp = AGlobal._gConnection.AppOwner;
            var oraUser = AGlobal._gConnection.UserID;
            // The SQL text comes from a resource whose {IFSAPP} and {USERID} placeholders are
            // replaced with the connection's application owner and user ID.
            var sqlText = Welralin.Fnd.Logic.Properties.Resources.SelectPersIdentity.Replace("{IFSAPP}", ifsApp).Replace("{USERID}", oraUser);
            using (var dt = _aData.RunSQLQuery(sqlText))
            {
                if (!_aData.DataAccess._result.Success || dt == null || dt.Rows.Count == 0)
                {
                    WelralinDebug.Instance.WriteLine(_aData.DataAccess._result.LastErrorMessage, WELRALINTraceStatus.Error);
                    WelralinDialog.ShowMessage(Resources.errorPersonalInfo, icon: WelralinDialog.MessageBoxIcon.Error);
                    return bRetval;
                }
                // Only the first row of the result is used.
                _userName = dt.Rows[0]["PERS_NAME"].ToString();
                _userIdentity = dt.Rows[0]["PERS_ORACLE_USER"].ToString();
            }

            var mediaText = LoadSignatureFromDb();
            var saved = !string.IsNullOrEmpty(mediaText);

            WelralinFile.CreateFolder(Path.GetDirectoryName(original));
            if (saved)
            {
                picSignature.BackgroundImage = SignatureManager.GetSignatureImage(mediaText);
                picSignature.BackgroundImage.Save(original);
                // The watermark is drawn on a fresh copy loaded from the saved file, so the
                // picture box keeps showing the unmarked signature.
                using (var source = Image.FromFile(original))
                {
                    using (var g = Graphics.FromImage(source))
                    {
                        g.RotateTransform(-20);
                        // Font size 42 scaled down by DPI, for example 28 at 144 dpi. With a
                        // 600-pixel-wide image the text starts at x = (600 - 425) / 2 = 87.5, in
                        // the rotated coordinate space.
                        using (var font = new Font("Microsoft Sans Serif", 42 / _kDpi))
                        {
                            g.DrawString(Resources.signPreliminary_Text, font, new SolidBrush(Color.Red), (picSignature.BackgroundImage.Width - 425) / 2F, picSignature.BackgroundImage.Height - 35);
                        }
                    }
                    source.Save(preliminary);
                }
            }
            else
            {
                try
                {
                    picSignature.BackgroundImage = SignatureManager.CreateSignatureImage(out var textSize, out var fontSize, _userName);
                    picSignature.BackgroundImage.Save(original);
                    // Unlike the stored branch, this draws on the picture box's own image after
                    // the original was saved, so the dialog ends up showing the marked version.
                    using (var g = Graphics.FromImage(picSignature.BackgroundImage))
                    {
                        g.RotateTransform(-20);
                        using (var font = new Font("Microsoft Sans Serif", fontSize*2))
                        {
                            g.DrawString(Resources.signPreliminary_Text, font, new SolidBrush(Color.Red), (picSignature.BackgroundImage.Width - textSize.Width) / 2F, picSignature.BackgroundImage.Height - textSize.Height);
                        }
                    }
                    picSignature.BackgroundImage.Save(preliminary);
                    saved = true;
                }
                catch (Exception ex)
                {
                    var exception = ex.Message;
                    if (ex.InnerException != null) exception += "\nInner exception: " + ex.InnerException.Message;
                    WelralinDebug.Instance.WriteLine(string.Format("Create signature error. Exception thrown: {0}", exception), WELRALINTraceStatus.Error);
                    saved = false;
                }
            }
            return saved;
        }

        /// <summary>
        /// Replaces the designer's texts with resource strings; on failure it shows the message and
        /// rethrows to the caller.
        /// </summary>
        public override void Translate()
        {
            try
            {
                Text = Resources.signCaption_Text;
                btnClose.Text = Resources.signClose_Text;
                btnSignDocument.Text = Resources.btnRun_Text;
                grpWorkFlow.Text = Resources.signGrpWorkflow_Text;
                grpPreview.Text = Resources.signGrpPreview_Text;
                grpFinalSteps.Text = Resources.signGrpFinalize_Text;
                grpSignature.Text = Resources.signGrpSignature_Text;
                lblSignInformation.Text = Resources.signInfo_Text;
                lblSign.Text = Resources.signInfoInitial_Text;
                chkStep1.Text = Resources.signWorkFlowStep1_Text;
                chkStep2.Text = Resources.signWorkFlowStep2_Text;
                chkStep3.Text = Resources.signWorkFlowStep3_Text;
                chkStep4.Text = Resources.signWorkFlowStep4_Text;
                chkStep5.Text = Resources.signWorkFlowStep5_Text;
                chkStep6.Text = Resources.signWorkFlowStep6_Text;
                optEntireWorkbook.Text = Resources.optEntireWorkbook_Text;
                optActiveWorksheet.Text = Resources.optActiveWorksheet_Text;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Builds the document key from the document's custom properties, then saves and closes the
        /// document before check-in. On failure it reopens the document from the same path and
        /// shows the action and the error. On success the document is left closed.
        /// </summary>
        private bool PerformAction(DocAction action)
        {
            var filepathInput = _applicationObject.FileName(null, true);
            var extension = Path.GetExtension(filepathInput) ?? string.Empty;
            var doc = new WelralinDocumentInfo
                          {
                              Class = AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                              No = AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                              Sheet = AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                              Rev = AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                              LocalFileName = Path.GetFileName(filepathInput),
                              LocalPath = Path.GetDirectoryName(filepathInput),
                              FileExt = extension.Substring(1).ToUpper(),
                              ViewExt = "PDF",
                              Type = "ORIGINAL",
                              LuName = "DocTitle"
                          };
            if (AGlobal._docProp.PropertyCollection.Item("Welralin_DocFormatSize") != null)
            {
                doc.FormatSize = AGlobal._docProp.PropertyCollection.Item("Welralin_DocFormatSize").Value.ToString();
            }
            // Falls back to DOC_FORMAT_SIZE only when Welralin_DocFormatSize is absent or empty.
            if (string.IsNullOrEmpty(doc.FormatSize) && AGlobal._docProp.PropertyCollection.Item("DOC_FORMAT_SIZE") != null)
            {
                doc.FormatSize = AGlobal._docProp.PropertyCollection.Item("DOC_FORMAT_SIZE").Value.ToString();
            }
            var objDataAccess = new DataAccess();
            AGlobal._gConnection.DBLocale = "en-US";
            _applicationObject.EnsureSaved(null, true);
            _applicationObject.Close(null);
            if (!objDataAccess.CheckInExisting(doc, action == DocAction.Release ? "RELEASE" : action == DocAction.Approve ? "APPROVE" : string.Empty, true, out bool _))
            {
                _applicationObject.OpenDocument(filepathInput, false);
                WelralinDialog.ShowMessage(string.Format(Resources.errorProcessDocument, action, objDataAccess.GetLastError()), icon: WelralinDialog.MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the Excel-to-PDF choice and grows the form from 500 to 570 pixels to make room for
        /// it.
        /// </summary>
        private void EnableOptions()
        {
            grpOptions.Visible = true;
            Height = HeightExpanded;
        }
    }
}
