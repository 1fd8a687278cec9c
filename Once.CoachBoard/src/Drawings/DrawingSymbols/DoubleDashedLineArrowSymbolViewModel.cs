/*
 * Stores an arrow's start point, end point and colour in a DBDrawingElement under the keys
 * StartPoint, EndPoint and Color. The point setters raise PropertyChanged, which the arrow symbol
 * uses to move its handles, while the colour setter raises nothing.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DoubleDashedLineArrowSymbolViewModel : DrawingSymbolViewModelBase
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
            // Do not publish the property change color
        }
    }
    

    /// <summary>
    /// Nothing is cached here; every read and write goes straight to this element.
    /// </summary>
    public DoubleDashedLineArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
    
}
