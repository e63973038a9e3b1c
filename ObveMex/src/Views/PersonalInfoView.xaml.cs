/*
 * Code-behind that only loads the view's XAML-defined content.
 */
using System.Windows.Controls;

namespace ObveMex.Views
{
    public partial class PersonalInfoView : UserControl
    {
        public PersonalInfoView()
        {
            InitializeComponent();
        }
    }
}
