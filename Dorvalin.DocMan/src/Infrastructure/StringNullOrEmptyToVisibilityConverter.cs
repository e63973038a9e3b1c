/*
 * One-way WPF converter that can be used directly as a XAML markup extension, because ProvideValue
 * returns the instance itself.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dorvalin.DocMan.Infrastructure
{
    public class StringNullOrEmptyToVisibilityConverter : MarkupExtension, IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null, empty and non-string values all give Visible; any non-empty string, even one
            // of only spaces, gives Collapsed.
            return string.IsNullOrEmpty(value as string) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
