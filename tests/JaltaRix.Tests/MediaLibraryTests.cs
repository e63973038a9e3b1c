/*
 * Exercises the media-library calls on a logged-on database. The first test stores and updates a
 * user's item whose names hold single quotes. The second finds the default item of the object a
 * Word document is connected to, once the document's info is fetched. The third finds the default
 * company's item for the current user. The connected-object and company tests flag one library
 * item with default_media TRUE and expect that item back; the third argument true returns its
 * media_object bytes and false its media_thumb bytes.
 */
using JaltaRix.ApplicationAPI;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace JaltaRix.Tests
{
    // The signature images' media library (PowerPointApi and the signature jobs store them per user) on the ERP stand-in.
    [Collection("ERP")]
    public class MediaLibraryTests
    {
        [Fact]
        public void ItemIsStoredUpdatedAndFoundWithQuotesInItsNames()
        {
            var data = new DataAccess();
            Erp.LogOn(data);
            // Each value holds a single quote, so the calls below must carry quotes through into
            // SQL unchanged.
            string user = DataAccessJobTests.Unique("O'USER"), name = "Sign'ature", description = "Dr. O'Neil";

            Assert.True(data.CreateAndConnectMediaLibrary(user) > 0, data.GetLastError());
            // Creating the library again returns the same id, so an existing library is connected
            // rather than duplicated.
            Assert.Equal(data.CreateAndConnectMediaLibrary(user), data.CreateAndConnectMediaLibrary(user));
            int id = data.CreateOrUpdateMediaLibraryItem(user, name, description, new byte[] { 1, 2, 3 });
            Assert.True(id > 0, data.GetLastError());
            // A second call with the same name and description updates the item and keeps its id;
            // this time mediaText is given and no bytes.
            Assert.Equal(id, data.CreateOrUpdateMediaLibraryItem(user, name, description, mediaText: "again"));

            var item = data.GetMediaItemInfo(user, name, description);
            Assert.Equal(id.ToString(), item.ItemId);
            Assert.Equal(name, item.Name);
            Assert.Equal(description, item.Description);
            // The description is part of the look-up: a different one finds nothing and gives
            // null.
            Assert.Null(data.GetMediaItemInfo(user, name, "other"));
        }

        // After get info, the document's pictures take the default media item of the object the document is connected to.
        [Fact]
        public void TheConnectedObjectsDefaultMediaIsFoundAfterGetInfo()
        {
            var data = new DataAccess();
            Erp.LogOn(data);
            string order = DataAccessJobTests.Unique("MO");
            // The order is connected to document MD/order, sheet 1, revision A1, and its library
            // holds two items, with only logo.png flagged as default.
            var cmd = new DBCommand { CommandString = "begin INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); " +
                "INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES ('MD', :O, 'Offer'); INSERT INTO &AO.DOC_ISSUE (doc_class, doc_no, doc_sheet, doc_rev, title) VALUES ('MD', :O, '1', 'A1', 'Offer'); " +
                "INSERT INTO &AO.DOC_REFERENCE_OBJECT (doc_class, doc_no, doc_sheet, doc_rev, lu_name, key_ref) VALUES ('MD', :O, '1', 'A1', 'CustomerOrder', 'ORDER_NO=' || :O || '^'); " +
                "INSERT INTO &AO.MEDIA_LIBRARY (lu_name, key_ref) VALUES ('CustomerOrder', 'ORDER_NO=' || :O || '^'); " +
                "INSERT INTO &AO.MEDIA_ITEM (name, media_file, media_object, media_thumb) VALUES (:O, 'plan.jpg', '\\x01', '\\x09'), (:O, 'logo.png', '\\x0203', '\\x04'); " +
                "INSERT INTO &AO.MEDIA_LIBRARY_ITEM (library_id, item_id, default_media) SELECT l.library_id, i.item_id, CASE i.media_file WHEN 'logo.png' THEN 'TRUE' ELSE 'FALSE' END " +
                "FROM &AO.MEDIA_LIBRARY l, &AO.MEDIA_ITEM i WHERE l.key_ref = 'ORDER_NO=' || :O || '^' AND i.name = :O; end;" };
            cmd.Columns.Add(new DBAttribute("O", order, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());
            var word = new Word.ApplicationClass();
            var properties = (DocumentProperties)((Word.DocumentsClass)word.Documents).Open("Offer" + order + ".docx", false).CustomDocumentProperties;
            // These properties mark the document as checked out as that same revision, the one the
            // order is connected to.
            properties.Add("Welralin_DocCheckedOut", false, MsoDocProperties.msoPropertyTypeBoolean, true, null);
            foreach (var (name, value) in new[] { ("Welralin_DocCheckedOutByApp", "NativeIFS"), ("Welralin_DocClass", "MD"), ("Welralin_DocNo", order), ("Welralin_DocSheet", "1"), ("Welralin_DocRevision", "A1") })
                properties.Add(name, false, MsoDocProperties.msoPropertyTypeString, value, null);
            var api = Globals.Instance.CreateApplicationApi(word);
            ((WordApi)api).InitializeAllDocuments();
            api.UpdateDocumentState();
            // Before GetDocumentInfo runs, no item is found for the connected object.
            Assert.Null(data.GetMediaLibraryItem("CustomerOrder", api, true));

            Assert.True(api.GetDocumentInfo(true));
            var item = data.GetMediaLibraryItem("CustomerOrder", api, true);
            // The format follows the default item's media_file extension in upper case: logo.png
            // gives PNG.
            Assert.Equal("PNG", item.FileFormat);
            Assert.Equal(new byte[] { 2, 3 }, item.ImageBytes);
            // With false, the default item's media_thumb is returned instead of its media_object.
            Assert.Equal(new byte[] { 4 }, data.GetMediaLibraryItem("CustomerOrder", api, false).ImageBytes);
            // The same item can also be fetched by its id alone.
            Assert.NotNull(data.GetMediaLibraryItem(DataAccess.MediaSource.ItemID, item.ItemId.ToString()));
            // A _MELID property's item, as the media tab names it.
            var thumbnail = data.GetMediaLibraryItem("Media_Item_" + item.ItemId, api, false);
            // A Media_Item_ name with false returns the item's thumbnail and flags it as one.
            Assert.True(thumbnail.IsThumbnail);
            Assert.Equal(new byte[] { 4 }, thumbnail.ImageBytes);
        }

        // The templates' Pers_Default_Company_Media_Id: the default media item of the user's default company.
        [Fact]
        public void TheDefaultCompanysMediaIsFoundByItsName()
        {
            var data = new DataAccess();
            Erp.LogOn(data);
            string company = DataAccessJobTests.Unique("MC");
            // The current user's finance rows are deleted first, so the inserted company is the
            // only one the look-up can take for that user.
            var cmd = new DBCommand { CommandString = "begin DELETE FROM &AO.USER_FINANCE WHERE userid = :U; INSERT INTO &AO.USER_FINANCE (userid, company) VALUES (:U, :C); " +
                "INSERT INTO &AO.MEDIA_LIBRARY (lu_name, key_ref) VALUES ('Company', 'COMPANY=' || :C || '^'); INSERT INTO &AO.MEDIA_ITEM (name, media_file, media_object, media_thumb) VALUES (:C, 'logo.png', '\\x05', '\\x06'); " +
                "INSERT INTO &AO.MEDIA_LIBRARY_ITEM (library_id, item_id, default_media) SELECT l.library_id, i.item_id, 'TRUE' FROM &AO.MEDIA_LIBRARY l, &AO.MEDIA_ITEM i " +
                "WHERE l.key_ref = 'COMPANY=' || :C || '^' AND i.name = :C; end;" };
            // The bound user is the global connection's user, the one whose default company the
            // look-up resolves.
            cmd.Columns.Add(new DBAttribute("U", Globals.AGlobal._gConnection.UserID, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            cmd.Columns.Add(new DBAttribute("C", company, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(data.ExecuteDbCommand(cmd), data.GetLastError());

            // No adapter is passed; the name alone leads through the user's finance row to the
            // company's library and its default item.
            Assert.Equal(new byte[] { 5 }, data.GetMediaLibraryItem("Pers_Default_Company_Media_Id", null, true).ImageBytes);
            Assert.Equal(new byte[] { 6 }, data.GetMediaLibraryItem("Pers_Default_Company_Media_Id", null, false).ImageBytes);
        }
    }
}
