/*
 * Code-behind that passes combo box drop-down events to the QueryViewModel in DataContext. Opening
 * the drop-down marks it open and clears IsDefaultBtn. Closing it reloads information and restores
 * both flags.
 */
using System;
using System.Windows.Controls;
using WelralinFndWPF.Controls;
using WelveViaBase.Classes;

namespace WelveVia.UI.Views.Query
{
    /// <summary>
    /// Interaction logic for QueryView.xaml
    /// </summary>
    public partial class QueryView : UserControl
    {

        public QueryView()
        {
            InitializeComponent();
        }

        private void WelralinComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Assumes DataContext is a QueryViewModel.
            var dc = this.DataContext as QueryViewModel;
            dc.IsDropDownOpen = true;
            dc.IsDefaultBtn = false;
        }

        private void WelralinComboBox_DropDownClosed(object sender, EventArgs e)
        {
            var dc = this.DataContext as QueryViewModel;
            // LoadInformation runs before the flags are reset.
            dc.LoadInformation();
            dc.IsDropDownOpen = false;
            dc.IsDefaultBtn = true;
        }
    }
}
