using System.Windows.Controls;

namespace WelralinFndWPF.Controls
{
    // The framework's named controls. Each keeps the look and behaviour of the WPF control it
    // extends; the theme dictionaries may style them by type.
    public class WelralinButton : Button { }

    public class WelralinCheckBox : CheckBox { }

    public class WelralinComboBox : ComboBox { }

    public class WelralinDataGrid : DataGrid { }

    public class WelralinDatePicker : DatePicker { }

    public class WelralinExpander : Expander { }

    public class WelralinLabel : Label { }

    public class WelralinListView : ListView { }

    public class WelralinTextBox : TextBox { }

    public class WelralinTreeView : TreeView { }
}
