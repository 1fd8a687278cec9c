/*
 * Stores StartPoint, EndPoint and Color as named entries on the database element. Only the two
 * point setters raise PropertyChanged, which the symbol uses to move its endpoint handles, so
 * colour changes send no notification.
 */
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedPickAndRollSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKPoint StartPoint
    {
        get => Element.GetPointOrDefault("StartPoint");
        set
        {
            Element.SetPoint("StartPoint", value);
            OnPropertyChanged(nameof(StartPoint));
        }
    }

    public SKPoint EndPoint
    {
        get => Element.GetPointOrDefault("EndPoint");
        set
        {
            Element.SetPoint("EndPoint", value);
            OnPropertyChanged(nameof(EndPoint));
        }
    }

    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set
        {
            Element.SetColor("Color", value);
        }
    }

    public DashedPickAndRollSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
