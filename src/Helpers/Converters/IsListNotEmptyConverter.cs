using Avalonia.Data.Converters;
using System;
using System.Collections;
using System.Globalization;


namespace EvroFen.Helpers.Converters
{
    public class IsListNotEmptyConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList list)
                return list.Count >0; // True if the list is not empty
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
