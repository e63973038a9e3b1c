/*
 * Models the nodes of the document-properties tree and two smaller trees built on the same base. A
 * PropertiesTreeItem passes its select and expand callbacks and its Messenger to every child that
 * AddPropertyToGroup creates, so a whole tree reports through the same handlers. Selecting a node
 * invokes the callback and, only on selection, sends a DocumentPropertySelectedMessage with the
 * node's connected object. Dragging takes two calls: PreDrag sets the document's drag flag, and
 * PostDrag clears it and inserts the property as a field when the cursor was over the document.
 */
using System;
using System.Collections.ObjectModel;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Messanger;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.Services;
using Globals = JaltaRix.Globals;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model
{
    /// <summary>
    /// A node of the properties tree: a group (standard, regular, custom) or one document property.
    /// Selecting a node tells the pane (media, barcode) through the messenger; a property dragged onto the document goes in as a field.
    /// </summary>
    public class PropertiesTreeItem : WelralinTreeViewItemBase<PropertiesTreeItem>, IDragable
    {
        /// <summary>
        /// Shared by every node of one tree, since children receive the parent's delegates and
        /// messenger.
        /// </summary>
        private readonly Action<PropertiesTreeItem> _onSelected;
        private readonly Action<PropertiesTreeItem> _onExpanded;
        private readonly Messenger _messenger;
        private string _value;
        private bool _containsFilterData;

        public PropertiesTreeItem(string title, string name, string connectedObjectName, PropertiesTreeItemType itemType,
            Action<PropertiesTreeItem> onSelected, Action<PropertiesTreeItem> onExpanded, Messenger messenger)
        {
            Title = title;
            Name = name;
            ConnectedObjectName = connectedObjectName;
            ItemType = itemType;
            _onSelected = onSelected;
            _onExpanded = onExpanded;
            _messenger = messenger;
        }

        public string Name { get; private set; }
        public string ConnectedObjectName { get; private set; }
        public PropertiesTreeItemType ItemType { get; set; }
        public ObservableCollection<PropertiesTreeItem> Children { get; } = new ObservableCollection<PropertiesTreeItem>();

        public string Value
        {
            get { return _value; }
            // Raises a change only when the value differs, so repeated updates with the same text
            // do not refresh the view.
            set { if (_value == value) return; _value = value; RaisePropertyChanged(() => Value); }
        }

        public bool ContainsFilterData
        {
            get { return _containsFilterData; }
            set { if (_containsFilterData == value) return; _containsFilterData = value; RaisePropertyChanged(() => ContainsFilterData); }
        }

        /// <summary>
        /// The child is always a Property node whose title and name are both the property's name; a
        /// null property value leaves Value null.
        /// </summary>
        public void AddPropertyToGroup(WelralinDocProperty prop, string connectedObjectName)
        {
            var item = new PropertiesTreeItem(prop.Name, prop.Name, connectedObjectName, PropertiesTreeItemType.Property, _onSelected, _onExpanded, _messenger);
            item.Value = prop.Value?.ToString();
            Children.Add(item);
        }

        /// <summary>
        /// Updates the node in place instead of rebuilding it; its name and title stay as they were
        /// created.
        /// </summary>
        public void UpdateProperties(WelralinDocProperty prop, string connectedObjectName)
        {
            ConnectedObjectName = connectedObjectName;
            Value = prop.Value?.ToString();
        }

        public bool IsDragable
        {
            // Only Property nodes can be dragged; the setter ignores any value, so group nodes
            // never become draggable.
            get { return ItemType == PropertiesTreeItemType.Property; }
            set { }
        }

        public bool IsDragging { get; set; }

        public void PreDrag()
        {
            Globals.Instance.ApplicationApi.CurrentDocumentInfo().DragDropFlag = true;
        }

        /// <summary>Dropped over the document window: the property goes in where the cursor is, as the host's field.</summary>
        public void PostDrag()
        {
            var api = Globals.Instance.ApplicationApi;
            api.CurrentDocumentInfo().DragDropFlag = false;
            DocumentCoordinatesService.GetDocumentAndCursorCoordinates(out double cursorX, out double cursorY, out double top, out double left, out double height, out double width);
            if (DocumentCoordinatesService.IsOnDocument(cursorX, cursorY, top, left, height, width))
                api.AddField(Globals.AGlobal._docProp?.PropertyCollection.Item(Name) ?? new WelralinDocProperty(Name, Value, WELRALINDocPropType.typText));
        }

        public override void OnSelectedChanged()
        {
            // The callback runs on both selection and deselection, while the message below is sent
            // only when the node becomes selected.
            _onSelected?.Invoke(this);
            if (IsSelected)
                _messenger?.Send(new DocumentPropertySelectedMessage { SelectionItem = this, ConnectedObject = string.IsNullOrEmpty(ConnectedObjectName) ? null : JaltaRix.ConnectedObjectCollection.GetConnectedObjectByPrefixOrName(ConnectedObjectName) });
        }

        public override void OnExpanedChanged()
        {
            _onExpanded?.Invoke(this);
        }
    }

    /// <summary>A category, report or column of the grid-queries tree.</summary>
    public class GridQueryTreeItem : WelralinTreeViewItemBase<GridQueryTreeItem>
    {
        public GridQueryTreeItemType ItemType { get; set; }
        public JaltaRix.QuickReport Report { get; set; }
        public ObservableCollection<GridQueryTreeItem> Children { get; } = new ObservableCollection<GridQueryTreeItem>();
    }

    /// <summary>A document class (DocFormat null) or one of its formats in the custom query dialog's tree.</summary>
    public class DocClassFormatTreeItemForCustomQuery : WelralinTreeViewItemBase<DocClassFormatTreeItemForCustomQuery>
    {
        public DocClassFormatTreeItemForCustomQuery(JaltaRix.DocClass docClass, JaltaRix.DocFormat docFormat)
        {
            DocClass = docClass;
            DocFormat = docFormat;
            // The title shows the format when there is one, otherwise the class; with both null it
            // stays null.
            Title = docFormat?.ToString() ?? docClass?.ToString();
        }

        public JaltaRix.DocClass DocClass { get; }
        public JaltaRix.DocFormat DocFormat { get; }
        public ObservableCollection<DocClassFormatTreeItemForCustomQuery> Children { get; } = new ObservableCollection<DocClassFormatTreeItemForCustomQuery>();
    }
}
