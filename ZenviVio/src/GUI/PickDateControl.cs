/*
 * WinForms control hosting a month calendar: each time the user picks a day, the calendar's
 * DateSelected event stores that day in DateSelected, which holds DateTime's default until then.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenviVio.GUI
{
	[Guid("51CD9C9E-B24A-4D46-904A-2E81FB43C689")]
	[ProgId("ZenviVio.GUI.PickDateControl")]
	public class PickDateControl : UserControl
	{
		private IContainer components;
		private MonthCalendar monthCal;

		public DateTime DateSelected { get; set; }

		public PickDateControl()
		{
			InitializeComponent();
			// With only one day allowed, e.Start is the whole selection.
			monthCal.MaxSelectionCount = 1;
		}

		private void MonthCalDateSelected(object sender, DateRangeEventArgs e)
		{
			DateSelected = e.Start;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			monthCal = new MonthCalendar();
			SuspendLayout();
			monthCal.Location = new Point(0, 0);
			monthCal.Name = "monthCal";
			monthCal.TabIndex = 0;
			monthCal.DateSelected += MonthCalDateSelected;
			AutoScaleDimensions = new SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(monthCal);
			Name = "PickDateControl";
			Size = new Size(164, 164);
			ResumeLayout(false);
		}
	}
}
