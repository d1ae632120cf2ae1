using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class EmailToColorConverter : IValueConverter
    {
        private static readonly string[] EmailColors = { "#FF1E90FF", "#FFDC143C", "#FF8A2BE2", "#FF06D6A0" }; // Blue, Red , Purple, Green

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "#FF06D6A0";

            // Simple hash-based color assignment
            var hash = Math.Abs(value.GetHashCode());
            var colorIndex = hash % EmailColors.Length;
            return EmailColors[colorIndex];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
