/*
 * Keeps the arrow's three points and its colour in the backing drawing element, reading defaults
 * for keys that are missing. Each point setter stores its value and then raises PropertyChanged
 * under its own name.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class RoundedLineArrowSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKPoint StartPoint
    {
        get => Element.GetPointOrDefault("StartPoint");
        set { Element.SetPoint("StartPoint", value); OnPropertyChanged(nameof(StartPoint)); }
    }

    public SKPoint EndPoint
    {
        get => Element.GetPointOrDefault("EndPoint");
        set { Element.SetPoint("EndPoint", value); OnPropertyChanged(nameof(EndPoint)); }
    }

    public SKPoint CenterPoint
    {
        get => Element.GetPointOrDefault("CenterPoint");
        set { Element.SetPoint("CenterPoint", value); OnPropertyChanged(nameof(CenterPoint)); }
    }

    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        // Unlike the points, a colour change raises no notification, so listeners are not told
        // about it.
        set {
            Element.SetColor("Color", value);
        }
    }

    public RoundedLineArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
