using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Styling;
using System;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class MailBodyThemeConverter : IValueConverter
    {
        // Colours the body takes in the dark theme
        private static readonly string DarkBackgroundColor = "#FF1F1F1F";
        private static readonly string DarkForegroundColor = "#FFFFFFFF";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The message body, rewritten for the dark theme when it is active
            if (value is string body && !string.IsNullOrEmpty(body) &&
                Application.Current?.ActualThemeVariant == ThemeVariant.Dark)
            {
                return ThemeHelper.ConvertToDarkTheme(body, DarkBackgroundColor, DarkForegroundColor);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
