/*
 * Draws a curved arrow as a quadratic curve from StartPoint, bent by CenterPoint as the control
 * point, to a triangular head at EndPoint. The three points live in the view model, which raises
 * PropertyChanged when one changes; the symbol listens and moves the matching handle child.
 * Dragging a handle goes the other way through OnChildUpdated. Draw rebuilds the outline paths and
 * the inverse matrix that ContainsPoint depends on.
 */
using Avalonia.Skia;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class RoundedLineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "RoundedLineArrowSymbol";

    private RoundedLineArrowSymbolViewModel? GetViewModel()
    {
        return ViewModel as RoundedLineArrowSymbolViewModel;
    }

    // Delegate line-specific points to the ViewModel when bound.
    private SKPoint startPoint;
    private SKPoint endPoint;
    private SKPoint centerPoint;

    public SKPoint StartPoint
    {
        get => ViewModel != null ? GetViewModel()!.StartPoint : startPoint;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel()!.StartPoint = value;
            }
            startPoint = value;
        }
    }

    public SKPoint EndPoint
    {
        get => ViewModel != null ? GetViewModel()!.EndPoint : endPoint;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel()!.EndPoint = value;
            }
            endPoint = value;
        }
    }

    public SKPoint CenterPoint
    {
        get => ViewModel != null ? GetViewModel()!.CenterPoint : centerPoint;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel()!.CenterPoint = value;
            }
            centerPoint = value;
        }
    }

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

    private float Thickness { get => CanvasSize.X / 150f * thickness; set => thickness = value; }
    /// <summary>
    /// Holds the outline built by the last Draw at the drawn stroke width; it is painted and
    /// unioned with the head.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    /// <summary>
    /// Holds a wider outline built at full Thickness, used only for hit testing so the curve is
    /// easier to grab.
    /// </summary>
    private SKPath SelectedOutlinePath { get; set; }

    private float thickness = 2f;

    /// <summary>
    /// Draw overwrites this only for the three dark colours and white; other colours keep the last
    /// value, which starts at alpha 120.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120);
    public RoundedLineArrowSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        IsLineSymbol = true;

        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement
            {
                Type = Stringdef,
            });
        }
        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));

        // Keep the handle children in sync when the ViewModel points change
        viewModel.PropertyChanged += OnPropertyChanged;

        // Always transfer ViewModel data to widget at startup, regardless of ContainsKey.
        StartPoint = GetViewModel()!.StartPoint;
        CenterPoint = GetViewModel()!.CenterPoint;
        EndPoint = GetViewModel()!.EndPoint;

        if (GetViewModel()!.Element.Properties.ContainsKey("Color"))
            Color = GetViewModel()!.Color;

        // Explicitly set widget backing fields from ViewModel to ensure consistency
        StartPoint = StartPoint;
        CenterPoint = CenterPoint;
        EndPoint = EndPoint;
        Color = Color;
        Layer = GetViewModel()!.Layer;

        // Handles are added in a fixed order: start at 0, end at 1, centre at 2. OnPropertyChanged
        // and OnChildUpdated rely on this indexing.
        var child = new DrawingSymbol
        {
            Position = StartPoint,
            ParentSymbol = this
        };
        Children.Add(child);
        var secondChild = new DrawingSymbol
        {
            Position = EndPoint,
            ParentSymbol = this
        };
        Children.Add(secondChild);
        var centerChild = new DrawingSymbol
        {
            Position = CenterPoint,
            ParentSymbol = this
        };
        Children.Add(centerChild);
    }

    private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (Children.Count == 0) return;
        if (e.PropertyName == nameof(RoundedLineArrowSymbolViewModel.StartPoint))
        {
            Children[0].Position = GetViewModel()!.StartPoint;
        }
        if (e.PropertyName == nameof(RoundedLineArrowSymbolViewModel.EndPoint))
        {
            Children[1].Position = GetViewModel()!.EndPoint;
        }
        if (e.PropertyName == nameof(RoundedLineArrowSymbolViewModel.CenterPoint))
        {
            Children[2].Position = GetViewModel()!.CenterPoint;
        }
    }

    /// <summary>
    /// Setting a point raises PropertyChanged in the view model, which then sets the same handle to
    /// the position it already has.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        if (childSymbol == Children[0])
            StartPoint = childSymbol.Position;
        if (childSymbol == Children[1])
            EndPoint = childSymbol.Position;
        if (childSymbol == Children[2])
            CenterPoint = childSymbol.Position;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var movedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
        var movedCenterPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(CenterPoint));
        var movedStart = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var movedEnd = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        var array = new SKPoint[]
        {
            movedCenterPoint,
            movedStart,
            movedEnd
        };

        // SelectedOutlinePath is null until the first Draw, so the arrow can't be hit before then.
        // Afterwards a hit is either within 20 units of any of the three points or inside the wide
        // outline.
        if (SelectedOutlinePath != null)
        {
            var hitboxPixelRadius = 20;
            foreach (var center in array)
            {
                if (SKPoint.Distance(movedPoint, center) <= hitboxPixelRadius)
                    return true;
            }
            return SelectedOutlinePath.Contains(movedPoint.X, movedPoint.Y);
        }
        return false;
    }

    /// <summary>
    /// Only Position changes; the three line points and their handles keep their values.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }

    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();
        Avalonia.Media.Color backwardsColor = new(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));
        float strokeThickness = 0;
        SKColor left = Color;
        SKColor right = new(backwardsColor.R, backwardsColor.G, backwardsColor.B, backwardsColor.A);
        // The three dark colours get a larger divisor and a lighter shadow, and white gets a
        // smaller divisor. For example, Thickness 20 passes 20 / 7.2 ≈ 2.78 for dark colours, 5
        // for white and about 3.64 for the rest.
        if (Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            strokeThickness = 7.2f;
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            strokeThickness = 4;
            ShadowColor = new SKColor(0, 0, 0, 105);
        }
        else
        {
            strokeThickness = 5.5f;
        }

        var paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / ((Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255)) ? 7.3f : 8f),
            StrokeCap = SKStrokeCap.Round
        };

        var selectedPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            StrokeWidth = Thickness,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round
        };

        var shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill
        };

        var movedStartPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var movedEndPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        var center = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(CenterPoint));

        var end = movedEndPoint;
        var start = movedStartPoint;

        float dx = end.X - center.X;
        float dy = end.Y - center.Y;
        float length = (float)Math.Sqrt(dx * dx + dy * dy);

        // With zero length the direction stays (0, 0), so the shortened end collapses onto the
        // control point.
        if (length > 0)
        {
            dx /= length;
            dy /= length;
        }

        // The curve stops 60% of Thickness short of EndPoint, along the control-to-end direction.
        // With the control point at (0, 0), the end at (100, 0) and Thickness 20, the new end is
        // (88, 0), so the line's end lies under the head.
        float shorten = Thickness * 0.6f;
        dx *= (length - shorten);
        dy *= (length - shorten);

        float newEndX = center.X + dx;
        float newEndY = center.Y + dy;

        var newEnd = new SKPoint(newEndX, newEndY);

        var gradient = SKShader.CreateLinearGradient(start, newEnd, new SKColor[] { left, right }, new float[] { 0, 1 }, SKShaderTileMode.Clamp);

        using var path = new SKPath();
        path.MoveTo(start);
        path.QuadTo(center, newEnd);

        // GetFillPath turns each stroked curve into a filled outline, so the outline can be
        // unioned with the head triangle and tested with Contains.
        OutlinePath = paint.GetFillPath(path);
        SelectedOutlinePath = selectedPaint.GetFillPath(path);

        var path2 = new SKPath();
        // The head is aimed from the control point to the end, which matches the curve's tangent
        // at its end.
        var points = GeneratePathVertices(center, end);

        path2.MoveTo(points[0]);
        foreach (var currentIndex in points)
        {
            path2.LineTo(currentIndex);
        }
        path2.Close();
        OutlinePath.Op(path2, SKPathOp.Union, OutlinePath);
        SelectedOutlinePath.Op(path2, SKPathOp.Union, SelectedOutlinePath);

        // Passes the filled outline twice, first with the fill paint and then with the stroke
        // paint, together with the shadow colour chosen above.
        DrawingSymbol.DrawWithShadow(canvas, OutlinePath, shadowPaint, Thickness / strokeThickness, 3.8f, ShadowColor);
        DrawingSymbol.DrawWithShadow(canvas, OutlinePath, paint, Thickness / strokeThickness, 3.8f, ShadowColor);
    }

    /// <summary>
    /// Returns three points: one wing, the tip at end, and the other wing. The wings sit about a
    /// right angle either side of the start-to-end direction, around a base point thickness units
    /// back from the tip. With start (0, 0), end (100, 0) and Thickness 21, thickness is 20 and the
    /// half-width is about 13.79, so the points are (80, -13.79), (100, 0) and (80, 13.79).
    /// </summary>
    private List<SKPoint> GeneratePathVertices(SKPoint start, SKPoint end)
    {
        var points = new List<SKPoint>();
        float thickness = Thickness / 1.05f;
        float arrowHeight = thickness / 1.45f;
        double spine = (Math.Atan2(end.Y - start.Y, end.X - start.X) - 1.57075);
        double spine2 = (Math.Atan2(end.Y - start.Y, end.X - start.X) + 1.57075);
        double length = (end - start).Length;
        double length2 = (length - thickness) / length;
        double horizontalX = (length2 * end.X + (1 - length2) * start.X);
        double horizontalY = (length2 * end.Y + (1 - length2) * start.Y);
        SKPoint point4 = new SKPoint((float)(horizontalX + Math.Cos(spine) * arrowHeight), (float)(horizontalY + Math.Sin(spine) * arrowHeight));
        points.Add(point4);
        points.Add(end);
        SKPoint point3 = new SKPoint((float)(horizontalX + Math.Cos(spine2) * arrowHeight), (float)(horizontalY + Math.Sin(spine2) * arrowHeight));
        points.Add(point3);
        return points;
    }
}
