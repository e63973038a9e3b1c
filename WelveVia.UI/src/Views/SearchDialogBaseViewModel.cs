/*
 * Base view model for search dialogs tied to a tab page, with one connected-objects service that a
 * static constructor creates and all instances share. Its helper copies key data from a selected
 * DataRow onto a ConnectedObject, either from the OBJKEY and OBJID columns followed by an async
 * key lookup, or from the row's columns, and it warns the user when the row lacks the expected
 * key.
 */
using WelralinFndWPF.Infrastructure;
using WelveVia.Library.ConnectedObjectsServices;
using System.Data;
using System.Threading.Tasks;
using WelralinFndWPF.Controls;
using WelveVia.Library.Entities;
using WelveVia.UI.Properties;
using System.Windows;

namespace WelveVia.UI.Views
{

  /// <summary>
  /// View Model base that depends on a WelralinTabPage
  /// </summary>
  public class SearchDialogBaseViewModel : ViewModelBase
  {
    #region Properties

    public WelralinTabControl.WelralinTabPage TabPageBoundedToThisViewModel { get; set; }

    protected static ConnectedObjectsAsyncService ConnObjServiceAsync { get; set; }

    #endregion

    #region Ctor

    public SearchDialogBaseViewModel()
    {

    }

    static SearchDialogBaseViewModel()
    {
      ConnObjServiceAsync = new ConnectedObjectsAsyncService();
    }
    #endregion

    #region Methods

    protected async Task<bool> SetKeyValueDescriptionFor(ConnectedObject connectedObject, DataRow row)
    {
      bool rowInconsistence = false;

      if (row.Table.Columns.Contains("OBJKEY"))
      {
        if (row.Table.Columns.Contains("OBJKEY"))
          connectedObject.SelectedRowObjKey = row["OBJKEY"].ToString();

        if (row.Table.Columns.Contains("OBJID"))
          connectedObject.SelectedRowObjId = row["OBJID"].ToString();

        await ConnObjServiceAsync.SetKeyRefFromObjIdForAsync(connectedObject, connectedObject.SelectedRowObjId);
      }
      else
      {
        // For the SUPPLIER_CUSTOMER_LOV view, when the row has the column named by
        // ObjectNameValue, that column becomes the only key name used for the lookup from the row.
        if (connectedObject.ViewName == "SUPPLIER_CUSTOMER_LOV" && row.Table.Columns.Contains(connectedObject.ObjectNameValue))
        {
          connectedObject.KeyNames = new string[] { connectedObject.ObjectNameValue};
        }

        rowInconsistence = ConnObjServiceAsync.SetKeyRefFromDataRowFor(connectedObject, row);
      }

      // Only the branch without OBJKEY can set this flag; when it is set, the user sees a message
      // and false is returned so the caller can stop connecting the object.
      if (rowInconsistence)
      {
        WelralinDialog.ShowMessage($"The view '{connectedObject.ViewName}' doesn't contain the expected OBJKEY, please consult your administrator.", "Connecting object failed", MessageBoxButton.OK);
        return false;
      }

      return true;
    }

    protected void ShowError(string message)
    {
      WelralinDialog.ShowMessage(message, Resources.titleOAS, MessageBoxButton.OK);
    }

    public virtual Task CleanUp()
    {
      return Task.FromResult(0);
    }


    #endregion
  }
}
