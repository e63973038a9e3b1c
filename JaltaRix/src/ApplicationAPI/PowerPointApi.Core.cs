/*
 * Adapts a running PowerPoint instance to the add-in's document model. The constructor keeps the
 * host application, builds the property helper and reads the major Office version.
 * SubscribeApplicationEvents then hooks window activation and presentation close, and
 * InitializeAllDocuments replays activation for a presentation that is already open. Activation
 * compares the open-presentation count with the last one seen to detect closings, raises
 * OnDocumentClose for the tracked DocumentInfo and then tracks the active presentation. The
 * remaining members read or write custom properties on the active presentation and refresh mapped
 * properties after each write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Office;
using WelralinFndWPF.Notifications;
using JaltaRix.Properties;

namespace JaltaRix.ApplicationAPI
{
    /// <summary>
    /// The core of the PowerPoint adapter: its state, the constructor, the host events it listens to and the
    /// members every adapter has (the other pieces hold Get Info, saving, fields and signatures).
    /// </summary>
    public partial class PowerPointApi
    {
        private readonly Application _appPowerPoint;
        private readonly WelralinDocument _aDoc;
        private WelralinDataAccess _aData;
        /// <summary>
        /// Info for the active presentation. InvokeOnDocumentClose clears it, and DocumentId and
        /// GetConnectedObjectValue return an empty string while it is null.
        /// </summary>
        private DocumentInfo _infoCurrent;
        private Notification _notification;
        private readonly int _officeVersion;
        private int _rowCount;
        private string _infoText = string.Empty;
        private string _displayErrorMessage = string.Empty;
        private string _docID = string.Empty;
        private string _analysisNo;
        private bool _silent;
        private bool _showFieldCodes;
        /// <summary>
        /// Open-presentation count as of the last activation. A drop between two activations is
        /// read as a closed presentation.
        /// </summary>
        private int _documentsCount;
        private WelralinDocumentInfo _templateInfo;
        public WelralinDocumentInfo _templateInfoList;
        /// <summary>
        /// Fragment searched for in lookup error messages. When it is found, Get Info shows the
        /// access-denied text instead of a value.
        /// </summary>
        private const string _errorFraction = "is not allowed to access the database object";
        private readonly UnSupportedObjectsService unSupportedObjectsService;
        private readonly Dictionary<string, System.Data.DataTable> docClassAndUdaCache = new Dictionary<string, System.Data.DataTable>();
        private static System.Globalization.CultureInfo mainThreadCulture;

        public string OriginalFileName { get; set; }
        public bool SaveOperation { get; set; }
        public List<DocClass> DocClasses { get; set; }
        public List<DocFormat> DocFormats { get; set; }

        public event Events.WindowActivateDelegate OnWindowActivate;
        public event Events.DocumentCloseDelegate OnDocumentClose;

        public PowerPointApi(Application application)
        {
            _appPowerPoint = application;
            _notification = Globals.GetInfoNotification;
            _aDoc = new WelralinDocument(_appPowerPoint);
            // PowerPoint reports Version as text such as "16.0"; the part before the first dot gives 16.
            if (application != null)
                _officeVersion = Convert.ToInt32(application.Version.Substring(0, application.Version.IndexOf(".", StringComparison.Ordinal)));
            unSupportedObjectsService = new UnSupportedObjectsService(this, _notification);
            SaveOperation = false;
        }

        public void SubscribeApplicationEvents()
        {
            // The interop Application exposes its events through EApplication_Event, hence the
            // cast. Calling this twice attaches both handlers twice.
            var events = (EApplication_Event)_appPowerPoint;
            events.WindowActivate += AppPowerPointWindowActivate;
            // The closing presentation passed in is ignored. Whatever info is tracked at that
            // moment is closed.
            events.PresentationClose += pres => InvokeOnDocumentClose();
        }

        public void InitializeAllDocuments()
        {
            // With no presentation open, nothing is tracked and _documentsCount keeps its value.
            // Otherwise the handler also sets the count baseline.
            if (_appPowerPoint.Presentations.Count > 0)
                AppPowerPointWindowActivate(_appPowerPoint.ActivePresentation, _appPowerPoint.ActiveWindow);
        }

        /// <summary>A presentation window became active: a lower count means one was closed; then the active one is tracked.</summary>
        private void AppPowerPointWindowActivate(Presentation pres, DocumentWindow wn)
        {
            // For example, a previous count of 3 and a new count of 2 raise a close for the old
            // info before SetDocumentInfo tracks the newly active presentation.
            int previous = _documentsCount;
            _documentsCount = _appPowerPoint.Presentations.Count;
            if (_documentsCount < previous)
                InvokeOnDocumentClose();
            SetDocumentInfo(pres);
        }

        private void InvokeOnWindowActivate(bool reloadData)
        {
            if (OnWindowActivate != null && Globals.OasActivated)
                OnWindowActivate.Invoke(reloadData);
        }

        private void InvokeOnDocumentClose()
        {
            // A second close call made before new info is tracked does nothing, so a
            // PresentationClose followed by a count drop raises the event once.
            if (_infoCurrent == null)
                return;
            // Listeners receive the Guid before the info leaves the global list and the field is
            // cleared.
            OnDocumentClose?.Invoke(_infoCurrent.Guid);
            Globals.Instance.DocumentInfoList.Remove(_infoCurrent);
            _infoCurrent = null;
        }

        public void OnLogonCleanup()
        {
            _aData = null;
            DocClasses = null;
            DocFormats = null;
        }

        public void SetStateProperty(string val)
        {
            object doc = CurrentDocument();
            if (doc == null) return;
            // The raw state and its decoded status are written as two properties, then mapped
            // properties are refreshed once for both.
            _aDoc.SetCustomProperty(ref doc, "DOC_OBJSTATE", val);
            _aDoc.SetCustomProperty(ref doc, "DOC_STATUS", new DataAccess().DecodeDocumentState(val));
            RefreshMappedProperties();
        }

        public void UpdateRibbon()
        {
            Events.Instance.InvokeOnRibbonUpdate();
        }

        public void ResetStatusBar()
        {
        }

        public object Application() => _appPowerPoint;
        public int OfficeVersion() => _officeVersion;
        public ADDOMSOType ApplicationType => ADDOMSOType.PowerPoint;
        public string FileExtension => "PPTX";

        public int DocumentsCount() => _appPowerPoint?.Presentations.Count ?? 0;

        public string DocumentId() => _infoCurrent?.Guid ?? string.Empty;

        public List<string> DocumentsIdList()
        {
            // Returns one entry per open presentation, in collection order, each being that
            // presentation's Welralin_DocID custom property.
            return _appPowerPoint.Presentations.Cast<Presentation>().Select(p => _aDoc.GetCustomProperty(p, "Welralin_DocID")).ToList();
        }

        /// <summary>The active presentation (dynamic, as the other pieces use it as a Presentation).</summary>
        public dynamic CurrentDocument()
        {
            try
            {
                // Null comes back both when no presentation is open and when the COM call throws,
                // and in the second case the message is logged at error level.
                return _appPowerPoint != null && _appPowerPoint.Presentations.Count > 0 ? _appPowerPoint.ActivePresentation : null;
            }
            catch (Exception ex)
            {
                WelralinDebug.Instance.WriteLine(ex.Message, WELRALINTraceStatus.Error);
                return null;
            }
        }

        public DocumentInfo CurrentDocumentInfo() => _infoCurrent;

        public void UpdateDocumentState()
        {
            _infoCurrent?.SetProperties();
        }

        /// <summary>When the ERP gave the document a new revision, the DOC_REVISION property follows it.</summary>
        public void UpdateDocumentRevision()
        {
            if (_infoCurrent == null || !_infoCurrent.UpdateRevision || string.IsNullOrEmpty(_infoCurrent.DocRevision))
                return;
            object doc = CurrentDocument();
            if (doc == null) return;
            _aDoc.SetCustomProperty(ref doc, "DOC_REVISION", _infoCurrent.DocRevision);
            // The flag is cleared after writing, so repeated calls write the revision once until
            // the flag is set again.
            _infoCurrent.UpdateRevision = false;
            RefreshMappedProperties();
        }

        public string GetConnectedObjectValue(string luName)
        {
            // The first connected object with a matching Lu_Name wins. The result is never null,
            // only empty when nothing is tracked or matched.
            var connection = _infoCurrent?.ConnectedObjectsList.FirstOrDefault(o => o.Lu_Name == luName);
            return connection?.Key_Ref ?? string.Empty;
        }
    }
}
