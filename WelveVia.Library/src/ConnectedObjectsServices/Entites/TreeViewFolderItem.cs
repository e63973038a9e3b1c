/*
 * Represents one node of a bindable folder tree: a title, a description, an optional source
 * DataRow, a load State and an observable collection of child nodes. Changes to IsSelected,
 * IsExpanded and State raise PropertyChanged for data binding. The two Action fields let the owner
 * react when a node becomes selected or expanded. IsLocked and ChildrenFolders raise no
 * notification.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using WelveVia.Library.ConnectedObjectsServices.Enums;

namespace WelveVia.Library.ConnectedObjectsServices.Entites
{
    public class TreeViewFolderItem : INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so assigning one replaces any
        /// earlier handler. Each is called only when its flag turns true, never on deselect or
        /// collapse.
        /// </summary>
        public Action<TreeViewFolderItem> OnTreeViewFolderItemSelected;
        public Action<TreeViewFolderItem> OnTreeViewFolderItemExpanded;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the handler to a local first, so a subscriber removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
        public DataRow Row { get; private set; }


        public bool IsLocked { get; set; }

        private TreeViewFolderState _state;

        public TreeViewFolderState State
        {
            get { return _state; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                _state = value;
                OnPropertyChanged("State");
            }
        }

        private bool _isSelected;
        private bool _isExpanded;

        /// <summary>
        /// Creates a node with no DataRow, so Row is null.
        /// </summary>
        public TreeViewFolderItem(string title, string description) : this(title, description, null)
        {
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");

                    if (_isSelected && OnTreeViewFolderItemSelected != null)
                    {
                        OnTreeViewFolderItemSelected(this);
                    }
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;

                    // The expanded callback runs before PropertyChanged for IsExpanded is raised,
                    // the reverse of the order in IsSelected. Anything the callback sets, such as
                    // State, is therefore already in place when bindings see the expansion.
                    if (_isExpanded && OnTreeViewFolderItemExpanded != null)
                    {
                        OnTreeViewFolderItemExpanded(this);
                    }

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        private ObservableCollection<TreeViewFolderItem> _childrenFolders =
            new ObservableCollection<TreeViewFolderItem>();

        public ObservableCollection<TreeViewFolderItem> ChildrenFolders
        {
            get { return _childrenFolders; }
            // Replacing the collection raises no PropertyChanged, so bindings keep showing the old
            // instance.
            set { _childrenFolders = value; }
        }


        public TreeViewFolderItem(string title, string description, DataRow row)
        {
            Title = title;
            Description = description;
            Row = row;
        }
    }
}
