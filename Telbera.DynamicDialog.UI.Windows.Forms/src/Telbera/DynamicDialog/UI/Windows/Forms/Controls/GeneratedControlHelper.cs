using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Telbera.DynamicDialog.Models;
using Telbera.DynamicDialog.UI.Windows.Forms.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// What the generated controls share: the rows of a control's SQL (first column the value,
    /// last column the text shown) and the other controls of the dialog.
    /// </summary>
    public static class GeneratedControlHelper
    {
        /// <summary>
        /// False, with nothing run, when the control has no SQL or a token of it cannot be filled.
        /// </summary>
        public static bool TryQuery(GeneratedUI ui, UIControl control, JaltaRix.DataAccess dataAccess, out DataTable data)
        {
            data = null;
            if (string.IsNullOrEmpty(control.SQL))
            {
                return false;
            }

            var parserResults = DynamicTokensParser.ParseDynamicTokens(ui, control.SQL);
            if (parserResults.SuccessfullyParsed)
            {
                data = dataAccess.RunSqlQuery(parserResults.ParserResults);
            }
            return parserResults.SuccessfullyParsed;
        }

        public static bool BindColumns(ListControl list, DataTable data)
        {
            if (data == null || data.Columns.Count == 0)
            {
                return false;
            }

            list.ValueMember = data.Columns[0].ColumnName;
            list.DisplayMember = data.Columns[data.Columns.Count - 1].ColumnName;
            return true;
        }

        public static IEnumerable<T> ControlsOf<T>(GeneratedUI ui)
        {
            return ui.DynamicMappings.Select(m => m.WindowsFormsControl.Control).OfType<T>();
        }
    }
}
