/*
 * Draws an axis-aligned rectangle with a translucent fill and a stroked border, sized from the
 * view model, and hit-tests it against the outline built in the last Draw. Colours live both in
 * the local property bag and in the view model, which writes them to the backing element. Until
 * Draw has run once, OutlinePath is empty and ContainsPoint returns false.
 */
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class RectangleSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "RectangleSymbol";

    private RectangleSymbolViewModel? GetViewModel()
    {
        return ViewModel as RectangleSymbolViewModel;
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

    public SKColor FillColor
    {
        get => (SKColor)GetProperty("FillColor").Value!;
        set
        {
            SetProperty("FillColor", value);
            if (ViewModel != null)
            {
                GetViewModel()!.FillColor = value;
            }
        }
    }

    private float thickness = 2f;
    /// <summary>
    /// Scales with canvas width: a width of 1500 and the default 2 give 20. This value is used as
    /// the border hit distance and, divided by 5, as the stroke width.
    /// </summary>
    public float Thickness { get => CanvasSize.X / 150f * thickness; set => thickness = value; }

    private List<SKPath> OutlinePath = [];
    public RectangleSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        RequiresMatrixTransform = false;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement
            {
                Type = Stringdef,
            });
        }

        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41, 255)));
        Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41, 255)));
        Position = GetViewModel()!.Position;
        Layer = GetViewModel()!.Layer;

        // A stored colour replaces the default only when the element holds the key; otherwise the
        // default stays local.
        if (GetViewModel()!.Element.Properties.ContainsKey("Color"))
            Color = GetViewModel()!.Color;

        if (GetViewModel()!.Element.Properties.ContainsKey("FillColor"))
            FillColor = GetViewModel()!.FillColor;

        Size = this.GetViewModel<RectangleSymbolViewModel>().Size;
    }

    /// <summary>
    /// First tests the distance to each edge, pairing the last corner with the first so the outline
    /// is closed. A point within Thickness of an edge hits even when it lies outside the rectangle.
    /// Otherwise the test falls back to whether the point lies inside the path.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var movedPoint = ConvertToAbsolutePoint(point);
        var path = OutlinePath?.Count > 0 ? OutlinePath[0] : null;
        if (path == null) return false;

        var vertices = path.Points;
        for (int currentIndex = 0; currentIndex < vertices.Length; currentIndex++)
        {
            int end = currentIndex < vertices.Length - 1 ? currentIndex + 1 : 0;
            // A path with a single vertex has no edge, so a short line through that vertex and a
            // point offset by (-1, -1) stands in for one.
            float distance = vertices.Length > 1 ? (float)DistanceFromPointToLine(vertices[currentIndex], vertices[end], ConvertToAbsolutePoint(point))
                : (float)DistanceFromPointToLine(vertices[currentIndex], new SKPoint(vertices[currentIndex].X - 1f, vertices[currentIndex].Y - 1f), ConvertToAbsolutePoint(point));
            if (distance < Thickness)
            {
                return true;
            }
        }

        return path.Contains(movedPoint.X, movedPoint.Y);
    }

    private void CreateOutline()
    {
        // The centre is mapped by the inverse canvas matrix, while the size is used unmapped. For
        // example, a centre of (100, 50) and an AbsoluteSize of (40, 20) give the rectangle (80,
        // 40) to (120, 60).
        var center = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
        float halfWidth = (float)AbsoluteSize.X / 2f;
        float halfHeight = (float)AbsoluteSize.Y / 2f;
        var fillPath = new SKPath();
        var rect = new SKRect(center.X - halfWidth, center.Y - halfHeight, center.X + halfWidth, center.Y + halfHeight);
        fillPath.AddRect(rect, SKPathDirection.Clockwise);
        var outline = new SKPath();
        outline.AddPath(fillPath, 0f, 0f);
        OutlinePath = [outline];
    }

    /// <summary>
    /// Stores the position in the property bag, the view model and Position, then notifies any
    /// parent so it can react to the move.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel()!.Position = position;
        Position = position;
        ParentSymbol?.OnChildUpdated(this);
    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);
        // The new width is the square root of the child's width times its height. For example, a
        // child of size (16, 4) gives a width of 8, and the height keeps its current value.
        Size = new SKPoint((float)(Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2d) * 2f, Height);
    }

    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        var paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5f,
            StrokeCap = SKStrokeCap.Round
        };

        var fillPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
            Style = SKPaintStyle.StrokeAndFill
        };

        CreateOutline();

        if (OutlinePath.Count > 0)
        {
            // The fill is drawn first so the border stroke lies on top of it.
            canvas.DrawPath(OutlinePath[0], fillPaint);
            canvas.DrawPath(OutlinePath[0], paint);
        }
    }
}
