/*
 * Draws an arrow whose shaft is two thin parallel dashed strokes ending in a filled head, over a
 * blurred dashed shadow, between a start point and an end point held in a
 * DoubleDashedLineArrowSymbolViewModel. The point properties read and write that view model, and
 * its change events move two child handle symbols. OnChildUpdated copies a dragged handle back
 * into its point, so handles and element stay in step in both directions. Draw rebuilds all
 * geometry from the points, the colour and the canvas width on every call.
 */
using System;
using Avalonia.Media;
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// An arrow drawn using two parallel dashed lines with an arrowhead.
/// </summary>
public class DoubleDashedLineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "DoubleDashedLineArrowSymbol";

    /// <summary>
    /// While a view model is set it is the source of the value, but the setter still updates the
    /// backing field as well.
    /// </summary>
    public SKPoint StartPoint
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().StartPoint;
            return startPoint;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().StartPoint = value;
            startPoint = value;
        }
    }

    public SKPoint EndPoint
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().EndPoint;
            return endPoint;
        }
        set
        {
            if (ViewModel != null)
                GetViewModel().EndPoint = value;
            endPoint = value;
        }
    }

    /// <summary>
    /// Kept in the inherited property list and mirrored into the element on each set.
    /// </summary>
    public SKColor Color
    {
        get => (SKColor)GetProperty(nameof(Color)).Value;
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
                GetViewModel().Color = value;
        }
    }

    /// <summary>
    /// Scales with canvas width: with the stored 2 and a CanvasSize.X of 1500, the getter returns
    /// 1500 / 150 × 2 = 20. The setter stores the unscaled value.
    /// </summary>
    float Thickness
    {
        get => (CanvasSize.X / 150f) * thickness;
        set => thickness = value;
    }
    float thickness = 2f;

    /// <summary>
    /// Draw overwrites this for the dark and white cases and never resets it, so other colours keep
    /// the starting alpha of 85 only until one of those cases has been drawn.
    /// </summary>
    SKColor ShadowColor = new SKColor((byte)0, (byte)0, (byte)0, (byte)85);

    private SKPoint startPoint = new SKPoint();
    private SKPoint endPoint = new SKPoint();


    /// <summary>
    /// A supplied view model must be a DoubleDashedLineArrowSymbolViewModel, because GetViewModel
    /// casts with as and the null it returns for other types is dereferenced below.
    /// </summary>
    public DoubleDashedLineArrowSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        IsLineSymbol = true;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement { Type = Stringdef });
        }
        
        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255, 255)));
        // The handler returns early while Children is empty, so the point writes that follow reach
        // no handle.
        viewModel.PropertyChanged += OnPropertyChanged;

        this.StartPoint = GetViewModel().StartPoint;
        this.EndPoint = GetViewModel().EndPoint;
        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
        {
            this.Color = GetViewModel().Color;
        }

        
        // Running each setter on its own value writes it back into the element, so a new element
        // gains the white default as its Color.
        StartPoint = StartPoint;
        EndPoint = EndPoint;
        Color = Color;
        Layer = GetViewModel().Layer;
        
        // Add start point as child symbol
        var startPointSymbol = new DrawingSymbol();
        // Index 0 must be the start handle and index 1 the end handle, because OnPropertyChanged
        // and OnChildUpdated rely on this order.
        startPointSymbol.Position = StartPoint;
        startPointSymbol.ParentSymbol = this;
        Children.Add(startPointSymbol);
        
        // Add end point as a child symbol
        var endPointSymbol = new DrawingSymbol();
        endPointSymbol.Position = EndPoint;
        endPointSymbol.ParentSymbol = this;
        Children.Add(endPointSymbol);
    }

    private DoubleDashedLineArrowSymbolViewModel GetViewModel()
    {
        return ViewModel as DoubleDashedLineArrowSymbolViewModel;
    }
    
    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (Children.Count == 0)
            return;
        
        if (e.PropertyName == nameof(StartPoint))
        {
            Children[0].Position = GetViewModel().StartPoint;
        }
        if (e.PropertyName == nameof(EndPoint))
        {
            Children[1].Position = GetViewModel().EndPoint;
        }
    }
    
    /// <summary>
    /// Any child other than the first counts as the end handle. The point setter then raises the
    /// view model event, which writes the same position back to that child.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        if (childSymbol == Children[0])
            StartPoint = childSymbol.Position;
        else
            EndPoint = childSymbol.Position;
    }
    
    /// <summary>
    /// The tolerance is Thickness / 1.5, so at Thickness 20 a point within about 13.3 units of the
    /// start–end line is a hit.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        return DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint),
                   ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point)) <
               Thickness / 1.5f;
    }
    
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }

    public override void Draw(SKCanvas canvas)
    {
        // Absolute points are mapped through the inverse canvas matrix, which the canvas transform
        // then cancels, so the arrow lands at those absolute coordinates whatever scale or
        // translation is active.
        var matrix = canvas.TotalMatrix;
        TransformationMatrix = matrix.Invert();
        
        var transformationMatrixSK = TransformationMatrix;
        
        var startPointSK = transformationMatrixSK.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var endPointSK = transformationMatrixSK.MapPoint(ConvertToAbsolutePoint(EndPoint));
  
        float shadowThickness = 0f;
        float shadowOffset = 0;
        
        // shadowThickness is a divisor for stroke width. For white at Thickness 20, strokes are 20
        // / 4.3 ≈ 4.65 wide and the shadow shifts 7 units sideways.
        if (Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            shadowThickness = 3.8f;
            shadowOffset = Thickness*0.3f;

            this.ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            shadowThickness = 4.3f;
            shadowOffset = Thickness*0.35f;

            this.ShadowColor = new SKColor(0, 0, 0, 110);
        }
        else
        {
            shadowOffset = Thickness*0.31f;
            shadowThickness = 4.25f;
        }
        
        // Equal endpoints give Atan2(0, 0) = 0, so the head then points along positive X.
        var angle = (float)Math.Atan2(
            endPointSK.Y - startPointSK.Y,
            endPointSK.X - startPointSK.X);
        
        float lineOffset = 0.98f;
        // The shadow segment is the shaft moved sideways by shadowOffset along angle + π/2. Its
        // line stops at 93% of the way, while its head's tip start2 sits at 98%.
        SKPoint start1 = new SKPoint(
            startPointSK.X + shadowOffset * (float)Math.Cos(angle + Math.PI / 2),
            startPointSK.Y + shadowOffset * (float)Math.Sin(angle + Math.PI / 2)
        );
        SKPoint end1 = new SKPoint(
            endPointSK.X + shadowOffset * (float)Math.Cos(angle + Math.PI / 2),
            endPointSK.Y + shadowOffset * (float)Math.Sin(angle + Math.PI / 2)
        );
        SKPoint start2 = new SKPoint(
            start1.X + (end1.X-start1.X)*lineOffset,
            start1.Y + (end1.Y-start1.Y)*lineOffset
        );
        SKPoint end2 = new SKPoint(
            start1.X + (end1.X-start1.X)*0.93f,
            start1.Y + (end1.Y-start1.Y)*0.93f
        );
        
        float arrowSize = Thickness*1.55f;
        
        // The head corners sit Thickness × 1.15 back from the tip at 30° either side, which is 23
        // units at Thickness 20.
        SKPoint arrowPoint1 = new SKPoint(
            start2.X - (Thickness*1.15f) * (float)Math.Cos(angle - Math.PI / 6),
            start2.Y - (Thickness*1.15f) * (float)Math.Sin(angle - Math.PI / 6)
        );

        SKPoint arrowPoint2 = start2;

        SKPoint arrowPoint3 = new SKPoint(
            start2.X - (Thickness * 1.15f) * (float)Math.Cos(angle + Math.PI / 6),
            start2.Y - (Thickness * 1.15f) * (float)Math.Sin(angle + Math.PI / 6)
        );
        
        // Dashes use equal on and off lengths of Thickness / 2, for example 10 and 10 at Thickness
        // 20.
        var linePaintShadow = new SKPaint
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / shadowThickness,
            StrokeMiter = 2f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[]{Thickness/2f, Thickness/2f}, 0f),
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1)
        };

        var linePaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / shadowThickness,
            StrokeMiter = 2f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[]{Thickness/2f, Thickness/2f}, 0f),
        };

        var fillPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill,
            StrokeCap = SKStrokeCap.Round
        };
        
        // The shafts stop arrowSize × 0.8 before the end: at Thickness 20, arrowSize is 31, so the
        // gap is 24.8, inside the head whose base is about 26.8 back. A segment shorter than the
        // gap makes this negative and puts crop1 behind the start.
        var lineArrow = (endPointSK - startPointSK).Length - arrowSize*0.8f;
        SKPoint crop1 = new SKPoint(
            startPointSK.X + lineArrow * (float)Math.Cos(angle),
            startPointSK.Y + lineArrow * (float)Math.Sin(angle)
        );
        
        SKPoint crop2 = new SKPoint(
            endPointSK.X - arrowSize * (float)Math.Cos(angle - Math.PI / 6),
            endPointSK.Y - arrowSize * (float)Math.Sin(angle - Math.PI / 6)
        );
        SKPoint crop3 = endPointSK;
        SKPoint crop4 = new SKPoint(
            endPointSK.X - arrowSize * (float)Math.Cos(angle + Math.PI / 6),
            endPointSK.Y - arrowSize * (float)Math.Sin(angle + Math.PI / 6)
        );

        // The two shafts are offset by Thickness / 6 to each side of the centre line, about 6.7
        // units apart at Thickness 20.
        SKPoint inner1 = new SKPoint(
            startPointSK.X - (Thickness/6f) * (float)Math.Sin(angle),
            startPointSK.Y + (Thickness/6f) * (float)Math.Cos(angle)
        );
        SKPoint inner2 = new SKPoint(
            crop1.X - (Thickness/6f) * (float)Math.Sin(angle),
            crop1.Y + (Thickness/6f) * (float)Math.Cos(angle)
        );
        SKPoint inner3 = new SKPoint(
            startPointSK.X + (Thickness/6f) * (float)Math.Sin(angle),
            startPointSK.Y - (Thickness/6f) * (float)Math.Cos(angle)
        );
        SKPoint inner4 = new SKPoint(
            crop1.X + (Thickness/6f) * (float)Math.Sin(angle),
            crop1.Y - (Thickness/6f) * (float)Math.Cos(angle)
        );
        
        // The shadow parts are drawn first so that the coloured shafts and head cover them.
        canvas.DrawLine(start1, end2, linePaintShadow);
            
        // Draw the arrowhead
        var path = new SKPath();
        path.MoveTo(arrowPoint1);
        path.LineTo(arrowPoint2);
        path.LineTo(arrowPoint3);
        path.Close();
        canvas.DrawPath(path, linePaintShadow);
        
        canvas.DrawLine(inner1, inner2, linePaint);
        canvas.DrawLine(inner3, inner4, linePaint);
        
        // The filled head is drawn last, over the shaft ends at crop1.
        var path2 = new SKPath();
        path2.MoveTo(crop2);
        path2.LineTo(crop3);
        path2.LineTo(crop4);
        path2.Close();
        canvas.DrawPath(path2, fillPaint);
    }

    
}
