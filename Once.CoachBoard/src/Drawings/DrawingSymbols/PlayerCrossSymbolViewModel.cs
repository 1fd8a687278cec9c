using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// Represents the view-model for a drawing symbol with a player cross.
/// </summary>
public class PlayerCrossSymbolViewModel : DrawingSymbolViewModelBase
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
    /// Gets or sets the font size.
    /// </summary>
    public double FontSize
    {
        // The symbol treats a stored 0 as unset and uses 18 instead.
        get => Element.GetValueOrDefault<double>(nameof(FontSize));
        set => Element.SetValue(nameof(FontSize), value);
    }

    /// <summary>
    /// Gets or sets the pulsate type ("outer"/"all").
    /// </summary>
    public string Pulsate
    {
        get => Element.GetValueOrDefault<string>(nameof(Pulsate));
        set => Element.SetValue(nameof(Pulsate), value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerCrossSymbolViewModel"/> class.
    /// </summary>
    /// <param name="element">Element to be associated with the symbol.</param>
    public PlayerCrossSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
