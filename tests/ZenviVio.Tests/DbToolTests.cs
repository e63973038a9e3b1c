/*
 * Covers the command wrapper's bind variable list and the link extraction helper without a
 * database. It also runs a command and a saved query against the shared database in the "ERP"
 * collection. Those database tests log on through Erp, insert a document class whose code comes
 * from Erp.Unique, and then read that row back by its code.
 */
using System.Linq;
using Welralin.Fnd.Base;
using Xunit;
using ZenviVio.DB;
using ZenviVio.DB.DBCommand;
using static JaltaRix.Globals;

namespace ZenviVio.Tests
{
    public class DbToolTests
    {
        [Fact]
        public void BindVariablesKeepOneEntryPerNameAndRejectAnEmptyName()
        {
            // Adding "A" a second time replaces the first entry instead of adding another, so the
            // framework's column list reads B then A and A holds "3". Only B is Out, so the
            // direction filter returns one attribute, and an empty name throws.
            var cmd = new DBCommand("Doc_Class_API", "New__");
            cmd.BindVariables.Add("A", "1");
            cmd.BindVariables.Add("B", 2, DataType.Number, Direction.Out);
            cmd.BindVariables.Add("A", "3");
            Assert.Equal(new[] { "B", "A" }, cmd.WelralinDBCommand.Columns.Cast<global::Welralin.Fnd.DataAccess.DBAttribute>().Select(a => a.Name));
            Assert.Equal("3", cmd.BindVariables.Attributes("A").Value);
            Assert.Single(cmd.BindVariables.GetAttributesByDirection(Direction.Out));
            Assert.Throws<WelralinException>(() => cmd.BindVariables.Add("", "x"));
        }

        [Fact]
        public void TextWithTwoLinksGivesTheLastLink()
        {
            // Both anchors give the same "keywords" entry, and the later match overwrites the
            // earlier, leaving "Two".
            var links = DBHelper.ExtractLinks("<a href=\"http://host/one\">One</a> and <a href=\"http://host/two\">Two</a>");
            Assert.Equal("Two", links["keywords"]);
        }

        // What DB.ExecuteCommand does behind its licence check: the command's own attributes run through the framework's data access.
        [Collection("ERP")]
        public class Commands
        {
            [Fact]
            public void CommandRunsWithItsBindVariablesAndReturnsTheOutput()
            {
                var data = Erp.LogOn();
                string cls = Erp.Unique("Z");
                Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Drawings'); end;", ("C", cls));
                // NAME is bound Out with a null value, so RunPLSQLCommand writes the function's
                // result back into that attribute, which is read afterwards.
                var cmd = new DBCommand { CommandString = "begin :NAME := &AO.Doc_Class_API.Get_Name(:CLS); end;" };
                cmd.BindVariables.Add("CLS", cls);
                cmd.BindVariables.Add("NAME", null, DataType.Text, Direction.Out);

                // The failure message is the session's last error, so a failed call reports the
                // database's reason.
                Assert.True(AGlobal._gDbAccess.RunPLSQLCommand(cmd.WelralinDBCommand), data.GetLastError());
                Assert.Equal("Drawings", cmd.BindVariables.Attributes("NAME").Value);
            }

            // What DB.GetSavedQueries and GetSavedQueriesByLu read behind the licence check: a macro's saved query searches the view of the unit ending its profile section.
            [Fact]
            public void SavedQueryKnowsItsViewFromItsSectionAndItsSqlRuns()
            {
                var data = Erp.LogOn();
                string cls = Erp.Unique("Q"), profile = Erp.Unique("P");
                // The profile value is the saved WHERE text doc_class = 'code', with the quotes
                // doubled inside the PL/SQL literal.
                Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'Queries'); INSERT INTO &AO.FNDRR_CLIENT_PROFILE_VALUE (profile_id, profile_section, profile_entry, profile_value) " +
                    "VALUES (:P, 'User/Telbera/SavedQueries/DocClass', 'Mine', 'doc_class = ''' || :C || ''''); end;", ("C", cls), ("P", profile));

                // Single() requires exactly one saved query under the new profile id. Its Entity
                // comes from the section's last part, DocClass, which becomes DOC_CLASS.
                var query = AGlobal._gDbAccess.DataAccess.GetSavedQueryManager(profile).GetSavedQueries().Single();
                Assert.Equal("DOC_CLASS", query.Entity);
                Assert.Equal("Queries", AGlobal._gDbAccess.RunSQLQuery(query.GenerateSqlStatement(AGlobal.Connection.AppOwner)).Rows.Cast<System.Data.DataRow>().Single()["DOC_NAME"]);
            }
        }
    }
}
