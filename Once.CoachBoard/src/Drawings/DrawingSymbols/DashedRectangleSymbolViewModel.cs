/*
 * Stores Color and FillColor as named entries on the database element without raising change
 * notifications. The symbol reads each one only when the element already holds that key.
 */
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedRectangleSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set
        {
            Element.SetColor("Color", value);
        }
    }

    public SKColor FillColor
    {
        get => Element.GetColorOrDefault("FillColor");
        set
        {
            Element.SetColor("FillColor", value);
        }
    }

    public DashedRectangleSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
