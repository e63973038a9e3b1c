using System.Collections.ObjectModel;

namespace JaltaRix.Dialogs
{
    /// <summary>A document class (with DocFormat null) or one of its formats, as a node of the class/format tree.</summary>
    public class DocClassFormatTreeItem
    {
        public DocClass DocClass { get; }
        public DocFormat DocFormat { get; }
        public object MessagesService { get; }
        public ObservableCollection<DocClassFormatTreeItem> Children { get; } = new ObservableCollection<DocClassFormatTreeItem>();

        public DocClassFormatTreeItem(DocClass docClass, DocFormat docFormat, object messagesService)
        {
            DocClass = docClass;
            DocFormat = docFormat;
            MessagesService = messagesService;
        }

        public override string ToString() => DocFormat?.ToString() ?? DocClass?.ToString();
    }
}
