using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// Represents the view model for a player circle animation symbol.
/// </summary>
public class PlayerCircleAnimationSymbolViewModel : DrawingSymbolViewModelBase
{
    /// <summary>
    /// Gets or sets the color of the symbol.
    /// </summary>
    public SKColor Color
    {
        get => Element.GetColorOrDefault(nameof(Color));
        set => Element.SetColor(nameof(Color), value);
    }

    /// <summary>
    /// Gets or sets the color of the symbol background.
    /// </summary>
    public SKColor BackgroundColor
    {
        get => Element.GetColorOrDefault(nameof(BackgroundColor));
        set => Element.SetColor(nameof(BackgroundColor), value);
    }

    /// <summary>
    /// Gets or sets the fill color of the symbol.
    /// </summary>
    public SKColor FillColor
    {
        get => Element.GetColorOrDefault(nameof(FillColor));
        set => Element.SetColor(nameof(FillColor), value);
    }

    /// <summary>
    /// Gets or sets the radius of the circle.
    /// </summary>
    public double Radius
    {
        get => Element.GetValueOrDefault<double>(nameof(Radius));
        set
        {
            // Setting the radius also sets Size to the diameter, so both stay consistent in the
            // stored element.
            Element.SetValue(nameof(Radius), value);
            // Radius 12 gives Size (24, 24).
            Size = new SKPoint(2 * (float)value, 2 * (float)value);
        }
    }

    /// <summary>
    /// Gets or sets the pulsate type ("outer"/"all").
    /// </summary>
    public string Pulsate
    {
        // A missing entry reads as the default for string; the symbol turns that into an empty
        // string.
        get => Element.GetValueOrDefault<string>(nameof(Pulsate));
        set => Element.SetValue(nameof(Pulsate), value);
    }

    /// <summary>
    /// Gets or sets the font size of the text.
    /// </summary>
    public double FontSize
    {
        get => Element.GetValueOrDefault<double>(nameof(FontSize));
        set => Element.SetValue(nameof(FontSize), value);
    }

    /// <summary>
    /// Gets or sets the text shown in the circle.
    /// </summary>
    public string Text
    {
        // The symbol replaces a null text with an empty string when it loads.
        get => Element.GetValueOrDefault<string>(nameof(Text));
        set => Element.SetValue(nameof(Text), value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerCircleAnimationSymbolViewModel"/> class.
    /// </summary>
    /// <param name="element">Element to be associated with the symbol.</param>
    public PlayerCircleAnimationSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
