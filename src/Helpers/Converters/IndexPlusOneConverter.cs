using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;


namespace EvroFen.Helpers.Converters
{
    public class IndexPlusOneConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int index)
            {
                // Return index + 1
                return index + 1;
            }

            // Return the original value if it is not an int
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int incrementedValue)
            {
                // Decrement back to the original value
                return incrementedValue - 1;
            }

            return value;
        }
    }
}
