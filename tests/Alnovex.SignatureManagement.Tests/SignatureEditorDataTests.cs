using System;
using Microsoft.Win32;
using ObveMex;
using ObveMex.ViewModels;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using static JaltaRix.Globals;

namespace Alnovex.SignatureManagement.Tests
{
    // "Manage signature" without its window: the editor's data (014) against the ERP stand-in (stubs/erp/setup.sh),
    // and the stored signature as the signing workflow reads it.
    [Collection("Globals")]
    public class SignatureEditorDataTests
    {
        [Fact]
        public async System.Threading.Tasks.Task PersonIsReadAndTheSignatureIsCreatedUpdatedAndReadBack()
        {
            ErpStandIn.WriteSettings();
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = ErpStandIn.Connection();
            Assert.True(SignatureEditorDataContext.Connect(), SignatureEditorDataContext.DataAccess.GetLastError());
            // A random eight-character id keeps this run's rows apart from earlier runs; the one
            // value serves as person id, company and company id.
            string user = AGlobal._gConnection.UserID, person = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The block first deletes the user's earlier PERSON_INFO and USER_FINANCE rows, so the
            // user maps to exactly this person and company; doubled quotes put O'Neil and Ann's
            // into the SQL literals.
            var cmd = new DBCommand { CommandString = "begin DELETE FROM &AO.PERSON_INFO WHERE user_id = :U; DELETE FROM &AO.USER_FINANCE WHERE userid = :U; " +
                "INSERT INTO &AO.PERSON_INFO (person_id, name, user_id, phone, mobile, fax, e_mail, home_address) VALUES (:P, 'Ann O''Neil', :U, '1', '2', '3', 'ann@x', 'Main St'); " +
                "INSERT INTO &AO.COMPANY (company, name) VALUES (:P, 'Ann''s Co'); INSERT INTO &AO.USER_FINANCE (userid, company) VALUES (:U, :P); " +
                "INSERT INTO &AO.COMPANY_PERSON (company_id, emp_no, person_id) VALUES (:P, 'E7', :P); end;" };
            cmd.Columns.Add(new DBAttribute("U", user, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("P", person, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(SignatureEditorDataContext.DataAccess.ExecuteDbCommand(cmd), SignatureEditorDataContext.DataAccess.GetLastError());

            var model = new PersonalInfoViewModel();
            Assert.True(await SignatureEditorDataContext.GetPersonalInfoAsync(model));
            Assert.Equal(("Ann O'Neil", person, user), (model.PersName, model.PersIdentity, model.PersOracleUser));
            Assert.Equal(new[] { "E7", "Ann's Co", "1", "2", "3", "ann@x", "Main St" }, new[] { model.PersEmpNo, model.PersDefaultCompanyName,
                model.PersDefaultPhone, model.PersDefaultMobile, model.PersDefaultFax, model.PersDefaultEmail, model.PersHomeAddress });

            // Saving an empty signature must still give a positive item id, and saving 100
            // characters for the same user must return that same id, so the second call updates
            // rather than inserts.
            int id = await SignatureEditorDataContext.SaveOrUpdateSignatureAsync(user, string.Empty);
            Assert.True(id > 0, SignatureEditorDataContext.DataAccess.GetLastError());
            string signature = new string('S', 100);
            Assert.Equal(id, await SignatureEditorDataContext.SaveOrUpdateSignatureAsync(user, signature));
            var item = SignatureEditorDataContext.LoadUserMediaItemInfo(user);
            Assert.Equal((id, signature), (item.ITEM_ID, item.MEDIA_TEXT));
        }
    }
}
