/*
 * Code-behind for the new-document tab that passes control events to the view model held in
 * DataContext. Mouse-up on a connection text box runs GetConnectedObjectsCommand; for the object
 * connection field this happens only after the paired mouse-down handler has set a flag. Date
 * picker handlers reset the letter date or the mail flag, the tree view passes the chosen class
 * format, and the combo box hands over typed text that matches no item.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObdeTra;
using System.Windows.Input;
using ObdeTra.Controls;
using WelralinFndWPF.Controls;

namespace ObdeTra
{
    /// <summary>
    /// Interaction logic for NewDocumentTab.xaml
    /// </summary>
    public partial class NewDocumentTab : UserControl
    {
        /// <summary>
        /// Set on mouse-down and cleared once the command has run on mouse-up, so a release with no
        /// press before it does nothing.
        /// </summary>
        private bool _isTextboxClick;

        public NewDocumentTab()
        {
            InitializeComponent();
        }

        private void ObjectConnection_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_isTextboxClick)
            {
                ((sender as WelveViaTextBox)?.DataContext as NewDocumentViewModel)?.GetConnectedObjectsCommand.Execute(null);
                _isTextboxClick = false;
            }
        }

        private void DocumentConnection_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((sender as WelveViaTextBox)?.DataContext as DocumentViewModel)?.GetConnectedObjectsCommand.Execute(null);
        }

        private void ObjectConnection_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isTextboxClick = true;
        }

        private void WelralinDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            NewDocumentViewModel viewModel = (NewDocumentViewModel)this.DataContext;

            // A selected date whose time of day is exactly midnight turns IsMail off.
            if (viewModel.LetterDateSelected.TimeOfDay == TimeSpan.Zero)
            {
                viewModel.IsMail = false;
            }
        }

        private void ClassFormat_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((NewDocumentViewModel)DataContext).SelectedDocClassFormat = e.NewValue as JaltaRix.Dialogs.DocClassFormatTreeItem;
        }

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            NewDocumentViewModel viewmodel = (NewDocumentViewModel)this.DataContext;
            WelralinComboBox combobox = (WelralinComboBox)sender;
       
            // Only free text with no matching selection is stored in _newItem; a chosen item
            // leaves it unchanged.
            if (combobox.SelectedItem != null)
                return;

            viewmodel._newItem = combobox.Text;  
        }

        private void WelralinDatePicker_KeyUp(object sender, KeyEventArgs e)
        { 
            if (string.IsNullOrEmpty(LetterDate.Text))
            {
                NewDocumentViewModel viewModel = (NewDocumentViewModel)this.DataContext;
                // When the text is cleared from the keyboard, the date becomes DateTime.MinValue,
                // 1 January of year 1, whose time of day is zero.
                viewModel.LetterDateSelected = new DateTime(1, 1, 1);
            }
        }
    }
}
