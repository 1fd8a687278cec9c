/*
 * Draws a freehand stroke as a polyline through a list of points held relative to the symbol's
 * position. When a view model is set, the point list lives there, and the view model writes it
 * back to the database element. Draw stores the inverse canvas matrix, rebuilds the path, and
 * paints it shifted to the symbol's absolute position. Hit testing measures distance from the
 * transformed point to each segment between consecutive points.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols
{
    public class FreehandSymbol : DrawingSymbol, IDrawingSymbol
    {
        public const string Stringdef = "FreehandSymbol";

        private ObservableCollection<SKPoint>? points;
        public ObservableCollection<SKPoint>? Points
        {
            get
            {
                // The view model's collection takes precedence over the local field whenever a
                // view model is present.
                if (ViewModel != null)
                {
                    return ((FreehandSymbolViewModel)ViewModel).Points;
                }
                return points;
            }
            set
            {
                if (ViewModel != null)
                {
                    ((FreehandSymbolViewModel)ViewModel).Points = value;
                }
                points = value;
                if (points != null)
                {
                    points.CollectionChanged += Centers_CollectionChanged;
                }
            }
        }

        private void Centers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        public override bool IsResizable => false;
        public override bool ShowSelectionBox => false;

        public override SKPoint Position
        {

            get => base.Position;
            set
            {
                // The value is also pushed to the view model so that the database element keeps
                // the new position.
                base.Position = value;
                if (ViewModel != null)
                {
                    ((FreehandSymbolViewModel)ViewModel).Position = value;
                }
            }
        }

        public SKColor Color
        {
            get
            {
                var color = GetProperty("Color").Value;
                return (SKColor)color;
            }
            set
            {
                SetProperty("Color", value);
                if (ViewModel != null) { ((FreehandSymbolViewModel)ViewModel).Color = value; }
            }
        }
        private float thickness = 2.0f;
        private float Thickness
        {
            // Scaled by canvas width in the same way as the ellipse. Draw strokes at a fifth of
            // this value, and ContainsPoint derives its threshold from it.
            get => (float)(CanvasSize.X / 150) * thickness;
            set => thickness = value;
        }
        private SKPath? OutlinePath
        {
            get;
            set;
        }

        public FreehandSymbol(DrawingSymbolViewModelBase? viewModel = null)
        {
            RequiresMatrixTransform = false;
            if (viewModel == null)
            {
                var element = new DBDrawingElement
                {
                    Type = Stringdef
                };

                // A new element is seeded with a zero position and an empty point list, so the
                // view model's constructor has stored values to read.
                element.SetPoint(nameof(Position), new SKPoint());
                element.SetPoints(nameof(Points), new List<SKPoint>());
                viewModel = CreateDrawingElementViewModel(element);
            }
            SetViewModel(viewModel);
            // Only "Color" is seeded here. A stored colour replaces the default below only when
            // the element has that key.
            Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41)));
            Position = ((FreehandSymbolViewModel)ViewModel).Position;
            Layer = ((FreehandSymbolViewModel)ViewModel).Layer;

            if (((FreehandSymbolViewModel)ViewModel).Element.Properties.ContainsKey("Color"))
            {
                Color = ((FreehandSymbolViewModel)ViewModel).Color;
            }
        }

        public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            if (Points == null || Points.Count == 0)
            {
                return false;
            }

            SKPoint unitPoint = ConvertToAbsolutePoint(point);
            // Points are stored relative to the position, so the position is subtracted before
            // mapping, to compare in the same space as the segments.
            SKPoint localPoint = new SKPoint(unitPoint.X - AbsolutePosition.X, unitPoint.Y - AbsolutePosition.Y);
            SKPoint transformedPoint = TransformationMatrix.MapPoint(localPoint);

            // The tolerance is never below 10. For example, a canvas 1500 wide gives Thickness 20,
            // so the threshold is about 13.3, while a canvas 600 wide gives Thickness 8, so the 10
            // floor applies.
            float thresholdPx = System.Math.Max(10f, Thickness / 1.5f);

            // A single point has no segment, so the plain distance to that point is used instead.
            if (Points.Count == 1)
            {
                SKPoint onlyPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Points[0]));
                return SKPoint.Distance(transformedPoint, onlyPoint) <= thresholdPx;
            }

            // Only consecutive pairs are tested. Unlike the ellipse, there is no closing segment
            // from the last point back to the first.
            for (int i = 0; i < Points.Count - 1; i++)
            {
                SKPoint a = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Points[i]));
                SKPoint b = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Points[i + 1]));
                if (DrawingSymbol.DistanceFromPointToLine(a, b, transformedPoint) <= thresholdPx)
                {
                    return true;
                }
            }
            return false;
        }

        void CreateOutline()
        {
            // This method expects Points to be non-null. Draw checks for that before calling it.
            if (Points.Count == 0)
            {
                return;
            }
            var path = new SKPath();
            path.MoveTo(ConvertToAbsolutePoint(Points[0]));
            // The loop iterates over a snapshot, so changes to the collection during the loop
            // cannot break it. The first point is visited again after MoveTo, which adds a
            // zero-length first segment.
            foreach (var p in Points.ToArray())
            {
                SKPoint point = ConvertToAbsolutePoint(p);
                path.LineTo(point);
            }

            path.Transform(TransformationMatrix);
            OutlinePath = path;
        }

        public override void Draw(SKCanvas canvas)
        {
            // With no points, Draw returns before storing the matrix, so ContainsPoint also
            // returns false.
            if (Points == null || Points.Count == 0)
            {
                return;
            }

            TransformationMatrix = canvas.TotalMatrix.Invert();
            SKPaint paint = new SKPaint()
            {
                IsAntialias = true,
                Color = Color,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = Thickness / 5
            };
            CreateOutline();
            canvas.Save();

            var translationMatrix = SKMatrix.CreateTranslation(AbsolutePosition.X, AbsolutePosition.Y);
            // SetMatrix replaces the canvas transform with a plain translation to the absolute
            // position. Save and Restore bring back the caller's transform afterwards.
            canvas.SetMatrix(translationMatrix);
            canvas.DrawPath(OutlinePath, paint);
            canvas.Restore();


        }

        public override void UpdatePosition(SKPoint position)
        {
            SetProperty("Position", position);
            // The overridden Position setter also updates the view model, so no separate view
            // model write is needed here.
            Position = position;
            ParentSymbol?.OnChildUpdated(this);
        }
    }
}
