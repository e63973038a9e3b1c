/*
 * Code-behind for the equipment objects control; its constructor only loads the XAML-defined
 * visual tree through InitializeComponent.
 */
namespace WelveVia.UI.Views.SearchTab.EquipmentObjectsView
{
    using System.Windows.Controls;

    using WelveVia.UI.SearchDialogLogic;

    public partial class EquipmentObjectsView : UserControl
    {
        #region Constructors and Destructors
        public EquipmentObjectsView()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
