/*
 * Drives a tab that groups five sections: properties, hyperlinks, media, documents and barcode.
 * Each section has its own child view model and an expanded flag. Create builds the children and
 * then subscribes to messenger messages, so the private constructor alone handles no messages.
 * Hyperlink, media and barcode children exist only when the host application API is a WordApi,
 * ExcelApi or PowerPointApi, and the documents child only when a matching config entry is present.
 * Picking a property feeds the barcode section, and hiding the panel collapses every section
 * except properties.
 */
using System.Linq;
using System.Windows.Controls;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Infrastructure;
using WelralinFndWPF.Messanger;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Messages.PropertiesTabMessages;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Documents;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Hyperlinks;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Media;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab.Properties;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.SharedViews.Barcode;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.PropertiesTab
{
    public class PropertiesTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared messenger passed to the child view models and also used for this view model's own
        /// subscriptions.
        /// </summary>
        private readonly Messenger _messagesService;

        /// <summary>
        /// Read once from the global instance when the object is built; its runtime type decides
        /// which optional sections the constructor creates.
        /// </summary>
        private readonly IApplicationApi _applicationObject = Globals.Instance.ApplicationApi;

        private BarcodeViewModel _barcodeViewModel;
        private DocumentsViewModel _documentsVm;
        private HyperlinksViewModel _hyperlinksViewModel;
        private bool _isBarCodeExpanded;
        private bool _isDocumentExpanded;
        private bool _isHyperlinksExpanded;
        private bool _isMediaExpanded;
        private MediaViewModel _mediaVm;
        /// <summary>
        /// Properties starts expanded while every other section starts collapsed, matching the
        /// state the panel-hidden handler restores.
        /// </summary>
        private bool _isPropertiesExpanded = true;
        private PropertiesViewModel _propertiesViewModel;
        private bool _isTabInfoControlAvailable;

        #region Properties
        
        public PropertiesViewModel PropertiesVm
        {
            get
            {
                // Every read of this property re-expands each item in the properties tree, so a
                // binding that reads it sees the tree opened.
                ChangeDocPropertyView();
                return _propertiesViewModel;
            }
            set
            {
                _propertiesViewModel = value;
                RaisePropertyChanged(() => PropertiesVm);
            }
        }
        public HyperlinksViewModel HyperlinksVm
        {
            get { return _hyperlinksViewModel; }
            set
            {
                _hyperlinksViewModel = value;
                RaisePropertyChanged(() => HyperlinksVm);
            }
        }
        public MediaViewModel MediaVm
        {
            get { return _mediaVm; }
            set
            {
                _mediaVm = value;
                RaisePropertyChanged(() => MediaVm);
            }
        }
        public DocumentsViewModel DocumentsVm
        {
            get { return _documentsVm; }
            set
            {
                _documentsVm = value;
                RaisePropertyChanged(() => DocumentsVm);
            }
        }
        public BarcodeViewModel BarcodesVm
        {
            get { return _barcodeViewModel; }
            set
            {
                // The equality check skips raising a change notification when the same instance is
                // assigned again; the guarded flag setters below behave the same way.
                if (_barcodeViewModel == value) return;
                _barcodeViewModel = value;
                RaisePropertyChanged(() => BarcodesVm);
            }
        }
        
        public bool IsPropertiesExpanded
        {
            get { return _isPropertiesExpanded; }
            set
            {
                _isPropertiesExpanded = value;
                RaisePropertyChanged(() => IsPropertiesExpanded);
            }
        }
        public bool IsDocumentExpanded
        {
            get { return _isDocumentExpanded; }
            set
            {
                if (_isDocumentExpanded == value) return;
                _isDocumentExpanded = value;
                RaisePropertyChanged(() => IsDocumentExpanded);
            }
        }
        public bool IsHyperLinksExpanded
        {
            get { return _isHyperlinksExpanded; }
            set
            {
                if (_isHyperlinksExpanded == value) return;
                _isHyperlinksExpanded = value;
                RaisePropertyChanged(() => IsHyperLinksExpanded);
            }
        }
        public bool IsMediaExpanded
        {
            get { return _isMediaExpanded; }
            set
            {
                if (_isMediaExpanded == value) return;
                _isMediaExpanded = value;
                RaisePropertyChanged(() => IsMediaExpanded);
            }
        }
        public bool IsBarCodeExpanded
        {
            get { return _isBarCodeExpanded; }
            set
            {
                if (_isBarCodeExpanded == value) return;
                _isBarCodeExpanded = value;
                RaisePropertyChanged(() => IsBarCodeExpanded);
            }
        }
        public bool IsTabInfoControlAvailable
        {
            get
            {
                // Recomputed on each read from the application API's runtime type, so callers
                // always get the current type check.
                _isTabInfoControlAvailable = _applicationObject is WordApi
                                             || _applicationObject is ExcelApi
                                             || _applicationObject is PowerPointApi;
                return _isTabInfoControlAvailable;
            }
            set { _isTabInfoControlAvailable = value; }
        }

        #endregion

        public static PropertiesTabViewModel Create(Messenger messenger)
        {
            var vm = new PropertiesTabViewModel(messenger);
            // Subscription runs only after the constructor has finished, so no message reaches a
            // half-built view model.
            vm.RegisterForMessages();
            return vm;
        }
       
        private PropertiesTabViewModel(Messenger messenger)
        {
            _messagesService = messenger;

            // Created before anything else because the expansion loop at the end of the
            // constructor walks this view model's tree collection.
            PropertiesVm = new PropertiesViewModel(_messagesService);

            if (IsTabInfoControlAvailable)
            {
                // For any other application API type, the hyperlink, media and barcode children
                // stay null.
                HyperlinksVm = new HyperlinksViewModel(_messagesService);
            }
            if (IsTabInfoControlAvailable)
            {
                MediaVm = new MediaViewModel(_messagesService);
            }
            // Unlike the sections above, the documents section depends on configuration rather
            // than on the application type.
            if (IsDocumentsTabAvaible())
            {
                DocumentsVm = new DocumentsViewModel();
            }
            if (IsTabInfoControlAvailable)
            {
                BarcodesVm = BarcodeViewModel.Create(_messagesService);
            }
            // Opens every top-level tree item once, so the tab first appears with the tree
            // expanded.
            foreach (PropertiesTreeItem item in PropertiesVm.PropertiesTreeViewCollection)
            {
                item.IsExpanded = true;
            }
        }

        private bool IsDocumentsTabAvaible()
        {
            // A null config list counts as unavailable, so the documents child is not created.
            if (Globals.Instance.ConfigObjects != null)
            {
                // One entry whose ConfigItem equals this exact, case-sensitive string is enough to
                // enable the section.
                return
                    Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_INFORMATION_MERGER_tabDocuments");
            }
            return false;
        }
        private void RegisterForMessages()
        {
            _messagesService.Register<DocumentPropertySelectedMessage>(this, OnPropertySelected);
            // Resets the sections to their starting layout, with only properties expanded, so the
            // panel reopens the way it was first built.
            _messagesService.Register<PanelIsHiddenMessage>(this, m =>
            {
                IsBarCodeExpanded = false;
                IsPropertiesExpanded = true;
                IsDocumentExpanded = false;
                IsHyperLinksExpanded = false;
                IsMediaExpanded = false;
            });
        }

        private void OnPropertySelected(DocumentPropertySelectedMessage message)
        {
            // Returns early when no barcode child was created because the application API is not
            // one of the three supported types.
            if (BarcodesVm == null) return;
            // For example, a selected Property item with title T and value V calls
            // InitBarcodeFor(T, V), while any other item type clears the barcode.
            if (message.SelectionItem.ItemType == PropertiesTreeItemType.Property)
            {
                BarcodesVm.InitBarcodeFor(message.SelectionItem.Title, message.SelectionItem.Value);
            }                        
            else
            {
                BarcodesVm.ResetBarcode();
            }
        }

        /// <summary>
        /// Called only by the PropertiesVm getter and sets IsExpanded to true on the top-level tree
        /// items.
        /// </summary>
        private void ChangeDocPropertyView()
        {
            foreach (PropertiesTreeItem item in _propertiesViewModel.PropertiesTreeViewCollection)
            {
                item.IsExpanded = true;
            }
        }
    }
}
