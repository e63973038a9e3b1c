/*
 * Code-behind for the barcode panel's WPF user control; its constructor only loads the markup
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Jalveza.TemplateBuilder.GUI.AutomationAssistant.Views.SharedViews.Barcode
{
    /// <summary>
    ///     Interaction logic for BarCodeView.xaml
    /// </summary>
    public partial class BarCodeView : UserControl
    {
        public BarCodeView()
        {
            InitializeComponent();
        }
    }
}
