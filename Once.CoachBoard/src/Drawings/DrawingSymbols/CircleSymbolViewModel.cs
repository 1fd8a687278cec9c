/*
 * Exposes the circle's stroke and fill colours as typed properties stored on the drawing element.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class CircleSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        // Writes straight to the element without raising any change notification.
        set => Element.SetColor("Color", value);
    }

    public SKColor FillColor
    {
        get => Element.GetColorOrDefault("FillColor");
        set => Element.SetColor("FillColor", value);
    }

    public CircleSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
