/*
 * Tests the DataSet's columns, its row values and the variant types its fields report.
 */
using System;
using Xunit;
using ZenviVio.DB;

namespace ZenviVio.Tests
{
    public class DataSetTests
    {
        [Fact]
        public void RowsTakeValuesAndFieldsReportTheirVarTypes()
        {
            var ds = new DB.DataSet.DataSet();
            ds.InitializeEmpty("Orders");
            Assert.True(ds.AddColumn("NO", DataType.Integer));
            Assert.True(ds.AddColumn("NAME", DataType.Text));
            Assert.True(ds.AddColumn("DUE", DataType.Date));
            // The name differs from "NAME" only in case and is refused, so column names ignore
            // case.
            Assert.False(ds.AddColumn("name", DataType.Number));
            ds.NewRow();
            Assert.True(ds.SetValue(0, 0, 7));
            Assert.True(ds.SetValue(0, 1, "First"));

            Assert.Equal(1, ds.RowCount);
            Assert.Equal("First", ds.GetStringValue(0, 1));
            Assert.Equal(new[] { Welralin.vbLong, Welralin.vbString, Welralin.vbDate }, Array.ConvertAll(ds.GetFieldsNamesWithTypes(), f => f.Type));
            var row = ds.DataRow(0);
            Assert.Equal(7, row.Field("NO").Value);
            Assert.Equal(Welralin.vbString, row.Field(1).Type);
            // DUE was never set, so its field reports vbNull even though the column is a Date.
            Assert.Equal(Welralin.vbNull, row.Field("DUE").Type);
        }

        [Fact]
        public void NumberColumnKeepsAFractionalValue()
        {
            var ds = new DB.DataSet.DataSet();
            ds.InitializeEmpty("Prices");
            Assert.True(ds.AddColumn("PRICE", DataType.Number));
            ds.NewRow();
            Assert.True(ds.SetValue(0, 0, 12.75));

            // A double put into a Number column reads back as decimal 12.75m.
            Assert.Equal(12.75m, ds.GetValue(0, 0));
        }
    }
}
