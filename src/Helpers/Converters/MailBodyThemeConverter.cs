using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class MailBodyThemeConverter : IValueConverter
    {
        // Default background color for emails (e.g., for all emails)
        private static readonly string DefaultBackgroundColor = "#FFF0F8FF"; // Alice Blue

        // Alternate background color for emails (e.g., for the second email in each group)
        private static readonly string GroupBackgroundColor = "#FFE0FFFF"; // Light Cyan

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Determine background color based on index in parameter
            if (parameter is int indexInGroup)
            {
                return indexInGroup % 2 == 0 ? DefaultBackgroundColor : GroupBackgroundColor;
            }

            // Default background color if no group parameter is provided
            return DefaultBackgroundColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
