namespace Welralin.GUI.WPF
{
    // One parameter (":NAME") of a query that the user fills in InputParametersWindow.
    public class InputParameter
    {
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
        public string ColumnName { get; set; }
    }
}
