/*
 * Stores a line symbol's start point, end point and color in its database element under the keys
 * StartPoint, EndPoint and Color, and reads them back through the element's defaulting getters.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class PickAndRollSymbolViewModel : DrawingSymbolViewModelBase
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
                this.OnPropertyChanged(nameof(StartPoint));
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
                this.OnPropertyChanged(nameof(EndPoint));
            }
        }

        public SKColor Color
        {
            get
            {
                return Element.GetColorOrDefault("Color");
            }
            // Unlike the two point setters, this raises no PropertyChanged notification.
            set
            {
                Element.SetColor("Color", value);
            }
        }

        public PickAndRollSymbolViewModel(DBDrawingElement element)
        {
            Element = element;

        }
    }
}
