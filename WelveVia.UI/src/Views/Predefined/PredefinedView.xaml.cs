using System.Windows.Controls;

namespace WelveVia.UI.Views.Predefined
{
    /// <summary>The Predefined tab: one button per predefined document search.</summary>
    public partial class PredefinedView : UserControl
    {
        public PredefinedView()
        {
            InitializeComponent();
        }
    }
}
