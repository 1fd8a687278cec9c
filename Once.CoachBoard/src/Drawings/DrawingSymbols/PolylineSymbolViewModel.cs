using System.Collections.ObjectModel;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    /// <summary>
    /// Holds the polyline points and persists every change to them into the backing element under
    /// "Centers".
    /// </summary>
    public class PolylineSymbolViewModel : DrawingSymbolViewModelBase
    {
        private ObservableCollection<SKPoint>? _centers;

        // Expose as settable property so the parent symbol can delegate
        public ObservableCollection<SKPoint>? Centers
        {
            get => _centers;
            // Moving the handler from the old collection to the new avoids writes from a detached
            // collection reaching the element.
            set
            {
                // Unsubscribe from old collection events
                if (_centers != null)
                    _centers.CollectionChanged -= Centers_CollectionChanged;

                _centers = value;

                // Subscribe to new collection events if present
                if (_centers != null)
                    _centers.CollectionChanged += Centers_CollectionChanged;

                // Assigning a collection persists it at once, not only on its next change.
                Element.SetPoints("Centers", value);
            }
        }

        /// <summary>
        /// Persists collection mutations (Add / Replace / RemoveAt / Clear)
        /// to the backing DBDrawingElement.
        /// </summary>
        private void Centers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            Element.SetPoints("Centers", _centers);
        }

        public SKColor Color
        {
            get => Element.GetColorOrDefault("Color");
            set
            {
                Element.SetColor("Color", value);
            }
        }

        public double PolylineType
        {
            get => Element.GetValueOrDefault("PolylineType");
            set
            {
                Element.SetValue("PolylineType", value);
            }
        }

        public PolylineSymbolViewModel(DBDrawingElement element)
        {
            Element = element;
            // Copies the stored points into a new observable collection; edits reach the element
            // only through the change handler.
            _centers = new ObservableCollection<SKPoint>(Element.GetPointsOrDefaults("Centers"));
            // Subscribe to future mutations so data is persisted automatically
            _centers.CollectionChanged += Centers_CollectionChanged;
        }
    }
}
