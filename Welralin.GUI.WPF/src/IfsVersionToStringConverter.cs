/*
 * Converts between ADDOIFSVersion enum values and their names for WPF bindings.
 */
using System;
using System.Windows.Data;
using Welralin.Fnd.Base;
namespace Welralin.GUI.WPF
{
    public class IfsVersionToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
	        // Parsing ignores case; if the text names no member, TryParse leaves the enum's
	        // default value, which is returned.
	        Enum.TryParse(value.ToString(), true, out ADDOIFSVersion selectedIfsVersion);
	        return selectedIfsVersion;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null passes through as null.
            if (value == null)
                return null;

            return ((ADDOIFSVersion)value).ToString();
        }
    }
}
