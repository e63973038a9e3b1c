/*
 * Tests worksheet functions. HIDEERROR swaps three error codes for a replacement, which is empty
 * by default. ADDORUNGET calls a package function against an ERP database and refuses package or
 * method names that are not plain identifiers.
 */
using Xunit;

namespace ZenviVio.Tests
{
    public class WorksheetFunctionTests
    {
        [Fact]
        public void HideErrorReplacesEachErrorCodeAndKeepsOtherValues()
        {
            var udf = new UserDefinedFunctions();
            foreach (var code in new[] { -2146826259, -2146826281, -2146826273 })
            {
                Assert.Equal("n/a", udf.HIDEERROR(code, "n/a"));
                Assert.Equal(string.Empty, udf.HIDEERROR(code));
            }
            // A code outside the three is returned unchanged, like any non-error value.
            Assert.Equal(-2146826246, udf.HIDEERROR(-2146826246, "n/a"));
            Assert.Equal("text", udf.HIDEERROR("text", "n/a"));
        }

        /// <summary>
        /// The shared "ERP" collection keeps these tests from running in parallel with other tests
        /// that use the database.
        /// </summary>
        [Collection("ERP")]
        public class AddOrUnGet
        {
            [Fact]
            public void RunsThePackageFunctionForAPlainIdentifierOnly()
            {
                var data = Erp.LogOn();
                string cls = Erp.Unique("Z");
                // The doubled quote stores O'Neil letters, and the class value goes in as bind
                // variable :C.
                Erp.Run(data, "begin INSERT INTO &AO.DOC_CLASS (doc_class, doc_name) VALUES (:C, 'O''Neil letters'); end;", ("C", cls));
                var udf = new UserDefinedFunctions();

                Assert.Equal("O'Neil letters", udf.ADDORUNGET("Doc_Class_API", "Get_Name", cls));
                Assert.Equal("O'Neil letters", udf.ADDORUNGET("Doc_Class_API", "Get_Name", new object[] { cls }));
                // A key with no row comes back as DBNull, not null.
                Assert.Equal(System.DBNull.Value, udf.ADDORUNGET("Doc_Class_API", "Get_Name", "no such class"));
                // Null marks a refused name, so text beyond an identifier is never run.
                Assert.Null(udf.ADDORUNGET("Doc_Class_API", "Get_Name(null) from dual; --", cls));
                Assert.Null(udf.ADDORUNGET("Doc Class_API", "Get_Name", cls));
                // The obsolete copy also wants a leading letter.
                Assert.Equal("O'Neil letters", new DalraBex.UserDefinedFunctions().ADDORUNGET("Doc_Class_API", "Get_Name", cls));
                Assert.Null(new DalraBex.UserDefinedFunctions().ADDORUNGET("1Doc_Class_API", "Get_Name", cls));
            }
        }
    }
}
