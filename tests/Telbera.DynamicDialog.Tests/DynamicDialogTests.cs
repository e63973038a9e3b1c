/*
 * Checks DynamicDialog's XML round trip and the rules for placing controls. Load wraps a string in
 * a UTF-8 stream for Deserialize. The tests look at the controls and groups it builds, write a
 * dialog to a temp file and read it back, and exercise AddControl, AddGroup, UIControl's
 * parameters and conditions, and CLRTypeMapper's type names.
 */
using System;
using System.IO;
using System.Text;
using Telbera.DynamicDialog.Models;
using Xunit;
using Dialog = Telbera.DynamicDialog.Models.DynamicDialog;

namespace Telbera.DynamicDialog.Tests
{
    public class DynamicDialogTests
    {
        private static Dialog Load(string xml)
        {
            return Dialog.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void Deserialize_ReadsControlsGroupsParametersAndConditions()
        {
            // Title's condition refers to Pages, which is declared later inside group 1.
            var dialog = Load(@"<DynamicDialog><Controls>
  <Control Key='Title' Type='string' Label='Title' Mandatory='true'>
    <Parameters><Parameter Key='Max' Value='10'/></Parameters>
    <Conditions><Condition DependentOf='Pages' Operator='NotNull'/></Conditions>
  </Control>
  <Group Id='1' Label='Extra'><Controls><Control Key='Pages' Type='int' Group='1'/></Controls></Group>
</Controls></DynamicDialog>");

            // Controls keeps document order and mixes plain controls with groups.
            var title = Assert.IsType<UIControl>(dialog.Controls[0]);
            Assert.True(title.Mandatory);
            Assert.Equal("10", title.GetParameter("Max"));
            // A missing parameter gives an empty string, not null or an exception.
            Assert.Equal(string.Empty, title.GetParameter("Missing"));
            Assert.Equal(OperatorEnum.NotNull, Assert.Single(title.Conditions).Operator);
            var group = Assert.IsType<UIGroup>(dialog.Controls[1]);
            Assert.Equal("Pages", Assert.Single(group.Controls).Key);
        }

        [Fact]
        public void Deserialize_RejectsAKeyRepeatedInsideAGroup()
        {
            // Keys must be unique across the whole dialog, including inside groups, and a repeated
            // key throws NotSupportedException while the XML is read.
            Assert.Throws<NotSupportedException>(() => Load(@"<DynamicDialog><Controls>
  <Control Key='Title' Type='string'/>
  <Group Id='1'><Controls><Control Key='Title' Type='int' Group='1'/></Controls></Group>
</Controls></DynamicDialog>"));
        }

        [Fact]
        public void Serialize_WritesWhatDeserializeReadsBack()
        {
            var dialog = new Dialog();
            var group = new UIGroup(2, "Dates");
            dialog.AddGroup(group);
            // The fluent Setter builds a control for group 2, which was added first; a control
            // naming a group that was never added throws, as shown further down.
            dialog.AddControl(new UIControl().Setter.SetKey("Due").SetTypeName("string").SetGroup(2).SetLength(8).Build());
            // Adds a row style sized in percents, which must survive the round trip.
            dialog.AddRowStyle(0, 50, SizeType.Percents);
            string file = Path.GetTempFileName();
            try
            {
                dialog.Serialize(file);
                // Deserialize also has a path overload besides the stream one that Load uses.
                var back = Dialog.Deserialize(file);
                // The control comes back inside its group, so the single top-level entry is the
                // group.
                var due = Assert.Single(Assert.IsType<UIGroup>(Assert.Single(back.Controls)).Controls);
                Assert.Equal(8, due.Length);
                Assert.Equal(2, due.Group);
                Assert.Equal(SizeType.Percents, Assert.Single(back.RowStyles).SizeType);
            }
            finally
            {
                // GetTempFileName creates the file, so it is deleted whether or not the asserts
                // pass.
                File.Delete(file);
            }
        }

        [Fact]
        public void AddControl_PlacesByGroupRules()
        {
            var dialog = new Dialog();
            // Group -1 keeps a control at the top level.
            var top = new UIControl { Key = "Top", TypeName = "bool", Group = -1 };
            // With no Group set, the control goes into group 0, which AddControl creates the first
            // time it is needed.
            var inDefault = new UIControl { Key = "Default", TypeName = "int" };
            dialog.AddControl(top);
            dialog.AddControl(inDefault);

            Assert.Same(top, dialog.Controls[0]);
            var defaultGroup = Assert.IsType<UIGroup>(dialog.Controls[1]);
            Assert.Equal(0, defaultGroup.Id);
            Assert.Same(inDefault, Assert.Single(defaultGroup.Controls));
            // Group 0 now exists, so another group with that id is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => dialog.AddGroup(new UIGroup(0, "again")));
            // A valid control naming a group that was never added throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => dialog.AddControl(new UIControl { Key = "X", TypeName = "int", Group = 7 }));
            // A control with neither key nor type name gets ArgumentException instead of the group
            // error, so validation comes first, and one message lists both problems.
            var invalid = Assert.Throws<ArgumentException>(() => dialog.AddControl(new UIControl { Group = 7 }));
            Assert.Contains("unique key", invalid.Message);
            Assert.Contains("valid typename", invalid.Message);
        }

        [Fact]
        public void UIControl_ParametersUpsertAndConditionsNameTheirControl()
        {
            var pages = new UIControl { Key = "Pages", TypeName = "int" };
            var title = new UIControl { Key = "Title", TypeName = "string" };
            title.AddParameter("Max", "10");
            // AddParameter replaces the value of an existing key instead of adding a second entry.
            title.AddParameter("Max", "20");
            // The condition stores the other control's Key rather than the control object.
            title.AddCondition(pages, OperatorEnum.GreaterThan, "3");

            Assert.Equal("20", Assert.Single(title.Parameters).Value);
            var condition = Assert.Single(title.Conditions);
            Assert.Equal("Pages", condition.DependentOf);
            Assert.Equal("3", condition.Value);
        }

        [Fact]
        public void CLRTypeMapper_MapsKnownNamesAndNothingElse()
        {
            Assert.Equal(typeof(string[]), CLRTypeMapper.MapDynamicType("String[]").Type);
            // UIControl.Type is derived from TypeName through the same mapper.
            Assert.Equal(typeof(bool), new UIControl { TypeName = "bool" }.Type.Type);
            // An unknown name such as date maps to null, and a control without a type name has a
            // null Type.
            Assert.Null(CLRTypeMapper.MapDynamicType("date"));
            Assert.Null(new UIControl().Type);
        }
    }
}
