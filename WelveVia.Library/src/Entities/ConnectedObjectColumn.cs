using System.Collections.Generic;
using System.ComponentModel;
using WelralinFndWPF.Controls;

namespace WelveVia.Library.Entities
{
    /// <summary>
    /// A column of a connected object's view: its name, its prompt (the header) and the filter the
    /// user typed for it, which FilterManager turns into SQL.
    /// </summary>
    public class ConnectedObjectColumn : WelralinDataColumn, INotifyPropertyChanged
    {
        private string _filterValue;
        private bool _isReadOnly;

        /// <summary>
        /// The filter forms FilterManager understands, offered as hints next to the filter cells.
        /// </summary>
        public static List<string> Filters { get; } = new List<string> { "%", "_", "<>", "!=", ">=", ">", "<=", "<", "..", ";" };

        public ConnectedObjectColumn(string name, string prompt) : base(name, prompt)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Description
        {
            get { return Header; }
            set { Header = value; }
        }

        public ConnectedObjectColumnMetadata FilterValueMetadata { get; set; }

        public string FilterValue
        {
            get { return _filterValue; }
            set
            {
                if (_filterValue == value) return;
                _filterValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FilterValue)));
            }
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value) return;
                _isReadOnly = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReadOnly)));
            }
        }
    }
}
