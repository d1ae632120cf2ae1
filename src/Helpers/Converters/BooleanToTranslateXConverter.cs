using Avalonia.Data.Converters;
using System;
using System.Globalization;


namespace EvroFen.Helpers.Converters
{
    public class BooleanToTranslateXConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool boolValue
                ? $"translateX({(boolValue ? "150" : "0")})" // Dynamic translate in PX
                : $"translateX(0)";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
