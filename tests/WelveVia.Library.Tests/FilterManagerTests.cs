/*
 * Tabulates how FilterManager.TransfromToSql turns one filter string into a SQL condition on
 * column COL. It covers plain values, wildcards, leading comparison operators, ranges, semicolon
 * lists, #-delimited tokens, case-insensitive matching and dates. Sql defaults to case-sensitive
 * matching, normal casing and alphanumeric data, so each test changes only what it checks.
 */
using WelveVia.Library.ConnectedObjectsServices.Helpers;
using Xunit;
using Casing = WelveVia.Library.Entities.ConnectedObjectColumnMetadata.MetadataRestrictions.CasingEnum;
using DataType = WelveVia.Library.Entities.ConnectedObjectColumnMetadata.MetadataRestrictions.DataTypeEnum;

namespace WelveVia.Library.Tests
{
    public class FilterManagerTests
    {
        private static string Sql(string filter, bool matchCase = true, Casing casing = Casing.Normal, DataType type = DataType.Alphanumeric)
            => FilterManager.TransfromToSql(filter, "COL", matchCase, casing, type);

        /// <summary>
        /// Quotes are doubled inside literals, % or _ switch to LIKE, a range needs text on both
        /// sides of .. (so ..C stays literal), and a #...# value is emitted unquoted with a space
        /// on each side.
        /// </summary>
        [Theory]
        [InlineData("ABC", "COL = 'ABC'")]
        [InlineData("O'Neil", "COL = 'O''Neil'")]
        [InlineData("AB%", "COL LIKE 'AB%'")]
        [InlineData("A_C", "COL LIKE 'A_C'")]
        [InlineData("<>X", "COL <> 'X'")]
        [InlineData("!=X", "COL <> 'X'")]
        [InlineData(">=5", "COL >= '5'")]
        [InlineData("<5", "COL < '5'")]
        [InlineData("A..C", "COL BETWEEN 'A' AND 'C'")]
        [InlineData("..C", "COL = '..C'")]
        [InlineData("#USER_ID#", "COL =  #USER_ID# ")]
        public void Operators(string filter, string expected) => Assert.Equal(expected, Sql(filter));

        [Fact]
        public void InequalityOnlyAtStart() => Assert.Equal("COL = 'a<>b'", Sql("a<>b"));

        [Fact]
        public void ListKeepsEveryValueEvenRepeated() =>
            Assert.Equal("COL = 'x' OR COL = 'y' OR COL = 'x'", Sql("x;y;x"));

        [Fact]
        public void CaseInsensitiveWhenCasingNotSpecified()
        {
            // With matchCase false and casing NotSpecified, the column and every literal are
            // wrapped in UPPER, including both ends of a range.
            Assert.Equal("UPPER(COL) = UPPER('abc')", Sql("abc", false, Casing.NotSpecified));
            Assert.Equal("UPPER(COL) BETWEEN UPPER('a') AND UPPER('c')", Sql("a..c", false, Casing.NotSpecified));
        }

        [Fact]
        public void DatesBecomeToDate()
        {
            // For a local-format-mask datetime, the operator is kept and the value is rewritten as
            // a to_date call with an explicit mask; under the database-specified mask type, the
            // text soon stays a plain quoted equality.
            Assert.Equal("COL >= to_date('2024010213:14:15', 'YYYYMMDDHH24:MI:SS')",
                Sql(">=2024-01-02 13:14:15", type: DataType.DatetimeWithLocalFormatMask));
            Assert.Equal("COL = 'soon'", Sql("soon", type: DataType.DatetimeWithDbSpecifiedFormatMask));
        }
    }
}
