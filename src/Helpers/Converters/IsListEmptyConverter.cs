using System.Collections;
using Avalonia.Data.Converters;
using System;
using System.Globalization;


namespace EvroFen.Helpers.Converters
{
    public class IsListEmptyConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList list)
                return list.Count == 0; // True if the list is empty
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
