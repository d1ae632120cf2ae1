using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue && App.ColorDictionary != null)
            {
                string key = boolValue ? "SkyBlueV" : "CharteuseV";
                return App.ColorDictionary.TryGetValue(key, out var color) ? color : null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
