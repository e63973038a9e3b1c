using System.Collections.ObjectModel;
using System.ComponentModel;

namespace JaltaRix.Dialogs
{
    /// <summary>A document class (with DocFormat null) or one of its formats, as a node of the class/format tree.</summary>
    public class DocClassFormatTreeItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Whether the node is the selected one of the tree (bound by the tree's item style); selecting it tells the messages service.</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                if (value)
                    (MessagesService as WelralinFndWPF.Messanger.IMessenger)?.Send(new Messages.DocClassFormatSelectedMessage(this));
            }
        }

        public DocClass DocClass { get; }
        public DocFormat DocFormat { get; set; }
        /// <summary>A class node (with its formats below it), or a format node: fixed when the node is made.</summary>
        public bool IsDocFormatItem { get; }
        public bool IsDocClassItem => !IsDocFormatItem;
        public object MessagesService { get; }
        public ObservableCollection<DocClassFormatTreeItem> Children { get; } = new ObservableCollection<DocClassFormatTreeItem>();

        public DocClassFormatTreeItem(DocClass docClass, DocFormat docFormat, object messagesService)
        {
            DocClass = docClass;
            DocFormat = docFormat;
            IsDocFormatItem = docFormat != null;
            MessagesService = messagesService;
        }

        public override string ToString() => DocFormat?.ToString() ?? DocClass?.ToString();
    }
}
