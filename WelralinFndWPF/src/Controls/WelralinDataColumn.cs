namespace WelralinFndWPF.Controls
{
    /// <summary>
    /// A column of a result list: the data field it shows (Name) and its header text.
    /// </summary>
    public class WelralinDataColumn
    {
        public WelralinDataColumn(string name, string header)
        {
            Name = name;
            Header = header;
        }

        public string Name { get; set; }

        public string Header { get; set; }
    }
}
