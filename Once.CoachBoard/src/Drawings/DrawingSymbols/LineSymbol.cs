/*
 * Draws a plain line from StartPoint to EndPoint with a blurred shadow offset to one side, its
 * stroke scaled to canvas width, and keeps endpoints and colour in a LineSymbolViewModel. Two
 * child DrawingSymbols serve as handles: moving one calls OnChildUpdated, which writes the
 * endpoint into the view model, whose change event moves the matching handle back, so index 0 must
 * stay the start and index 1 the end. UpdatePosition forwards a move to a parent through
 * OnChildUpdated in the same way.
 */
using System;
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Avalonia.Media;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class LineSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "LineSymbol";

    SKPoint startPoint;
    SKPoint endPoint;
    float thickness = 2;


    private LineSymbolViewModel GetViewModel()
    {
        return ViewModel as LineSymbolViewModel;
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

    /// <summary>
    /// Scales with canvas width: a 900-wide canvas gives 900 / 150 * 2 = 12, so a white line
    /// strokes at 12 / 4.3 ≈ 2.8 and hits count within 8 units.
    /// </summary>
    float Thickness
    {
        get { return CanvasSize.X / 150 * thickness; }
        set { thickness = value; }
    }

    /// <summary>
    /// Draw overwrites this for black, dark grey, dark blue and white; other colours reuse the last
    /// value, initially alpha 120.
    /// </summary>
    SKColor ShadowColor = new SKColor(0, 0, 0, 120);

    public LineSymbol(DrawingSymbolViewModelBase viewModel = null)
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
        // The handler ignores changes until both handles are added at the end of the constructor.
        viewModel.PropertyChanged += OnPropertyChanged;

        // Values pass through the setters so the backing fields match the element; Color = Color
        // writes the white default into the element when none was stored.
        StartPoint = GetViewModel().StartPoint;
        EndPoint = GetViewModel().EndPoint;
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
            Color = GetViewModel().Color;
        // refresh symbol on any values stored in db
        StartPoint = StartPoint; 
        EndPoint = EndPoint; 
        Color = Color;
        Layer = GetViewModel().Layer;

        DrawingSymbol point1 = new DrawingSymbol();
        point1.Position = StartPoint;
        point1.ParentSymbol = this;
        Children.Add(point1);

        DrawingSymbol point2 = new DrawingSymbol();
        point2.Position = EndPoint;
        point2.ParentSymbol = this;
        Children.Add(point2);
    }

    /// <summary>
    /// Keeps the handles on the endpoints whenever the view model changes, including changes made
    /// through OnChildUpdated.
    /// </summary>
    void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (Children.Count == 0)
            return;

        if (e.PropertyName == nameof(LineSymbol.StartPoint))
            Children[0].Position = GetViewModel().StartPoint;

        if (e.PropertyName == nameof(LineSymbol.EndPoint))
            Children[1].Position = GetViewModel().EndPoint;

    }

    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        // Any child that is not the first updates the end point.
        if (childSymbol == Children[0])
            StartPoint = childSymbol.Position;
        else
            EndPoint = childSymbol.Position;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        double distance = DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint), ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point));
        return distance < Thickness / 1.5f;
    }

    public override void Draw(SKCanvas canvas)
    {
        // The inverse canvas matrix maps absolute endpoints so that drawing under the current
        // matrix puts them back at those absolute positions.
        TransformationMatrix = canvas.TotalMatrix.Invert();
        var transformMatrix = TransformationMatrix;
        var start = transformMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var end = transformMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));

        float shadowRatio = 0;
        float blurRatio = 0;

        // Only exact RGBA matches pick these settings; for white at Thickness 12 the shadow is
        // shifted 3.6 units perpendicular to the line.
        if (Color == new SKColor(0, 0, 0, 255) ||
            Color == new SKColor(39, 40, 41, 255) ||
            Color == new SKColor(0, 32, 96,255)) // black, dark grey and dark blue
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
        else // red, orange and azure
        {
            blurRatio = Thickness * 0.26f;
            shadowRatio = 4.25f;
        }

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

        // draw shadow
        var shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / shadowRatio,
            StrokeCap = SKStrokeCap.Round,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1f)
        };

        // The shadow is drawn first so the line paints over it.
        canvas.DrawLine(newStart, newEnd, shadowPaint);

        // draw actual line
        var paint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / shadowRatio,
            StrokeCap = SKStrokeCap.Round,
        };

        canvas.DrawLine(start, end, paint);
    }
    /// <summary>
    /// Moves this symbol and hands the new position to its parent.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }


}
