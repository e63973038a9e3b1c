/*
 * Binding converter that turns any value's text into an int and turns values back into text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Selrador.OfficeAutomationCore.GUI;

internal class StringIntConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		int result;
		if (value != null && int.TryParse(value.ToString(), out result))
		{
			return result;
		}
		// Null or unparsable input, such as "12a", yields null, not 0.
		return null;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value == null)
		{
			return string.Empty;
		}
		return value.ToString();
	}
}
