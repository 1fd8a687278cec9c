/*
 * Draws a straight arrow from StartPoint to EndPoint with a blurred, offset shadow and a filled
 * triangular head at the end, its stroke scaled to canvas width. Endpoints and colour are stored
 * in a LineArrowSymbolViewModel, and two child DrawingSymbols act as handles at the ends. Moving a
 * handle calls OnChildUpdated, which writes the endpoint into the view model; the view model's
 * change event then moves the matching handle, so index 0 must stay the start handle and index 1
 * the end handle.
 */
using System;
using Avalonia.Media;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class LineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "LineArrowSymbol";

    SKPoint startPoint;
    SKPoint endPoint;
    /// <summary>
    /// Base thickness before Thickness scales it by canvas width.
    /// </summary>
    float thickness = 2;


    /// <summary>
    /// Returns null when the attached view model is of another type.
    /// </summary>
    private LineArrowSymbolViewModel GetViewModel()
    {
        return ViewModel as LineArrowSymbolViewModel;
    }

    public SKPoint StartPoint
    {
        get
        {
            if (ViewModel != null)
                return GetViewModel().StartPoint;
            else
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
            else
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
    /// The colour lives in the symbol's property list and is cast on every read; the setter mirrors
    /// it into the view model.
    /// </summary>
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
                GetViewModel().Color = value;
        }
    }
    
    float Thickness
    {
        // Scales with canvas width: on a 1500-wide canvas 1500 / 150 * 2 = 20. Stroke width, hit
        // distance and arrowhead size all derive from it.
        get { return CanvasSize.X / 150 * thickness; }
        set { thickness = value; }
    }

    /// <summary>
    /// Draw overwrites this for black, dark grey, dark blue and white; other colours reuse the last
    /// value, initially alpha 120.
    /// </summary>
    SKColor ShadowColor = new SKColor(0, 0, 0, 120);

    public LineArrowSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        IsLineSymbol = true;


        if (viewModel == null)
        {
            var lineSymbolDBDrawingElement = new DBDrawingElement()
            {
                Type = Stringdef,
            };
            viewModel = CreateDrawingElementViewModel(lineSymbolDBDrawingElement);
        }
        SetViewModel(viewModel);

        // viewModel is bound to Properties dictionary
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));
        // Subscribed before the endpoints are assigned, but the handler returns early until the
        // children exist.
        viewModel.PropertyChanged += OnPropertyChanged;

        // Reassigning each value writes it back into the view model; Color = Color writes the
        // white default into the element when no colour was stored.
        StartPoint = GetViewModel().StartPoint;
        EndPoint = GetViewModel().EndPoint;
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
            Color = GetViewModel().Color;
        // refresh symbol on any values stored in db
        StartPoint = StartPoint; 
        EndPoint = EndPoint; 
        Color = Color;
        Layer = GetViewModel().Layer;

        // Handles are created last, at the current endpoints; OnPropertyChanged and OnChildUpdated
        // rely on this order.
        DrawingSymbol point1 = new DrawingSymbol();
        point1.Position = StartPoint;
        point1.ParentSymbol = this;
        Children.Add(point1);

        DrawingSymbol point2 = new DrawingSymbol();
        point2.Position = EndPoint;
        point2.ParentSymbol = this;
        Children.Add(point2);
    }

    void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (Children.Count == 0)
            return;

        // nameof yields "StartPoint" and "EndPoint", the names LineArrowSymbolViewModel raises.
        if (e.PropertyName == nameof(LineSymbol.StartPoint))
            Children[0].Position = GetViewModel().StartPoint;

        if (e.PropertyName == nameof(LineSymbol.EndPoint))
            Children[1].Position = GetViewModel().EndPoint;

    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        // Any child other than the first is treated as the end handle.
        if (childSymbol == Children[0])
            StartPoint = childSymbol.Position;
        else
            EndPoint = childSymbol.Position;
    }



    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        double distance = DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint), ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point));
        // A hit lies within two-thirds of Thickness of the line: 20 / 1.5 ≈ 13.3 on a 1500-wide
        // canvas.
        return distance < Thickness / 1.5f;
    }
    
    /// <summary>
    /// Only sets Position; unlike LineSymbol, no parent is notified.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }

    public override void Draw(SKCanvas canvas)
    {
        // Endpoints are mapped through the inverse canvas matrix so that, once the canvas matrix
        // is applied, they land at their absolute coordinates whatever transform is active.
        TransformationMatrix = canvas.TotalMatrix.Invert();
        var transformMatrix = TransformationMatrix;
        var start = transformMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var end = transformMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));

        float shadowRatio = 0;
        float blurRatio = 0;
        
        // Only exact RGBA matches pick these shadow settings; any other colour falls to the last
        // branch.
        if (Color == new SKColor(0, 0, 0, 255) || 
            Color == new SKColor(39, 40, 41, 255) || 
            Color == new SKColor(0, 32, 96 ,255)) // black, dark grey, dark blue
        {
            shadowRatio = 3.8f;
            blurRatio = Thickness * 0.25f;
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255)) // white
        {
            shadowRatio = 4.3f;
            blurRatio = Thickness * 0.3f;
            ShadowColor = new SKColor(0, 0, 0, 110);
        }
        else // red, orange, azure
        {
            blurRatio = Thickness * 0.26f;
            shadowRatio = 4.25f;
        }

        // Shadow points are shifted perpendicular to the line by blurRatio, e.g. 6 units for white
        // at Thickness 20.
        var angle = (float)Math.Atan2(end.Y - start.Y, end.X - start.X);

        // Calculate points for the parallel lines
        var newStart = new SKPoint(
            start.X + blurRatio * (float)Math.Cos(angle + Math.PI / 2),
            start.Y + blurRatio * (float)Math.Sin(angle + Math.PI / 2)
        );

        var newEnd = new SKPoint(
            end.X + blurRatio * (float)Math.Cos(angle + Math.PI / 2),
            end.Y + blurRatio * (float)Math.Sin(angle + Math.PI / 2)
        );
        
        // The shadow line stops at 95% of the offset segment, short of the shadow head's tip.
        float arrowRatio = 0.95f;
        var arrowEnd = new SKPoint(
            newStart.X + (newEnd.X - newStart.X) * arrowRatio,
            newStart.Y + (newEnd.Y - newStart.Y) * arrowRatio
        );
    
        // Draw the shadow
        var shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / shadowRatio,
            StrokeCap = SKStrokeCap.Round,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1f)
        };
        
        // Both paints stroke at Thickness / shadowRatio, about 20 / 3.8 ≈ 5.3 for black.
        canvas.DrawLine(newStart, arrowEnd, shadowPaint);

        // Draw the main line
        var paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / shadowRatio,
            StrokeCap = SKStrokeCap.Round,
        };
        canvas.DrawLine(start, end, paint);

        // Calculate points for the arrow heads
        var arrowSize = Thickness * 1.28f;
    
        // Head corners sit arrowSize back from the tip at 30 degrees either side of the line, 25.6
        // units at Thickness 20; this first head uses the offset end and is filled with the shadow
        // paint.
        var backleft = new SKPoint(
            newEnd.X - arrowSize * (float)Math.Cos(angle - Math.PI / 6),
            newEnd.Y - arrowSize * (float)Math.Sin(angle - Math.PI / 6)
        );
    
        var tip = newEnd;
    
        var backRight = new SKPoint(
            newEnd.X - arrowSize * (float)Math.Cos(angle + Math.PI / 6),
            newEnd.Y - arrowSize * (float)Math.Sin(angle + Math.PI / 6)
        );
    
    
        var headEnd = new SKPath();
        headEnd.MoveTo(backleft);
        headEnd.LineTo(tip);
        headEnd.LineTo(backRight);
        headEnd.Close();
    
        // Draw the shadow
        canvas.DrawPath(headEnd, shadowPaint);
    
        // The visible head is built the same way at the true end and filled with the line paint,
        // over the shadow head.
        var backLeft = new SKPoint(
            end.X - arrowSize * (float)Math.Cos(angle - Math.PI / 6),
            end.Y - arrowSize * (float)Math.Sin(angle - Math.PI / 6)
        );
    
        var arrowTip = end;
    
        var startBackRight = new SKPoint(
            end.X - arrowSize * (float)Math.Cos(angle + Math.PI / 6),
            end.Y - arrowSize * (float)Math.Sin(angle + Math.PI / 6)
        );
        var arrowHeadEnd = new SKPath();
        arrowHeadEnd.MoveTo(backLeft);
        arrowHeadEnd.LineTo(arrowTip);
        arrowHeadEnd.LineTo(startBackRight);
        arrowHeadEnd.Close();
    
        canvas.DrawPath(arrowHeadEnd, paint);
    }


}
