using WelralinFndWPF.Infrastructure;

namespace WelralinFndWPF.Controls
{
    /// <summary>
    /// View model of a node shown in a WelralinTreeView: title, selection and expansion, with a
    /// hook for each change.
    /// </summary>
    public abstract class WelralinTreeViewItemBase<T> : ViewModelBase where T : WelralinTreeViewItemBase<T>
    {
        private string _title;
        private bool _isSelected;
        private bool _isExpanded;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
                OnSelectedChanged();
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
                OnExpanedChanged();
            }
        }

        public virtual void OnSelectedChanged()
        {
        }

        public virtual void OnExpanedChanged()
        {
        }
    }
}
