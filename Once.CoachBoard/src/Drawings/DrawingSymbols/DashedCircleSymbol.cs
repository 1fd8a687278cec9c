/*
 * Draws a circle with a semi-transparent fill and a dashed outline at the symbol's position, and
 * hit-tests against that circle. It follows CircleSymbol step for step except for the dash effect
 * on the stroke. Colours come from the Properties list, and each setter also writes them into the
 * view model's element. ContainsPoint works only after Draw has stored the inverse canvas matrix
 * and rebuilt the outline path.
 */
using Avalonia.Threading;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedCircleSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "DashedCircleSymbol";

    private float thickness = 2;
    private List<SKPath> OutlinePath = new();

    private DashedCircleSymbolViewModel GetViewModel()
    {
        return ViewModel as DashedCircleSymbolViewModel;
    }

    public SKColor Color
    {
        get => (SKColor)GetProperty("Color").Value;
        set
        {
            SetProperty("Color", value);
            if (ViewModel != null)
            {
                GetViewModel().Color = value;
            }
        }
    }
    public SKColor FillColor
    {
        get => (SKColor)GetProperty("FillColor").Value;
        set
        {
            SetProperty("FillColor", value);
            if (ViewModel != null)
            {
                GetViewModel().FillColor = value;
            }
        }
    }

    /// <summary>
    /// Canvas width / 150 times the stored multiplier, so 1000 / 150 * 2 ≈ 13.3. Assigning sets the
    /// multiplier.
    /// </summary>
    public float Thickness { get => CanvasSize.X / 150 * thickness; set => thickness = value; }
    public double Radius { get => (float)AbsoluteSize.X / 2; set => Size = new SKPoint((float)value * 2, Size.Y); }
    public override float AspectRatio => 1;

    public DashedCircleSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        AspectRatioLocked = true;
        RequiresMatrixTransform = false;

        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement()
            {
                Type = Stringdef,
            });
        }

        SetViewModel(viewModel);

        // Entries for both colours, defaulting to one dark grey, must exist before the loaded
        // values are applied, because the getters cast these entries' values.
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41, 255)));
        Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41, 255)));

        Position = GetViewModel().Position;

        // Only keys present in the element override the defaults, and the setters echo each value
        // back to the element.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
        {
            FillColor = GetViewModel().FillColor;
        }

        Size = this.GetViewModel<DashedCircleSymbolViewModel>().Size;
        Layer = GetViewModel().Layer;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // Extra points make the symbol unclickable in the middle.
        SKPath path = OutlinePath?.Count > 0 ? OutlinePath[0] : null;

        if (path == null) return false;

        SKPoint pos = ConvertToAbsolutePoint(point);

        SKPoint[] points = path.Points;

        // Each path point is joined to the next, and the last point back to the first. Coming
        // within Thickness of any of these edges counts as a hit, and a lone point is tested
        // against a short diagonal beside it.
        for (int i = 0; i < points.Length; i++)
        {
            int next = i < points.Length - 1 ? i + 1 : 0;
            float distance = (float)(points.Length > 1 ? DistanceFromPointToLine(points[i], points[next], ConvertToAbsolutePoint(point)) : DistanceFromPointToLine(points[i], new SKPoint(points[i].X - 1, points[i].Y - 1), ConvertToAbsolutePoint(point)));
            if (distance < Thickness)
            {
                return true;
            }
        }

        return path.Contains(pos.X, pos.Y);
    }

    private void CreateOutline()
    {
        // The inverse matrix saved by Draw is undone when the canvas draws the path, which places
        // the circle at its absolute position.
        SKPoint pos = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
        float minimumRadius = GetMinimumWidth();

        // Forces a square of the smaller side: a size of 60 by 45 becomes 45 by 45, with a drawn
        // radius of 15.
        AbsoluteSize = new SKPoint(minimumRadius, minimumRadius);

        SKPath thickBase = new SKPath();
        thickBase.AddCircle(pos.X, pos.Y, minimumRadius / 3, SKPathDirection.Clockwise);

        SKPath outline = new SKPath();
        outline.AddPath(thickBase, 0, 0, SKPathAddMode.Append);

        OutlinePath = new List<SKPath>() { outline };
    }

    private float GetMinimumWidth()
    {
        float width = AbsoluteSize.X;
        float height = AbsoluteSize.Y;

        if (width < height)
        {
            return width;
        }
        else
        {
            return height;
        }
    }

    public override void UpdatePosition(SKPoint position)
    {
        base.SetProperty("Position", position);

        GetViewModel().Position = position;
        this.Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);

        // The width becomes sqrt(width * height) of the child, so a child of 8 by 2 gives 4.
        // Height stays as it is.
        Size = new SKPoint((float)(Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2) * 2, Height);
    }

    public override void Draw(SKCanvas canvas)
    {
        SKMatrix clientMatrix = canvas.TotalMatrix;

        TransformationMatrix = clientMatrix.Invert();

        // Dashes and gaps are each Thickness / 2 long, 10 at a thickness of 20, with a stroke
        // width of 4. Round caps add 2 at each end of a dash, so dashes show about 14 long with
        // gaps of 6.
        SKPaint stroke = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5,
            StrokeMiter = 2,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2, Thickness / 2 }, 0)
        };

        // Any colour other than exact transparent gets alpha 150 for the fill. The fill is drawn
        // before the dashed outline.
        SKPaint strokeFill = new SKPaint
        {
            IsAntialias = true,
            Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
            Style = SKPaintStyle.StrokeAndFill
        };

        CreateOutline();

        if (OutlinePath.Count > 0)
        {
            canvas.DrawPath(OutlinePath[0], strokeFill);
            canvas.DrawPath(OutlinePath[0], stroke);
        }
    }
}
