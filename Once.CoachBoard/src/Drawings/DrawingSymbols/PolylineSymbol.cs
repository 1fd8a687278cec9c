/*
 * Draws a polyline as a shadowed stroke through an ordered list of points, with an optional
 * arrowhead or end bar, and hit-tests it near its points. Centers is stored in the view model's
 * collection, and the view model persists every change to the backing drawing element. The symbol
 * subscribes to that same collection and keeps one handle child per point, in the same order. When
 * a handle is dragged, OnChildUpdated writes the new position into Centers, which raises Replace
 * and moves the matching child. Draw must run before ContainsPoint, because Draw stores the
 * inverse canvas matrix that both methods use.
 */
using System.Collections.ObjectModel;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PolylineSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "PolylineSymbol";

    private PolylineSymbolViewModel? GetViewModel()
    {
        return ViewModel as PolylineSymbolViewModel;
    }
    // Centers property transparently delegates to the ViewModel when bound.
    private ObservableCollection<SKPoint>? centers;
    /// <summary>
    /// Selects the end decoration in Draw: 0 draws a filled triangle, 1 draws a perpendicular bar,
    /// and any other value draws no end mark.
    /// </summary>
    private double polylineType = 0;
    public ObservableCollection<SKPoint>? Centers
    {
        get => ViewModel != null ? GetViewModel()!.Centers : centers;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel()!.Centers = value;
            }
            centers = value;
        }
    }

    /// <summary>
    /// Keeps Children aligned index for index with Centers. Add appends one child for the first new
    /// item only. Replace moves the child at the same index, and Reset drops all children. Other
    /// actions leave Children as it is.
    /// </summary>
    private void Centers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
        {
            var child = new DrawingSymbol()
            {
                Position = (SKPoint)e.NewItems![0]!,
                ParentSymbol = this,
            };
            Children.Add(child);
        }

        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            Children.Clear();
        }

        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
        {
            var newCenter = (SKPoint)e.NewItems![0]!;
            // Update child position rather than rebuilding
            Children[e.NewStartingIndex].Position = newCenter;
        }
    }

    /// <summary>
    /// The getter reads the local property bag, so it returns the default white until a value is
    /// loaded or set. The setter writes both the bag and the element.
    /// </summary>
    public SKColor Color
    {
        get => (SKColor)GetProperty("Color").Value!;
        set
        {
            SetProperty("Color", value);
            if (ViewModel != null)
            {
                GetViewModel()!.Color = value;
            }
        }
    }

    private float thickness = 2f;

    public double PolylineType
    {
        get => ViewModel != null ? GetViewModel()!.PolylineType : polylineType;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel()!.PolylineType = value;
            }
            polylineType = value;
        }
    }
    /// <summary>
    /// Scales the base thickness with canvas width: a 1500-wide canvas and the default 2 give 1500
    /// / 150 * 2 = 20.
    /// </summary>
    private float Thickness { get => CanvasSize.X / 150f * thickness; set => thickness = value; }

    private List<SKPath> OutlinePath = [];
    public PolylineSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        if (viewModel == null)
        {
            var element = new Infrastructure.DatabaseModels.DBDrawingElement
            {
                Type = Stringdef,
            };
            // An empty "Centers" entry lets the new view model start with an empty collection.
            element.SetPoints("Centers", new List<SKPoint>());
            viewModel = CreateDrawingElementViewModel(element);
        }
        // Centers resolves through the bound view model, so from this point on it refers to the
        // view model's collection.
        SetViewModel(viewModel);
        Centers ??= new();
        Centers.CollectionChanged += Centers_CollectionChanged;
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));

        // Color is taken from the element only when the key is stored; otherwise the default white
        // added above stays local and is not written to the element.
        if (GetViewModel()!.Element.Properties.ContainsKey("Color"))
            Color = GetViewModel()!.Color;

        Centers = GetViewModel()!.Centers;
        Layer = GetViewModel()!.Layer;
        // Builds one handle child per existing point, so reopened drawings start with Children
        // matching Centers.
        foreach (var center in Centers)
        {
            var newChild = new DrawingSymbol
            {
                Position = center,
                ParentSymbol = this
            };
            Children.Add(newChild);
        }
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // The pointer and each point go through the same conversion and the matrix stored by the
        // last Draw, so the 10-unit radius is measured in that mapped space.
        var movedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
        for (int i = 0; i < Centers!.Count; i++)
        {
            var center = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Centers[i]));
            var hitboxPixelRadius = 10;
            if (SKPoint.Distance(movedPoint, center) <= hitboxPixelRadius)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The handle's index in Children is its index in Centers. Assigning it raises Replace, which
    /// the view model persists and which sets the same child to the same position.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        int index = Children.IndexOf(childSymbol);
        if (index > -1)
        {
            var newChild = (DrawingSymbol)childSymbol;
            Centers![index] = newChild.Position;
        }
    }

    /// <summary>
    /// Rebuilds the single open path through all points in absolute coordinates, then maps it by
    /// the inverse canvas matrix. With no points it leaves OutlinePath empty, and Draw then skips
    /// the line.
    /// </summary>
    private void CreateOutline()
    {
        OutlinePath.Clear();
        var path = new SKPath();
        if (Centers!.Count > 0)
        {
            path.MoveTo(ConvertToAbsolutePoint(Centers[0]));
            foreach (var point in Centers!.ToArray())
            {
                path.LineTo(ConvertToAbsolutePoint(point));
            }
            path.Transform(TransformationMatrix);
            OutlinePath.Add(path);
        }
    }

    public override void Draw(SKCanvas canvas)
    {
        // Drawing inverse-mapped geometry on a canvas with this matrix cancels the transform, so
        // line positions and widths depend on absolute coordinates rather than on the canvas
        // transform.
        TransformationMatrix = canvas.TotalMatrix.Invert();

        var paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5f,
            StrokeCap = SKStrokeCap.Round
        };

        var headFillPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill
        };

        var shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = new SKColor(0, 0, 0, 90),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 3f,
            StrokeCap = SKStrokeCap.Round
        };

        CreateOutline();

        if (OutlinePath != null && OutlinePath.Count > 0)
        {
            // Draw drop shadow using blur applied to a shifted copy
            // of the path instead of SKDropShadowImageFilter
            float blurSigma = Thickness * 0.45f;
            // With Thickness 20 this gives min(180, 100 + 80) = 180; thinner lines get a lighter
            // shadow, down to alpha 100.
            byte alpha = (byte)Math.Min(180, 100 + Thickness * 4);
            shadowPaint.Color = new SKColor(0, 0, 0, alpha);
            shadowPaint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, blurSigma);

            canvas.Save();
            // The shadow is offset by 15% of Thickness down and right (3 units at Thickness 20),
            // and Restore removes the offset before the main stroke is drawn.
            canvas.Translate(Thickness * 0.15f, Thickness * 0.15f);
            canvas.DrawPath(OutlinePath[0], shadowPaint);
            canvas.Restore();
            canvas.DrawPath(OutlinePath[0], paint);
        }

        // The end decoration needs a direction, which comes from the last two points, so it is
        // drawn only when at least two points exist.
        if (Centers!.Count > 1)
        {
            TransformationMatrix = canvas.TotalMatrix.Invert();

            var matrix = TransformationMatrix;
            var end = matrix.MapPoint(ConvertToAbsolutePoint(Centers[^1]));
            var start = matrix.MapPoint(ConvertToAbsolutePoint(Centers[^2]));

            if (PolylineType == 0)
            {
                float headLength = Thickness * 1.6f;
                float headWidth = headLength;

                float dx = end.X - start.X;
                float dy = end.Y - start.Y;
                float angle = (float)Math.Atan2(dy, dx);

                // The tip is pushed past the last point by 40% of the head length (12.8 at
                // Thickness 20), so the rounded stroke cap stays hidden under the triangle.
                float overExtend = headLength * 0.4f;
                var direction = new SKPoint(end.X + overExtend * (float)Math.Cos(angle), end.Y + overExtend * (float)Math.Sin(angle));

                // The wings lie headWidth back from the tip at 30 degrees either side of the line
                // direction. At Thickness 20 and angle 0, the tip at (x, y) gives wings at about
                // (x - 27.7, y ± 16).
                var p1 = new SKPoint(direction.X - headWidth * (float)Math.Cos(angle - Math.PI / 6), direction.Y - headWidth * (float)Math.Sin(angle - Math.PI / 6));
                var p2 = direction;
                var p3 = new SKPoint(direction.X - headWidth * (float)Math.Cos(angle + Math.PI / 6), direction.Y - headWidth * (float)Math.Sin(angle + Math.PI / 6));

                var shadowHeadPath = new SKPath();
                shadowHeadPath.MoveTo(p1);
                shadowHeadPath.LineTo(p2);
                shadowHeadPath.LineTo(p3);
                shadowHeadPath.Close();

                var arrowHeadPath = new SKPath();
                arrowHeadPath.MoveTo(p1);
                arrowHeadPath.LineTo(p2);
                arrowHeadPath.LineTo(p3);
                arrowHeadPath.Close();

                // Draw shadow pre-translated
                canvas.Save();
                canvas.Translate(Thickness * 0.15f, Thickness * 0.15f);
                canvas.DrawPath(shadowHeadPath, shadowPaint);
                canvas.Restore();
                canvas.DrawPath(arrowHeadPath, headFillPaint);
            }

            if (PolylineType == 1)
            {
                float headLength = Thickness * 2f;
                // The bar is perpendicular to the last segment and centred on the last point; its
                // half length is Thickness, for example 20 either side at Thickness 20.
                float perpendicularAngle = (float)Math.Atan2(end.Y - start.Y, end.X - start.X) + (float)(Math.PI / 2);

                float dx = headLength / 2 * (float)Math.Cos(perpendicularAngle);
                float dy = headLength / 2 * (float)Math.Sin(perpendicularAngle);

                var p1 = new SKPoint(end.X - dx, end.Y - dy);
                var p2 = new SKPoint(end.X + dx, end.Y + dy);

                var headPaint = new SKPaint()
                {
                    IsAntialias = true,
                    Color = Color,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = Thickness / 5f,
                    StrokeCap = SKStrokeCap.Round
                };

                // Draw shadow pre-translated
                canvas.Save();
                canvas.Translate(Thickness * 0.15f, Thickness * 0.15f);
                canvas.DrawLine(p1, p2, shadowPaint);
                canvas.Restore();
                canvas.DrawLine(p1, p2, headPaint);
            }
        }
    }
}
