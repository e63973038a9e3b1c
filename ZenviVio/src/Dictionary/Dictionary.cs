using System.Runtime.InteropServices;
using JaltaRix;
using JaltaRix.ApplicationAPI;

namespace ZenviVio.Dictionary
{
    /// <summary>
    /// The properties of the workbook's applications, read from its PowerTools configuration: for an application
    /// named N the keys N_SheetName, N_ExcelTable, N_ApplicName, N_ApplicVersion and N_StatusTextPosition.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8F362D2B-813F-4A2A-9BF7-373C675EC3F3")]
    [ComSourceInterfaces(typeof(IDictionary))]
    public sealed class Dictionary : PowerToolsBaseExcel, IDictionary, IComInterface
    {
        private readonly System.Collections.Generic.Dictionary<string, ApplicProperties> _applications =
            new System.Collections.Generic.Dictionary<string, ApplicProperties>(System.StringComparer.OrdinalIgnoreCase);

        public void InitApplicationData(string propertyName)
        {
            var api = Globals.Instance.CreateApplicationApi(MsExcelApplication) as ExcelApi
                ?? throw new WelralinException("PowerTools can be used in Excel only.");
            api.CurrentDocumentInfo();
            string Param(string key) => api.GetPowerToolsConfigParam(propertyName + "_" + key);
            _applications[propertyName] = new ApplicProperties
            {
                SheetName = Param("SheetName"), ExcelTable = Param("ExcelTable"), ApplicName = Param("ApplicName"),
                ApplicVersion = Param("ApplicVersion"), StatusTextPosition = Param("StatusTextPosition"),
            };
        }

        /// <summary>Null (Nothing) for an application not initialised.</summary>
        public ApplicProperties GetApplicProperty(string propertyName) =>
            _applications.TryGetValue(propertyName, out var properties) ? properties : null;
    }
}
