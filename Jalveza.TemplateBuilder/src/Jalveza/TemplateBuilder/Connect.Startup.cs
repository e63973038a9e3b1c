/*
 * Finishes add-in startup once the host is loaded. Without an application object it returns before
 * hooking anything. Otherwise it first subscribes the handlers common to every host. It then
 * subscribes those for Word or Excel, chosen by the runtime type of the application object, and
 * finally computes the licence flag.
 */
using System;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using static JaltaRix.Globals;
using Welralin.Fnd.Base;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Jalveza.TemplateBuilder.Tests")]

namespace Jalveza.TemplateBuilder
{
    public partial class Connect
    {
        /// <summary>
        /// Hooks the host, document and framework events to the handlers above and sets the licence
        /// flag the ribbon group is shown by.
        /// </summary>
        public void OnStartupComplete(ref Array custom)
        {
            if (_applicationObject == null)
                return;

            _applicationObject.OnWindowActivate += async reloadData => await OnWindowActivate(reloadData);
            _applicationObject.OnDocumentClose += OnDocumentClose;
            Events.Instance.OnLogon += OnLogon;
            Events.Instance.OnTranslate += OnTranslate;
            Events.Instance.OnRibbonUpdate += OnRibbonUpdate;
            Events.Instance.OnThemeChanged += OnThemeChanged;
            Events.Instance.OnGetInfo += async () => await OnGetInfo();
            Events.Instance.OnPreviewWelvoroReports += TemplateBuilder_PreviewWelvoroReports;

            // An application object that is neither a WordApi nor an ExcelApi gets only the common
            // handlers above.
            switch (_applicationObject)
            {
                case WordApi wordApi:
                    wordApi.PreGetDocumentInfo += async () => await ApplicationObject_OnPreGetDocumentInfo();
                    wordApi.PostGetDocumentInfo += ApplicationObject_OnPostGetDocumentInfo;
                    Events.Instance.OnContentControlEnter += OnContentControlEnter;
                    Events.Instance.OnContentControlExit += OnContentControlExit;
                    Events.Instance.OnContentControlBeforeDelete += OnContentControlBeforeDelete;
                    Events.Instance.OnWindowBeforeDoubleClick += OnWindowBeforeDoubleClick;
                    ((Microsoft.Office.Interop.Word.ApplicationEvents4_Event)_applicationObject.Application()).DocumentBeforeClose += Application_DocumentBeforeClose;
                    break;
                case ExcelApi excelApi:
                    excelApi.PreGetDocumentInfo += async () => await ApplicationObject_OnPreGetDocumentInfo();
                    excelApi.PostGetDocumentInfo += ApplicationObject_OnPostGetDocumentInfo;
                    Events.Instance.OnSheetActivate += OnSheetActivate;
                    Events.Instance.OnSheetDeactivate += OnSheetDeactivate;
                    Events.Instance.OnSheetChange += OnSheetChange;
                    Events.Instance.OnSheetBeforeDoubleClick += OnSheetBeforeDoubleClick;
                    break;
            }

            // A licence that validates can still be expired or invalid for the information merger.
            _licenseValid = AGlobal.License.ValidateLicense(string.Empty, false);
            if (_licenseValid)
            {
                // ActiveProduct is set before CheckLicenseState is called, so the state read next
                // is the one for the information merger.
                AGlobal.License.ActiveProduct = WELRALINProducts.WELRALIN_INFORMATION_MERGER;
                var licenseState = AGlobal.License.CheckLicenseState();
                // Only an expired or an invalid state clears the flag; any other state leaves it
                // true.
                if (licenseState == WELRALINLicenseState.WELRALIN_LIC_EXPIRED || licenseState == WELRALINLicenseState.WELRALIN_LIC_INVALID)
                    _licenseValid = false;
            }
        }
    }
}
