using Telbera.DynamicDialog.Models;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Controls
{
    /// <summary>
    /// A generated control that fills itself from the database (its SQL) when the form loads.
    /// </summary>
    public interface IDataAccessControl
    {
        void RefreshData(UIControl control, JaltaRix.DataAccess dataAccess);
    }
}
