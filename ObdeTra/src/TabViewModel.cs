/*
 * Abstract base for tab view models that holds the host application type, the document list and
 * three toggles, each raising a change notification only when its value differs; subclasses supply
 * the check-in, create-and-continue and check-in-and-release actions.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using Welralin.Fnd.Base;
using ObdeTra.Controls;

namespace ObdeTra
{
    public abstract class TabViewModel : WelralinFndWPF.Infrastructure.ViewModelBase
    {
        public Welralin.Fnd.Base.ADDOMSOType ApplicationType;
        private bool _isSenderReceiverEnabled;
        private bool _isArchiveEnabled;
        private bool _isARLREnabled;

        /// <summary>
        /// Both mode flags are read from the public ApplicationType field, and assigning that field
        /// raises no notification, so bindings to these flags do not refresh on their own.
        /// </summary>
        public bool IsOutlookMode => ApplicationType == Welralin.Fnd.Base.ADDOMSOType.Outlook;
        public bool IsAcrobatMode => ApplicationType == Welralin.Fnd.Base.ADDOMSOType.Acrobat;

        /// <summary>
        /// Replacing this list raises no change notification either.
        /// </summary>
        public List<DocumentViewModel> DocumentsList { get; set; }

        public bool IsSenderReceiverEnabled
        {
            get => _isSenderReceiverEnabled;
            set
            {
                // Returning early means assigning the same value fires no PropertyChanged.
                if (_isSenderReceiverEnabled == value)
                {
                    return;
                }

                _isSenderReceiverEnabled = value;
                RaisePropertyChanged<bool>(() => IsSenderReceiverEnabled);
            }
        }

        public bool IsArchiveEnabled
        {
            get => _isArchiveEnabled;
            set
            {
                if (_isArchiveEnabled == value)
                {
                    return;
                }

                _isArchiveEnabled = value;
                RaisePropertyChanged<bool>(() => IsArchiveEnabled);
            }
        }

        public bool IsARLREnabled
        {
            get => _isARLREnabled;
            set
            {
                if (_isARLREnabled == value)
                {
                    return;
                }

                _isARLREnabled = value;
                RaisePropertyChanged<bool>(() => IsARLREnabled);
            }
        }

        public abstract void Checkin(bool createStructured, bool enableStructured);
        public abstract void CreateAndContinue();
        public abstract void CheckinAndRelease(bool createStructured, bool enableStructured);
    }
}
