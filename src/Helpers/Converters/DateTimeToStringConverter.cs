using Avalonia.Data.Converters;
using System.Globalization;
using System;


namespace EvroFen.Helpers.Converters
{
    public class DateTimeToStringConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string str)
            {
                if (DateTime.TryParse(str, culture, DateTimeStyles.None, out var parsedDate))
                {
                    return parsedDate;
                }
                return new FormatException("Invalid date format.");
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
