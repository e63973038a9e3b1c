using System.Globalization;
using System.Resources;

namespace ObveMex.Properties
{
    /// <summary>The editor's texts (Resources.resx).</summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager => _resourceManager ?? (_resourceManager = new ResourceManager("ObveMex.Properties.Resources", typeof(Resources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string personalInformation => ResourceManager.GetString("personalInformation", Culture);
        public static string signature => ResourceManager.GetString("signature", Culture);
        public static string couldNotLogon => ResourceManager.GetString("couldNotLogon", Culture);
        public static string failedToInitData => ResourceManager.GetString("failedToInitData", Culture);
        public static string signatureManagement => ResourceManager.GetString("signatureManagement", Culture);
        public static string dataAccessLastError => ResourceManager.GetString("dataAccessLastError", Culture);
        public static string nothingToSave => ResourceManager.GetString("nothingToSave", Culture);
        public static string noMediaItemToUpdate => ResourceManager.GetString("noMediaItemToUpdate", Culture);
        public static string theSignaturePadIsDisconnected => ResourceManager.GetString("theSignaturePadIsDisconnected", Culture);
        public static string successfullySavedData => ResourceManager.GetString("successfullySavedData", Culture);
        public static string signaturePadNotInstalled => ResourceManager.GetString("signaturePadNotInstalled", Culture);
        public static string topazInstallationNotFound => ResourceManager.GetString("topazInstallationNotFound", Culture);
        public static string signaturePadDisconneced => ResourceManager.GetString("signaturePadDisconneced", Culture);
        public static string save => ResourceManager.GetString("save", Culture);
        public static string close => ResourceManager.GetString("close", Culture);
        public static string editProfile => ResourceManager.GetString("editProfile", Culture);
        public static string startCapture => ResourceManager.GetString("startCapture", Culture);
        public static string clear => ResourceManager.GetString("clear", Culture);
        public static string open => ResourceManager.GetString("open", Culture);
        public static string name => ResourceManager.GetString("name", Culture);
        public static string employeeNo => ResourceManager.GetString("employeeNo", Culture);
        public static string personId => ResourceManager.GetString("personId", Culture);
        public static string userId => ResourceManager.GetString("userId", Culture);
        public static string company => ResourceManager.GetString("company", Culture);
        public static string phone => ResourceManager.GetString("phone", Culture);
        public static string mobile => ResourceManager.GetString("mobile", Culture);
        public static string fax => ResourceManager.GetString("fax", Culture);
        public static string email => ResourceManager.GetString("email", Culture);
        public static string homeAddress => ResourceManager.GetString("homeAddress", Culture);
    }
}
