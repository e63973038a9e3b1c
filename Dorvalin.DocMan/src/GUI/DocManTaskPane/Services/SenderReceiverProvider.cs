/*
 * Opens a search dialog over a supplier-customer list of values and returns the first selected
 * entry, either as its sender/receiver properties or as a key string. Both lookups return null
 * when the dialog gives no result or no selection. A third method reports whether the extra sender
 * field is enabled.
 */
using System;
using System.Linq;
using Welralin.Fnd.Base.WelralinHelpers;
using Dorvalin.DocMan.GUI.DocManTaskPane;
using JaltaRix;
using WelveVia.Library.Entities;
using WelveVia.UI;

using ConnectedObject = WelveVia.Library.Entities.ConnectedObject;

namespace Dorvalin.DocMan.GUI.DocManTaskPane.Services
{
    public class SenderReceiverProvider : ISenderReceiverProvider
    {
        public SenderReceiverProperties GetSenderReceiverProperties()
        {
            var connObj = new ConnectedObject("NAME", "Supplier Customers", "SUPPLIER_CUSTOMER_LOV");
            connObj.SenderReceiver = new SenderReceiverProperties();
            var result = SearchDialog.ShowDialog(connObj, true, false);
            if (result != null)
                if (result.SelectedConnectionObjectsResult?.Count > 0)
                    return result.SelectedConnectionObjectsResult[0].SenderReceiver;
            return null;
        }

        public string GetSenderReceiverObjectKey()
        {
            var result = SearchDialog.ShowDialog(new ConnectedObject("NAME", "Supplier Customers", "SUPPLIER_CUSTOMER_LOV"), true, false);
            if (result != null)
                if (result.SelectedConnectionObjectsResult?.Count > 0)
                {
                    // The key value is split on '=' and '^', with empty parts dropped. Exactly two
                    // parts returns the second; for example, 'NAME=ACME^' gives 'ACME'. Any other
                    // count falls back to the description with trailing commas and spaces removed.
                    var objectKeys = result.SelectedConnectionObjectsResult[0].ObjectKeyValue.Split(new[] { '=', '^' }, StringSplitOptions.RemoveEmptyEntries);
                    if (objectKeys.Length == 2)
                        return objectKeys[1];
                    return result.SelectedConnectionObjectsResult[0].ObjectKeyDescription.TrimEnd(',', ' ');
                }
            return null;
        }

        public bool IsSenderReceiverEnabled()
        {
            // All three conditions must hold: configuration objects are loaded, the extra check-in
            // fields item is present, and the sender field is available for CheckInNew. Because of
            // the && order, the data access call is skipped when either configuration check fails.
            return Globals.Instance.ConfigObjects != null &&
                   Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_OfficeExtraCheckInFields") &&
                   new DataAccess().IsSenderFieldAvailable("CheckInNew");
        }
    }
}
