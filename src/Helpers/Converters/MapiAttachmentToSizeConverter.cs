using Aspose.Email.Mapi;
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvroFen.Helpers.Converters
{
    public class MapiAttachmentToSizeConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MapiAttachment attachment)
            {
                using var stream = new MemoryStream();
                attachment.Save(stream);
                return Convert(stream.Length / 1024m, targetType, parameter, culture);
            }
            else if (value is string tooltipText)
            {
                // Extract size from Tooltip (e.g., "Size: 249_KB" → "249")
                var sizeMatch = Regex.Match(tooltipText, @"Size:\s*([\d.]+)_KB");
 
                return sizeMatch.Success ? sizeMatch.Groups[1].Value : "N/A";
            }
            else if (value is decimal size)
            {
                var decimals = value is long ? 2 : size < 0.01m ? 3 : 2;
                
                // Truncate the decimal to the specified number of decimals
                var truncatedSize = Math.Truncate(size * (int)Math.Pow(10, decimals)) / (decimal)Math.Pow(10, decimals);
                return $"{truncatedSize} KB";
                
            }
            return "N/A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
