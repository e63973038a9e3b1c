using System.ComponentModel;
using System.Windows;
using JaltaRix.ApplicationAPI;
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;

namespace Jalveza.TemplateBuilder.GUI.CustomQueryDialog
{
    /// <summary>
    /// Edits a building block's query or a connected object's custom query; the view model closes
    /// it through CloseAction with the dialog result.
    /// </summary>
    public partial class CustomQueryDialog : Window
    {
        private readonly CustomQueryVm _vm;

        public CustomQueryDialog(CustomQueryVm vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = vm;
            Title = vm.Description;
            vm.CloseAction = result => DialogResult = result;
            vm.PropertyChanged += OnVmPropertyChanged;
            DocClassTree.SelectedItemChanged += (s, e) => vm.SelectedItemChangedCommand.Execute(e.NewValue as DocClassFormatTreeItemForCustomQuery);
            ObjectList.MouseDoubleClick += (s, e) => vm.MouseDoubleClick.Execute(null);
        }

        public CustomQueryDialog(string objectId, IApplicationApi applicationApi, PropertiesTreeItemType itemType)
            : this(new CustomQueryVm(objectId, itemType, applicationApi))
        {
        }

        // The view model asks for ":name" to be placed at the cursor of the query text.
        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CustomQueryVm.SelectedText) && !string.IsNullOrEmpty(_vm.SelectedText))
                QueryBox.SelectedText = _vm.SelectedText;
        }
    }
}
