/*
 * Exposes an ellipse's outline and fill colours, stored in the database element under "Color" and
 * "FillColor". Unlike the base colour setters, these setters raise no change notification.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class EllipseSymbolViewModel : DrawingSymbolViewModelBase
    {
        public SKColor Color
        {
            get { return Element.GetColorOrDefault(nameof(Color)); }
            set => Element.SetColor(nameof(Color), value);
        }

        public SKColor FillColor
        {
            get { return Element.GetColorOrDefault(nameof(FillColor)); }
            set => Element.SetColor(nameof(FillColor), value);
        }

        public EllipseSymbolViewModel(DBDrawingElement element)
        {
            this.Element = element;
        }
    }
}
