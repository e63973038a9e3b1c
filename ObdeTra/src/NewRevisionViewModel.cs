using System;
using System.Collections.Generic;
using System.Linq;
using ObdeTra.Controls;
using ObdeTra.Properties;
using ObdeTra.Service;
using Welralin.Fnd.Base;
using Welralin.Fnd.Globals;

namespace ObdeTra
{
    /// <summary>
    /// The "check in as new revision" tab: each selected row that was filed before is checked in as
    /// the new revision typed in its row, with its revision text.
    /// </summary>
    public class NewRevisionViewModel : TabViewModel
    {
        private bool _isIFSApplicationsTen;
        private DateTime _letterDateSelected;
        private string _message;
        /// <summary>Sender/receiver typed into the combo box that matches none of its entries.</summary>
        public string _newItem;

        public NewRevisionViewModel(List<DocumentViewModel> documents, ADDOMSOType applicationType)
        {
            DocumentsList = documents;
            ApplicationType = applicationType;
            var widths = WelralinGlobals.Instance().CheckinNewRevTab;
            Col1Width = widths.Item1; Col2Width = widths.Item2; Col3Width = widths.Item3; Col4Width = widths.Item4;
            Col5Width = widths.Item5; Col6Width = widths.Item6; Col7Width = widths.Item7;
        }

        public int Col1Width { get; set; }
        public int Col2Width { get; set; }
        public int Col3Width { get; set; }
        public int Col4Width { get; set; }
        public int Col5Width { get; set; }
        public int Col6Width { get; set; }
        public int Col7Width { get; set; }

        public bool IsIFSApplicationsTen
        {
            get => _isIFSApplicationsTen;
            set { _isIFSApplicationsTen = value; RaisePropertyChanged(() => IsIFSApplicationsTen); }
        }

        public DateTime LetterDateSelected
        {
            get => _letterDateSelected;
            set { _letterDateSelected = value; RaisePropertyChanged(() => LetterDateSelected); }
        }

        public string Message
        {
            get => _message;
            private set { _message = value; RaisePropertyChanged(() => Message); }
        }

        public override void Checkin(bool createStructured, bool enableStructured)
        {
            CheckInRevisions(false);
        }

        public override void CheckinAndRelease(bool createStructured, bool enableStructured)
        {
            CheckInRevisions(true);
        }

        /// <summary>The tab is hidden when the dialog creates from a template; a new revision is checked in as by Checkin.</summary>
        public override void CreateAndContinue()
        {
            CheckInRevisions(false);
        }

        private void CheckInRevisions(bool release)
        {
            var pending = DocumentsList.Where(d => d.Selected || d.SelectedMail).ToList();
            if (pending.Count == 0)
            {
                Message = Resources.msgDocumentWasNotSelected;
                return;
            }
            var service = new CheckInService();
            foreach (var document in pending)
            {
                if (!service.CheckInNewRevision(document, release, _newItem, LetterDateSelected))
                {
                    Message = Resources.msgCreateNewRevFailed + " " + service.LastError;
                    return;
                }
            }
            Message = release ? Resources.msgNewRevisionCreatedAndReleased : Resources.msgNewRevisionCreated;
        }
    }
}
