using System.Windows.Controls;

namespace WelveVia.UI.Views.Selected
{
    /// <summary>
    /// Interaction logic for Selectedview.xaml
    /// </summary>
    public partial class SelectedView : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this view holds no code-behind logic.
        /// </summary>
        public SelectedView()
        {
            InitializeComponent();
        }
    }
}
