/*
 * Exposes the arrow player symbol's settings as typed properties, each reading or writing one
 * named entry of the wrapped element through its colour or value helpers, so every change lands
 * directly in the element.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberAndArrowSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set => Element.SetColor("Color", value);
    }
    public SKColor BackgroundColor
    {
        get => Element.GetColorOrDefault("BackgroundColor");
        set => Element.SetColor("BackgroundColor", value);
    }
    public SKColor FillColor
    {
        get => Element.GetColorOrDefault("FillColor");
        set => Element.SetColor("FillColor", value);
    }

    public double FontSize
    {
        get => Element.GetValueOrDefault<double>("FontSize");
        set => Element.SetValue("FontSize", value);
    }
    /// <summary>
    /// The symbol computes its radius from Size and does not read this entry.
    /// </summary>
    public double Radius
    {
        get => Element.GetValueOrDefault<double>("Radius");
        set => Element.SetValue("Radius", value);
    }
    public string Text
    {
        get => Element.GetValueOrDefault<string>("Text");
        set => Element.SetValue("Text", value);
    }
    public string Pulsate
    {
        get => Element.GetValueOrDefault<string>("Pulsate");
        set => Element.SetValue("Pulsate", value);
    }
    /// <summary>
    /// The element must be set here because every property reads from it.
    /// </summary>
    public PlayerWithOnlyNumberAndArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
