/*
 * Code-behind for the MRU document view; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace WelveVia.UI.Views.MostRecentlyUsed.Documents
{
    /// <summary>
    /// Interaction logic for MRUDocumentObjectView.xaml
    /// </summary>
    public partial class MRUDocumentObjectView : UserControl
    {
        public MRUDocumentObjectView()
        {
            InitializeComponent();
        }
    }
}
