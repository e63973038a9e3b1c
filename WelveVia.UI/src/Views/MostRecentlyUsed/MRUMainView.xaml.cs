using System.Windows.Controls;

namespace WelveVia.UI.Views.MostRecentlyUsed
{
    /// <summary>The Recently Used tab: shows the panel of MRUMainViewModel.CurrentViewModel.</summary>
    public partial class MRUMainView : UserControl
    {
        public MRUMainView()
        {
            InitializeComponent();
        }
    }
}
