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
            db.LogOff(); // a session another test opened would be reused without asking for the licence
            Assert.False(db.LogOn());
            Assert.Equal(DBHelper.NoLicense, db.Result.Message);
        }
    }
}
