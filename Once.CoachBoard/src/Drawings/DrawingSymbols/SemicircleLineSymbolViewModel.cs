/*
 * Holds a curve's start, end and center points and its color as named values in a database drawing
 * element. Setting a point also raises PropertyChanged with that property's name, which the owning
 * symbol uses to move its handles; setting Color raises nothing, so the symbol keeps color in step
 * itself.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class SemicircleLineSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKPoint StartPoint
    {
        get { return this.Element.GetPointOrDefault(nameof(StartPoint)); }
        set
        {
            this.Element.SetPoint(nameof(StartPoint), value);
            this.OnPropertyChanged(nameof(StartPoint));
        }
    }
    public SKPoint EndPoint
    {
        get { return this.Element.GetPointOrDefault(nameof(EndPoint)); }
        set
        {
            this.Element.SetPoint(nameof(EndPoint), value);
            this.OnPropertyChanged(nameof(EndPoint));
        }
    }
    public SKPoint CenterPoint
    {
        get { return this.Element.GetPointOrDefault(nameof(CenterPoint)); }
        set
        {
            this.Element.SetPoint(nameof(CenterPoint), value);
            this.OnPropertyChanged(nameof(CenterPoint));
        }
    }

    public SKColor Color
    {
        get { return this.Element.GetColorOrDefault(nameof(this.Color)); }
        set { this.Element.SetColor(nameof(this.Color), value); }
    }

    public SemicircleLineSymbolViewModel(DBDrawingElement element)
    {
        this.Element = element;
    }
}
