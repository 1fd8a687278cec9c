/*
 * Presents a stored drawing element's named entries as typed properties for the triangle player
 * symbol. Each property reads and writes the entry keyed by its own name, through the element's
 * color helpers or its generic value helpers. The symbol's setters write through here, and its
 * constructor reads these properties back to restore a saved symbol.
 */
using Avalonia.Media;
using Avalonia.Threading;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberWithinTriangleSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get => Element.GetColorOrDefault(nameof(Color));
        set => Element.SetColor(nameof(Color), value);
    }

    public SKColor BackgroundColor
    {
        get => Element.GetColorOrDefault(nameof(BackgroundColor));
        set => Element.SetColor(nameof(BackgroundColor), value);
    }

    public double FontSize
    {
        get => Element.GetValueOrDefault<double>(nameof(FontSize));
        set => Element.SetValue(nameof(FontSize), value);
    }
    
    public double Radius
    {
        get => Element.GetValueOrDefault<double>(nameof(Radius));
        set => Element.SetValue(nameof(Radius), value);
    }

    public string Text
    {
        get => Element.GetValueOrDefault<string>(nameof(Text));
        set => Element.SetValue(nameof(Text), value);
    }

    public string Pulsate
    {
        get => Element.GetValueOrDefault<string>(nameof(Pulsate));
        set => Element.SetValue(nameof(Pulsate), value);
    }

    /// <summary>
    /// The element must be non-null, because every property above dereferences it.
    /// </summary>
    public PlayerWithOnlyNumberWithinTriangleSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
