/*
 * Drives a dialog that signs the open document in a host application, can save and open a PDF
 * copy, and can check the document in with no state, an approved state or a released state. Six
 * step check boxes feed ProcessDocument, which runs the chosen steps in order and skips the later
 * ones after the first failure. Each step reports through a private state setter that raises
 * change notifications for that step's line, symbol, color and result visibility. The signature
 * image comes from CreateSignatureFiles: it reads the current user's name and identity with a
 * database query, then either decodes a stored signature or draws one from the name, and writes an
 * original and a copy marked as preliminary to a folder under the user's application data. The
 * check box setters depend on each other, so choosing a later step checks and locks earlier ones,
 * and a failed final signing puts the document back to the preliminary image and state.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Globals;
using Welralin.Fnd.Library;

using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;

using JaltaRix;
using JaltaRix.ApplicationAPI;
using DataAccess = JaltaRix.DataAccess;

using ObveMex;

using Alnovex.SignatureManagement.Properties;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using LogicResources = Welralin.Fnd.Logic.Properties.Resources;

namespace Alnovex.SignatureManagement.ViewModels {
    public partial class ProcessSignatureViewModel : INotifyPropertyChanged {
        #region Members

        /// <summary>
        /// Symbols shown beside a step once it has a result: the first for success, the second for
        /// failure.
        /// </summary>
        private const string
            SSuccessSymbol = "√", SFailureSymbol = "X";

        /// <summary>
        /// Shared global object. CreateSignatureFiles borrows its database access, and
        /// CheckInDocument reads document properties through the same kind of global.
        /// </summary>
        private readonly WelralinGlobals _aGlobal = Globals.AGlobal;

        /// <summary>
        /// Host application wrapper used for every document action: inserting the signature,
        /// setting state properties, saving, PDF export, closing and reopening.
        /// </summary>
        private readonly IApplicationApi _applicationObject;
        /// <summary>
        /// Null until CreateSignatureFiles first runs, which copies in the shared database access
        /// and reuses it on later calls.
        /// </summary>
        private WelralinDataAccess _aData;

        private ICommand _performCommand;

        /// <summary>
        /// Checked and Enabled flags for the six step boxes. Every box starts enabled, and the
        /// setters below lock boxes when a later step implies the earlier ones.
        /// </summary>
        private bool _step1Checked, _step2Checked, _step3Checked,
                      _step4Checked, _step5Checked, _step6Checked,
                      _step1Enabled = true, _step2Enabled = true, _step3Enabled = true,
                      _step4Enabled = true, _step5Enabled = true, _step6Enabled = true;

        /// <summary>
        /// Progress of each step, changed only by ProcessDocument through the private StepN State
        /// setters.
        /// </summary>
        private StepState _step1State, _step2State, _step3State,
                          _step4State, _step5State, _step6State;

        /// <summary>
        /// _filepathPdf stays empty until PdfExists derives it. User name and identity are filled
        /// from the first row of the personal-data query in CreateSignatureFiles.
        /// </summary>
        private string _filepathPdf = string.Empty, _userName = string.Empty, _userIdentity = string.Empty;

#pragma warning disable CA2000 // Dispose objects before losing scope
        /// <summary>
        /// Blank image of the signature size. The preview shows it until CreateSignatureFiles
        /// replaces it with the decoded or generated signature.
        /// </summary>
        private Bitmap _picture = new Bitmap(SignatureManager.SignatureWidth, SignatureManager.SignatureHeight);
#pragma warning restore CA2000 // Dispose objects before losing scope

        /// <summary>
        /// PublishPartPdf starts true. Its negation is what reaches SaveAsPdf, so by default
        /// SaveAsPdf receives false.
        /// </summary>
        private bool _processSucceeded, _publishPartPdf = true;

        #endregion
        #region Constructor

        /// <summary>
        /// Restores the saved box choices first, then inserts the preliminary image (load and
        /// preliminary both true). It then raises Picture so the preview shows the bitmap made
        /// during that insertion rather than the blank one.
        /// </summary>
        public ProcessSignatureViewModel(IApplicationApi application) {
            _applicationObject = application;

            LoadSettings();

            InsertSignature(true, true);
            RaisePropertyChanged("Picture");
        }

        #endregion

        #region Properties

        public ADDOMSOType ApplicationType {
            get { return _applicationObject.ApplicationType; }
        }

        #region "State and symbol properties

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed between
        /// the check and the call cannot cause a call on null.
        /// </summary>
        void RaisePropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set by the owning window. ProcessDocument calls it without a check at the end, so it
        /// must be assigned before PerformCommand is executed.
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance,
        /// which runs ProcessDocument.
        /// </summary>
        public ICommand PerformCommand {
            get { return _performCommand ?? (_performCommand = new RelayCommand(ProcessDocument)); }
        }

        /// <summary>
        /// Step one inserts the signature. While step four is checked, Step1Enabled is false, so
        /// the user cannot uncheck it.
        /// </summary>
        public bool Step1Checked {
            get { return _step1Checked; }
            set {
                if(_step1Checked!=value) {
                    _step1Checked = value;
                    RaisePropertyChanged("Step1Checked");
                }
            }
        }

        public bool Step1Enabled {
            get { return _step1Enabled; }
            set {
                if(_step1Enabled!=value) {
                    _step1Enabled = value;
                    RaisePropertyChanged("Step1Enabled");
                }
            }
        }


        /// <summary>
        /// Write-only and private, so only ProcessDocument changes progress. Each real change
        /// raises the four derived display properties so the whole row updates together; setting
        /// the same state again raises nothing.
        /// </summary>
        StepState Step1State {
            set {
                if(_step1State!=value) {
                    _step1State = value;
                    RaisePropertyChanged("Step1LineVisible");
                    RaisePropertyChanged("Step1Symbol");
                    RaisePropertyChanged("Step1Color");
                    RaisePropertyChanged("Step1ResultVisible");
                }
            }
        }

        /// <summary>
        /// The derived getters compare against the StepState order. The line shows once the state
        /// is past NotStarted, the result once past Started, and the success symbol with the green
        /// brush once past Failed; anything up to Failed gives the failure symbol in red. Steps two
        /// to six repeat the same pattern.
        /// </summary>
        public Visibility Step1LineVisible {
            get { return _step1State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step1ResultVisible {
            get { return _step1State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step1Symbol {
            get { return _step1State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step1Color {
            get { return _step1State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        public bool Step2Checked {
            get { return _step2Checked; }
            set {
                if(_step2Checked!=value) {
                    _step2Checked = value;
                    RaisePropertyChanged("Step2Checked");
                }
            }
        }

        public bool Step2Enabled {
            get { return _step2Enabled; }
            set {
                if(_step2Enabled!=value) {
                    _step2Enabled = value;
                    RaisePropertyChanged("Step2Enabled");
                }
            }
        }

        StepState Step2State {
            set {
                if(_step2State!=value) {
                    _step2State = value;
                    RaisePropertyChanged("Step2LineVisible");
                    RaisePropertyChanged("Step2Symbol");
                    RaisePropertyChanged("Step2Color");
                    RaisePropertyChanged("Step2ResultVisible");
                }
            }
        }

        public Visibility Step2LineVisible {
            get { return _step2State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step2ResultVisible {
            get { return _step2State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step2Symbol {
            get { return _step2State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step2Color {
            get { return _step2State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        public bool Step3Checked {
            get { return _step3Checked; }
            set {
                if(_step3Checked!=value) {
                    _step3Checked = value;
                    RaisePropertyChanged("Step3Checked");
                }
            }
        }

        public bool Step3Enabled {
            get { return _step3Enabled; }
            set {
                if(_step3Enabled!=value) {
                    _step3Enabled = value;
                    RaisePropertyChanged("Step3Enabled");
                }
            }
        }

        StepState Step3State {
            set {
                if(_step3State!=value) {
                    _step3State = value;
                    RaisePropertyChanged("Step3LineVisible");
                    RaisePropertyChanged("Step3Symbol");
                    RaisePropertyChanged("Step3Color");
                    RaisePropertyChanged("Step3ResultVisible");
                }
            }
        }

        public Visibility Step3LineVisible {
            get { return _step3State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step3ResultVisible {
            get { return _step3State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step3Symbol {
            get { return _step3State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step3Color {
            get { return _step3State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        /// <summary>
        /// Check-in implies signing and saving a PDF but not opening it. Checking this box sets
        /// steps one and two, clears step three and locks all three. Unchecking only unlocks them
        /// and leaves their values as they are.
        /// </summary>
        public bool Step4Checked {
            get { return _step4Checked; }
            set {
                if(_step4Checked!=value) {
                    _step4Checked = value;
                    RaisePropertyChanged("Step4Checked");
                    if(_step4Checked) {
                        Step1Checked = Step2Checked = true;
                        Step3Checked = false;
                    }
                    Step1Enabled = Step2Enabled = Step3Enabled = !_step4Checked;
                }
            }
        }

        public bool Step4Enabled {
            get { return _step4Enabled; }
            set {
                if(_step4Enabled!=value) {
                    _step4Enabled = value;
                    RaisePropertyChanged("Step4Enabled");
                }
            }
        }

        StepState Step4State {
            set {
                if(_step4State!=value) {
                    _step4State = value;
                    RaisePropertyChanged("Step4LineVisible");
                    RaisePropertyChanged("Step4Symbol");
                    RaisePropertyChanged("Step4Color");
                    RaisePropertyChanged("Step4ResultVisible");
                }
            }
        }

        public Visibility Step4LineVisible {
            get { return _step4State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step4ResultVisible {
            get { return _step4State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step4Symbol {
            get { return _step4State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step4Color {
            get { return _step4State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        /// <summary>
        /// Unlike the setters above, the cascade runs on every assignment, even when the value is
        /// unchanged. Checking forces step four on, which sets steps one to three in turn, and
        /// locks step four. Unchecking unlocks step four but leaves it checked.
        /// </summary>
        public bool Step5Checked {
            get { return _step5Checked; }
            set {
                if(_step5Checked!=value) {
                    _step5Checked = value;
                    RaisePropertyChanged("Step5Checked");
                }
                if(_step5Checked) {
                    Step4Checked = true;
                }
                Step4Enabled = !_step5Checked;
            }
        }

        public bool Step5Enabled {
            get { return _step5Enabled; }
            set {
                if(_step5Enabled!=value) {
                    _step5Enabled = value;
                    RaisePropertyChanged("Step5Enabled");
                }
            }
        }

        StepState Step5State {
            set {
                if(_step5State!=value) {
                    _step5State = value;
                    RaisePropertyChanged("Step5LineVisible");
                    RaisePropertyChanged("Step5Symbol");
                    RaisePropertyChanged("Step5Color");
                    RaisePropertyChanged("Step5ResultVisible");
                }
            }
        }

        public Visibility Step5LineVisible {
            get { return _step5State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step5ResultVisible {
            get { return _step5State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step5Symbol {
            get { return _step5State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step5Color {
            get { return _step5State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        /// <summary>
        /// Step six carries step five along in both directions and locks it while checked. Example:
        /// checking step six sets step five, which sets step four, which sets steps one and two,
        /// clears step three and disables steps one to five. Unchecking step six clears step five
        /// and re-enables steps four and five, while step four stays checked and steps one to three
        /// stay locked.
        /// </summary>
        public bool Step6Checked {
            get { return _step6Checked; }
            set {
                if(_step6Checked!=value) {
                    _step6Checked = value;
                    RaisePropertyChanged("Step6Checked");
                }
                Step5Checked = _step6Checked;
                Step5Enabled = !_step6Checked;
            }
        }

        public bool Step6Enabled {
            get { return _step6Enabled; }
            set {
                if(_step6Enabled!=value) {
                    _step6Enabled = value;
                    RaisePropertyChanged("Step6Enabled");
                }
            }
        }

        StepState Step6State {
            set {
                if(_step6State!=value) {
                    _step6State = value;
                    RaisePropertyChanged("Step6LineVisible");
                    RaisePropertyChanged("Step6Symbol");
                    RaisePropertyChanged("Step6Color");
                    RaisePropertyChanged("Step6ResultVisible");
                }
            }
        }

        public Visibility Step6LineVisible {
            get { return _step6State > StepState.NotStarted ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility Step6ResultVisible {
            get { return _step6State > StepState.Started ? Visibility.Visible : Visibility.Hidden; }
        }

        public string Step6Symbol {
            get { return _step6State > StepState.Failed ? SSuccessSymbol : SFailureSymbol; }
        }

        public Brush Step6Color {
            get { return _step6State > StepState.Failed ? Brushes.Green : Brushes.Red; }
        }

        /// <summary>
        /// Visible only for the WORD and EXCEL application types. Other hosts get Hidden rather
        /// than Collapsed, so the options keep their layout space.
        /// </summary>
        public Visibility PdfOptionsVisibility {
            get {
                return ApplicationType == ADDOMSOType.WORD || ApplicationType == ADDOMSOType.EXCEL
                           ? Visibility.Visible
                           : Visibility.Hidden;
            }
        }

        /// <summary>
        /// ProcessDocument sets this only on the path where steps one to three did not fail. After
        /// an early failure it keeps its previous value.
        /// </summary>
        public bool ProcessSucceeded {
            get { return _processSucceeded; }
            set {
                if(_processSucceeded!=value) {
                    _processSucceeded = value;
                    RaisePropertyChanged("ProcessSucceeded");
                }
            }
        }

        /// <summary>
        /// Encodes the current bitmap afresh on every read. Raising Picture is therefore enough to
        /// refresh the preview after _picture is replaced or drawn on.
        /// </summary>
        public BitmapImage Picture {
            get { return ConvertToBitmapImage(_picture); }
        }

        public bool PublishPartPdf {
            get { return _publishPartPdf; }
            set {
                if(_publishPartPdf!=value) {
                    _publishPartPdf = value;
                    RaisePropertyChanged("PublishPartPdf");
                }
            }
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// Reads only steps one to four from the current user's registry; any value other than
        /// "Yes" means unchecked. Step four is read last, so when it is on its setter overrides the
        /// three values just read: steps one and two become checked and step three cleared.
        /// </summary>
        private void LoadSettings() {
            Step1Checked = WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step1", false) == "Yes";
            Step2Checked = WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step2", false) == "Yes";
            Step3Checked = WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step3", false) == "Yes";
            Step4Checked = WelralinRegistry.ReadCurrentUser("SignatureInfo", "Step4", false) == "Yes";
        }

        /// <summary>
        /// Returns false without touching the document when the folder cannot be prepared or the
        /// image files cannot be made. Otherwise it inserts the preliminary image when preliminary
        /// is true, and the original image when it is false.
        /// </summary>
        private bool InsertSignature(bool load, bool preliminary) {
            // Both images live in a fixed subfolder of the user's roaming application data.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Telbera\Signatures");
            string tempfileOriginal = Path.Combine(folder, "Image.jpg");
            string tempfilePreliminary = Path.Combine(folder, "ImagePreliminary.jpg");

            if (!CheckTempFolder(folder, tempfileOriginal, tempfilePreliminary)) {
                return false;
            }

            // A missing image at either path forces regeneration even when the caller passed load
            // false, because the insertion below needs the chosen file on disk.
            load |= !File.Exists(tempfileOriginal) || !File.Exists(tempfilePreliminary);

            if (load && !CreateSignatureFiles(tempfileOriginal, tempfilePreliminary)) {
                return false;
            }

            _applicationObject.InsertSignature(preliminary ? tempfilePreliminary : tempfileOriginal);

            return true;
        }

        /// <summary>
        /// Checks that the folder exists and is writable by creating and deleting a test file, then
        /// deletes both old signature images so fresh ones get written. Any exception along the way
        /// is logged as an error, shown to the user with the folder and message, and makes the
        /// result false.
        /// </summary>
        private bool CheckTempFolder(string folder, string file1, string file2) {
            bool success = false;
            string testfile = folder + @"\Testfile.txt";
            try {
                Directory.CreateDirectory(folder);

                using (StreamWriter sw = new StreamWriter(testfile)) {
                    sw.Write("It works!");
                }

                if (File.Exists(testfile)) {
                    File.Delete(testfile);
                }

                if (File.Exists(file1)) {
                    File.Delete(file1);
                }

                if (File.Exists(file2)) {
                    File.Delete(file2);
                }

                success = true;
            }
            catch (Exception e) {
                string errorText = string.Format(Resources.signTemporaryPathError, folder, e.Message);
                WelralinDebug.Instance.WriteLine(errorText, WELRALINTraceStatus.Error);
                WelralinDialog.ShowMessage(errorText);
            }
            return success;
        }

        /// <summary>
        /// Looks up the user's personal data, then writes the original signature to original and a
        /// copy with red preliminary text to preliminary. Returns false when the lookup fails or a
        /// generated signature cannot be drawn.
        /// </summary>
        private bool CreateSignatureFiles(String original, String preliminary) {
            if (_aData == null) {
                _aData = _aGlobal._gDbAccess;
            }

            // Clears parameters left by earlier queries, since the query below carries its values
            // inline in the SQL text.
            _aData.Parameters.Clear();

            string appOwner = Globals.AGlobal._gConnection.AppOwner;
            // The user id is spliced into the SQL text, so single quotes are doubled: ab'c becomes
            // ab''c. A null id becomes an empty string.
            string userId = (Globals.AGlobal._gConnection.UserID ?? string.Empty).Replace("'", "''");

            string sqlTemplate;
            // Versions 7.1 and 8 share one query template and version 9 has its own. Every other
            // version value uses the third template. All three get the same owner and user
            // substitutions.
            if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFSVersion71 || Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFSVersion8) {
                sqlTemplate = LogicResources.SelectPersIdentity.Replace("{IFSAPP}", appOwner).Replace("{USERID}", userId);
            }
            else if (Globals.AGlobal._gConnection.IFSVersion == ADDOIFSVersion.IFSVersion9) {
                sqlTemplate = LogicResources.SelectPersIdentityInfo9.Replace("{IFSAPP}", appOwner).Replace("{USERID}", userId);
            }
            else {
                sqlTemplate = LogicResources.SelectPersIdentityInfoIfs10.Replace("{IFSAPP}", appOwner).Replace("{USERID}", userId);
            }

            using (DataTable personalData = _aData.RunSQLQuery(sqlTemplate)) {
                // A successful query with no row counts as a failure. Only the first row is read.
                if (_aData.DataAccess._result.Success && personalData.Rows.Count > 0) {
                    _userName = personalData.Rows[0]["PERS_NAME"].ToString();
                    _userIdentity = personalData.Rows[0]["PERS_ORACLE_USER"].ToString();
                }
                else {
                    WelralinDebug.Instance.WriteLine(_aData.DataAccess._result.LastErrorMessage, WELRALINTraceStatus.Warning);
                    WelralinDialog.ShowMessage(Resources.errorPersonalInfo);
                    return false;
                }
            }

            // The stored signature is looked up by the identity just read, so this call must come
            // after the query.
            string imageBit = LoadSignatureFromDb();
            bool existingSignature = !string.IsNullOrEmpty(imageBit);

            WelralinFile.CreateFolder(Path.GetDirectoryName(original));

            if (existingSignature) {
                // Stored signature: _picture keeps the unmarked image. The marked copy is drawn on
                // a reload of the saved original file and saved separately.
                _picture = new Bitmap(SignatureManager.GetSignatureImage(imageBit));
                _picture.Save(original);
                using (Image image = Image.FromFile(original)) {
                    using (Graphics g = Graphics.FromImage(image)) {
                        // RotateTransform takes degrees, so the text is tilted 20 degrees
                        // counter-clockwise, and the drawing position is given in the rotated
                        // coordinates.
                        g.RotateTransform(-20.0f);
                        using (Font font = new Font("Microsoft Sans Serif", 42)) {
                            g.DrawString(Resources.signPreliminary_Text, font, new SolidBrush(Color.Red),
                                         (_picture.Width - 425f) / 2f, _picture.Height - 35f);
                        }
                    }
                    image.Save(preliminary);
                }
            }
            else {
                try {
                    // Generated signature: the user name is drawn into a new image, and the
                    // generator's out values set the size and position of the preliminary text.
                    // Here the text is drawn onto _picture itself after the original is saved, so
                    // the preview shows the marked version, unlike the stored-signature branch.
                    _picture = new Bitmap(SignatureManager.CreateSignatureImage(out SizeF theSize, out float rotationRadian, _userName));
                    _picture.Save(original);
                    using (Graphics g = Graphics.FromImage(_picture)) {
                        g.RotateTransform(-20.0f);
                        using (Font font = new Font("Microsoft Sans Serif", rotationRadian * 2)) {
                            g.DrawString(Resources.signPreliminary_Text, font, new SolidBrush(Color.Red),
                                         (_picture.Width - theSize.Width) / 2, _picture.Height - theSize.Height);
                        }
                    }
                    _picture.Save(preliminary);
                    existingSignature = true;
                }
                catch (Exception ex) {
                    string exError = ex.Message;
                    if (ex.InnerException != null) {
                        exError += "\nInner exception: " + ex.InnerException.Message;
                    }
                    WelralinDebug.Instance.WriteLine(string.Format("Create signature error. Exception thrown: {0}", exError), WELRALINTraceStatus.Warning);
                    existingSignature = false;
                }
            }

            return existingSignature;
        }

        /// <summary>
        /// Returns the stored signature text only when a record exists and its text is longer than
        /// 80 characters. A shorter text counts as no signature and gives null, which the caller
        /// treats as "generate one".
        /// </summary>
        private string LoadSignatureFromDb() {
            DataAccess.UserMediaItemInfo signatureInfo = SignatureEditorDataContext.LoadUserMediaItemInfo(_userIdentity);
            return signatureInfo != null && signatureInfo.MEDIA_TEXT.Length > 80 ? signatureInfo.MEDIA_TEXT : null;
        }

        /// <summary>
        /// Encodes the bitmap as PNG into memory and decodes it into a WPF image. OnLoad caching
        /// makes EndInit read the whole stream, so the image stays usable after the using block
        /// disposes the stream.
        /// </summary>
        public static BitmapImage ConvertToBitmapImage(Bitmap bitmap) {
            using (MemoryStream memStream = new MemoryStream()) {
                bitmap.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
                memStream.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memStream;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        /// <summary>
        /// Runs queued dispatcher work synchronously. A nested frame is pushed and ExitFrame is
        /// queued at Background priority, which is below rendering, so pending bindings, layout and
        /// drawing run before the frame ends. ProcessDocument calls this after each step so state
        /// changes appear while the remaining steps still run on the UI thread.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void DoEvents() {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Callback queued by DoEvents. Clearing Continue ends the nested frame that PushFrame is
        /// running.
        /// </summary>
        public object ExitFrame(object f) {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }

        /// <summary>
        /// Runs the checked steps in order. preset is true unless step five or six is checked; it
        /// selects the preliminary image in step one, while step five or six inserts the final
        /// image and sets the document state. Steps two, three and the check-in run only while
        /// success still holds.
        /// </summary>
        void ProcessDocument() {
            bool success = true,
                 preset = !(Step5Checked || Step6Checked);

            if(Step1Checked) {
                Step1State = StepState.Started;
                if(InsertSignature(true, preset)) {
                    RaisePropertyChanged("Picture");
                    Step1State = StepState.Succeeded;
                }
                else {
                    Step1State = StepState.Failed;
                    success = false;
                }
                DoEvents();
                // Final signing: step six sets the Released state and step five alone sets
                // Approved, then the document approval is updated.
                if(!preset) {
                    _applicationObject.SetStateProperty(Step6Checked ? "Released" : "Approved");
                    _applicationObject.UpdateDocumentApproval();
                }
            }

            if(Step2Checked && success) {
                Step2State = StepState.Started;
                // Passes the negation of PublishPartPdf, so the default value of true sends false.
                if(_applicationObject.SaveAsPdf(!PublishPartPdf)) {
                    Step2State = StepState.Succeeded;
                }
                else {
                    Step2State = StepState.Failed;
                    success = false;
                }
                DoEvents();
            }

            if(Step3Checked && success) {
                Step3State = StepState.Started;
                if(PdfExists()) {
                    // Opens the PDF file with Process.Start. The step counts as succeeded once the
                    // file exists, whatever the opened program then does.
                    Process.Start(_filepathPdf);
                    Step3State = StepState.Succeeded;
                }
                else {
                    Step3State = StepState.Failed;
                    success = false;
                }
                DoEvents();
            }

            // Only one check-in runs, starting from the highest checked step. Six releases and
            // reports on both rows five and six, five approves, and four checks in with no state.
            // Example: with five and six both checked, a single Release check-in runs.
            if(success) {
                if(Step6Checked) {
                    Step5State = StepState.Started;
                    Step6State = StepState.Started;

                    if(CheckInDocument(DocState.Release)) {
                        Step5State = StepState.Succeeded;
                        Step6State = StepState.Succeeded;
                    }
                    else {
                        Step5State = StepState.Failed;
                        Step6State = StepState.Failed;
                        success = false;
                    }
                }
                else if(Step5Checked) {
                    Step5State = StepState.Started;

                    if(CheckInDocument(DocState.Approve)) {
                        Step5State = StepState.Succeeded;
                    }
                    else {
                        Step5State = StepState.Failed;
                        success = false;
                    }
                }
                else if(Step4Checked) {
                    Step4State = StepState.Started;
                    if(CheckInDocument(DocState.Checkin)) {
                        Step4State = StepState.Succeeded;
                    }
                    else {
                        Step4State = StepState.Failed;
                        success = false;
                    }
                }
                ProcessSucceeded = success;

                // A failed final check-in puts the document back to the preliminary image and
                // state.
                if(!success && !preset) {
                    SetAsPreliminary();
                }
                DoEvents();
            }
            else if(Step1Checked && !preset) {
                SetAsPreliminary();
                DoEvents();
            }

            // Pauses two seconds on the UI thread so the last rendered results stay on screen,
            // then closes through CloseAction.
            Thread.Sleep(2000);
            CloseAction();
        }

        /// <summary>
        /// Reinserts the preliminary image (load false, so the files are rebuilt only if missing),
        /// refreshes the preview, sets the state property to Preliminary and saves the document.
        /// </summary>
        void SetAsPreliminary() {
            InsertSignature(false, true);
            RaisePropertyChanged("Picture");
            _applicationObject.SetStateProperty("Preliminary");
            _applicationObject.EnsureSaved(null, true);
        }

        /// <summary>
        /// Derives the PDF path once from the host's file name by swapping the extension, so
        /// report.docx becomes report.PDF in the same folder, and caches it. The result only says
        /// whether that file exists now.
        /// </summary>
        bool PdfExists() {
            bool pdfExists = false;

            if(_filepathPdf == "") {
                _filepathPdf = _applicationObject.FileName(null, true);
                _filepathPdf = Path.ChangeExtension(_filepathPdf, "PDF");
            }

            if(File.Exists(_filepathPdf)) {
                pdfExists = true;
            }
            return pdfExists;
        }

        /// <summary>
        /// The four Welralin_Doc* properties must exist on the document. OriginalFileName must have
        /// an extension, because FileExt drops its first character: ".docx" becomes "DOCX".
        /// </summary>
        bool CheckInDocument(DocState state) {
            // Splitting and recombining the original file name gives fileName, the path that is
            // reopened after a failed check-in.
            string docName = Path.GetFileName(Globals.Instance.ApplicationApi.OriginalFileName);
            string docFolder = Path.GetDirectoryName(Globals.Instance.ApplicationApi.OriginalFileName);
            string fileExt = Path.GetExtension(docName) ?? string.Empty;
            string fileName = Path.Combine(docFolder, docName);

            WelralinDocumentInfo documentInfo = new WelralinDocumentInfo {
                Class = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass").Value.ToString(),
                No = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocNo").Value.ToString(),
                Sheet = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocSheet").Value.ToString(),
                Rev = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocRevision").Value.ToString(),
                LocalFileName = Path.GetFileName(fileName),
                LocalPath = Path.GetDirectoryName(fileName),
                FileExt = fileExt.Substring(1).ToUpper(),
                ViewExt = "PDF",
                Type = "ORIGINAL",
                LuName = "DocTitle"
            };

            // The format size comes from Welralin_DocFormatSize, falling back to DOC_FORMAT_SIZE
            // when the first is missing or empty.
            if(Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocFormatSize") != null) {
                documentInfo.FormatSize = Globals.AGlobal._docProp.PropertyCollection.Item("Welralin_DocFormatSize").Value.ToString();
            }

            if(string.IsNullOrEmpty(documentInfo.FormatSize) && Globals.AGlobal._docProp.PropertyCollection.Item("DOC_FORMAT_SIZE") != null) {
                documentInfo.FormatSize = Globals.AGlobal._docProp.PropertyCollection.Item("DOC_FORMAT_SIZE").Value.ToString();
            }

            DataAccess dataAccess = new DataAccess();

            // The locale is set and the document is saved and closed before CheckInExisting
            // receives the file.
            Globals.AGlobal._gConnection.DBLocale = "en-US";
            _applicationObject.EnsureSaved(null, true);
            _applicationObject.Close(null);

            // Release maps to RELEASE, Approve to APPROVE, and any other state, such as Checkin,
            // to an empty state string.
            if(!dataAccess.CheckInExisting(documentInfo, state == DocState.Release
                                                             ? "RELEASE"
                                                             : (state == DocState.Approve
                                                                    ? "APPROVE"
                                                                    : string.Empty),
                                            true, out _)
) {
                // With the streaming flag set, recovery checks the document out again, reopens it,
                // reverts it to preliminary, exports the PDF again, and checks in that preliminary
                // version with no state before checking it out once more. Each of these sub-steps
                // only logs its own failure.
                if(Globals.ReadUseStreamingFlag()) {
                    if(dataAccess.CheckOut(ref documentInfo, false)) {
                        WelralinDebug.Instance.WriteLine("Document checked out after failed checkin attempt", WELRALINTraceStatus.Information);
                    }
                    else {
                        WelralinDebug.Instance.WriteLine(string.Format("Checkout failed. Reason: {0}", dataAccess.GetLastError()), WELRALINTraceStatus.Warning);
                    }
                    _applicationObject.OpenDocument(fileName, false);
                    SetAsPreliminary();
                    if(!_applicationObject.SaveAsPdf(!PublishPartPdf)) {
                        WelralinDebug.Instance.WriteLine("Save view copy failed", WELRALINTraceStatus.Warning);
                    }
                    _applicationObject.Close(null);
                    if(dataAccess.CheckInExisting(documentInfo, string.Empty, true, out _)) {
                        if(dataAccess.CheckOut(ref documentInfo, false)) {
                            WelralinDebug.Instance.WriteLine("Document checked out after preliminary sign checkin", WELRALINTraceStatus.Information);
                        }
                    }
                    else {
                        WelralinDebug.Instance.WriteLine(string.Format("Checkin of preliminary signed doc failed. Reason: {0}", dataAccess.GetLastError()), WELRALINTraceStatus.Warning);
                    }
                }
                // Every failed check-in ends with the document reopened and a result of false.
                // After a successful check-in the document stays closed.
                _applicationObject.OpenDocument(fileName, false);
                return false;
            }
            return true;
        }
        #endregion
    }
}
