/*
 * COM-visible wrapper that shows a date-picking form at a position given in points and keeps the
 * picked day as a short date string.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using JaltaRix.GUI;

namespace ZenviVio.GUI
{
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("09A2CF63-EAC4-46CF-9E18-5C8B405DD1C5")]
	[ComVisible(true)]
	public class DatePicker : IDatePicker
	{
		private readonly FrmPickDate _dataPicker;
		private string _dateSelected;

		public string DateSelected
		{
			get { return _dateSelected; }
			set
			{
				_dateSelected = value;
				DateTime result;
				if (DateTime.TryParse(DateSelected, out result))
					_dataPicker.DateSelected = result;
			}
		}

		public DatePicker()
		{
			_dataPicker = new FrmPickDate();
		}

		public void Show(int left, int top)
		{
			float num = _dataPicker.CreateGraphics().DpiX / 96f;
			// Points become pixels: left 150 at 144 DPI gives 150 / 0.75 * 1.5 = 300.
			int x = Convert.ToInt32(Math.Round(left / 0.75 * num, MidpointRounding.AwayFromZero));
			int y = Convert.ToInt32(Math.Round(top / 0.75 * num, MidpointRounding.AwayFromZero));
			_dataPicker.Location = new Point(x, y);
			_dataPicker.ShowDialog();
			// A form value of 1 January of year 1, the DateTime default, counts as no choice and
			// keeps the previous string.
			DateSelected = _dataPicker.DateSelected == new DateTime(1, 1, 1)
				? DateSelected
				: _dataPicker.DateSelected.ToShortDateString();
		}
	}
}
