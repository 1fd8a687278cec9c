/*
 * Stores Color, FontSize and Pulsate as named entries on the database element, and none of the
 * setters raises a change notification. The symbol treats a FontSize of 0 as unset and a null
 * Pulsate as empty.
 */
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedPlayerCrossSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set
        {
            Element.SetColor("Color", value);
        }
    }

    public double FontSize
    {
        get => Element.GetValueOrDefault<double>("FontSize");
        set
        {
            Element.SetValue("FontSize", value);
        }
    }

    public string Pulsate
    {
        get => Element.GetValueOrDefault<string>("Pulsate");
        set
        {
            Element.SetValue("Pulsate", value);
        }
    }

    public DashedPlayerCrossSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
