/*
 * Draws a rectangle centred on Position with Size, filled translucently and bordered by a dashed
 * stroke. Color and FillColor are written through to the view model. Each Draw rebuilds the
 * outline in local coordinates using the inverted canvas matrix, and ContainsPoint hit-tests
 * against that stored outline. A point counts as a hit when it is within Thickness of any edge or
 * inside the rectangle. As a parent, OnChildUpdated takes the child's position and derives a width
 * from the child's size.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using Point = Avalonia.Point;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedRectangleSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "DashedRectangleSymbol";
    private DashedRectangleSymbolViewModel? GetViewModel() => ViewModel as DashedRectangleSymbolViewModel;

    public SKColor Color
    {
        get
        {
            return (SKColor)GetProperty(nameof(Color)).Value;
        }
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
            {
                GetViewModel().Color = value;
            }
        }
    }

    public SKColor FillColor
    {
        get => (SKColor)GetProperty(nameof(FillColor)).Value;
        set
        {
            SetProperty(nameof(FillColor), value);
            if (ViewModel != null)
            {
                GetViewModel().FillColor = value;
            }
        }
    }

    /// <summary>
    /// Scales with canvas width. For example, on a 1500-wide canvas it is 20, giving a border
    /// stroke of 4 and dashes of 10 on and 10 off.
    /// </summary>
    public new float Thickness { get => CanvasSize.X / 150f * thickness; set => thickness = value; }
    private float thickness = 2f;

    /// <summary>
    /// Holds at most one path, replaced on every Draw. It stays empty until the first Draw, so hit
    /// tests fail before then.
    /// </summary>
    private List<SKPath> OutlinePath = new List<SKPath>();

    public DashedRectangleSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        RequiresMatrixTransform = false;

        viewModel ??= CreateDrawingElementViewModel(new DBDrawingElement
        {
            Type = Stringdef,
        });
        SetViewModel(viewModel);

        // Both colours default to the same dark grey and are replaced only when the element
        // already stores them.
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(39, 40, 41, 255)));
        Properties.Add(new DrawingSymbolProperty(nameof(FillColor), new SKColor(39, 40, 41, 255)));

        Position = GetViewModel().Position;
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
        {
            FillColor = GetViewModel().FillColor;
        }
        Size = GetViewModel<DashedRectangleSymbolViewModel>().Size;
        Layer = GetViewModel().Layer;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        SKPoint newPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
        var pathToCheck = OutlinePath?.Count > 0 ? OutlinePath[0] : null;
        if (pathToCheck == null)
        {
            return false;
        }

        var points = pathToCheck.Points;
        // Walks each edge, with the last vertex wrapping back to the first. AddRect gives four
        // vertices, so this checks four edges. A single vertex would be tested against a short
        // diagonal made from itself.
        for (int i = 0; i < points.Length; i++)
        {
            var lastPoint = i < points.Length - 1 ? i + 1 : 0;
            var distanceToLine = points.Length > 1 ?
                    DistanceFromPointToLine(points[i], points[lastPoint], newPoint) :
                    DistanceFromPointToLine(points[i], new SKPoint(points[i].X - 1, points[i].Y - 1), newPoint);
            if (distanceToLine < Thickness)
            {
                return true;
            }
        }

        // Points beyond Thickness from every edge still hit when they lie inside the rectangle.
        return pathToCheck.Contains(newPoint.X, newPoint.Y);
    }

    private void CreateOutline()
    {
        SKPoint midPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

        // For example, an absolute size of 200×100 centred at (400, 300) gives the rectangle from
        // (300, 250) to (500, 350).
        float halfWidth = (float)(AbsoluteSize.X / 2);
        float halfHeight = (float)(AbsoluteSize.Y / 2);

        SKPath pathToCheck = new SKPath();
        SKRect shiftedRect = new SKRect(
            midPoint.X - halfWidth,
            midPoint.Y - halfHeight,
            midPoint.X + halfWidth,
            midPoint.Y + halfHeight
        );

        pathToCheck.AddRect(shiftedRect);
        SKPath outlinePath = new SKPath();
        outlinePath.AddPath(pathToCheck);

        OutlinePath = new List<SKPath> { outlinePath };
    }

    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);
        GetViewModel().Position = position;
        Position = position;
        // The parent is notified after Position is set, so it reads the new value.
        ParentSymbol?.OnChildUpdated(this);
    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);
        // Width becomes the geometric mean of the child's width and height, since the /2*2
        // cancels. For example, a 40×90 child gives sqrt(3600) = 60, while the height keeps its
        // current value.
        Size = new SKPoint((float)Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2 * 2, Height);
    }

    public override void Draw(SKCanvas canvas)
    {
        var matrix = canvas.TotalMatrix;
        TransformationMatrix = matrix.Invert(); // inverts the matrix to allow for faster calculation later

        using SKPaint paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5f,
            StrokeMiter = 2f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2f, Thickness / 2}, 0)
        };

        using SKPaint fillPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
            Style = SKPaintStyle.Fill,
        };

        // Must run after TransformationMatrix is updated, since the outline uses it. The fill is
        // drawn before the dashed border so the border stays on top; a non-transparent fill is
        // drawn at alpha 150.
        CreateOutline();

        if (OutlinePath.Count > 0)
        {
            canvas.DrawPath(OutlinePath[0], fillPaint);
            canvas.DrawPath(OutlinePath[0], paint);
        }
    }
}
