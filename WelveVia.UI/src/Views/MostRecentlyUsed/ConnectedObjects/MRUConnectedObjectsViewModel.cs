/*
 * Keeps a per-object list of most recently used rows for the object connection window, and a list
 * of all common connection objects for when no object is selected. Selections arrive as
 * ConnectedObjectWasSelectedMessage through the main window's messenger. Each selection moves its
 * row to the top of a cached id list and of the bound row collection, both trimmed to
 * RecentNumberLimit. The cache is keyed by ObjectNameValue and filled by LoadRecentObjects.
 * CleanUp writes changed lists back through the service before unregistering, and the open
 * commands build a document info URL from key values and launch it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using JaltaRix;
using static JaltaRix.Globals;
using JaltaRix.Helpers.Assertions;
using WelveVia.Library.ConnectedObjectsServices.Entites;
using WelveVia.Library.Entities;
using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;
using WelveVia.UI.SearchDialogLogic.Messages;
using WelveVia.UI.Views.ContainedObject;
using WelveVia.UI.Windows.ObjectConnectionWindow;
using WelveVia.UI.Windows.SearchWindow.Settings;
using Newtonsoft.Json.Utilities;
using WelveVia.UI.Helpers;

namespace WelveVia.UI.Views.MostRecentlyUsed.ConnectedObjects
{
    public class MRUConnectedObjectsViewModel : MRUBaseViewModel
    {
        /// <summary>
        /// Keyed by ObjectNameValue. An entry is added once and then edited in place, so the lists
        /// SaveChanges writes are the same ones ModifyMruCollection changes.
        /// </summary>
        private readonly Dictionary<string, RecentlyUsedObjects> _recentlyUsedObjectsCache = new Dictionary<string, RecentlyUsedObjects>();
        private ObservableCollection<ConnectedObjectColumn> _mruColumns = new ObservableCollection<ConnectedObjectColumn>();
        private ObservableCollection<DataRowView> _objectList = new ObservableCollection<DataRowView>();
        private ObservableCollection<WelralinConnectionObject> _objectCommonList = new ObservableCollection<WelralinConnectionObject>();
        /// <summary>
        /// Set by every selection that reaches ModifyMruCollection; CleanUp saves only when it is
        /// true.
        /// </summary>
        private bool _hasObjectListChanged;

        private DataRowView _selectedObject;
        private WelralinConnectionObject _selectedCommonObject;
        private bool _selectEnabled;
	    private ICommand _buttonOpenInIfsExplorer;
        private ICommand _selectCommand;

        public ObservableCollection<ConnectedObjectColumn> MruColumns {
            get => _mruColumns;
		    set {
			    _mruColumns = value;
			    RaisePropertyChanged(() => MruColumns);
		    }
	    }

        public ObservableCollection<DataRowView> MostRecentlyUsedObjects
        {
            get => _objectList;
	        set
	        {
		        _objectList = value;
		        RaisePropertyChanged(() => MostRecentlyUsedObjects);
	        }
        }

        /// <summary>
        /// Setting any value, null included, turns SelectEnabled on; nothing in this class turns it
        /// off again.
        /// </summary>
        public DataRowView SelectedObject {
            get => _selectedObject;
            set {
                if (!SelectEnabled) {
                    SelectEnabled = true;
                }
                _selectedObject = value;
                RaisePropertyChanged(() => SelectedObject);
            }
        }

        public ObservableCollection<WelralinConnectionObject> RecentlyUsedCommonObjects
        {
            get => _objectCommonList;
	        set
	        {
		        _objectCommonList = value;
		        RaisePropertyChanged(() => RecentlyUsedCommonObjects);
	        }
        }

        public WelralinConnectionObject SelectedCommonObject {
            get => _selectedCommonObject;
            set {
                if (!SelectEnabled) {
                    SelectEnabled = true;
                }
                _selectedCommonObject = value;
                RaisePropertyChanged(() => SelectedCommonObject);
            }
        }

        public bool SelectEnabled {
            get => _selectEnabled;
            set {
                _selectEnabled = value;
                RaisePropertyChanged(() => SelectEnabled);
            }
        }

        /// <summary>
        /// The two visibilities are opposites: a selected connected object shows its own row list,
        /// otherwise the list of all objects is shown.
        /// </summary>
        public Visibility IsAllObjectsListVisible => SelectedConnectedObject != null ? Visibility.Collapsed : Visibility.Visible;
        public Visibility IsSelectedObjectListVisible => SelectedConnectedObject != null ? Visibility.Visible : Visibility.Collapsed;

        public ICommand OpenInIfsExplorer => _buttonOpenInIfsExplorer ?? (_buttonOpenInIfsExplorer = new RelayCommand<object>(OnOpenInIfsExplorer));

        /// <summary>
        /// The clear handler copies the message's object into SelectedConnectedObject, and that
        /// object can be null, as ModifyMruCollection sends it.
        /// </summary>
        public MRUConnectedObjectsViewModel(ObjectConnectionWindowViewModel mainWindowViewModel
            , WelralinFndWPF.Controls.WelralinTabControl.WelralinTabPage tabPage, ConnectedObject connectedObject) : base(mainWindowViewModel, tabPage, connectedObject)
        {
            SelectedConnectedObject = connectedObject;
            mainWindowViewModel.MessengerInstance.Register<ConnectedObjectWasSelectedMessage>(this, OnSelectConnectionObject);
            mainWindowViewModel.MessengerInstance.Register<ConnectedObjectWasClearedMessage>(this, m => SelectedConnectedObject = m.ConnectedObject);
        }

        public ICommand SelectCommand => _selectCommand ?? (_selectCommand = new RelayCommand(OnSelectCommand));

        /// <summary>
        /// Saving runs before unregistering, so no selection message can change the cache while it
        /// is being written.
        /// </summary>
        public override async Task CleanUp()
        {
            if (_hasObjectListChanged)
            {
                await SaveChanges();
            }

            MainWindowViewModel.MessengerInstance.Unregister(this);
        }

        private async Task SaveChanges()
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    // One service call is made per cached object name, and only for lists holding
                    // at least one id.
                    foreach (var e in _recentlyUsedObjectsCache)
                    {
                        if (e.Value.ObjectsIdsList != null && e.Value.ObjectsIdsList.Count > 0)
                        {
                            await ConnObjServiceAsync.UpdateMostRecentlyUsedForAsync(e.Key, e.Value.ObjectsIdsList);
                        }
                    } 
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                WelralinDialog.ShowMessage(e.Message, Properties.Resources.titleRecentlyUsed);
            }
        }

        /// <summary>
        /// Both bound collections are cleared first, so the screen stays empty when no object is
        /// selected. A null service result becomes an empty id list. The cache keeps the first
        /// instance fetched for a name and later fetches are dropped, so edits made but not yet
        /// saved survive a reload.
        /// </summary>
        public override async Task LoadRecentObjects()
        {
            try
            {
                //always clears mru screen
                MostRecentlyUsedObjects.Clear();
                MruColumns.Clear();
                if (SelectedConnectedObject != null)
                {
                    var objects = await ConnObjServiceAsync.GetRecentObjectsAsync(SelectedConnectedObject);

                    if (objects == null)
                    {
                        objects = new RecentlyUsedObjects() { ObjectsIdsList = new List<RecentlyUsedProfileValue>() };
                    }
                    var recentlyUsedObject = objects;

                    //if does not contatin key - adds reference
                    if (!_recentlyUsedObjectsCache.ContainsKey(SelectedConnectedObject.ObjectNameValue))
                    {
                        _recentlyUsedObjectsCache.Add(SelectedConnectedObject.ObjectNameValue, recentlyUsedObject);
                    }

                    //original reference to cache
                    var recentlyUsedObject1 = _recentlyUsedObjectsCache[SelectedConnectedObject.ObjectNameValue];
                    // Rows are shown only when the cached entry has a table. Columns keep the
                    // order of SelectedConnectedObject.MruColumns but are limited to those present
                    // in that table.
                    if (recentlyUsedObject1.ObjectsDataTable != null)
                    {
	                    foreach (var column in SelectedConnectedObject.MruColumns)
	                    {
		                    if (recentlyUsedObject1.ObjectsDataTable.Columns.Contains(column.Name))
		                    {
			                    MruColumns.Add(column);
		                    }
	                    }
	                    RaisePropertyChanged(() => MruColumns);
                        // GetList on a DataTable returns its default view, whose items are
                        // DataRowView, so each grid item is bound to a row of the cached table.
                        MostRecentlyUsedObjects.AddRange(((IListSource)recentlyUsedObject1.ObjectsDataTable).GetList().AssertCast<DataRowView>());
                        RaisePropertyChanged(() => MostRecentlyUsedObjects);
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// The list of all objects is fetched only while it is empty; once filled it is never
        /// refreshed.
        /// </summary>
        public override async Task LoadAllMruItems()
        {
            try
            {
                if (RecentlyUsedCommonObjects.Count == 0)
                {
                    var objects = await ConnObjServiceAsync.GetInformationAboutAllAsync();
                    RecentlyUsedCommonObjects.AddRange(objects);
                    RaisePropertyChanged(() => RecentlyUsedCommonObjects);
                } 
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// With a selected connected object, the chosen row goes through SelectConnectionObject.
        /// Without one, a ConnectedObject is built from the common object and broadcast with a null
        /// row, which only switches the current object.
        /// </summary>
        private void OnSelectCommand() {
            if (SelectedConnectedObject != null && SelectedObject != null ) {
                SelectConnectionObject(SelectedObject.Row);
            }
            else if (SelectedConnectedObject == null && SelectedCommonObject != null)
            {
                MainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(
                       new ConnectedObject(SelectedCommonObject.ObjectNameValue
                       , SelectedCommonObject.ObjectNameDescription, SelectedCommonObject.ViewName)
                       {
                           ObjectKeyValue = SelectedCommonObject.ObjectKeyValue,
                           ObjectKeyDescription = SelectedCommonObject.ObjectKeyDescription
                       }, null));
            }
		}

	    /// <summary>
	    /// This handler also receives the messages this class sends itself. The current object is
	    /// set first, and a message without a row stops there. Exceptions are caught here because
	    /// the method is async void.
	    /// </summary>
	    private async void OnSelectConnectionObject(ConnectedObjectWasSelectedMessage message)
        {
            SelectedConnectedObject = message.ConnectedObject;
            if (message.Row == null)
            {
                return;
            }

            try
            {
                //ignore cfld objects no need to works with this
                if (SelectedConnectedObject.ViewName == "SUPPLIER_CUSTOMER_LOV")
                {
                    return;
                }
                // Loading adds the cache entry, so ModifyMruCollection then takes its update
                // branch instead of creating a bare entry.
                if (!_recentlyUsedObjectsCache.ContainsKey(SelectedConnectedObject.ObjectNameValue))
                {
                    await LoadRecentObjects();
                }
                
                var dataRow = message.Row;
                var connection = message.ConnectedObject;
                ModifyMruCollection(connection, dataRow);

            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// The id comes from SelectedRowObjId when IsIFSVersion7or8 is true, and from
        /// SelectedRowObjKey otherwise. The matching column name, OBJID or OBJKEY, is used to find
        /// the row in the bound collection. An existing entry with the same id is removed from both
        /// lists before inserting at index 0, so a reselected row moves to the top instead of
        /// appearing twice.
        /// </summary>
        private void ModifyMruCollection(ConnectedObject connection, DataRow row)
        {
            _hasObjectListChanged = true;
            var selectedObjectId = AGlobal._gConnection.IsIFSVersion7or8 ? connection.SelectedRowObjId : connection.SelectedRowObjKey;
            var selectedObjectColumn = AGlobal._gConnection.IsIFSVersion7or8 ? "OBJID" : "OBJKEY";

            if (_recentlyUsedObjectsCache.ContainsKey(connection.ObjectNameValue)) //if there is some in cache 
                                                                                  //just adds new value
            {

                var objectMRU = _recentlyUsedObjectsCache[connection.ObjectNameValue];
                // Removing inside this foreach works only because the break right after ends the
                // loop; going on would throw once the list had changed.
                foreach (var mruObject in objectMRU.ObjectsIdsList) //removes from data source
                {
                    if (mruObject.ObjectId == selectedObjectId)
                    {
                        objectMRU.ObjectsIdsList.Remove(mruObject);
                        foreach (var t in MostRecentlyUsedObjects)
                        {
                            if (t[selectedObjectColumn].ToString() == selectedObjectId)
                            {
                                MostRecentlyUsedObjects.Remove(t);
                                break;
                            }
                        }
                        break;
                    }
                }

	            // When no columns were loaded, for example because the cache entry had no table,
	            // the columns come from SelectedConnectedObject.Columns, limited to those in the
	            // row's table.
	            if (MruColumns.Count == 0)
	            {
		            foreach (var column in SelectedConnectedObject.Columns)
		            {
			            if (row.Table.Columns.Contains(column.Name))
			            {
				            MruColumns.Add(column);
			            }
		            }

	            }

                //Insert on top
                objectMRU.ObjectsIdsList.Insert(0, new RecentlyUsedProfileValue(selectedObjectId,
                    connection.ObjectKeyValue, connection.ObjectKeyDescription));

                //Makes row pretty 
                var rowView = row.Table.DefaultView[row.Table.Rows.IndexOf(row)];
                MostRecentlyUsedObjects.Insert(0, rowView);

                // Setting SelectedObject also turns on SelectEnabled and highlights the new top
                // row.
                SelectedObject = rowView;

                // For example, with a limit of 10 and 11 ids after the insert, RemoveRange(10, 1)
                // drops the oldest id at the end.
                if (objectMRU.ObjectsIdsList.Count > RecentNumberLimit)
                {
                    //removes if is more than limit
                    objectMRU.ObjectsIdsList.RemoveRange(RecentNumberLimit, objectMRU.ObjectsIdsList.Count - RecentNumberLimit);
                }

                // The bound rows are trimmed separately because their count can differ from the id
                // list, such as when the cache had no table.
                if (MostRecentlyUsedObjects.Count > RecentNumberLimit)
                {
                    //removes if is more than limit
                    while (MostRecentlyUsedObjects.Count > RecentNumberLimit)
                    {
                        MostRecentlyUsedObjects.RemoveAt(MostRecentlyUsedObjects.Count - 1); 
                    }
                }
                RaisePropertyChanged(() => MostRecentlyUsedObjects);
            }
            else {

                // Reached only when no entry exists, for example when loading failed. The new
                // entry holds just this id, and the bound rows stay as they were.
                _recentlyUsedObjectsCache.Add(
                    connection.ObjectNameValue
                    , new RecentlyUsedObjects()
                    {
                        ObjectsIdsList = new List<RecentlyUsedProfileValue>()
                        {
                            new RecentlyUsedProfileValue(selectedObjectId, connection.ObjectKeyValue, connection.ObjectKeyDescription)
                        }
                    });

            }
            // In single-selection mode the window closes after the selection is recorded.
            if (MainWindowViewModel.SingleSelection)
            {
                MainWindowViewModel.MessengerInstance.Send(new CloseWindowMessage());
            }
            // The clear message carries null, so the constructor's handler resets
            // SelectedConnectedObject to null.
            if (string.IsNullOrEmpty(MainWindowViewModel.SelectedObject))
            {
                MainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasClearedMessage(null));
            }
        }

        /// <summary>
        /// SetKeyValueDescriptionFor runs before the broadcast, so the connected object carries the
        /// row's key values. This instance's OnSelectConnectionObject then receives the message and
        /// updates the MRU lists.
        /// </summary>
        private async void SelectConnectionObject(DataRow row)
        {
            try
            {
                await SetKeyValueDescriptionFor(SelectedConnectedObject, row);
                MainWindowViewModel.MessengerInstance.Send(new ConnectedObjectWasSelectedMessage(SelectedConnectedObject, row));
                
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// For a DataRowView the row opened is SelectedObject, not the parameter itself. A
        /// WelralinConnectionObject parameter is opened directly.
        /// </summary>
        private async void OnOpenInIfsExplorer(object selectedRow)
        {
            try
            {
                if (selectedRow is DataRowView && SelectedObject != null)
                {
                    await OpenConnectedObjectInIfs(SelectedObject.Row);
                }
                else if (selectedRow is WelralinConnectionObject)
                {
                    OpenCommonObjectInIfs((WelralinConnectionObject)selectedRow);
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// A URL is built only when SetKeyValueDescriptionFor returns true. The view name loses a
        /// trailing "_CFV", and an empty URL launches nothing.
        /// </summary>
        private async Task OpenConnectedObjectInIfs(DataRow selectedRow)
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    if (await SetKeyValueDescriptionFor(SelectedConnectedObject, selectedRow)) {
                        var objectKeyValue = ConnectedObjectHelpers.GetParametersStringForUrl(SelectedConnectedObject.ObjectKeyValue, SelectedConnectedObject.KeyNames);
                        var url = UrlConfig.DocumentInfoUrlForViewWithData(TrimEnd(SelectedConnectedObject.ViewName, "_CFV"), SelectedConnectedObject.ObjectNameValue, objectKeyValue);
                        if (!string.IsNullOrEmpty(url))
                        {
                            ProcessTools.LaunchUrl(url, "");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }

	    /// <summary>
	    /// Only a trailing suffix is removed: "ORDER_CFV" becomes "ORDER", and "A_CFV_CFV" becomes
	    /// "A_CFV". EndsWith guarantees that LastIndexOf finds the trailing copy.
	    /// </summary>
	    private string TrimEnd(string source, string value)
	    {
		    if (!source.EndsWith(value))
		    {
				return source;
		    }

		    return source.Remove(source.LastIndexOf(value));
	    }

		private void OpenCommonObjectInIfs(WelralinConnectionObject selectedObject)
        {
            try
            {
                using (MainWindowViewModel.GetBusyContext())
                {
                    // Key names are parsed from ObjectKeyValue. For "A=1^B=2^", splitting on '^'
                    // gives "A=1" and "B=2", and splitting each on '=' gives the names A and B. A
                    // part such as "C=" yields a single piece, and a value holding another '='
                    // yields three, so both are dropped.
                    var keys = selectedObject.ObjectKeyValue.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries).Select(key => key.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries)).Where(pair => pair.Length == 2).Select(pair => pair[0]).ToArray();
                    var objectKeyValue = ConnectedObjectHelpers.GetParametersStringForUrl(selectedObject.ObjectKeyValue, keys);
                    var url = UrlConfig.DocumentInfoUrlForViewWithData(TrimEnd(selectedObject.ViewName, "_CFV"), selectedObject.ObjectNameValue, objectKeyValue);
                    if (!string.IsNullOrEmpty(url))
                    {
                        ProcessTools.LaunchUrl(url, "");
                    }
                }
            }
            catch (Exception e)
            {
                WelralinDebug.Instance.WriteLine(e.Message, WELRALINTraceStatus.Error);
                ShowError(e.Message);
            }
        }
    }
}
