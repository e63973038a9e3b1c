using Xunit;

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
            string user = DataAccessJobTests.Unique("O'USER"), name = "Sign'ature", description = "Dr. O'Neil";

            Assert.True(data.CreateAndConnectMediaLibrary(user) > 0, data.GetLastError());
            Assert.Equal(data.CreateAndConnectMediaLibrary(user), data.CreateAndConnectMediaLibrary(user));
            int id = data.CreateOrUpdateMediaLibraryItem(user, name, description, new byte[] { 1, 2, 3 });
            Assert.True(id > 0, data.GetLastError());
            Assert.Equal(id, data.CreateOrUpdateMediaLibraryItem(user, name, description, mediaText: "again"));

            var item = data.GetMediaItemInfo(user, name, description);
            Assert.Equal(id.ToString(), item.ItemId);
            Assert.Equal(name, item.Name);
            Assert.Equal(description, item.Description);
            Assert.Null(data.GetMediaItemInfo(user, name, "other"));
        }
    }
}
