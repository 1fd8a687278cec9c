/*
 * Draws a circle with a semi-transparent fill and a solid outline at the symbol's position, and
 * hit-tests against that circle. Colours are read from the Properties list, and each setter also
 * writes them into the view model's element when a view model is set. Draw stores the inverse
 * canvas matrix and rebuilds the outline path that ContainsPoint reads, so hit testing finds
 * nothing before the first Draw.
 */
using Avalonia.Threading;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class CircleSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "CircleSymbol";

    private float thickness = 2;
    /// <summary>
    /// Rebuilt with a single path on each Draw; it starts empty, so ContainsPoint returns false
    /// until then.
    /// </summary>
    private List<SKPath> OutlinePath = new();

    private CircleSymbolViewModel GetViewModel()
    {
        return ViewModel as CircleSymbolViewModel;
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
    /// Scaled by canvas width: a 1500-wide canvas with the default multiplier 2 gives 1500 / 150 *
    /// 2 = 20. The setter stores only the multiplier.
    /// </summary>
    public float Thickness { get => CanvasSize.X / 150 * thickness; set => thickness = value; }
    public double Radius { get => (float)AbsoluteSize.X / 2; set => Size = new SKPoint((float)value * 2, Size.Y); }
    public override float AspectRatio => 1;

    public CircleSymbol(DrawingSymbolViewModelBase viewModel = null)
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

        // The colour getters cast these entries' values, so the defaults, both the same dark grey,
        // are added before any stored colour is applied.
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41, 255)));
        Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41, 255)));

        Position = GetViewModel().Position;

        // Copied only when the key exists, so an absent key keeps the default above. Going through
        // the setter also writes the value back to the element.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
        {
            FillColor = GetViewModel().FillColor;
        }

        Size = this.GetViewModel<CircleSymbolViewModel>().Size;
        Layer = GetViewModel().Layer;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // Extra points make the symbol unclickable in the middle.
        SKPath path = OutlinePath?.Count > 0 ? OutlinePath[0] : null;

        if (path == null) return false;

        SKPoint pos = ConvertToAbsolutePoint(point);

        SKPoint[] points = path.Points;

        // Treats the path's points as a closed polygon, wrapping the last point back to the first,
        // and hits when the point is within Thickness of any edge. A lone point is measured
        // against a tiny diagonal segment beside it. Failing that, a point inside the filled
        // circle still hits.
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
        // Draw maps through the inverse canvas matrix, and drawing on the canvas applies its
        // matrix again, so the circle lands at its absolute position.
        SKPoint pos = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
        float minimumRadius = GetMinimumWidth();

        // Squares AbsoluteSize to its smaller side, so 90 by 120 becomes 90 by 90. The drawn
        // radius is a third of that, 30.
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

        // The new width is the geometric mean of the child's sides: a child of 4 by 9 gives
        // sqrt(36) / 2 * 2 = 6. Height is kept.
        Size = new SKPoint((float)(Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2) * 2, Height);
    }

    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        SKPaint stroke = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5,
            StrokeCap = SKStrokeCap.Round

        };
        // Fill gets alpha 150 unless the colour is exactly transparent. It is drawn before the
        // stroke, so the outline sits on top.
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
