/*
 * An Office task pane user control, exposed to COM, that shows document metadata on view, edit and
 * mail panels and keeps one DocManTaskPaneContext per document id in a list. The constructor lays
 * out the panels, records default positions and hooks the date picker and two global events;
 * Initialize must be called next with the hosting CustomTaskPane and application API, and it
 * rearranges the layout for Outlook (mail mode) before calling Translate. SetContextId calls
 * SaveContext on the current context and then finds or creates the context for the new id and
 * loads it. RemoveContextId hides and drops the current context, and ReleaseTaskPaneObject unhooks
 * the events and releases the hosting COM pane.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Welralin.Fnd.Base;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using Microsoft.Office.Core;
using Application = Microsoft.Office.Interop.Word.Application;
using SystemFonts = System.Drawing.SystemFonts;

// in this file only
using Point = System.Drawing.Point;
using WelralinOffice = Welralin.Fnd.Office;
using WelralinOfficeData = Welralin.Fnd.DataAccess;
using WelralinDynamicDialog = Telbera.DynamicDialog;

namespace Dorvalin.DocMan.GUI
{
    [Guid("CCDAAD6A-4321-4a70-8B66-0FAE34920D03")]
    [ProgId("Dorvalin.DocMan.GUI.WelralinTaskPane")]
    [ComVisible(true)]
    public partial class WelralinTaskPane : UserControl, IDocManTaskPane
    {
        #region Define variables

        #region Public declaration

        /// <summary>
        /// Application API assigned in Initialize; Instance_OnLogon checks it for null because a
        /// logon event can be raised before Initialize has run.
        /// </summary>
        private IApplicationApi _applicationObject;
        /// <summary>
        /// Hosting Office pane, null until Initialize; while it is null, Visible works only on the
        /// cached _visible flag.
        /// </summary>
        private CustomTaskPane _taskPaneControl;
        private Boolean _visible;
        private bool? _isSenderFieldInstalled;
        public TaskPaneMode Mode { get; set; }
        public string DocumentId { get; set; }

        public bool Visible
        {
            // Refreshes the cached flag from the host pane whenever one is attached, so the host's
            // own visibility wins over the last value assigned here.
            get
            {
                if (_taskPaneControl != null)
                    _visible = _taskPaneControl.Visible;
                return _visible;
            }
            // Every assignment calls OnTaskPaneVisibleChanged, including one that does not change
            // the value.
            set
            {
                _visible = value;
                if (_taskPaneControl != null)
                    _taskPaneControl.Visible = value;
                OnTaskPaneVisibleChanged();
            }
        }
        #endregion

        #region Private declaration
        private int cbWidth = 220;
        /// <summary>
        /// Context for the current DocumentId, or null after RemoveContextId; SetContextId replaces
        /// it and calls SaveContext on it first.
        /// </summary>
        private DocManTaskPaneContext _thisContext;
        private List<DocClass> _docClasses;
        private List<DocFormat> _docFormats;
        private string _error;
        private bool _dirty;
        /// <summary>
        /// One context per document id; SetContextId reuses the first entry with a matching
        /// DocumentId and RemoveContextId removes the current entry.
        /// </summary>
        private readonly List<DocManTaskPaneContext> _contextList = new List<DocManTaskPaneContext>();
        private bool _senderReceiverChanged;
        private string _dynToolTip = string.Empty;
        /// <summary>
        /// True from construction until the last step of Initialize.
        /// </summary>
        private bool _loading = true;
        private readonly ToolTip _ttDocId = new ToolTip();
        private readonly int _leftGroupLocal;
        private readonly int _leftGroupArchive;
        private readonly int _leftButtonUdf;
        private readonly int _leftLabelNotConnected;
        private string _oldTitle;
        /// <summary>
        /// Vertical DPI as a factor of the 96 dpi baseline: for example, 144 dpi gives 1.5 and 96
        /// dpi gives 1.0.
        /// </summary>
        private readonly float _dpiY;
        private bool _executingSetVisible;

        #endregion

        #region Controls
        private IContainer components;
        private Button btnCheckinClose;
        private Button btnCancel;
        private TextBox txtTitle;
        private Label lblTitle;
        private Panel pnlEditMode;
        private Panel pnlViewMode;
        private LinkLabel linkNumberValue;
        private Label lblClassValue;
        private Label lblFormatValue;
        private Label lblStateValue;
        private Label lblRevisionValue;
        private Label lblAccessValue;
        private Label lblCheckoutName;
        private Label lblCheckoutValue;
        private GroupBox grpArchive;
        private GroupBox grpState;
        private GroupBox grpDocId;
        private Panel pnlMailMode;
        private Panel pnlMailChecked;
        private Label lblDocTitle;
        private GroupBox grpLocal;
        private Label lblCheckoutDate;
        private Label lblSizeValue;
        private Label lblLastsavedValue;
        private PictureBox picArchive;
        private PictureBox picLocalOnly;
        private Button btnCheckinContinue;
        private TextButton txtSenderReceiver;
        private DateTimePicker dtLetterDate;
        private Panel pnlSenderField;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private Label lblConnections;
        private GroupBox grpLetterInfo;
        private PictureBox pbExclamation;
        private Label lblClassFormat;
        private ComboTree cboClassFormat;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private Label lblFastConnection3;
        private Label lblFastConnection2;
        private Label lblFastConnection1;
        private Label lblFastConnection6;
        private Label lblFastConnection5;
        private Label lblFastConnection4;
        private GroupBox groupMain;
        private TextButton txtObjectConnection;
        private TextButton txtFastConnection6;
        private TextButton txtFastConnection4;
        private TextButton txtFastConnection2;
        private TextButton txtFastConnection5;
        private TextButton txtFastConnection3;
        private TextButton txtFastConnection1;
        private Label lblFormat;
        private ComboBox cboFormat;
        private DataGridViewImageColumn dataGridViewImageColumn1;
        private DataGridViewButtonColumn dataGridViewButtonColumn1;
        private DataGridViewDocMan dgvOutlookItems1;
        private Button btnCheckinRelease;
        private ToolTip toolTipButton;
        private ContextMenuStrip quickConnectionContextMenu;
        private ToolStripMenuItem quickConnectionClearItem;
        private PictureBox pbExclamationClass;
        private Button btnUserDefinedAttributes;
        private DataGridViewCheckBoxColumn colSelect;
        private DataGridViewImageColumn colImage;
        private DataGridViewTextBoxColumn colType;
        private DataGridViewTextBoxColumn colTitle;
        private DataGridViewComboTreeColumn colClassFormat;
        private DataGridViewComboBoxColumn colFormat;
        private DataGridViewTextBoxButtonColumn colConnections;
        private DataGridViewTextBoxButtonColumn colQuickConnections;
        private DataGridViewLinkColumn colNumber;
        private DataGridViewTextBoxColumn colFill;
        private DataGridViewDocManCheckInNewRevision dgvCheckinNewRevs;
        private DataGridViewCheckBoxColumn colNewRevSelect;
        private DataGridViewImageColumn colNewRevImage;
        private DataGridViewTextBoxColumn colNewRevType;
        private DataGridViewTextBoxColumn colNewRevTitle;
        private DataGridViewTextBoxColumn colNewRevDocNumber;
        private DataGridViewImageColumn colNewRevFind;
        private DataGridViewComboBoxColumn colNewRevRevision;
        private DataGridViewLinkColumn colNewRevNewValue;
        private DataGridViewTextBoxButtonColumn colNewRevText;
        private DataGridViewComboBoxColumn colNewRevReasonForIssue;
        private DataGridViewTextBoxColumn colNewRevLastColumn;
        private Label lblNotConnected;
        #endregion

        #endregion

        #region TaskPaneEvents
        public event EventHandler TaskPaneVisibleChanged;
        #endregion

        #region UserControl procedures
        /// <summary>
        /// Initializes a new instance of the <see cref="WelralinTaskPane"/> class.
        /// </summary>
        public WelralinTaskPane()
        {
            // Must run first: every following line reads positions or sizes of the
            // designer-created controls.
            InitializeComponent();
            // All three mode panels go to the same point directly under the title label, so they
            // overlap; a label at Y=8 with height 20 puts each panel at (0, 28).
            var currentLocation = new Point(0, lblDocTitle.Location.Y + lblDocTitle.Height);

            pnlViewMode.Location = currentLocation;
            pnlEditMode.Location = currentLocation;
            pnlMailMode.Location = currentLocation;

            // defaults - used to restore layout from object connection

            _leftGroupLocal = grpLocal.Left;
            _leftGroupArchive = grpArchive.Left;
            _leftButtonUdf = btnUserDefinedAttributes.Left;
            _leftLabelNotConnected = lblNotConnected.Left;

            dtLetterDate.DropDown += SelectDate;
            // Latest allowed value is the last second of today: today 00:00 plus one day minus one
            // second gives 23:59:59, so any time today is accepted and no later day is.
            dtLetterDate.MaxDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

            using (var graphics = CreateGraphics())
            {
                // DpiY is a float, so this is a floating-point division and fractional factors are
                // kept.
                _dpiY = graphics.DpiY / 96;
            }

            // reset de IApplication objects (FormatInfo) when logged off or logged on
            JaltaRix.Events.Instance.OnLogon += Instance_OnLogon;

            // hide ComboTree when focus is lost
            ComboTree.frmDeactivate += ComboTreeFrmDeactivate;
        }

        /// <summary>
        /// ComboTree.frmDeactivate is accessed through the type, so every pane instance receives
        /// it. The popup is closed from a short-lived thread after a 10 ms wait, then Invoke
        /// marshals ClosePopupForm back to the control's UI thread. The Created check skips the
        /// Invoke when the control's handle no longer exists.
        /// </summary>
        private void ComboTreeFrmDeactivate()
        {
                if (cboClassFormat != null)
                {
                    var th = new Thread(() =>
                    {
                        Thread.Sleep(10);   // make sure there is a determined wait time before de actual close
                        if (cboClassFormat.Created)
                            cboClassFormat.Invoke(new MethodInvoker(cboClassFormat.ClosePopupForm));
                    });
                    th.Start();
                }
        }

        /// <summary>
        /// The success flag is ignored: both cached lists on the application API are set to null on
        /// every logon event.
        /// </summary>
        private void Instance_OnLogon(bool success)
        {
            if (_applicationObject != null)
            {
                _applicationObject.DocFormats = null;
                _applicationObject.DocClasses = null;
            }
        }

        // trigger event for Dutch CalendarCaption. Format is required: dd/mm/yyyy
        private void SelectDate(object sender, EventArgs eventArgs)
        {
            // Wrapping the Office window handle makes the modal date dialog owned by the host
            // application's window.
            using (var dialog = new FrmPickDate())
            using (var window = new Win32Window(_applicationObject.GetWindowHandle()))
            {
                dialog.Location = dtLetterDate.PointToScreen(new Point(dtLetterDate.Location.X + 11, dtLetterDate.Location.Y + 16));
                dialog.ShowDialog(window);
                // DateTime.MinValue means no date was picked and leaves the value unchanged; a
                // date past MaxDate is clamped to MaxDate.Date, so picking tomorrow sets the value
                // to today at 00:00.
                if (dialog.DateSelected != DateTime.MinValue)
                    dtLetterDate.Value = dialog.DateSelected > dtLetterDate.MaxDate ? dtLetterDate.MaxDate.Date : dialog.DateSelected;

                // Focus returns to the picker first so the Enter keystroke that follows is
                // delivered to it.
                dtLetterDate.Focus();
                SendKeys.Send("{ENTER}");
            }
        }

        /// <summary>
        /// Task pane
        /// </summary>
        /// <param name="ctp"></param>
        /// <param name="application"></param>
        public void Initialize(CustomTaskPane ctp, IApplicationApi application)
        {
            // Both references are stored before anything else, because the image choice and the
            // Outlook check below read _applicationObject.
            _taskPaneControl = ctp;
            _applicationObject = application;

            // A version number above 14 selects the images whose resource names end in O13; any
            // other value selects the remaining set for each button.
            btnUserDefinedAttributes.Image = _applicationObject.OfficeVersion() > 14 ? Properties.Resources.UpdateUDAO13 : Properties.Resources.WorkflowParameters;
            btnCheckinContinue.Image = _applicationObject.OfficeVersion() > 14 ? Properties.Resources.CheckInAndOutO13 : Properties.Resources.check_inout;
            btnCheckinClose.Image = _applicationObject.OfficeVersion() > 14 ? Properties.Resources.CheckInO13 : Properties.Resources.img_check_in;
            btnCheckinRelease.Image = _applicationObject.OfficeVersion() > 14 ? Properties.Resources.CheckInAndReleaseO13 : Properties.Resources.Check_in_release32;
            btnCancel.Image = _applicationObject.OfficeVersion() > 14 ? Properties.Resources.CancelO13 : Properties.Resources.img_document_forbidden;

            // Outlook switches to mail mode and hides the title row and the continue button, then
            // moves the remaining controls up and left into the freed space.
            if (application is OutlookApi)
            {
                Mode = TaskPaneMode.Mail;
                txtTitle.Visible = lblTitle.Visible = btnCheckinContinue.Visible = false;

                // move up classFormat and remove the universal metadata groupbox (for Outlook)
                int deltaY = cboClassFormat.Location.Y - txtTitle.Location.Y;
                lblClassFormat.Location = new Point(lblClassFormat.Location.X, lblClassFormat.Location.Y - deltaY);
                lblFormat.Location = new Point(lblFormat.Location.X, lblFormat.Location.Y - deltaY);
                lblConnections.Location = new Point(lblConnections.Location.X, lblConnections.Location.Y - deltaY);
                cboClassFormat.Location = new Point(cboClassFormat.Location.X, cboClassFormat.Location.Y - deltaY);
                cboFormat.Location = new Point(cboFormat.Location.X, cboFormat.Location.Y - deltaY);
                txtObjectConnection.Location = new Point(txtObjectConnection.Location.X, txtObjectConnection.Location.Y - deltaY);

                // The group box and edit panel shrink by the same amount so no empty band is left
                // at the bottom.
                groupMain.Height -= deltaY;
                pnlEditMode.Height -= deltaY;

                // Matches only direct children of pnlEditMode whose Name starts with "txtFast";
                // the lblFastConnection labels are not matched by this filter.
                foreach (var control in pnlEditMode.Controls.Cast<Control>()
                    .Where((c) => c.Name.StartsWith("txtFast")))
                    control.Hide();

                // move buttons
                var deltaX = btnCheckinClose.Location.X - btnCheckinContinue.Location.X;
                btnCheckinClose.Location = new Point(btnCheckinClose.Location.X - deltaX, btnCheckinClose.Location.Y);
                btnCheckinRelease.Location = new Point(btnCheckinRelease.Location.X - deltaX, btnCheckinRelease.Location.Y);
                btnCancel.Location = new Point(btnCancel.Location.X - deltaX, btnCancel.Location.Y);

                // move sender/receiver
                grpLetterInfo.Location = new Point(grpLetterInfo.Location.X - deltaX, grpLetterInfo.Location.Y);

                // move dgvOutlookItems1
                dgvOutlookItems1.Location = new Point(0, pnlEditMode.Location.Y + pnlEditMode.Height);           // move items control up
                dgvOutlookItems1.ParentTaskPane = ctp;
                dgvCheckinNewRevs.Location = new Point(0, pnlEditMode.Location.Y + pnlEditMode.Height);           // move items control up
                dgvCheckinNewRevs.ParentTaskPane = ctp;
            }
            else
                Mode = TaskPaneMode.DocumentProperties;
            // Runs after the Outlook layout changes, for both modes.
            Translate();

            // Placeholder behaviour: clicking clears the resource placeholder text and turns the
            // text black; leaving with empty or placeholder text restores the placeholder in gray.
            txtSenderReceiver.Click += (sender, args) =>
            {
                if (((TextBox)sender).Text == Properties.Resources.txtSenderReceiver_Text)
                    ((TextBox)sender).Text = string.Empty;
                ((TextBox)sender).ForeColor = Color.Black;
            };
            txtSenderReceiver.Leave += (sender, args) =>
            {
                if (string.IsNullOrEmpty(((TextBox)sender).Text) || ((TextBox)sender).Text == Properties.Resources.txtSenderReceiver_Text)
                {
                    ((TextBox)sender).Text = Properties.Resources.txtSenderReceiver_Text;
                    ((TextBox)sender).ForeColor = Color.Gray;
                }
            };
            // The title starts gray; clicking it turns it black and hides the exclamation marker.
            txtTitle.ForeColor = Color.Gray;
            txtTitle.Click += (sender, args) =>
            {
                ((TextBox)sender).ForeColor = Color.Black;
                pbExclamation.Visible = false;
            };
            // Any change of class/format selection hides the class exclamation marker.
            cboClassFormat.SelectedValueChanged += (sender, args) =>
            {
                pbExclamationClass.Visible = false;
            };

            // The flags are cleared only after all handlers are attached, at the very end of
            // initialization.
            _dirty = false;
            _loading = false;
        }

        /// <summary>
        /// Reinitializes the context (eg after database refresh with open UDAO's)
        /// </summary>
        public void ResetContext()
        {
            // Only the Initialized flag is cleared; the context stays in _contextList and stays
            // current.
            if (_thisContext != null)
            {
                _thisContext.Initialized = false;
            }
        }

        public void NotifyLogOn()
        {

        }

        /// <summary>
        /// --> See: WelralinTaskpaneExecute the actual show
        ///
        /// Sets the context ID.
        /// </summary>
        /// <param name="id">The id.</param>
        public void SetContextId(string id)
        {
            // DocumentId is updated even when the method returns early below.
            DocumentId = id;

            // make sure there is a context opened for this document
            if (_thisContext != null && _thisContext.DocumentId == DocumentId && !string.IsNullOrEmpty(_thisContext.DocNumber))
                return;

            // the reason for doing this: gathering all data from selected document, and saving this...
            SaveContext();

            // An existing entry is refreshed; otherwise AddNewContext supplies a new one for this
            // id.
            _thisContext = _contextList.FirstOrDefault((c) => c.DocumentId == DocumentId);
            if (_thisContext != null)
            {
                RefreshContext();
            }
            else
            {
                _thisContext = AddNewContext(DocumentId);
            }

            // Runs for both found and new contexts, passing the file name that FileName(null,
            // true) returns from the application API.
            LoadContext(_applicationObject.FileName(null, true));
        }

        /// <summary>
        /// Removes the context: on close document or application
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public bool RemoveContextId(string id)
        {
            // With no current context nothing is removed; the result only reports whether the list
            // is already empty.
            if (_thisContext == null)
                return _contextList.Count == 0;
            // A mismatching id is only logged; the current context is still hidden and removed
            // whatever id was passed.
            if (_thisContext.DocumentId != id)
                WelralinDebug.Instance.WriteLine("Current context's DocumentId != id", WELRALINTraceStatus.Warning);

            // call Visibility false for the currently opened context
            SetVisible(false, false);
            _contextList.Remove(_thisContext);
            _thisContext = null;
            // True when the removed context was the last one in the list.
            return _contextList.Count == 0;
        }
        /// <summary>
        /// Prevents a memoryleak from the Forms.Control, this control wasn't disposed automatically.
        /// </summary>
        public void ReleaseTaskPaneObject()
        {
            // Removes all tooltip texts before disposing the tooltip object.
            if (_ttDocId != null)
            {
                _ttDocId.RemoveAll();
                _ttDocId.Dispose();
            }

            // Both events are raised from shared sources, which keep a reference to this control
            // until the handlers are removed.
            ComboTree.frmDeactivate -= ComboTreeFrmDeactivate;
            JaltaRix.Events.Instance.OnLogon -= Instance_OnLogon;

            if (cboClassFormat != null)
                cboClassFormat.ClosePopupForm();

            if (dgvOutlookItems1 != null)
            {
                // Both grids use the same two handlers, so each grid is unhooked from both.
                dgvOutlookItems1.ImageDoubleClick -= DgvOutlookItems1ImageDoubleClick;
                dgvOutlookItems1.LinkClick -= DgvOutlookItems1LinkClick;
            }

            if (dgvCheckinNewRevs != null)
            {
                dgvCheckinNewRevs.ImageDoubleClick -= DgvOutlookItems1ImageDoubleClick;
                dgvCheckinNewRevs.LinkClick -= DgvOutlookItems1LinkClick;
            }

            if (_taskPaneControl != null)
            {
                // The pane is deleted from the host first, then FinalReleaseComObject drops every
                // reference the runtime wrapper holds on the COM object at once.
                _taskPaneControl.Delete();
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_taskPaneControl);
            }
        }

        #endregion

    }
}
