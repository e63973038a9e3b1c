/*
 * Code-behind that copies a combo box's typed-in text and a cleared date picker into the
 * NewRevisionViewModel held as DataContext.
 */
using System.Windows.Controls;
using System;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WelralinFndWPF.Controls;

namespace ObdeTra
{
    public partial class NewRevisionTab : UserControl
    {
        public NewRevisionTab()
        {
            InitializeComponent();
        }

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            var dp = (NewRevisionViewModel)DataContext;
            var combo = (WelralinComboBox)sender;
            // When the dropdown closes with an item selected, nothing is stored; only free text
            // with no matching selection reaches _newItem.
            if (combo.SelectedItem != null)
                return;
            dp._newItem = combo.Text;
        }

        private void WelralinDatePicker_KeyUp(object sender, KeyEventArgs e)
        {
            // On each key release, an empty date text resets LetterDateSelected to
            // DateTime.MinValue.
            if (string.IsNullOrEmpty(((WelralinDatePicker)sender).Text))
                ((NewRevisionViewModel)DataContext).LetterDateSelected = new DateTime(1, 1, 1);
        }
        
    }
}
