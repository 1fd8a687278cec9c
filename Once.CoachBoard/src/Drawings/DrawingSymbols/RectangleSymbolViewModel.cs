/*
 * Maps the rectangle's border and fill colours to the "Color" and "FillColor" entries of the
 * backing drawing element. Reads fall back to the element's default when a key is absent, and
 * writes go straight to the element.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class RectangleSymbolViewModel : DrawingSymbolViewModelBase
    {

        public SKColor Color
        {
            get => Element.GetColorOrDefault("Color");
            set
            {
                Element.SetColor("Color", value);
            }
        }

        public SKColor FillColor
        {
            get => Element.GetColorOrDefault("FillColor");
            set
            {

                Element.SetColor("FillColor", value);
            }
        }

        public RectangleSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
        }
    }
}
