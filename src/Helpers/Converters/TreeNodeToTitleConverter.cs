using Avalonia.Data.Converters;
using EvroFen.Models;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class TreeNodeToTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "NordeLix IMAP Backup Tool " + value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
