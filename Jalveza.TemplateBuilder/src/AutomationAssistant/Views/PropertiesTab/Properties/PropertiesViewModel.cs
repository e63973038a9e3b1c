/*
 * Builds, filters and persists the state of a tree of document properties for a task-pane view,
 * driven by messenger messages. FillTreeControl runs on a fill message or after a custom query is
 * deleted. It walks the global document property collection in order. Unsupported properties go
 * under a top-level RegularGroup node, in groups named by connected object. The rest go under the
 * first root node, grouped by a name prefix, with DOCAPR properties nested under an approval node.
 * Filter text and the two check states are copied to and from a per-document context on save and
 * load messages. The filter command marks matching nodes and expands groups whose children match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static WelralinFndWPF.Controls.WelralinDialog;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Interface.DragDrop;
using WelralinFndWPF.Messanger;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.Helpers.Functional;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;

using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using PropertiesTabMessages = Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.Properties;
using Jalveza.TemplateBuilder.Services;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties
{
  public class PropertiesViewModel : ViewModelBase
  {
    private readonly Messenger _messagesService;
    /// <summary>
    /// Used with string.Contains(prop.Name), so this is a substring test: a property whose whole
    /// name occurs inside this constant passes the prefix check and is filed under the "OTH" group.
    /// </summary>
    private const string WelralinPropertiesToShow = "Welralin_Today";
    private System.Windows.Input.ICommand _editCustomQuery;
    private System.Windows.Input.ICommand _deleteCustomQuery;
    private System.Windows.Input.ICommand _filterData;
    private string _filterText;
    private bool _hideEmptyValuesChecked;
    private ObservableCollection<PropertiesTreeItem> _propertiesCollection;
    private bool _showPropertiesValues;
    /// <summary>
    /// Defaults are set before the handlers are registered, so a load message arriving later
    /// overwrites them.
    /// </summary>
    public PropertiesViewModel(Messenger messenger)
    {
      _messagesService = messenger;
      PropertiesTreeViewCollection = new ObservableCollection<PropertiesTreeItem>();
      ShowPropertiesValuesChecked = true;
      HideEmptyValuesChecked = false;
      _messagesService.Register<PropertiesTabMessages.FillDocumentPropertiesInProperiesTreeMessage>(this,(m) => FillTreeControl(m));
      _messagesService.Register<SaveTaskPaneContextMessage>(this, OnSaveContext);
      _messagesService.Register<LoadTaskPaneContextMessage>(this, OnLoadContext);
    }

    public ObservableCollection<PropertiesTreeItem> PropertiesTreeViewCollection
    {
      get
      {
        return _propertiesCollection;
      }
      set
      {
        // The tree is changed in place (Clear, Add) rather than replaced, so this setter only
        // fires when a different collection is assigned.
        if (!ReferenceEquals(_propertiesCollection, value))
        {
          _propertiesCollection = value;
          RaisePropertyChanged(() => PropertiesTreeViewCollection);
        }
      }
    }

    public bool HideEmptyValuesChecked
    {
      get
      {
        return _hideEmptyValuesChecked;
      }
      set
      {
        if (_hideEmptyValuesChecked != value)
        {
          _hideEmptyValuesChecked = value;
          RaisePropertyChanged(() => HideEmptyValuesChecked);
        }
      }
    }

    public bool ShowPropertiesValuesChecked
    {
      get
      {
        return _showPropertiesValues;
      }
      set
      {
        if (_showPropertiesValues != value)
        {
          _showPropertiesValues = value;
          RaisePropertyChanged(() => ShowPropertiesValuesChecked);
        }
      }
    }

    public string FilterText
    {
      get
      {
        return _filterText;
      }
      set
      {
        if (_filterText != value)
        {
          _filterText = value;
          RaisePropertyChanged(() => FilterText);
          // A changed text only clears the old match flags; matches are recomputed only when
          // FilterDataCommand runs.
          ClearFilteredData(PropertiesTreeViewCollection);         
        }
      }
    }

    public System.Windows.Input.ICommand EditCustomQueryForSelectedItem
    {
      get
      { 
        // Commands are created on first access and then cached for the life of the view model.
        return _editCustomQuery ?? (_editCustomQuery = new RelayCommand<PropertiesTreeItem>(OnEditCustomQueryForSelectedItem));
      }
    }

    public System.Windows.Input.ICommand DeleteCustomQueryForSelectedItem
    {
      get
      { 
        return _deleteCustomQuery ?? (_deleteCustomQuery = new RelayCommand<PropertiesTreeItem>(OnDeleteCustomQueryForSelectedItem));
      }
    }

    public System.Windows.Input.ICommand FilterDataCommand
    {
      get
      {
        return _filterData ?? (_filterData = new RelayCommand(OnFilterData));
      }
    }

    private void OnFilterData()
    {
      try
      {
        FilterData(PropertiesTreeViewCollection);
      }
      catch (Exception ex)
      {
        // Any exception thrown while filtering is shown as an error dialog instead of propagating
        // to the command caller.
        OfficeDialog.ShowMessage("Filtering failed: \n" + ex.Message, null, System.Windows.MessageBoxButton.OK, null, null, MessageBoxIcon.Error);
      }
    }

    /// <summary>
    /// Recursively sets ContainsFilterData on each node, using a case-insensitive substring match
    /// on Title or a non-null Value. The result is true only if an item directly in this collection
    /// matched. A match found only deeper does not make it true. For example, a group holding a
    /// subgroup whose child alone matches is not expanded by this pass, but the subgroup is.
    /// </summary>
    private bool FilterData(ObservableCollection<PropertiesTreeItem> collection)
    {
      if (String.IsNullOrEmpty(FilterText))
      {
        ClearFilteredData(collection);
        return true;
      }

      bool contains = false;
      foreach (PropertiesTreeItem item in collection)
      {
        if ((item.Title.ToUpper().Contains(FilterText.ToUpper()))
           || (item.Value != null && item.Value.ToUpper().Contains(FilterText.ToUpper())))
        {
          item.ContainsFilterData = true;
          contains = true;
        }
        else
        {
          item.ContainsFilterData = false;
        }
        var childsContains = FilterData(item.Children);
        // Property leaves are never expanded. Groups are expanded but never collapsed here, so an
        // expansion from an earlier filter remains.
        if (childsContains && item.ItemType != PropertiesTreeItemType.Property)
        {
          item.IsExpanded = true;
        }
      }
      return contains;
    }

    /// <summary>
    /// Resets match flags down the whole tree but leaves IsExpanded untouched.
    /// </summary>
    private void ClearFilteredData(ObservableCollection<PropertiesTreeItem> collection)
    {
      foreach (PropertiesTreeItem item in collection)
      {
        item.ContainsFilterData = false;
        ClearFilteredData(item.Children);
      }
    }

    /// <summary>
    /// When the message's document has no context, nothing is stored; HideEmptyValuesChecked is
    /// kept in the ChkFilterChecked field.
    /// </summary>
    private void OnSaveContext(SaveTaskPaneContextMessage msg)
    {
      var context = TaskPaneContextService<AutomationAssistantContext>.GetContext(msg.DocumentId);
      if (context == null)
      {
        return;
      }

      context.TxtSearchText = FilterText;
      context.ChkShowValuesChecked = ShowPropertiesValuesChecked;
      context.ChkFilterChecked = HideEmptyValuesChecked;
    }

    private void OnLoadContext(LoadTaskPaneContextMessage msg)
    {
      var context = TaskPaneContextService<AutomationAssistantContext>.GetContext(msg.DocumentId);
      if (context == null)
      {
        return;
      }

      // Assigning through the property clears old match flags when the text changed, but does not
      // rerun the filter.
      FilterText = context.TxtSearchText;
      ShowPropertiesValuesChecked = context.ChkShowValuesChecked;
      HideEmptyValuesChecked = context.ChkFilterChecked;
    }

    /// <summary>
    /// Removes the query from the document XML, deletes the custom properties carrying this
    /// connected object name, then rebuilds the tree. For PdfApi the XML properties are refreshed
    /// after the XML removal and before the property deletion.
    /// </summary>
    private void OnDeleteCustomQuery(String connectedObjectName)
    {
      IApplicationApi currentOfficeApi = Globals.Instance.ApplicationApi;
      Notification notifyMessangerMessages = new Notification(Resources.msgOfficeAutomationSuite_Text, string.Empty, null);
      new UnSupportedObjectsService(currentOfficeApi, notifyMessangerMessages).DeleteQueryFromXml(connectedObjectName);
      if (currentOfficeApi is PdfApi)
      {
        currentOfficeApi.RefreshDocXmlProperties();
      }
      currentOfficeApi.DeleteCustomPropertiesByLuName(connectedObjectName);
      // Passing true clears the tree first. Filling only adds or updates nodes, so without the
      // clear the deleted properties' nodes would stay.
      FillTreeControl(new PropertiesTabMessages.FillDocumentPropertiesInProperiesTreeMessage(true));
      _messagesService.Send(new ExpandPropertiesTreeMessage());
    }

    private void OnEditCustomQueryForSelectedItem(PropertiesTreeItem item)
    {
      // Items without a connected object name are ignored; the message carries the name and the
      // item type for the editor.
      if (!string.IsNullOrEmpty(item.ConnectedObjectName))
      {
        _messagesService.Send(new EditCustomQueryInPropertiesTreeMessage(item.ConnectedObjectName, item.ItemType));
      }
    }

    private void OnDeleteCustomQueryForSelectedItem(PropertiesTreeItem item)
    {
      if (!string.IsNullOrEmpty(item.ConnectedObjectName))
      {
        OnDeleteCustomQuery(item.ConnectedObjectName);
      }
    }

    internal void OnPropertiesSelected(PropertiesTreeItem item)
    {
      
    }

    internal void OnPropertiesExpaned(PropertiesTreeItem item)
    {
      
    }

    /// <summary>
    /// Nodes are only added or updated, never removed, unless ShouldToClearTree is set. The first
    /// top-level node is reused as the standard root. After a clear, it is created here with an
    /// empty item name, before any unsupported group, so it stays first.
    /// </summary>
    internal void FillTreeControl(PropertiesTabMessages.FillDocumentPropertiesInProperiesTreeMessage message)
    {
      try
      {
        if (message.ShouldToClearTree)
        {
          PropertiesTreeViewCollection.Clear();
        }
        PropertiesTreeItem rootGroup = PropertiesTreeViewCollection.Any()? PropertiesTreeViewCollection.First() :  AddSupportedGroupOfPropertiesTo(null, Resources.topNodeNamePropertiesStandard_Text, string.Empty, string.Empty);
        WelralinDocumentProperties docProp = Globals.AGlobal._docProp;
        if (docProp != null)
        {
          WelralinDebug.Instance.WriteLine(string.Format("Count of properties is {0}, clear = '{1}'", docProp.PropertyCollection.Count, message.ShouldToClearTree));
          int countOfItems = docProp.PropertyCollection.Count;
          for (int i = 0; i < countOfItems; i++)
          {
            WelralinDocProperty prop = docProp.PropertyCollection.Item(i);
            // The first property with an empty name ends the loop, so later properties are not
            // shown.
            if (prop.Name == "")
            {
              break;
            }
            if (prop.Name.Contains("_XML_GUID"))
            {
              continue;
            }
            if (UnSupportedObjectsService.IsUnsupportedDocProperty(prop))
            {
              // All unsupported properties share one top-level RegularGroup node, created the
              // first time one is met.
              PropertiesTreeItem unsupportedGroup = PropertiesTreeViewCollection.FirstOrDefault(g => g.ItemType == PropertiesTreeItemType.RegularGroup) ?? AddGroupOfPropertiesTo(null, Resources.topNodeNamePropertiesCustom_Text, string.Empty, string.Empty, PropertiesTreeItemType.RegularGroup);
              if (UnSupportedObjectsService.IsCustomProp(prop))
              {
                // A true result means the name could not be parsed. It ends the whole loop,
                // leaving the remaining properties unprocessed.
                if (AddCustomPropertyToTree(prop, unsupportedGroup))
                {
                  break;
                }
              }
              else if (UnSupportedObjectsService.IsRegularProp(prop) && AddPropertyToRegularGroup(prop, unsupportedGroup))
              {
                break;
              }
              // Unsupported properties that are neither custom nor regular are not added anywhere.
              continue;
            }
            // Names shorter than three characters are logged and skipped, which keeps Substring(0,
            // 3) in AddPropertyToStandardGroup in range.
            if (prop.Name.Length < 3)
            {
              WelralinDebug.Instance.WriteLine(string.Format("Inconsistent property. Name: {0}. Value: {1}.", prop.Name, prop.Value), WELRALINTraceStatus.Error);
              continue;
            }
            AddPropertyToStandardGroup(prop, rootGroup);
          }
        }
      }
      catch (Exception ex)
      {
        OfficeDialog.ShowError(ex.Message+"\n"+ex.StackTrace);
      }
    }

    /// <summary>
    /// The prefix is the text before the first underscore when that underscore sits at positions 1
    /// to 6, otherwise the first three characters. Examples: "DOCAPR_01X" gives "DOCAPR"
    /// (underscore at 6), "ABC_Name" gives "ABC", and "LongPrefix_X" gives "Lon" because its
    /// underscore is at 10.
    /// </summary>
    private void AddPropertyToStandardGroup(WelralinDocProperty prop, PropertiesTreeItem standardGroup)
    {
      string shortName;
      int grpIndex = prop.Name.IndexOf('_');
      if (grpIndex > 0 && grpIndex <= 6)
      {
        shortName = prop.Name.Substring(0, grpIndex);
      }
      else
      {
        shortName = prop.Name.Substring(0, 3);
      }
      var index = shortName.IndexOf('_');
      if (index > 1)
      {
        shortName = shortName.Substring(0, index + 1);
      }
      // Properties with the prefix "Welralin" are hidden unless the global switch is on or the name
      // is a substring of WelralinPropertiesToShow.
      if ((shortName != "Welralin") || Globals.AGlobal.ShowWelralinProperies || WelralinPropertiesToShow.Contains(prop.Name))
      {
        if ((shortName == "") || WelralinPropertiesToShow.Contains(prop.Name))
        {
          shortName = "OTH";
        }
        // The prefix is passed by ref, so this call can change the value used below for the
        // connected object and group lookups.
        string grpName = DocumentPropertiesService.GetGroupNameFromPrefix(ref shortName);
        if (grpName == Resources.nodeOther_Text)
        {
          // Every prefix that maps to the "other" group name shares the single "OTH" group.
          shortName = "OTH";
        }
        string connectedObjectName = string.Empty;
        // The group records the connected object's Lu_Name when one is registered for the prefix,
        // otherwise an empty string.
        var connectedOb = ConnectedObjectCollection.GetConnectedObjectByPrefix(shortName);
        if(connectedOb!=null)
        {
          connectedObjectName = connectedOb.Lu_Name;
        }
        // Approval properties go into nested per-number groups instead of the plain prefix group.
        if (IsApprovalProperty(shortName, prop, grpIndex))
        {
          AddApprovalPropertyToTree(prop, grpIndex, grpName, shortName, standardGroup);
          return;
        }
        PropertiesTreeItem group = FindGroupIn(standardGroup, shortName) ?? AddSupportedGroupOfPropertiesTo(standardGroup, grpName, shortName, connectedObjectName);
        AddOrUpdatePropertyInGroup(group, prop, connectedObjectName);
      }
    }

    /// <summary>
    /// The name is parsed with the "DocConn_" marker into a connected object name, which is used as
    /// the group's title, name and connected object. Returns true only when parsing fails.
    /// </summary>
    private bool AddPropertyToRegularGroup(WelralinDocProperty prop, PropertiesTreeItem unsupportedGroup)
    {
      string prefixOfGroup;
      string connObName;
      if (!UnSupportedObjectsService.ParsePropertyName(prop.Name, "DocConn_", out connObName, out prefixOfGroup))
      { return true; }
      PropertiesTreeItem group = FindGroupIn(unsupportedGroup, connObName) ?? AddGroupOfPropertiesTo(unsupportedGroup, connObName, connObName, connObName, PropertiesTreeItemType.RegularGroup);
      AddOrUpdatePropertyInGroup(group, prop, connObName);
      return false;
    }

    /// <summary>
    /// A custom property takes over a group of the same name: a RegularGroup is retyped to
    /// CustomGroup and its DocConn_ children are removed. The removal only happens when a custom
    /// property arrives, so DocConn_ properties later in the collection are still added to that
    /// group, since FindGroupIn accepts either type.
    /// </summary>
    private bool AddCustomPropertyToTree(WelralinDocProperty prop, PropertiesTreeItem unsupportedGroup)
    {
      string prefixOfGroup;
      string connObName;
      if (!UnSupportedObjectsService.ParsePropertyName(prop.Name, "Custom_", out connObName, out prefixOfGroup))
      { return true; }
      PropertiesTreeItem group = FindGroupIn(unsupportedGroup, connObName);
      if (group == null)
      {
        group = AddGroupOfPropertiesTo(unsupportedGroup, connObName, connObName, connObName, PropertiesTreeItemType.CustomGroup);
      }
      else
      {
        if (group.ItemType == PropertiesTreeItemType.RegularGroup)
        {
          group.ItemType = PropertiesTreeItemType.CustomGroup;
        }
        RemoveAllRegularPropertiesIn(group);
      }
      AddOrUpdatePropertyInGroup(group, prop, connObName);
      return false;
    }

    private static void RemoveAllRegularPropertiesIn(PropertiesTreeItem custom)
    {
      // ToList takes a snapshot first, because removing from Children while enumerating it would
      // throw.
      custom.Children.Where(p => p.Name.Contains("DocConn_")).ToList().ForEach(r => custom.Children.Remove(r));
    }

    private void AddApprovalPropertyToTree(WelralinDocProperty prop, int grpIndex, string grpName, string grp, PropertiesTreeItem rootGroup)
    {
      // The two characters after the underscore number the approval group. For "DOCAPR_01Name",
      // grpIndex is 6, the suffix is " 01", and the property lands in group "DOCAPR 01" under
      // "Document Approval".
      var approvalSuffix = " " + prop.Name.Substring(grpIndex + 1, 2);
      grpName += approvalSuffix;
      grp += approvalSuffix;
      PropertiesTreeItem approvalGroup = FindGroupIn(rootGroup, "Document Approval") ?? AddSupportedGroupOfPropertiesTo(rootGroup, Resources.nodeDocumentApproval_Text, "Document Approval", string.Empty);
      PropertiesTreeItem group = FindGroupIn(approvalGroup, grp) ?? AddSupportedGroupOfPropertiesTo(approvalGroup, grpName, grp, string.Empty);
      AddOrUpdatePropertyInGroup(group, prop, string.Empty);
    }

    private static bool IsApprovalProperty(string grp, WelralinDocProperty prop, int grpIndex)
    {
      // The length check ensures the two-character Substring in AddApprovalPropertyToTree stays in
      // range.
      return grp == "DOCAPR" && prop.Name.Length >= grpIndex + 3;
    }

    /// <summary>
    /// Matching on the property name lets a refill without clearing update existing nodes instead
    /// of duplicating them.
    /// </summary>
    private void AddOrUpdatePropertyInGroup(PropertiesTreeItem group, WelralinDocProperty prop, string connectedObjectName)
    {
      PropertiesTreeItem existingDocNode = FindPropertyIn(group, prop);
      if (existingDocNode == null)
      {
        group.AddPropertyToGroup(prop, connectedObjectName);
        return;
      }
      existingDocNode.UpdateProperties(prop, connectedObjectName);
    }

    private PropertiesTreeItem FindGroupIn(PropertiesTreeItem group, string groupName)
    {
      // An exact, case-sensitive name match among group-type children only, so a property with the
      // same name is never returned as a group.
      return group.Children.FirstOrDefault(f => f.Name.Equals(groupName)
        && ((f.ItemType == PropertiesTreeItemType.StandardGroup)
        || (f.ItemType == PropertiesTreeItemType.RegularGroup)
        || (f.ItemType == PropertiesTreeItemType.CustomGroup)));
    }

    private PropertiesTreeItem FindPropertyIn(PropertiesTreeItem group, WelralinDocProperty prop)
    {
      return group.Children.FirstOrDefault(f => f.ItemType == PropertiesTreeItemType.Property && f.Name.Equals(prop.Name));
    }

    private PropertiesTreeItem AddSupportedGroupOfPropertiesTo(PropertiesTreeItem parent, string title, string itemName, string connectedObjectName)
    {
      return AddGroupOfPropertiesTo(parent, title, itemName, connectedObjectName, PropertiesTreeItemType.StandardGroup);
    }

    /// <summary>
    /// A null parent puts the node at the top level. Every node gets the view model's select and
    /// expand callbacks and the shared messenger.
    /// </summary>
    private PropertiesTreeItem AddGroupOfPropertiesTo(PropertiesTreeItem parent, string title, string itemName, string connectedObjectName, PropertiesTreeItemType type)
    {
      PropertiesTreeItem node = new PropertiesTreeItem(title, itemName, connectedObjectName, type, OnPropertiesSelected,OnPropertiesExpaned,_messagesService);
      if (parent == null)
      {
        PropertiesTreeViewCollection.Add(node);
      }
      else
      {
        parent.Children.Add(node);
      }
      return node;
    }
  }
}
