/*
 * Compares a bound value with the converter parameter to give a boolean, and turns true back into
 * that parameter. Convert stores each value it sees, and ConvertBack returns that stored value for
 * anything but true, so the source keeps its current option.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace Once.CoachBoard.UI.Converters
{
    public class OptionToBooleanConverter : IValueConverter
    {
        private object last;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            last = value;
            if (value == null && parameter == null) return true;
            if (value == null) return false;
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null) return null;
            if (targetType != parameter.GetType()) throw new ArgumentException("Cannot convert back to any other type that the type of the option.");
            // A false toggle hands back the last converted value instead of clearing the source.
            if (!value.Equals(true)) return last;
            return parameter;
        }
    }
}
