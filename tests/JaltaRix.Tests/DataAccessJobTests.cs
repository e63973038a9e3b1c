using System;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using static JaltaRix.Globals;

namespace JaltaRix.Tests
{
    // 012's document jobs through JaltaRix.DataAccess, against the ERP stand-in (stubs/erp/setup.sh).
    [Collection("ERP")]
    public class DataAccessJobTests
    {
        private readonly DataAccess _data = new DataAccess();

        public DataAccessJobTests()
        {
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
            {
                env.SetValue("DatabaseURL", Environment.GetEnvironmentVariable("ERP_DATABASE_URL") ?? "Host=localhost;Port=5432;Database=erp");
                env.SetValue("AppOwner", "IFSAPP");
                env.SetValue("IFSVersion", "IFS10");
                env.SetValue("User", Environment.GetEnvironmentVariable("ERP_USER") ?? "oasuser");
                env.SetValue("ConfigDefault", "True");
            }
            if (AGlobal._gConnection == null)
                AGlobal._gConnection = new WelralinConnection(true, false) { Password = Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser" };
            Assert.True(_data.LogOn(false), _data.GetLastError());
        }

        internal static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        private void Sql(string plsql, params (string, string)[] binds)
        {
            var cmd = new DBCommand { CommandString = plsql };
            foreach (var (name, value) in binds) cmd.Columns.Add(new DBAttribute(name, value, WELRALINAttrType.STRING, WELRALINAttrDirection.Input));
            Assert.True(_data.ExecuteDbCommand(cmd), _data.GetLastError());
        }

        [Fact]
        public void DocumentIsCreatedCheckedOutCheckedInReadBackAndConnected()
        {
            string cls = Unique("J"), order = Unique("CO"), folder = Path.Combine(Path.GetTempPath(), cls);
            Sql("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;", ("C", cls), ("O", order));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "letter.docx"), "first version");
            var doc = new WelralinDocumentInfo { Class = cls, LocalPath = folder, LocalFileName = "letter.docx", OriginalFileName = "letter.docx", FileExt = "DOCX", Title = "A letter", FormatSize = "A4", Language = "en" };

            Assert.True(_data.CreateAndCheckInDocument(doc, "", "", out bool canceled), _data.GetLastError());
            Assert.False(canceled);
            Assert.False(string.IsNullOrEmpty(doc.No));

            Assert.True(_data.CheckOut(ref doc), _data.GetLastError());
            Assert.True(_data.IsCheckedOutToMe(doc));
            File.WriteAllText(doc.FullFileName, "second version");
            Assert.True(_data.CheckInExisting(doc, "", false, out canceled), _data.GetLastError());
            Assert.False(_data.IsCheckedOutToMe(doc));

            Assert.True(_data.GetFileNameAndData(doc.Class, doc.No, doc.Sheet, doc.Rev, out byte[] data, out string fileName, "ORIGINAL"));
            Assert.Equal("second version", System.Text.Encoding.UTF8.GetString(data));

            _data.AddObjectConnection(doc, "CustomerOrder", "ORDER_NO=" + order + "^");
            Assert.Equal(new[] { "CustomerOrder|ORDER_NO=" + order + "^" },
                _data.GetObjectConnections(doc).Rows.Cast<DataRow>().Select(r => r["LU_NAME"] + "|" + r["KEY_REF"]));
        }
    }
}
