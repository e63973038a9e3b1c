/*
 * Shows the object connections of one document revision in a grid, connects the objects picked in
 * the object-connection window and removes the selected row's connection. Each change goes through
 * DataAccess and then reloads the grid, so the grid shows what GetObjectConnections returns. On
 * Close the grid's table is written back into the document.
 */
using System.Data;
using System.Linq;
using System.Windows;
using JaltaRix;
using Welralin.Fnd.Base;
using WelralinFndWPF.Controls;

namespace WelveVia.UI.ObjectConnectionsOfDocumentDialog
{
    /// <summary>
    /// The objects one document revision is connected to: lists them, connects the objects picked in
    /// the object-connection window, removes the selected one, and hands the list back to the document
    /// (one line per connection) when closed with OK.
    /// </summary>
    public partial class FrmObjectConnectionMaintenance : WelralinWindow
    {
        private readonly WelralinDocumentInfo _document;
        private readonly DataAccess _dataAccess = new DataAccess();

        public FrmObjectConnectionMaintenance(WelralinDocumentInfo document)
        {
            InitializeComponent();
            _document = document;
            Title = $"{document.Class} {document.No} {document.Sheet} {document.Rev}";
            LoadConnections();
        }

        /// <summary>
        /// Null when the load gave no table, and then Close leaves the document's ObjectConnection
        /// unchanged.
        /// </summary>
        private DataTable Connections => ConnectionsGrid.ItemsSource is DataView view ? view.Table : null;

        private void LoadConnections()
        {
            // A null result from GetObjectConnections leaves ItemsSource null instead of throwing.
            ConnectionsGrid.ItemsSource = _dataAccess.GetObjectConnections(_document)?.DefaultView;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new Windows.ObjectConnectionWindow.ObjectConnectionWindow(null) { Owner = this };
            window.ShowDialog();
            // Result is null when the window closed without a choice, so nothing is added.
            if (window.Result == null)
                return;
            foreach (var connection in window.Result)
                _dataAccess.AddObjectConnection(_document, connection.ObjectNameValue, connection.ObjectKeyValue);
            LoadConnections();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is removed without a selected row or without both the LU_NAME and KEY_REF
            // columns.
            if (!(ConnectionsGrid.SelectedItem is DataRowView row) || !row.Row.Table.Columns.Contains("LU_NAME") || !row.Row.Table.Columns.Contains("KEY_REF"))
                return;
            _dataAccess.RemoveObjectConnection(_document, row["LU_NAME"].ToString(), row["KEY_REF"].ToString());
            LoadConnections();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var table = Connections;
            if (table != null)
                _document.ObjectConnection = string.Join("\n", table.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)));
            DialogResult = true;
        }
    }
}
