/*
 * Loads the add-in into an in-memory Excel application through OnConnection, then asks the ribbon
 * callbacks for each control's state. Beforehand the workbook gets a custom XML part whose id is
 * stored in the PowerToolsRibbonConfig document property. Each P element is a name=value pair
 * keyed by control and attribute.
 */
using System;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace ZenviVio.Tests
{
    // The add-in as Excel loads it, on the in-memory Excel with a workbook whose custom XML part configures the ribbon.
    public class ConnectTests
    {
        [Fact]
        public void RibbonTakesItsStateFromTheWorkbooksConfiguration()
        {
            var excel = new ApplicationClass();
            var workbook = excel.Workbooks.Add();
            var part = workbook.CustomXMLParts.Add("<PowerTools><RibbonConfig><P>Tab_Visible=true</P><P>Tab_Label=Sales</P><P>Group2_Visible=TRUE</P>" +
                "<P>Button5_Label=Refresh</P><P>Button5_Size=normal</P><P>ToggleButton1_Enabled=true</P></RibbonConfig></PowerTools>");
            ((DocumentProperties)workbook.CustomDocumentProperties).Add("PowerToolsRibbonConfig", false, MsoDocProperties.msoPropertyTypeString, part.Id);
            var connect = new Connect();
            // OnConnection takes the custom array by ref, so an empty array is passed.
            Array custom = new object[0];
            connect.OnConnection(excel, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            Assert.Contains("onAction=\"Button_Action\"", connect.GetCustomUI("Microsoft.Excel.Workbook"));
            JaltaRix.Globals.Instance.ApplicationApi.CurrentDocumentInfo();

            Assert.True(connect.Tab_GetVisible(new RibbonControlClass("tabPowerTools")));
            Assert.Equal("Sales", connect.Tab_GetLabel(new RibbonControlClass("tabPowerTools")));
            Assert.True(connect.Group_GetVisible(new RibbonControlClass("grp2")));
            // grp2 is visible because Group2_Visible is TRUE, showing uppercase is accepted; grp1
            // has no entry and reads as hidden.
            Assert.False(connect.Group_GetVisible(new RibbonControlClass("grp1")));
            Assert.Equal("Refresh", connect.Button_GetLabel(new RibbonControlClass("btn5")));
            // normal maps to the regular size; btn6 has no size entry and comes out large.
            Assert.Equal(RibbonControlSize.RibbonControlSizeRegular, connect.Button_GetSize(new RibbonControlClass("btn5")));
            Assert.Equal(RibbonControlSize.RibbonControlSizeLarge, connect.Button_GetSize(new RibbonControlClass("btn6")));
            Assert.True(connect.Button_GetEnabled(new RibbonControlClass("toggle_btn1")));
            // btn5 has label and size entries but no Enabled entry, and reads as disabled.
            Assert.False(connect.Button_GetEnabled(new RibbonControlClass("btn5")));
        }
    }
}
