/*
 * Exposes the shine player symbol's colours, font size, text and pulse flag as typed properties
 * that read and write named entries of the wrapped element directly, so the symbol's setters
 * persist their values simply by assigning here.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberAndCircleShineSymbolViewModel : DrawingSymbolViewModelBase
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

    public double FontSize
    {
        get => Element.GetValueOrDefault<double>("FontSize");
        set => Element.SetValue("FontSize", value);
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
    public PlayerWithOnlyNumberAndCircleShineSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
