/*
 * Negates a boolean in a one-way WPF binding; it throws unless the target type is bool, and
 * converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace Alnovex.SignatureManagement.ViewModels
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // A null value throws on the unboxing cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
