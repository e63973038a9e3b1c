using Xunit;
using ZenviVio.DB;

namespace ZenviVio.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void DbRefusesToLogOnWithoutALicence()
        {
            var db = new DB.DB();
            Assert.False(db.LogOn());
            Assert.Equal(DBHelper.NoLicense, db.Result.Message);
        }
    }
}
