/*
 * Drives an Excel add-in through its ribbon callbacks after a RibbonTools object has configured
 * the tab, then checks what the callbacks report. The constructor starts Excel, connects the
 * add-in, loads its ribbon and installs one tab holding a "Data" group with a "Refresh" button.
 * Each test changes that setup through RibbonTools and then queries the add-in's getters by
 * control id.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop;
using Microsoft.Office.Interop.Excel;
using Xunit;
using ZenviVio.Utilities;
using ZenviVio.Utilities.RibbonElements;

namespace ZenviVio.Tests
{
    // A workbook macro configures the add-in's ribbon through RibbonTools; the add-in's callbacks show it.
    public class RibbonToolsTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a freshly connected
        /// add-in and the same one-button tab.
        /// </summary>
        private readonly Connect _connect = new Connect();
        private readonly RibbonTools _tools;

        public RibbonToolsTests()
        {
            var excel = new ApplicationClass();
            excel.Workbooks.Add();
            Array custom = new object[0];
            _connect.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            _connect.Ribbon_OnLoad(new RibbonUIClass());
            _tools = new RibbonTools();
            // The tests expect Index 2 to appear as ribbon group grp2, and PositionInGroup 2 in
            // that group to appear as btn6.
            var group = new RibbonGroup { Index = 2, Name = "Data", Label = "Data", Visible = true };
            group.ButtonList.Add(new RibbonButton { Name = "Refresh", PositionInGroup = 2, Label = "Refresh", Visible = true, OnAction = "RefreshData" });
            var tab = new RibbonTab { Label = "Sales", Visible = true };
            tab.GroupList.Add(group);
            _tools.SetTab(tab);
            Assert.True(_tools.Result.Success, _tools.Result.Message);
        }

        private static RibbonControlClass Control(string id) => new RibbonControlClass(id);

        [Fact]
        public void TabGroupAndButtonSetByAMacroAppearInTheRibbon()
        {
            StandIn.Log.Clear();
            // The lowercase name must still find the "Refresh" button, as the Success check below
            // requires.
            _tools.ButtonLabel("refresh", "Reload");
            _tools.ButtonEnabled("Refresh", true);
            Assert.True(_tools.Result.Success, _tools.Result.Message);
            // A change must invalidate the ribbon so that Excel calls the getters again.
            Assert.Contains("Ribbon.Invalidate", StandIn.Log);

            Assert.True(_connect.Tab_GetVisible(Control("tabPowerTools")));
            Assert.Equal("Sales", _connect.Tab_GetLabel(Control("tabPowerTools")));
            Assert.True(_connect.Group_GetVisible(Control("grp2")));
            // Group slots that the tab does not use report as hidden.
            Assert.False(_connect.Group_GetVisible(Control("grp1")));
            Assert.Equal("Reload", _connect.Button_GetLabel(Control("btn6")));
            Assert.True(_connect.Button_GetVisible(Control("btn6")));
            Assert.True(_connect.Button_GetEnabled(Control("btn6")));
        }

        [Fact]
        public void UnknownNamesFailThroughResultAndRemovalsHideTheControls()
        {
            // An unknown name is reported through Result, with the name in the message, instead of
            // throwing.
            _tools.ButtonVisible("Missing", true);
            Assert.False(_tools.Result.Success);
            Assert.Contains("Missing", _tools.Result.Message);

            _tools.ButtonType("Refresh", RibbonButtonType.ToggleButton);
            // Turning the button into a toggle moves its id to toggle_btn6 but keeps its label.
            Assert.Equal("Refresh", _connect.Button_GetLabel(Control("toggle_btn6")));
            // The ribbon holds the toggle button in the button's place.
            var toggle = XDocument.Parse(_connect.GetCustomUI("Microsoft.Excel.Workbook")).Descendants().Single(e => (string)e.Attribute("id") == "toggle_btn6");
            Assert.Equal("grp2", toggle.Parent.Attribute("id").Value);
            _tools.RemoveButton("Refresh");
            // Once the button is removed, its label getter returns an empty string.
            Assert.Equal(string.Empty, _connect.Button_GetLabel(Control("toggle_btn6")));
            _tools.RemoveGroup("Data");
            Assert.False(_connect.Group_GetVisible(Control("grp2")));
            _tools.ClearRibbon();
            Assert.False(_connect.Tab_GetVisible(Control("tabPowerTools")));
        }
    }
}
