/*
 * Converts a percentage binding value to an opacity by dividing by 100, and back by multiplying by
 * 100.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace Once.CoachBoard.UI.Converters
{
    /// <summary>A percentage (0..100, e.g. the font picker's background opacity choices) as an opacity 0..1.</summary>
    public class PercentToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any IConvertible is scaled, a string being parsed with the invariant culture: 40
            // gives 0.4. Null and other values give full opacity, 1.0.
            return value is IConvertible percent ? System.Convert.ToDouble(percent, CultureInfo.InvariantCulture) / 100.0 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The reverse: 0.4 gives 40, and a value that is not IConvertible gives 100.
            return value is IConvertible opacity ? System.Convert.ToDouble(opacity, CultureInfo.InvariantCulture) * 100.0 : 100.0;
        }
    }
}
