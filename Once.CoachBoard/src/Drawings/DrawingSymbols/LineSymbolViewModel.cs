/*
 * Maps a line's start point, end point and colour onto keyed values of a DBDrawingElement. Only
 * the point setters raise PropertyChanged, which LineSymbol uses to move its end handles; setting
 * the colour raises no notification.
 */
using System.Runtime.CompilerServices;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class LineSymbolViewModel : DrawingSymbolViewModelBase
{

    public SKPoint StartPoint
    {
        get
        {
            return Element.GetPointOrDefault("StartPoint");
        }
        set
        {
            Element.SetPoint("StartPoint", value);
            OnPropertyChanged(nameof(StartPoint));
        }
    }

    public SKPoint EndPoint
    {
        get
        {
            return Element.GetPointOrDefault("EndPoint");
        }
        set
        {
            Element.SetPoint("EndPoint", value);
            OnPropertyChanged(nameof(EndPoint));
        }

    }

    public SKColor Color
    {
        get
        {
            return Element.GetColorOrDefault("Color");
        }
        set
        {
            Element.SetColor("Color", value);
        }
    }

    public LineSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }



}
