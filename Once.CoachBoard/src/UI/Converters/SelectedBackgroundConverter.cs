/*
 * Chooses a row background brush from a list item, the selected item and an optional hover flag.
 * The item matching the selection, or a hovered item, gets the highlight colour, and any other row
 * gets the base colour.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Once.CoachBoard.UI.Converters
{
    public class SelectedBackgroundConverter : IMultiValueConverter
    {
        public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            var item = values[0] as DBCoachBoard;
            var selected = values[1] as DBCoachBoard;

            if (item == selected)
                return new SolidColorBrush(Color.Parse("#006B3C"));

            bool isHovered = false;

            // The hover flag is optional: a missing third value or a non-bool leaves the row
            // unhovered.
            if (values.Count > 2 &&
                values[2] is bool b)
            {
                isHovered = b;
            }

            if (isHovered)
                return new SolidColorBrush(Color.Parse("#006B3C"));

            return new SolidColorBrush(Color.Parse("#131612"));
        }
    }
}
