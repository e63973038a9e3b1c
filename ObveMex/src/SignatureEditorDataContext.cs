/*
 * Connects through one shared DataAccess, then reads and writes data for the logged-on user off
 * the UI thread. GetPersonalInfoAsync reads the person record through the global connection and
 * query object, and copies the first row into the view model. The signature is stored as the text
 * of a media library item. The load and save paths both identify that item by the same name and
 * description constants.
 */
using System.Threading.Tasks;
using JaltaRix;
using static JaltaRix.DataAccess;
using ObveMex.ViewModels;
using Welralin.Fnd.Base;
using LogicResources = Welralin.Fnd.Logic.Properties.Resources;

namespace ObveMex
{
    /// <summary>
    /// The editor's data: the logged-on user's person details and the signature kept as the text of
    /// the user's media library item.
    /// </summary>
    public static class SignatureEditorDataContext
    {
        /// <summary>
        /// The lookup and the save both pass this name and the description below, so the two must
        /// stay in step.
        /// </summary>
        public const string SignatureItemName = "SIGNATURE";
        public const string SignatureItemDescription = "Personal signature";

        /// <summary>
        /// A single instance, created once and used by every static method here.
        /// </summary>
        public static DataAccess DataAccess { get; } = new DataAccess();

        public static bool Connect() => DataAccess.LogOn();

        /// <summary>Reads the logged-on user's person with the framework's query for the connected version.</summary>
        public static Task<bool> GetPersonalInfoAsync(PersonalInfoViewModel model) => Task.Run(() =>
        {
            var connection = Globals.AGlobal._gConnection;
            // Versions 7.1 and 8 share one query and version 9 has its own; every other version
            // gets the IFS10 query.
            var template = connection.IFSVersion == ADDOIFSVersion.IFSVersion71 || connection.IFSVersion == ADDOIFSVersion.IFSVersion8
                ? LogicResources.SelectPersIdentity
                : connection.IFSVersion == ADDOIFSVersion.IFSVersion9 ? LogicResources.SelectPersIdentityInfo9 : LogicResources.SelectPersIdentityInfoIfs10;
            var data = Globals.AGlobal._gDbAccess;
            // The global query object is shared, so parameters left by earlier callers are
            // cleared; this query binds none.
            data.Parameters.Clear();
            // The placeholders are replaced as text. Single quotes in the user ID are doubled, so
            // ab'c becomes ab''c inside the SQL literal, and a null user ID becomes empty.
            var table = data.RunSQLQuery(template.Replace("{IFSAPP}", connection.AppOwner).Replace("{USERID}", (connection.UserID ?? string.Empty).Replace("'", "''")));
            // With no table or no row, the result is false and the model is left unchanged.
            if (table == null || table.Rows.Count == 0)
                return false;
            // Only the first row is used, even if the query returns several.
            var row = table.Rows[0];
            model.PersIdentity = row["PERSON_ID"].ToString();
            model.PersName = row["PERS_NAME"].ToString();
            model.PersOracleUser = row["PERS_ORACLE_USER"].ToString();
            model.PersEmpNo = row["PERS_EMP_NO"].ToString();
            model.PersDefaultCompanyName = row["PERS_DEFAULT_COMPANY_NAME"].ToString();
            model.PersDefaultPhone = row["PERS_DEFAULT_PHONE"].ToString();
            model.PersDefaultEmail = row["PERS_DEFAULT_EMAIL"].ToString();
            model.PersDefaultMobile = row["PERS_DEFAULT_MOBILE"].ToString();
            model.PersDefaultFax = row["PERS_DEFAULT_FAX"].ToString();
            model.PersHomeAddress = row["PERS_HOME_ADDRESS"].ToString();
            return true;
        });

        public static UserMediaItemInfo LoadUserMediaItemInfo(string user) =>
            DataAccess.GetMediaItemInfo(user, SignatureItemName, SignatureItemDescription);

        public static Task<UserMediaItemInfo> LoadUserMediaItemInfoAsync(string user) => Task.Run(() => LoadUserMediaItemInfo(user));

        /// <summary>Creates the user's library on first use; returns the item ID, or -1.</summary>
        public static Task<int> SaveOrUpdateSignatureAsync(string user, string signature) => Task.Run(() =>
        {
            // The library is created only when no item info exists for the user. A zero from
            // creation counts as failure: it is logged and -1 is returned without saving.
            if (LoadUserMediaItemInfo(user) == null && DataAccess.CreateAndConnectMediaLibrary(user) == 0)
            {
                WelralinDebug.Instance.WriteLine("No media library for user " + user, WELRALINTraceStatus.Warning);
                return -1;
            }
            // The signature goes in as the item's media text, and the returned item ID becomes the
            // task result.
            return DataAccess.CreateOrUpdateMediaLibraryItem(user, SignatureItemName, SignatureItemDescription, mediaText: signature);
        });
    }
}
