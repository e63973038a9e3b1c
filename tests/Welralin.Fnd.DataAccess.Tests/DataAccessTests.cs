/*
 * Integration tests that log on to the ERP database set up by ErpStandIn and drive
 * WelralinDataAccess through queries, PL/SQL blocks, base commands and the document templates.
 * xUnit builds a new instance for each test, so each test writes the settings, opens one
 * connection and logs on in the constructor, and Dispose logs off. Run, In and Out build DBCommand
 * attribute lists. CreateDocument and CheckInAndOut fill the long positional lists the document
 * templates expect, and tests read results back from those same positions. Errors are read from
 * _db.DataAccess._result, which many asserts pass as their message.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Welralin.Fnd.Base;
using Welralin.Fnd.DataAccess;
using Welralin.Fnd.Library;
using Xunit;
using Templates = Welralin.Fnd.Logic.Properties.Resources;

namespace Welralin.Fnd.DataAccess.Tests
{
    // Runs against the ERP stand-in (stubs/erp/setup.sh). The environment is a setting, as the
    // programs have it: ERP_DATABASE_URL, else the stand-in on this machine.
    public class DataAccessTests : IDisposable
    {
        private readonly WelralinConnection _connection;
        private readonly WelralinDataAccess _db;

        public DataAccessTests()
        {
            ErpStandIn.WriteSettings();
            _connection = ErpStandIn.Connection();
            _db = new WelralinDataAccess(_connection);
            // Logging on here makes an unreachable database fail every test at setup, with the
            // last error text as the assertion message.
            Assert.True(_db.LogOn(false), _db.DataAccess._result.LastErrorMessage);
        }

        /// <summary>
        /// Runs after each test, pass or fail, so a test that has already logged off leads to a
        /// second LogOff call.
        /// </summary>
        public void Dispose() => _db.LogOff();

        /// <summary>
        /// Takes the first eight hex digits of a new GUID in upper case, so Unique("C") gives C
        /// plus eight hex characters, nine in all, and rows inserted by separate runs do not clash
        /// on their keys.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        /// <summary>
        /// Returns only success or failure; the error text stays in _db.DataAccess._result for the
        /// caller to read.
        /// </summary>
        private bool Run(string block, params DBAttribute[] attrs)
        {
            var cmd = new DBCommand { CommandString = block };
            cmd.Columns.AddRange(attrs);
            return _db.RunPLSQLCommand(cmd);
        }

        private static DBAttribute In(string name, object value, WELRALINAttrType type = WELRALINAttrType.String) =>
            new DBAttribute(name, value, type, WELRALINAttrDirection.Input);

        /// <summary>
        /// Starts as an empty string; after RunPLSQLCommand the tests read its Value back from the
        /// same column position.
        /// </summary>
        private static DBAttribute Out(string name, WELRALINAttrType type = WELRALINAttrType.String) =>
            new DBAttribute(name, string.Empty, type, WELRALINAttrDirection.Output);

        [Fact]
        public void LogOnReadsTheErpUserOfTheSession()
        {
            Assert.Equal(_connection.UserName.ToUpperInvariant(), _connection.UserID);
            Assert.True(_connection.Connected);
            Assert.True(_db.TestQuery());
            // LogOff must return true and leave Connected false in one assert.
            Assert.True(_db.LogOff() && !_connection.Connected);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("wrong", false)]
        public void LogOnTakesTheStoredPasswordAndTheServerRefusesAWrongOne(string stored, bool loggedOn)
        {
            using (var env = Registry.CurrentUser.CreateSubKey(WelralinRegistry.EnvironmentRoot + @"\ErpStandIn"))
            {
                // The password is stored only as DataProtection.Protect output: the null row
                // stores the ERP_PASSWORD value or the built-in default, and the "wrong" row
                // stores that text.
                env.SetValue("PasswordHash", DataProtection.Protect(stored ?? Environment.GetEnvironmentVariable("ERP_PASSWORD") ?? "oasuser"));
                env.SetValue("AutomaticLogon", "True");
                var db = new WelralinDataAccess(new WelralinConnection(true, false));
                // The values are deleted after the connection is constructed and before LogOn, so
                // the outcome depends on what the connection picked up at construction.
                env.DeleteValue("PasswordHash");
                env.DeleteValue("AutomaticLogon");
                Assert.Equal(loggedOn, db.LogOn(true));
                // On success the expected text is empty, which every string contains, so only the
                // failing row checks the server's message.
                Assert.Contains(loggedOn ? "" : "password authentication failed", db.DataAccess._result.LastErrorMessage);
                db.LogOff();
            }
        }

        [Fact]
        public void QueryBindsParametersByNameAndTakesEmptyAsNull()
        {
            // Parameters belong to _db and persist between queries, so the list is cleared before
            // this test's bindings are added.
            _db.Parameters.Clear();
            _db.Parameters.Add(new DBSQLParameter("NAME", "O'Neil"));
            _db.Parameters.Add(new DBSQLParameter("EMPTY", string.Empty));
            // :NAME is used twice and bound once by name; the quote in O'Neil travels as a value,
            // while the literal in the WHERE clause doubles it. The empty EMPTY value reaches the
            // server as NULL, so NVL returns 'was null'.
            var table = _db.RunSQLQuery("SELECT :NAME || '!' name_out, NVL(:EMPTY, 'was null') empty_out FROM dual WHERE :NAME = 'O''Neil'", true);

            Assert.Equal("O'Neil!", table.Rows[0]["NAME_OUT"]);
            Assert.Equal("was null", table.Rows[0]["EMPTY_OUT"]);
            // Aliases come back in upper case, so name_out is read as NAME_OUT.
            Assert.Equal("EMPTY_OUT", table.Columns[1].ColumnName);
        }

        [Fact]
        public void OracleTextIsRewrittenForTheStandIn()
        {
            // Oracle forms (Decode, NVL, LISTAGG WITHIN GROUP, dual, MINUS, sysdate, ROWNUM) must
            // be rewritten before the server can run them. Trace: the inner set is {1,2,3} minus
            // {3}, that is {1,2}; grouping by n gives two rows and ROWNUM <= 1 keeps one, so WORD
            // may be "one" or "two".
            var table = _db.RunSQLQuery("SELECT Decode(n, 1, 'one', 2, 'two', 'many') word, NVL(NULL, 'x') nv, LISTAGG(n, ';') WITHIN GROUP (ORDER BY n DESC) over_all " +
                                        "FROM (SELECT 1 n FROM dual UNION SELECT 2 FROM dual UNION SELECT 3 FROM dual MINUS SELECT 3 FROM dual) WHERE sysdate > sysdate - 1 AND ROWNUM <= 1 GROUP BY n");

            Assert.True(table != null, _db.DataAccess._result.LastErrorMessage);
            Assert.Equal(1, table.Rows.Count);
            Assert.Contains(table.Rows[0]["WORD"], new[] { "one", "two" });
            Assert.Equal("x", table.Rows[0]["NV"]);
        }

        [Fact]
        public void PlsqlCommandWritesOutputAttributesBackByPosition()
        {
            // &AO. is the owner prefix expanded from the connection. Attributes are written back
            // by their position, 0 to 3.
            var cmd = new DBCommand
            {
                CommandString = "declare n_ number; begin :OUT_TEXT := upper(:IN_TEXT); n_ := length(:IN_TEXT); :OUT_NUM := n_; &AO.Client_SYS.Add_To_Attr('NAME', :IN_TEXT, :ATTR); end;"
            };
            cmd.Columns.Add(In("IN_TEXT", "abc"));
            cmd.Columns.Add(Out("OUT_TEXT"));
            cmd.Columns.Add(Out("OUT_NUM", WELRALINAttrType.Integer));
            cmd.Columns.Add(new DBAttribute("ATTR", "A\u001fB\u001e", WELRALINAttrType.String, WELRALINAttrDirection.InputOutput));

            Assert.True(_db.RunPLSQLCommand(cmd), _db.DataAccess._result.LastErrorMessage);
            Assert.Equal("abc", ((DBAttribute)cmd.Columns[0]).Value);
            Assert.Equal("ABC", ((DBAttribute)cmd.Columns[1]).Value);
            // length('abc') is 3; Convert.ToInt32 keeps the check independent of the numeric type
            // returned.
            Assert.Equal(3, Convert.ToInt32(((DBAttribute)cmd.Columns[2]).Value));
            Assert.Equal(WelralinClientSys.AddToAttr("A\u001fB\u001e", "NAME", "abc"), ((DBAttribute)cmd.Columns[3]).Value);
        }

        [Fact]
        public void FailedStatementsSetTheResultAndTheNextOneClearsIt()
        {
            // An unknown view makes RunSQLQuery return null and sets Success to false; QueryStatus
            // also carries the text, with the view name in lower case.
            Assert.Null(_db.RunSQLQuery("SELECT * FROM &AO.NO_SUCH_VIEW"));
            Assert.False(_db.DataAccess._result.Success);
            Assert.Contains("no_such_view", _db.DataAccess.QueryStatus.LastErrorMessage);

            // Record_General raises an error whose text starts with the message key, while
            // LastMessage2 holds the code P0001.
            Assert.False(Run("begin &AO.Error_SYS.Record_General('DocIssue', 'ALREADY_CHECKED_OUT: test'); end;"));
            Assert.StartsWith("ALREADY_CHECKED_OUT", _db.DataAccess._result.LastErrorMessage);
            Assert.Contains("P0001", _db.DataAccess._result.LastMessage2);

            // The next successful statement sets Success back to true and LastErrorMessage to an
            // empty string, so the earlier error does not linger.
            Assert.NotNull(_db.RunSQLQuery("SELECT 1 FROM dual"));
            Assert.True(_db.DataAccess._result.Success);
            Assert.Equal(string.Empty, _db.DataAccess._result.LastErrorMessage);
        }

        [Fact]
        public void OwnerPrefixComesFromTheConnection()
        {
            string cls = Unique("C");
            Assert.True(Run("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Prefix test'); end;", In("C", cls)));
            _db.Parameters.Clear();
            _db.Parameters.Add(new DBSQLParameter("C", cls));

            // With the normal owner both the {IFSAPP} placeholder and the &AO. prefix resolve, and
            // Get_Name returns the inserted name.
            Assert.Equal("Prefix test", _db.RunSQLQuery("SELECT {IFSAPP}.Doc_Class_API.Get_Name(:C) FROM &AO.DOC_CLASS WHERE doc_class = :C", true).Rows[0][0]);

            // With an unknown owner the same &AO. query returns null, which shows the prefix is
            // taken from AppOwner when the statement runs.
            _connection.AppOwner = "NOSUCHOWNER";
            Assert.Null(_db.RunSQLQuery("SELECT doc_name FROM &AO.DOC_CLASS WHERE doc_class = :C", true));
            _connection.AppOwner = "IFSAPP";
        }

        // The document job as 012's DataAccess runs it: create and check in, check out, check in a
        // new version, read it back, and connect an object.
        [Fact]
        public void DocumentIsCreatedCheckedOutCheckedInReadBackAndConnected()
        {
            string cls = Unique("D"), order = Unique("CO");
            Assert.True(Run("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Letters'); INSERT INTO &AO.CUSTOMER_ORDER (order_no, state) VALUES (:O, 'Planned'); end;",
                In("C", cls), In("O", order)));

            var doc = CreateDocument(cls, Encoding.UTF8.GetBytes("first version"), false);
            Assert.False(string.IsNullOrEmpty(doc.No));

            // CheckInAndOut returns null on success and the error text otherwise.
            Assert.Null(CheckInAndOut(doc, "CHECK_OUT", null));
            Assert.True(_db.IsCheckedOutToMe(doc));
            // A second CHECK_OUT by the same user is refused with ALREADY_CHECKED_OUT_BY_YOU.
            Assert.Contains("ALREADY_CHECKED_OUT_BY_YOU", CheckInAndOut(doc, "CHECK_OUT", null));

            var second = Encoding.UTF8.GetBytes("second version");
            // Checking in the new bytes ends the checkout, and repeating the check-in is refused
            // with ALREADY_CHECKED_IN.
            Assert.Null(CheckInAndOut(doc, "CHECK_IN_EXISTING", second));
            Assert.False(_db.IsCheckedOutToMe(doc));
            Assert.Contains("ALREADY_CHECKED_IN", CheckInAndOut(doc, "CHECK_IN_EXISTING", second));

            var copy = new DBCommand();
            // A caller's command is passed so its columns can be read afterwards: position 6 is
            // FILE_DATA_ORIGINAL and position 22 is DOCMAN_FILE_NAME_ORIGINAL.
            Assert.Null(CheckInAndOut(doc, "GET_COPY", null, copy));
            Assert.Equal(second, (byte[])((DBAttribute)copy.Columns[6]).Value);
            // The file name is the title, then class-no-sheet-rev in brackets, then the extension;
            // the expected text fixes sheet 1 and revision A1 for the new document.
            Assert.Equal("A letter (" + doc.Class + "-" + doc.No + "-1-A1).DOCX", ((DBAttribute)copy.Columns[22]).Value);

            var connect = new DBCommand { CommandString = Templates.AddObjectConnection.Replace("/*CHECK_KEY_REF*/", "AND :KEY_REF_ LIKE Key_Ref_Temp_ ").Replace("{AppOwner}", "IFSAPP") };
            // KEY_REF_ is column 5, which is changed below so the same command can be run again;
            // key references take the NAME=value^ form.
            connect.Columns.AddRange(new[] { In("DOC_CLASS_", doc.Class), In("DOC_NO_", doc.No), In("DOC_SHEET_", doc.Sheet), In("DOC_REV_", doc.Rev),
                In("LU_NAME_", "CustomerOrder"), In("KEY_REF_", "ORDER_NO=" + order + "^"), In("CATEGORY_", ""), In("OBJ_TYPE_", "VIEW") });
            Assert.True(_db.RunPLSQLCommand(connect), _db.DataAccess._result.LastErrorMessage);
            ((DBAttribute)connect.Columns[5]).Value = "ORDER_NO=NOSUCHORDER^";
            Assert.False(_db.RunPLSQLCommand(connect));
            Assert.StartsWith("NOOBJECT", _db.DataAccess._result.LastErrorMessage);

            // The document keys are put into the SQL text, not bound as parameters.
            var connections = _db.RunSQLQuery(new StringBuilder(Templates.GetObjectConnections).Replace("{AppOwner}", "IFSAPP").Replace("{docClass}", doc.Class)
                .Replace("{docNo}", doc.No).Replace("{docSheet}", doc.Sheet).Replace("{docRev}", doc.Rev).ToString());
            // Exactly one row is expected, so the failed NOOBJECT attempt must have added no
            // connection.
            Assert.Equal(new[] { "CustomerOrder|Customer Order|" + order }, connections.Rows.Cast<DataRow>()
                .Select(r => r["LU_NAME"] + "|" + r["LU_DESCRIPTION"] + "|" + r["INSTANCE_DESCRIPTION"]));
        }

        // DocumentCreateAndCheckIn10 with the attributes of 012's CreateAndCheckInDocument.
        private WelralinDocumentInfo CreateDocument(string cls, byte[] data, bool streaming)
        {
            // {APPOWNER} is replaced after {Check_Object_Exists} because the inserted check itself
            // contains {APPOWNER}; in the other order that placeholder would remain in the block.
            var create = new StringBuilder(Templates.DocumentCreateAndCheckIn10)
                .Replace("{CONNECT_PERS_FOLDER}", Templates.ConnectToPersFolder8).Replace("{PRESENTATION_OBJECTS_CHECK}", "")
                .Replace("{Check_Object_Exists}", " object_exists_ := {APPOWNER}.Object_Connection_Sys.Check_Object_Exists(Lu_Name_, Key_Ref_, 'VIEW'); ")
                .Replace("{APPOWNER}", _connection.AppOwner).Replace("{SecurityClassCode}", "");
            var cmd = new DBCommand { CommandString = create.ToString().Replace(Environment.NewLine, " ") };
            // DOC_NO, DOC_SHEET and DOC_REV at positions 1 to 3 are InputOutput and start empty;
            // the block fills them and the return statement reads them by position, so the list
            // order must not change. With streaming, FILE_DATA_ORIGINAL is null.
            cmd.Columns.AddRange(new[]
            {
                In("DOC_CLASS", cls), new DBAttribute("DOC_NO", "", WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput),
                new DBAttribute("DOC_SHEET", "", WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput),
                new DBAttribute("DOC_REV", "", WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput),
                In("FILE_EXT_ORIGINAL", "DOCX"), In("FILE_EXT_VIEW", ""), In("FILE_DATA_ORIGINAL", streaming ? null : data, WELRALINAttrType.BLOB),
                new DBAttribute("FILE_DATA_VIEW", null, WELRALINAttrType.BLOB, WELRALINAttrDirection.InputOutput), In("ORIGINAL_FILE_NAME", "letter.docx"),
                new DBAttribute("LOCAL_PATH", "/tmp", WELRALINAttrType.STRING, WELRALINAttrDirection.InputOutput), In("DOC_TITLE", "A letter"),
                In("DOC_FORMAT", "A4"), In("DOC_LANGUAGE", "en"), In("DOC_EXTRA_ATTRIBUTES", WelralinClientSys.AddToAttr("", "LETTER_DATE", "2026-12-13")),
                In("E_MAIL_ATTRIBUTES", ""), In("DOC_OBJECT_CONNECTIONS", ""), In("SET_DOC_STATE", ""), In("DOC_COUNTER_ID_1", ""), In("DOC_COUNTER_ID_2", ""),
                Out("FTP_CHECKIN_REQUIRED"), Out("FTP_USER"), Out("FTP_PASSWORD"), Out("FTP_ADDRESS"), Out("FTP_PORT"), Out("FTP_FILENAME_ORIGINAL"),
                Out("FTP_FILENAME_VIEW"), In("DOC_NUMBER_CREATION_MODE", ""), In("DOC_NUMBER_KEY_INPUT", ""), In("STREAMING", streaming.ToString().ToUpper()),
                Out("STREAMING_END_REQUIRED_"), Out("UNSAFE_MODE"),
            });
            Assert.True(_db.RunPLSQLCommand(cmd), _db.DataAccess._result.LastMessage2);
            return new WelralinDocumentInfo
            {
                Class = cls, No = (string)((DBAttribute)cmd.Columns[1]).Value, Sheet = (string)((DBAttribute)cmd.Columns[2]).Value,
                Rev = (string)((DBAttribute)cmd.Columns[3]).Value,
            };
        }

        // With streaming the block only creates the records; the file goes up and comes down apart.
        [Fact]
        public void StreamedFileIsUploadedAndCheckedOutToTheLocalFolder()
        {
            string cls = Unique("S"), folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), cls);
            Assert.True(Run("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Streamed'); end;", In("C", cls)));
            var doc = CreateDocument(cls, null, true);
            System.IO.Directory.CreateDirectory(folder);
            string file = System.IO.Path.Combine(folder, "upload.docx");
            System.IO.File.WriteAllText(file, "streamed content");

            Assert.True(_db.UploadFileByStreaming(doc.Class, doc.No, doc.Sheet, doc.Rev, "ORIGINAL", file, null), _db.DataAccess._result.LastErrorMessage);
            // LocalPath has a trailing backslash and LocalFileName names the target; the assert
            // below reads the file at that folder and name.
            doc.LocalPath = folder + "\\";
            doc.LocalFileName = "checked-out.docx";
            Assert.True(_db.CheckOutDocumentStream(ref doc, true, false));
            Assert.Equal("streamed content", System.IO.File.ReadAllText(System.IO.Path.Combine(folder, "checked-out.docx")));
        }

        // A base command (016's ExecuteModify) calls Modify__ with the columns as attribute string.
        [Fact]
        public void BaseCommandModifiesThroughTheAttributeStringAndReturnsTheNewVersion()
        {
            string cls = Unique("B");
            Assert.True(Run("begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Base'); INSERT INTO &AO.DOC_TITLE (doc_class, doc_no, title) VALUES (:C, '1', 'Old'); end;", In("C", cls)));
            _db.Parameters.Clear();
            _db.Parameters.Add(new DBSQLParameter("C", cls));
            var row = _db.RunSQLQuery("SELECT objid, objversion FROM &AO.DOC_TITLE WHERE doc_class = :C", true).Rows[0];
            var cmd = new DBCommand { PackageName = "DOC_TITLE_API", OperationType = WELRALINOperationType.Modify, OBJID = (string)row[0], OBJVERSION = (string)row[1] };
            cmd.Columns.Add(In("TITLE", "New"));

            Assert.True(_db.RunPLSQLBaseCommand(cmd), _db.DataAccess._result.LastErrorMessage);
            // On success the command carries the new OBJVERSION.
            Assert.NotEqual(row[1], cmd.OBJVERSION);
            Assert.Equal("New", _db.RunSQLQuery("SELECT title FROM &AO.DOC_TITLE WHERE doc_class = :C", true).Rows[0][0]);
            // Restoring the old version makes the next Modify use a stale version, which is
            // refused with MODIFIED.
            cmd.OBJVERSION = (string)row[1];
            Assert.False(_db.RunPLSQLBaseCommand(cmd));
            Assert.StartsWith("MODIFIED", _db.DataAccess._result.LastErrorMessage);
        }

        // DocumentCheckInAndOut with the 29 attributes of 012's CheckInAndOutDocument; the error text or null.
        private string CheckInAndOut(WelralinDocumentInfo doc, string operation, byte[] data, DBCommand cmd = null)
        {
            // Columns are appended with AddRange, so a caller's command must start empty or every
            // position read back would shift.
            cmd = cmd ?? new DBCommand();
            cmd.CommandString = Templates.DocumentCheckInAndOut.Replace(Environment.NewLine, " ");
            // Read-write is used for both file-data attributes and DOCMAN_FILE_NAME_ORIGINAL, so
            // the block's values come back in them.
            var rw = WELRALINAttrDirection.DBATTR_READ_WRITE;
            cmd.Columns.AddRange(new[]
            {
                In("DOC_CLASS", doc.Class), In("DOC_NO", doc.No), In("DOC_SHEET", doc.Sheet), In("DOC_REV", doc.Rev), In("FILE_EXT_ORIGINAL", "DOCX"),
                In("FILE_EXT_VIEW", ""), new DBAttribute("FILE_DATA_ORIGINAL", data, WELRALINAttrType.DBATTR_BINARY, rw),
                new DBAttribute("FILE_DATA_VIEW", null, WELRALINAttrType.DBATTR_BINARY, rw), In("LOCAL_PATH", "/tmp"), In("FILE_NAME_VIEW_LOCAL", ""),
                In("OPERATION", operation), In("SET_DOC_STATE", ""), Out("FILE_SIZE_ORIGINAL"), Out("FILE_SIZE_VIEW"), Out("FTP_OPERATION_REQUIRED"),
                Out("FTP_OPERATION"), Out("FTP_USER"), Out("FTP_PASSWORD"), Out("FTP_ADDRESS"), Out("FTP_PORT"), Out("FTP_FILENAME_ORIGINAL"),
                Out("FTP_FILENAME_VIEW"), new DBAttribute("DOCMAN_FILE_NAME_ORIGINAL", "", WELRALINAttrType.DBATTR_STRING, rw), Out("DOCMAN_FILE_NAME_VIEW"),
                In("STREAMING", "FALSE"), Out("STREAMING_END_REQUIRED"), Out("FTP_WITH_STREAM"), In("IFS7", "FALSE"), Out("TEST1"),
            });
            return _db.RunPLSQLCommand(cmd) ? null : _db.DataAccess._result.LastErrorMessage;
        }
    }
}
