using Avalonia;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.IO;

namespace EvroFen.Helpers.Converters
{
    public class FileNameToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                // Return a default icon URI for null or empty values
                return new Uri("avares://NordeLix IMAP Backup Tool/Assets/document_icons/blank.png");
            }

            string fileName = value.ToString();
            string iconName = Path.GetFileNameWithoutExtension(fileName).ToLower();

            // Build the URI of the icon named after the file
            return new Uri($"avares://NordeLix IMAP Backup Tool/Assets/document_icons/{iconName}.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
