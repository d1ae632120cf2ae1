using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class IsNullConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
