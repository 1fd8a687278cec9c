/*
 * Keeps an observable list of stroke points in sync with the database element under "Points",
 * writing the whole list back on every collection change and on every replacement. Rotation is
 * fixed at 0 and ignores assignments, so freehand strokes are never rotated.
 */
using System.Collections.ObjectModel;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;


namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class FreehandSymbolViewModel : DrawingSymbolViewModelBase
    {
        private ObservableCollection<SKPoint>? points;
        public ObservableCollection<SKPoint>? Points
        {
            get => points;
            set
            {
                if (points != null)
                {
                    // The old collection is unsubscribed first, so later edits to it no longer
                    // overwrite the element.
                    points.CollectionChanged -= Centers_CollectionChanged;
                }
                points = value;
                if (points != null)
                {
                    points.CollectionChanged += Centers_CollectionChanged;
                }
                Element.SetPoints(nameof(Points), value);
            }
        }

        private void Centers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Element.SetPoints(nameof(Points), points);
        }

        public SKColor Color
        {
            get { return Element.GetColorOrDefault(nameof(Color)); }
            set { Element.SetColor(nameof(Color), value); }
        }

        public FreehandSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
            // The points are loaded from the element and subscribed here. The setter does not run,
            // so nothing is written back during loading.
            points = new ObservableCollection<SKPoint>(Element.GetPointsOrDefaults(nameof(Points)));
            points.CollectionChanged += Centers_CollectionChanged;
        }

        public override double Rotation { get => 0; set { } }
    }
}
