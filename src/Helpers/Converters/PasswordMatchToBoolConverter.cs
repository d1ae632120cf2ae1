using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvroFen.Helpers.Converters
{
    public class PasswordMatchToBoolConverter : IMultiValueConverter
    {
        public object Convert(IList<object> values, Type? targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count!=2)
                return false;

            return values[0]?.ToString() == values[1]?.ToString();
        }
    }
}
