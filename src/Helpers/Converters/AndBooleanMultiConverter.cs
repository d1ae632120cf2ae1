using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace EvroFen.Helpers.Converters
{
    public class AndBooleanMultiConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type? targetType, object? parameter, CultureInfo culture)
        {
            if(values is null|| values.Count==0)
                return false;

            return values.All(value => value is true);
        }
    }
}
