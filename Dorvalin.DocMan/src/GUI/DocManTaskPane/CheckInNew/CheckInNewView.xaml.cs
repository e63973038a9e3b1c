/*
 * Code-behind for the check-in view that pushes layout and date-picker edits into its
 * CheckInNewViewModel data context: width changes set DynaWidth, and an emptied date field resets
 * LetterDateTime.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WelralinFndWPF.Controls;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.CheckInNew
{
    /// <summary>
    /// Interaction logic for CheckInNewView.xaml
    /// </summary>
    public partial class CheckInNewView
    {
        public CheckInNewView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DynaWidth is the view width minus 147, taken as an absolute value so that a view
        /// narrower than 147 still gives a positive number; for example, a width of 100 gives 47.
        /// </summary>
        public void SizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            (DataContext as CheckInNewViewModel).DynaWidth = Math.Abs(ActualWidth - 147);
        }

        private void WelralinDatePicker_KeyUp(object sender, KeyEventArgs e)
        {
            // An emptied date field is stored as DateTime(1, 1, 1), the earliest DateTime. Without
            // this, the last picked date would stay in the view model.
            if (string.IsNullOrEmpty(((WelralinDatePicker) sender).Text))
            {
                (DataContext as CheckInNewViewModel).LetterDateTime = new DateTime(1, 1, 1);
            }
        }
    }
}
