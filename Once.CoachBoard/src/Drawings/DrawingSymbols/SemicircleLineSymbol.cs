/*
 * Draws a curved line from a start point to an end point, bent toward a third center point, and
 * lets the user select and reshape it. The three points live in the view model's element when one
 * is set and in local fields otherwise, and three child handle symbols mirror them. Dragging a
 * handle reaches OnChildUpdated, which writes the point through its property into the view model,
 * whose PropertyChanged event then moves the matching handle. Draw must run before hit-testing,
 * because it stores the inverse canvas matrix and the outline paths that ContainsPoint reads.
 */
using SkiaSharp;
using System;
using System.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;
public class SemicircleLineSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "SemicircleLineSymbol";

    /// <summary>
    /// Fallback storage for the point properties; the setters write these fields even when a view
    /// model is set, so they track the last value assigned.
    /// </summary>
    SKPoint startPoint = new SKPoint();
    SKPoint endPoint = new SKPoint();
    SKPoint centerPoint = new SKPoint();
    /// <summary>
    /// Base stroke factor, scaled by canvas width in Thickness.
    /// </summary>
    private float thickness = 2;

    private SemicircleLineSymbolViewModel GetViewModel()
    {
        return this.ViewModel as SemicircleLineSymbolViewModel;
    }

    /// <summary>
    /// Reads from the view model when one is set; setting writes both the view model and the local
    /// field.
    /// </summary>
    public SKPoint StartPoint
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().StartPoint;
            return this.startPoint;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().StartPoint = value;
            this.startPoint = value;
        }
    }

    public SKPoint EndPoint
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().EndPoint;
            return this.endPoint;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().EndPoint = value;
            this.endPoint = value;
        }
    }

    public SKPoint CenterPoint
    {
        get
        {
            if (this.ViewModel != null)
                return GetViewModel().CenterPoint;
            return this.centerPoint;
        }
        set
        {
            if (this.ViewModel != null)
                GetViewModel().CenterPoint = value;
            this.centerPoint = value;
        }
    }

    /// <summary>
    /// Kept in the symbol's property bag and copied into the view model on every set, since the
    /// view model's Color setter raises no change event.
    /// </summary>
    public SKColor Color
    {
        get { return (SKColor)this.GetProperty(nameof(Color)).Value; }
        set
        {
            this.SetProperty(nameof(Color), value);
            if (this.ViewModel != null)
                GetViewModel().Color = value;
        }
    }

    private Single Thickness
    {
        // Scales with canvas width: a canvas 1500 wide gives 1500 / 150 * 2 = 20.
        get { return this.CanvasSize.X / 150f * thickness; }
        set { this.thickness = value; }
    }
    /// <summary>
    /// Draw replaces this for the three listed dark colors and for white; any other color draws
    /// with whatever value an earlier draw left here.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120);

    private SKPath OutlinePath { get; set; }
    private SKPath SelectedOutlinePath { get; set; }

    /// <summary>
    /// With no view model passed, one is created over a new element tagged with this type's
    /// Stringdef.
    /// </summary>
    public SemicircleLineSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        this.IsLineSymbol = true;
        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new Infrastructure.DatabaseModels.DBDrawingElement { Type = Stringdef });

        this.SetViewModel(viewModel);
        // White default; it must be in the bag before the Color getter runs below.
        this.Properties.Add(new DrawingSymbolProperty(nameof(this.Color), new SKColor(255, 255, 255, 255)));
        // Subscribed before the handles exist, so the point setters below fire this handler while
        // Children is still empty.
        viewModel.PropertyChanged += OnPropertyChanged;

        //Set properties from viewmodel
        this.StartPoint = GetViewModel().StartPoint;
        this.CenterPoint = GetViewModel().CenterPoint;
        this.EndPoint = GetViewModel().EndPoint;
        // Only a stored color replaces the white default; otherwise the self-assignment below
        // writes white into the view model.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
            Color = GetViewModel().Color;
        //Set local properties of DrawingSymbol
        this.StartPoint = this.StartPoint;
        this.CenterPoint = this.CenterPoint;
        this.EndPoint = this.EndPoint;
        this.Color = this.Color;
        this.Layer = GetViewModel().Layer;

        // Add Child Symbols
        DrawingSymbol startSymbol = new DrawingSymbol();
        startSymbol.Position = StartPoint;
        startSymbol.ParentSymbol = this;
        this.Children.Add(startSymbol);

        DrawingSymbol endSymbol = new DrawingSymbol();
        endSymbol.Position = EndPoint;
        endSymbol.ParentSymbol = this;
        this.Children.Add(endSymbol);

        DrawingSymbol centerSymbol = new DrawingSymbol();
        centerSymbol.Position = CenterPoint;
        centerSymbol.ParentSymbol = this;
        this.Children.Add(centerSymbol);
    }

    private void OnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Covers the construction window before the three handles are added.
        if (this.Children.Count == 0) return;
        if (e.PropertyName == "StartPoint")
            this.Children[0].Position = GetViewModel().StartPoint;
        if (e.PropertyName == "EndPoint")
            this.Children[1].Position = GetViewModel().EndPoint;
        if (e.PropertyName == "CenterPoint")
            this.Children[2].Position = GetViewModel().CenterPoint;
    }
    /// <summary>
    /// Writing the point raises PropertyChanged, which sets the same handle back to the position it
    /// already has.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        if (childSymbol == this.Children[0]) StartPoint = childSymbol.Position;
        if (childSymbol == this.Children[1]) EndPoint = childSymbol.Position;
        if (childSymbol == this.Children[2]) CenterPoint = childSymbol.Position;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // All points go through the inverse matrix saved by the last Draw, so they compare in the
        // same space as the outline paths.
        SKPoint p = this.TransformationMatrix.MapPoint(this.ConvertToAbsolutePoint(point));
        SKPoint c = this.TransformationMatrix.MapPoint(this.ConvertToAbsolutePoint(CenterPoint));
        SKPoint s = this.TransformationMatrix.MapPoint(this.ConvertToAbsolutePoint(StartPoint));
        SKPoint e = this.TransformationMatrix.MapPoint(this.ConvertToAbsolutePoint(EndPoint));

        var ps = new[] { c, s, e };
        // Null until the first Draw, so a symbol that was never drawn reports no hit.
        if (this.SelectedOutlinePath != null)
        {
            // A point within 20 units of any of the three curve points counts as a hit even off
            // the stroke.
            float handleRadius = 20;

            foreach (var sp in ps)
                if (SKPoint.Distance(p, sp) <= handleRadius)
                    return true;
            return this.SelectedOutlinePath.Contains(p.X, p.Y);
        }
        return false;
    }

    public override void UpdatePosition(SKPoint position)
    {
        this.Position = position;
    }

    public override void Draw(SKCanvas canvas)
    {
        // Saved for ContainsPoint to map later input into this drawing's space.
        this.TransformationMatrix = canvas.TotalMatrix.Invert();
        var matrix = canvas.TotalMatrix.Invert();

        SKPoint a = matrix.MapPoint(this.ConvertToAbsolutePoint(this.StartPoint));
        SKPoint b = matrix.MapPoint(this.ConvertToAbsolutePoint(this.EndPoint))!;
        SKPoint c = matrix.MapPoint(this.ConvertToAbsolutePoint(this.CenterPoint))!;

        const float Bias = 0.75f;
        var darkerColor = new Avalonia.Media.Color(255,
            (byte)(this.Color.Red * Bias),
            (byte)(this.Color.Green * Bias),
            (byte)(this.Color.Blue * Bias));

        // The three dark colors get a slightly wider stroke: with Thickness 20, 20 / 7.3 ≈ 2.74
        // instead of 20 / 8 = 2.5.
        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = this.Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = this.Thickness / (this.Color == new SKColor(0, 0, 0, 255)
            || this.Color == new SKColor(39, 40, 41, 255)
            || this.Color == new SKColor(0, 32, 96, 255)
            ? 7.3f : 8),
            StrokeCap = SKStrokeCap.Round
        };

        // Every branch below picks a positive value, which divides Thickness in the shadow call.
        float shadowStrokeWidth = 0f;

        if (this.Color == new SKColor(0, 0, 0, 255) || this.Color == new SKColor(39, 40, 41, 255) || this.Color == new SKColor(0, 32, 96, 255))
        {
            shadowStrokeWidth = 0.9f * 8;
            this.ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (this.Color == new SKColor(255, 255, 255, 255))
        {
            shadowStrokeWidth = 0.5f * 8;
            this.ShadowColor = new SKColor(0, 0, 0, 105);

        }
        else
        {
            shadowStrokeWidth = 5.5f;
        }

        // Full Thickness stroke, wider than the drawn one, used only to build the hit-test
        // outline.
        var selectedPaint = new SKPaint
        {
            IsAntialias = true,
            Color = this.Color,
            StrokeWidth = this.Thickness,
            Style = SKPaintStyle.Stroke,
            StrokeCap = SKStrokeCap.Round
        };

        var colors = new[] { this.Color, new SKColor(darkerColor.R, darkerColor.G, darkerColor.B, darkerColor.A) };

        var gradient = SKShader.CreateLinearGradient(
            a, b,
            colors,
            new[] { 0f, 1f },
            SKShaderTileMode.Clamp);

        using (SKPath path = new SKPath())
        {
            // Quadratic curve with the center point as control point: it runs from a to b and at
            // its midpoint reaches (a + 2c + b) / 4, not c itself.
            path.MoveTo(a);
            path.QuadTo(c, b);
            // Both outlines are strokes turned into fill shapes, so Contains tests the band around
            // the curve rather than the area under it.
            this.OutlinePath = paint.GetFillPath(path);
            this.SelectedOutlinePath = selectedPaint.GetFillPath(path);
            DrawingSymbol.DrawWithShadow(canvas, this.OutlinePath, paint, this.Thickness / shadowStrokeWidth, 1.6f, this.ShadowColor);

        }
    }
}
