/*
 * Stores the curved arrow's endpoints and colour on the drawing element. Changing either endpoint
 * calls OnPropertyChanged with that property's name, which the arrow symbol's handler uses to move
 * its handle children.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class CurvedLineArrowSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKPoint StartPoint
    {
        get => Element.GetPointOrDefault("StartPoint");
        set
        {
            Element.SetPoint("StartPoint", value);
            OnPropertyChanged("StartPoint");
        }
    }
    public SKPoint EndPoint
    {
        get => Element.GetPointOrDefault("EndPoint");
        set
        {
            Element.SetPoint("EndPoint", value);
            OnPropertyChanged("EndPoint");
        }
    }
    /// <summary>
    /// Colour changes are stored without any change notification.
    /// </summary>
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set => Element.SetColor("Color", value);
    }

    public CurvedLineArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
