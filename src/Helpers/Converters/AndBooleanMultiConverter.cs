using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;


namespace EvroFen.Helpers.Converters
{
    public class AndBooleanMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type? targetType, object? parameter, CultureInfo culture)
        {
            if(values is null|| values.Count!=2)
                return false;

            return (values[0] is true && values[1] is true);
        }
    }
}
