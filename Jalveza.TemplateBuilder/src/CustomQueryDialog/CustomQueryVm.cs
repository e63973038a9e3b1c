/*
 * A view model backs a dialog that edits a named SQL query. It runs either as a custom query for a
 * property, where the service object produces default and stored queries, or as a document
 * building block, where default queries are built locally from the selected class and format. Both
 * constructors fill a two-level tree of document classes and their formats. Selecting a node in
 * that tree updates the selection text and regenerates the default query. The namespace also holds
 * a small async mutual-exclusion helper and a user control whose opacity is faded in and cut back
 * to zero.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welralin.Fnd.Base;
using Welralin.Fnd.Logic;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.ViewHelpers;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using WelralinFndWPF.Notifications;
using Jalveza.TemplateBuilder.Properties;
using System;

namespace Jalveza.TemplateBuilder.GUI.CustomQueryDialog
{

    public partial class CustomQueryVm : ViewModelBase
    {
        /// <summary>
        /// Only the property constructor assigns this service, so it is null in building-block
        /// mode; the block paths in OnGetDefaultQuery return before they would touch it.
        /// </summary>
        readonly UnSupportedObjectsService _customQueryServices;
        #region fields

        string _description;
        string _query;
        string _selectedTreeViewItemDescription;
        /// <summary>
        /// Assigned only by the building-block constructor. It is read to detect name clashes and
        /// to pick a free generated name.
        /// </summary>
        List<string> _existingBuildingBlockNames;
        #endregion
        /// <summary>
        /// Starts at -1 so that no tab counts as selected until a constructor sets one. The setter
        /// has no equality check and raises the change notification on every assignment.
        /// </summary>
        int _selectedTabIndex = -1;
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;

            set
            {
                _selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }
        #region fields

        /// <summary>
        /// In block mode this tracks whether a default query may be generated: new blocks allow it,
        /// and existing blocks allow it only while Query is empty.
        /// </summary>
        bool _isGeneratingDefaultQueryAvaible;
        bool _isChecked;

        ICommand _saveQuery;
        ICommand _getDefaultQuery;
        ICommand _testQuery;
        private ICommand _selectedItemChangedCommand;
        private ICommand _mouseDoubleClick;
        
        
        List<DocClass> _docClasses;
        List<DocFormat> _docFormats;
        DocumentBlock _block;
        private ICommand _showObjectList;


        #endregion

        #region properties

        public ObservableCollection<DocClassFormatTreeItemForCustomQuery> DocClassFormatCollection { get; set; } = new ObservableCollection<DocClassFormatTreeItemForCustomQuery>();

        public ObservableCollection<string> ListItems { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Sets Description before asking for a query because both the stored and the default query
        /// are looked up by that name.
        /// </summary>
        public CustomQueryVm(string propName, PropertiesTreeItemType itemType, IApplicationApi applicationApi) //build new query
        {
            SelectedTabIndex = 1;
            RaisePropertyChanged(() => SelectedTabIndex);
            Notification notification = new Notification(Resources.msgOfficeAutomationSuite_Text, string.Empty);
            _customQueryServices = new UnSupportedObjectsService(applicationApi, notification);
            IsGeneratingDefaultQueryAvaible = true;
            Description = propName;
            // No tree item is selected yet, so OnGetDefaultQuery takes its class-only branch, and
            // with DocBlock null it asks the service for the default query.
            if (itemType == PropertiesTreeItemType.DefaultProperties)
            {
                OnGetDefaultQuery();
            }
            else
            {
                Query = _customQueryServices.GetQueryFromXml(Description);
            }
            // Runs last, so the tree is empty while the query above is produced.
            GetClassFormatValues();
        }

        /// <summary>
        /// An empty block name marks a new block, which opens on tab 0 and may generate a default
        /// name and query; a named block opens on tab 1.
        /// </summary>
        public CustomQueryVm(DocumentBlock documentBlock, List<string> existingBuildingBlockNames)
        {
            SelectedTabIndex = string.IsNullOrEmpty(documentBlock.BlockName) ? 0 : 1;
            RaisePropertyChanged(() => SelectedTabIndex);
            _existingBuildingBlockNames = existingBuildingBlockNames;
            IsNewBlock = string.IsNullOrEmpty(documentBlock.BlockName);
            IsGeneratingDefaultQueryAvaible = IsNewBlock;
            // DocBlock and IsNewBlock are set before Query so that the Query setter's
            // existing-block rule applies. If BlockQuery is null, the setter returns early and
            // generation stays disabled; an empty string instead enables it.
            DocBlock = documentBlock;
            Description = documentBlock.BlockName;
            Query = documentBlock.BlockQuery;
            GetClassFormatValues();
        }

        /// <summary>
        /// The action used to close the window.
        /// </summary>
        public Action<bool> CloseAction { get; set; }
        
        public List<DocClass> DocClasses
        {
            get => _docClasses;
            set
            {
                if (_docClasses == value)
                {
                    return;
                }
                _docClasses = value;
                RaisePropertyChanged(() => DocClasses);
            }
        }
        public List<DocFormat> DocFormats
        {
            get => _docFormats;
            set
            {
                if (_docFormats == value)
                {
                    return;
                }
                _docFormats = value;
                RaisePropertyChanged(() => DocFormats);
            }
        }

        public DocClassFormatTreeItemForCustomQuery SelectedTreeViewItem
        {
            get => _selectedTreeViewItem;
            set
            {
                if (_selectedTreeViewItem == value)
                {
                    return;
                }
                _selectedTreeViewItem = value;
                RaisePropertyChanged(() => SelectedTreeViewItem);

            }
        }


        public string SelectedTreeViewItemDescription
        {
            get => _selectedTreeViewItemDescription;
            set
            {
                if (_selectedTreeViewItemDescription == value)
                {
                    return;
                }
                _selectedTreeViewItemDescription = value;
                RaisePropertyChanged(() => SelectedTreeViewItemDescription);
            }

        }

     
        public string Description
        {
            get => _description;
            set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string Query
        {
            get => _query;
            set
            {
                if (_query == value)
                {
                    return;
                }
                _query = value;
                RaisePropertyChanged(() => Query);

                // For an existing block, clearing the query text turns default generation back on,
                // and typing any text turns it off.
                if (DocBlock != null && !IsNewBlock)
                {
                    IsGeneratingDefaultQueryAvaible = string.IsNullOrEmpty(_query);
                }
            }
        }

        public bool IsNewBlock { get; private set; }

        public bool IsGeneratingDefaultQueryAvaible
        {
            get => _isGeneratingDefaultQueryAvaible;
            set
            {
                if (_isGeneratingDefaultQueryAvaible == value)
                {
                    return;
                }
                _isGeneratingDefaultQueryAvaible = value;
                RaisePropertyChanged(() => IsGeneratingDefaultQueryAvaible);
            }
        }

        public DocumentBlock DocBlock
        {
            get => _block;
            set
            {
                if (_block == value)
                {
                    return;
                }

                _block = value;
                RaisePropertyChanged(() => DocBlock);
            }
        }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    RaisePropertyChanged(() => IsChecked);
                }
            }
        }

        private string _selectedItem;
        private DocClassFormatTreeItemForCustomQuery _selectedTreeViewItem;

        public string SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (SelectedItem != value)
                {
                    _selectedItem = value;
                    RaisePropertyChanged(() => SelectedItem);
                }
            }
        }

        private string _selectedText;

        public string SelectedText
        {
            get
            {
                return _selectedText;
            }
            set
            {
                if (SelectedText != value)
                {
                    _selectedText = value;
                    RaisePropertyChanged(() => SelectedText);
                }
            }
        }


        #endregion

        #region commands

        /// <summary>
        /// Commands are created on first access and cached. Saving needs both a query and a
        /// description, for example Description "Document A" with non-empty Query.
        /// </summary>
        public ICommand SaveQuery => _saveQuery ?? (_saveQuery = new RelayCommand(OnSaveQuery, () => !string.IsNullOrEmpty(Query) && !string.IsNullOrEmpty(Description)));

        public ICommand GetDefaultQuery => _getDefaultQuery ?? (_getDefaultQuery = new RelayCommand(OnGetDefaultQuery));


        /// <summary>
        /// Testing needs only non-empty query text.
        /// </summary>
        public ICommand TestQuery => _testQuery ?? (_testQuery = new RelayCommand(OnTestQuery, () => !string.IsNullOrEmpty(Query)));

        public ICommand SelectedItemChangedCommand => _selectedItemChangedCommand ?? (_selectedItemChangedCommand = new RelayCommand<DocClassFormatTreeItemForCustomQuery>(
                                                              (args) =>
                      {
                          SelectedItemChanged(args);
                      }));

        public ICommand ShowObjectList => _showObjectList ?? (_showObjectList = new RelayCommand(AttachObjectList));

        public ICommand MouseDoubleClick => _mouseDoubleClick ?? (_mouseDoubleClick = new RelayCommand(InsertSelectedItem));
        #endregion

        #region внутренние методы

        /// <summary>
        /// Chooses between a class-and-format query and a class-only query depending on whether the
        /// selected node is a format child. In block mode it builds the SQL locally and substitutes
        /// the connection's AppOwner. Otherwise it asks the service for the default query of the
        /// current Description.
        /// </summary>
        private void OnGetDefaultQuery()
        {
            string appOwner = AGlobal._gConnection.AppOwner;
            // A null selection falls through to the class-only branch, where block mode returns
            // early and property mode still calls the service.
            if (SelectedTreeViewItem?.DocFormat != null)
            {
                if (DocBlock != null)
                {
                    // Only new blocks receive a generated name, so an existing block keeps its
                    // saved name.
                    Description = IsNewBlock ? GenerateBuildingBlockDesctiption() : Description;

                    // The selected class and format values go directly into the WHERE clause. For
                    // class X and format Y this filters doc_class = 'X' AND format_size = 'Y'.
                    Query = "SELECT di.Doc_Class, di.Doc_No, di.Doc_Rev, di.Doc_Sheet, di.Doc_Sheet Bb_Sort_Order, di.Doc_Sheet Bb_Description FROM {APPOWNER}.doc_issue di\r\n                            WHERE di.doc_class = '" + SelectedTreeViewItem.DocClass.Value + "' AND di.format_size = '" + SelectedTreeViewItem.DocFormat.Value + "'";
                    Query = Query.Replace("{APPOWNER}", appOwner);
                    return;
                }

                // The busy cursor is shown only around the service call.
                UiMouseState.IsBusy = true;
                var resultQuery = _customQueryServices.GetDefaultCustomQuery(Description);
                UiMouseState.IsBusy = false;

                // A null or empty result is reported by placing an error text in Query instead of
                // leaving the previous query in place.
                if (string.IsNullOrEmpty(resultQuery))
                {
                    Query = "ERROR happend during the creating default custom query";
                    return;
                }
                Query = resultQuery;
            }
            else
            {
                if (DocBlock != null)
                {
                    // A class-only query cannot be built without a selected class, so the current
                    // Query is left untouched.
                    if (SelectedTreeViewItem == null)
                    {
                        return;
                    }
                    Description = IsNewBlock ? GenerateBuildingBlockDesctiption() : Description;

                    Query = "SELECT di.Doc_Class, di.Doc_No, di.Doc_Rev, di.Doc_Sheet, di.Doc_Sheet Bb_Sort_Order, di.Doc_Sheet Bb_Description FROM {APPOWNER}.doc_issue di\r\n                            WHERE di.doc_class = '" + SelectedTreeViewItem.DocClass.Value + "'";
                    Query = Query.Replace("{APPOWNER}", appOwner);
                    return;
                }
                UiMouseState.IsBusy = true;
                var resultQuery = _customQueryServices.GetDefaultCustomQuery(Description);
                UiMouseState.IsBusy = false;

                if (string.IsNullOrEmpty(resultQuery))
                {
                    Query = "ERROR happend during the creating default custom query";
                    return;
                }
                Query = resultQuery;
            }
        }

        /// <summary>
        /// Validates the doc block query by executing it
        /// </summary>
        /// <returns>the validation error formated in a string</returns>
        private string ValidateDocBlockQuery()
        {
            try
            {
                if (DocBlock != null)
                {
                    // A new block whose Description already exists is rejected before any SQL
                    // runs. An existing block skips this check because it already owns its name.
                    if (IsNewBlock && ValidateBuildingBlockDesctription())
                    {
                        return string.Format(Resources.BuildingBlockExist, Description);
                    }

                    string appOwner = AGlobal._gConnection.AppOwner;
                    // The user's query is embedded in the DocumentBlocks template, together with
                    // the owner and user id, after bind variables are replaced, and that wrapped
                    // statement is run as the test.
                    string sqlQuery = Welralin.Fnd.Logic.Properties.Resources.DocumentBlocks.Replace("{APPOWNER}", appOwner).Replace("{USER_ID}", AGlobal._gConnection.UserID).Replace("{WELRALIN_BUILDING_BLOCK}", UnSupportedObjectsService.ReplaceBindVariables(Query));

                    var da = AGlobal._gDbAccess;
                    // Clearing parameters keeps values left by earlier calls on the shared access
                    // object from being applied to this statement.
                    da.Parameters.Clear();
                    da.RunSQLQuery(sqlQuery);
                    if (!da.DataAccess._result.Success)
                    {
                        return da.DataAccess._result.LastErrorMessage;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is written to the debug log and returned as the message, so a
                // caller always gets a string back.
                WelralinDebug.Instance.WriteLine(ex.Message + "\n" + ex.StackTrace);
                return "Validation of the query failed: \n" + ex.Message;
            }
            // An empty string means success. It is also returned when DocBlock is null, because
            // nothing is checked in property mode.
            return string.Empty;
        }

        /// <summary>
        /// Returns true when the name is already taken, which makes the result a clash flag rather
        /// than a validity flag.
        /// </summary>
        private bool ValidateBuildingBlockDesctription()
        {

            return _existingBuildingBlockNames.Contains(Description);
        }

        /// <summary>
        /// Builds "Document &lt;class&gt;" or "Document &lt;class&gt;-&lt;format&gt;" from the
        /// selected node, which must not be null.
        /// </summary>
        private string GenerateBuildingBlockDesctiption()
        {
            string description;
            if (SelectedTreeViewItem.DocFormat != null)
            {
                description = "Document " + SelectedTreeViewItem.DocClass.Value + "-" + SelectedTreeViewItem.DocFormat.Value;
            }

            else
            {
                description = "Document " + SelectedTreeViewItem.DocClass.Value;
            }

            int increment = 1;

            // Suffixes are appended to the name built so far, not swapped in. If "Document A" and
            // "Document A1" both exist, the first pass gives "Document A1" and the second gives
            // "Document A12".
            while (_existingBuildingBlockNames.Contains(description)) //auto-increment name
            {
                description += increment.ToString();
                increment++;
            }
            return description;
        }

     
      
        /// <summary>
        /// Clears the tree and rebuilds it from fresh class and format lists, so calling it again
        /// does not duplicate nodes.
        /// </summary>
        private void GetClassFormatValues()
        {
            DocClassFormatCollection.Clear();
            var dac = new DataAccess();
            DocClasses = dac.GetDocClasses();
            DocFormats = dac.GetDocFormats();

            foreach (var _docClass in DocClasses)
            {
                var docclassItem = new DocClassFormatTreeItemForCustomQuery(_docClass, null);

                // Formats are attached under the class whose Value matches their DocClass. A
                // format whose class is not in the class list appears nowhere in the tree.
                foreach (var item in _docFormats.Where(f=>f.DocClass == _docClass.Value).Select(docFormat => new DocClassFormatTreeItemForCustomQuery(_docClass, docFormat)))
                {
                    docclassItem.Children.Add(item);
                }

                DocClassFormatCollection.Add(docclassItem);
            }
        }



      


        /// <summary>
        /// Update the VM properties and tree view items when new item is selected 
        /// </summary>
        /// <param name="args"></param>
        private void SelectedItemChanged(DocClassFormatTreeItemForCustomQuery args)
        {
            // Format children and class nodes differ only in the description text, for example
            // "Class: X Format: Y" versus "Class: X".
            if (args.DocFormat != null)
            {

                SelectedTreeViewItem = args;
                SelectedTreeViewItemDescription = "Class: " + args.DocClass.Value + " Format: " + args.DocFormat.Value;
            }
           
            else
            {
                SelectedTreeViewItem = args;
                SelectedTreeViewItemDescription = "Class: " + args.DocClass.Value;
            }
               
            var info = new WelralinDocumentInfo();
            info.Class = AGlobal._docProp.PropertyCollection.Item("Welralin_DocClass")?.Value.ToString() ?? "No value";

            // Each selection regenerates the query. In block mode this overwrites the current
            // Query, and for new blocks also Description.
            OnGetDefaultQuery();
        }

      private void AttachObjectList()
        {
            // Collects the names of the current document properties. The collection is rebuilt in
            // sorted order in place, so the same instance stays bound to the view.
            ListItems.Clear();
            foreach (WelralinDocProperty prop in AGlobal.DocProperties.PropertyCollection)
            {
                ListItems.Add(prop.Name);
            }
            
            // orderby uses the default string comparer, so the order follows the current culture
            // rather than ordinal values.
            var raw = (from q in ListItems
                      orderby q
                      select q).ToList();
            ListItems.Clear();
            foreach (var name in raw)
            {
                ListItems.Add(name);
            }
        }

        private void InsertSelectedItem()
        {
            string result = SelectedItem;

            // An empty query receives " :name" directly. Otherwise Query is left unchanged and
            // ":name" is published through SelectedText, where the view can take it up.
            if (Query.Length == 0)
            {
                Query = Query + " :" + result;
                return;
            }
            SelectedText = ":" +  result;

        }
        #endregion
    }
}
namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant
{
    /// <summary>
    /// A SemaphoreSlim with a count of one makes this a mutual-exclusion lock. LockAsync returns
    /// the lock object itself, so awaiting it inside a using statement releases the lock when the
    /// using block ends.
    /// </summary>
    public class AsyncLock : IDisposable

    {

        SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1,1);
        /// <summary>
        /// Waits asynchronously without blocking the thread. Each completed call must be matched by
        /// exactly one Dispose to free the single slot.
        /// </summary>
        public async Task<AsyncLock> LockAsync()

        {

            await _semaphoreSlim.WaitAsync();

            return this;

        }

        /// <summary>
        /// Releases the slot taken by LockAsync. Because the same instance is returned to every
        /// holder, each Dispose releases one acquisition.
        /// </summary>
        public void Dispose()
        {

            _semaphoreSlim.Release();

        }

    }
}


namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using Welralin.Fnd.Resources;
    
    
    /// <summary>
    /// AutomationAssistantPane
    /// </summary>
    public partial class AutomationAssistantPane : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Shared resources are loaded after the XAML content is initialized.
        /// </summary>
        public AutomationAssistantPane()
        {
            this.InitializeComponent();
            ResourcesStorage.Load();
        }
        
        public void HidePanel()
        {
            // A completed WPF animation holds its end value, which would override a local value.
            // Removing the animation first lets the explicit 0 take effect.
            this.BeginAnimation(OpacityProperty, null);
            this.SetValue(OpacityProperty, 0.0);
        }
        
        public void ShowPanel()
        {
            // Fades the opacity from 0 to 1 over 200 ms. The animation then holds 1 until
            // HidePanel removes it.
            DoubleAnimation animation = new DoubleAnimation()
            {
                From =  0.0,
                To =  1,
                Duration =  new Duration(TimeSpan.FromMilliseconds(200))
            };
            
            this.BeginAnimation(OpacityProperty, animation);
            
        }
    }
}
