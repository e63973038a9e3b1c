using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObdeTra.Controls;
using ObdeTra.Service;
using Telbera.CheckInNewRevisionWindow.Properties;
using Welralin.Fnd.Base;
using WelveVia.Library.FindDocumentService.Entities;

namespace Telbera.CheckInNewRevisionWindow
{
    /// <summary>
    /// NewRevisionDialog's job below the window: the document number looked up (its latest revision and title),
    /// the new revision validated, and the latest revision's file checked in as the new revision through ObdeTra's
    /// check-in. Each step returns the message to show, or null when it went through.
    /// </summary>
    public class NewRevisionCheckIn
    {
        private readonly JaltaRix.DataAccess _dataAccess = new JaltaRix.DataAccess();
        private readonly CheckInService _service;
        private IList<DocInfoRevision> _revisions;

        public NewRevisionCheckIn()
        {
            _service = new CheckInService(_dataAccess);
        }

        /// <summary>The row checked in: the document looked up, its latest revision, then the one created.</summary>
        public DocumentViewModel Document { get; private set; }

        public string Title => _revisions?.FirstOrDefault()?.Title;

        public string LookUp(string docNo)
        {
            _revisions = null;
            if (string.IsNullOrWhiteSpace(docNo))
                return Resources.msgDocNoIsMandatory;
            Document = new DocumentViewModel { ResultValue = docNo.Trim() };
            var revisions = _service.LookUpRevisions(Document);
            if (revisions.Count == 0)
                return Resources.msgNoDocFound;
            _revisions = revisions;
            return null;
        }

        public string Validate(string newRevision, string revisionText)
        {
            if (_revisions == null)
                return Resources.msgFieldNotValidated;
            if (string.IsNullOrWhiteSpace(newRevision))
                return Resources.msgNewRevisionIsMandatory;
            if (_revisions.Any(r => r.Rev == newRevision.Trim()))
                return Resources.msgRevisionAlreadyExists;
            return string.IsNullOrWhiteSpace(revisionText) ? Resources.msgRevisionTextIsMandatory : null;
        }

        /// <summary>
        /// Checks the latest revision's file in as the new revision (released when asked); to continue, the new
        /// revision is checked out again and localFile names its file.
        /// </summary>
        public string CheckIn(string newRevision, string revisionText, string sender, DateTime letterDate, bool release, bool continueWork, out string localFile)
        {
            localFile = null;
            string error = Validate(newRevision, revisionText);
            if (error != null)
                return error;
            var latest = new WelralinDocumentInfo { Class = Document.DocClass, No = Document.ResultValue, Sheet = Document.DocSheet, Rev = Document.DocRevision, Type = "ORIGINAL",
                LocalPath = Path.Combine(Path.GetTempPath(), "NewRevision", Guid.NewGuid().ToString("N")) };
            if (!_dataAccess.GetDocument(ref latest))
                return Resources.msgDocumentNotExist + " " + _dataAccess.GetLastError();
            Document.FileName = latest.FullFileName;
            Document.DocumentNewRevision = newRevision.Trim();
            Document.RevisionText = revisionText;
            if (!_service.CheckInNewRevision(Document, release, sender, letterDate))
                return _service.LastError == ObdeTra.Properties.Resources.msgCheckinCanceled ? Resources.msgCheckinCanceled : Resources.msgError + ": " + _service.LastError;
            _revisions = null;
            if (!continueWork)
                return null;
            localFile = _service.CheckOut(new WelralinDocumentInfo { Class = Document.DocClass, No = Document.ResultValue, Sheet = Document.DocSheet, Rev = Document.DocRevision, Type = "ORIGINAL" });
            return localFile == null ? Resources.msgError + ": " + _service.LastError : null;
        }
    }
}
