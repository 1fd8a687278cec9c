/*
 * Draws a screen symbol: a dashed line from StartPoint to EndPoint that ends in a short bar across
 * its tip. Beneath it sits a soft shadow copy, shifted sideways. StartPoint, EndPoint and Color
 * are written through to the view model, which stores them on the database element. Two child
 * handle symbols sit at the endpoints. When the view model raises StartPoint or EndPoint changes,
 * the matching handle moves. When a handle is dragged, OnChildUpdated writes its position back
 * into the endpoint. Draw keeps the inverted canvas matrix in TransformationMatrix, and
 * ContainsPoint hit-tests by distance from the line in absolute coordinates.
 */
using System;
using System.ComponentModel;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedPickAndRollSymbol : DrawingSymbol, IDrawingSymbol
{
    public const string Stringdef = "DashedPickAndRollSymbol";
    private SKPoint startPoint;
    private SKPoint endPoint;
    /// <summary>
    /// Returns null when the view model is of another type, so the callers below assume the
    /// constructor set a DashedPickAndRollSymbolViewModel.
    /// </summary>
    private DashedPickAndRollSymbolViewModel? GetViewModel() => ViewModel as DashedPickAndRollSymbolViewModel;

    /// <summary>
    /// The getter prefers the view model and falls back to the field. The setter writes both, so
    /// the field still holds a usable value if no view model is attached.
    /// </summary>
    public SKPoint StartPoint
    {
        get => ViewModel != null ? GetViewModel().StartPoint : startPoint;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().StartPoint = value;
            }
            startPoint = value;
        }
    }

    public SKPoint EndPoint
    {
        get => ViewModel != null ? GetViewModel().EndPoint : endPoint;
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().EndPoint = value;
            }
            endPoint = value;
        }
    }

    /// <summary>
    /// The value lives in the Properties list, so the getter relies on the constructor having added
    /// the "Color" entry before any read.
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
            {
                GetViewModel().Color = value;
            }
        }
    }

    /// <summary>
    /// Scales with canvas width, so the base value 2 on a 1500-wide canvas gives 1500 / 150 * 2 =
    /// 20. Dash lengths, stroke widths and hit distance all derive from it.
    /// </summary>
    private new float Thickness { get => CanvasSize.X / 150f * thickness; set => thickness = value; }
    float thickness = 2f;
    /// <summary>
    /// Draw overwrites this for black, the two dark presets and white. The else branch leaves
    /// whatever an earlier draw set, starting from alpha 120.
    /// </summary>
    SKColor ShadowColor = new SKColor(0, 0, 0, 120);

    public DashedPickAndRollSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        IsLineSymbol = true;
        
        // With no view model given, a new one is built over a fresh element whose Type is
        // Stringdef, so the symbol can be persisted and recreated.
        viewModel ??= CreateDrawingElementViewModel(new DBDrawingElement
        {
            Type = Stringdef,
        });
        SetViewModel(viewModel);

        // Adds white as the default. It must come before any Color read or write, since the Color
        // accessors go through Properties.
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255, 255)));

        // Subscribes before the children exist. The setters below raise StartPoint and EndPoint
        // notifications, which is why OnPropertyChanged returns early while Children is empty.
        viewModel.PropertyChanged += OnPropertyChanged;

        StartPoint = GetViewModel().StartPoint;
        EndPoint = GetViewModel().EndPoint;
        // A stored colour is loaded only when the element already has one; otherwise the white
        // default stays.
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        StartPoint = StartPoint; // triggers update of the drawing symbol property
        EndPoint = EndPoint; // triggers update of the drawing symbol property
        // When the element had no stored colour, this writes the white default into the view
        // model, so the element gains a Color entry.
        Color = Color; // triggers update of the drawing symbol property

        Layer = GetViewModel().Layer;

        // Children[0] is the start handle and Children[1] the end handle; OnPropertyChanged and
        // OnChildUpdated rely on this order.
        Children.Add(new DrawingSymbol()
        {
            Position = GetViewModel().StartPoint,
            ParentSymbol = this
        });
        Children.Add(new DrawingSymbol()
        {
            Position = GetViewModel().EndPoint,
            ParentSymbol = this
        });
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (Children.Count == 0)
        {
            return;
        }
        if (e.PropertyName == "StartPoint")
        {
            Children[0].Position = GetViewModel().StartPoint;
        }
        if (e.PropertyName == "EndPoint")
        {
            Children[1].Position = GetViewModel().EndPoint;
        }
    }

    /// <summary>
    /// Any child other than Children[0] is treated as the end handle. Setting the endpoint raises
    /// the view model notification, which sets the same handle's Position again to the same value.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        if (childSymbol == Children[0])
        {
            StartPoint = childSymbol.Position;
        }
        else
        {
            EndPoint = childSymbol.Position;
        }
    }

    /// <summary>
    /// Only moves Position; the endpoints change through the handles.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // A hit is a point within two thirds of Thickness of the line between the endpoints. For
        // example, with Thickness 20 the limit is about 13.3 units.
        return (DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint), ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point)) < Thickness / 1.5f);
    }

    float DistanceBetweenPoints(SKPoint p1, SKPoint p2)
    {
        var distantPoint = p2 - p1;
        return distantPoint.Length;
    }
    public override void Draw(SKCanvas canvas)
    {
        var drawMatrix = canvas.TotalMatrix;
        // Mapping absolute points through the inverted canvas matrix gives local coordinates that
        // the canvas transform sends back to those absolute positions.
        TransformationMatrix = drawMatrix.Invert(); // inverts the matrix to allow for faster calculation later
        var matrix = TransformationMatrix;

        SKPoint drawStartPoint = matrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        SKPoint drawEndPoint = matrix.MapPoint(ConvertToAbsolutePoint(EndPoint));

        // Produces a 75%-brightness, fully opaque version of Color. For example, (200, 100, 40)
        // becomes (150, 75, 30).
        Color color = new Color(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));
        float widthMultiplier = 0;
        float arrowOffset = 0;
        SKColor solidColor = Color;
        SKColor gradientColor = new SKColor(color.R, color.G, color.B, color.A);
        // Dark presets and white get their own stroke divisor, sideways shadow offset and shadow
        // alpha. For example, black with Thickness 20 gives a stroke of 20 / 3.8 ≈ 5.3 and a
        // shadow offset of 5.
        if (Color == SKColors.Black || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            widthMultiplier = 3.8f;
            arrowOffset = Thickness * 0.25f;
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == SKColors.White)
        {
            widthMultiplier = 4.3f;
            arrowOffset = Thickness * 0.28f;
            ShadowColor = new SKColor(0, 0, 0, 110);
        }
        else
        {
            arrowOffset = Thickness * 0.26f;
            widthMultiplier = 4.25f;
        }
        // Adding π/2 to the line angle gives the perpendicular, so both shadow endpoints shift
        // sideways by arrowOffset while staying parallel to the line.
        var angle = (float)Math.Atan2(drawEndPoint.Y - drawStartPoint.Y, drawEndPoint.X - drawStartPoint.X);
        var offsetPoint1 = new SKPoint(
            drawStartPoint.X + arrowOffset * (float)Math.Cos(angle + Math.PI / 2),
            drawStartPoint.Y + arrowOffset * (float)Math.Sin(angle + Math.PI / 2)
        );
        var offsetPoint2 = new SKPoint(
            drawEndPoint.X + arrowOffset * (float)Math.Cos(angle + Math.PI / 2),
            drawEndPoint.Y + arrowOffset * (float)Math.Sin(angle + Math.PI / 2)
        );

        // The shadow stops at 98% of its length, so its tip bar sits just short of the main line's
        // bar.
        float pullBackFactor = 0.98f;
        SKPoint pullBackPointPick = new SKPoint(
            offsetPoint1.X + (offsetPoint2.X - offsetPoint1.X) * pullBackFactor,
            offsetPoint1.Y + (offsetPoint2.Y - offsetPoint1.Y) * pullBackFactor
        );

        using SKPaint shadowPaintArrowPick = new SKPaint
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / widthMultiplier,
            StrokeMiter = 2f,
            StrokeCap = SKStrokeCap.Round,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1f),
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2f, Thickness / 2}, 0)
        };
        using SKPaint shadowPaintLinePick = new SKPaint
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.Fill,
        };

        using SKPaint paintArrowPick = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / widthMultiplier,
            StrokeMiter = 2f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2f, Thickness / 2}, 0)
        };
        using SKPaint paintLinePick = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill,
        };

        SKShader gradient = SKShader.CreateLinearGradient(
            drawStartPoint, drawEndPoint, 
            new SKColor[] { solidColor, gradientColor }, 
            new float[] { 0, 1 }, 
            SKShaderTileMode.Clamp);
        
        using SKPath shadowLinePick = new SKPath();
        shadowLinePick.MoveTo(offsetPoint1);
        shadowLinePick.LineTo(pullBackPointPick);
        // MoveTo starts a new subpath, so each half of the tip bar is drawn from the tip outward
        // and the strokes are not joined into one polyline.
        shadowLinePick.MoveTo(pullBackPointPick);
        var boundArrowPick = new SKPoint() { X = pullBackPointPick.X - offsetPoint1.X, Y = pullBackPointPick.Y - offsetPoint1.Y };
        var distanceArrowPick = DistanceBetweenPoints(offsetPoint1, pullBackPointPick);
        // (Y, −X) is perpendicular to the line, and dividing by length / CanvasSize.X * 100
        // normalises it to CanvasSize.X / 100. For example, a 200-long horizontal line on a
        // 1000-wide canvas gives (0, −10). The bar length therefore does not depend on line
        // length.
        var cornerArrowPick1 = new SKPoint() { X = boundArrowPick.Y / (distanceArrowPick / CanvasSize.X * 100), Y = -boundArrowPick.X / (distanceArrowPick / CanvasSize.X * 100)};
        // Each half of the bar extends 1.57075 of those units from the tip, so the full bar is
        // about 3.14% of the canvas width (31.4 on a 1000-wide canvas).
        var cornerArrowPoint1Pick = new SKPoint() { X = pullBackPointPick.X + (1.57075f * cornerArrowPick1.X), Y = pullBackPointPick.Y + (1.57075f * cornerArrowPick1.Y) };
        var cornerArrowPoint2Pick = new SKPoint() { X = pullBackPointPick.X + (-1.57075f * cornerArrowPick1.X), Y = pullBackPointPick.Y + (-1.57075f * cornerArrowPick1.Y) };
        shadowLinePick.LineTo(cornerArrowPoint1Pick);
        shadowLinePick.MoveTo(pullBackPointPick);
        shadowLinePick.LineTo(cornerArrowPoint2Pick);

        using var outlineShadowPick = new SKPath();
        // The dashed, round-capped stroke is turned into a fill outline and then filled in the
        // shadow colour.
        shadowPaintArrowPick.GetFillPath(shadowLinePick, outlineShadowPick);
        canvas.DrawPath(outlineShadowPick, shadowPaintLinePick);

        using SKPath linePick = new SKPath();
        // The main line is built and drawn after the shadow so it sits on top, with its bar at the
        // true end point.
        linePick.MoveTo(drawStartPoint);
        linePick.LineTo(drawEndPoint);
        linePick.MoveTo(drawEndPoint);
        var boundArrow = new SKPoint() { X = drawEndPoint.X - drawStartPoint.X, Y = drawEndPoint.Y - drawStartPoint.Y };
        var distanceArrow = DistanceBetweenPoints(drawStartPoint, drawEndPoint);
        var cornerArrow1 = new SKPoint() { X = boundArrow.Y / (distanceArrow / CanvasSize.X * 100), Y = -boundArrow.X / (distanceArrow / CanvasSize.X * 100) };
        var cornerArrowPoint1 = new SKPoint() { X = drawEndPoint.X + (1.57075f * cornerArrow1.X), Y = drawEndPoint.Y + (1.57075f * cornerArrow1.Y) };
        var cornerArrowPoint2 = new SKPoint() { X = drawEndPoint.X + (-1.57075f * cornerArrow1.X), Y = drawEndPoint.Y + (-1.57075f * cornerArrow1.Y) };
        linePick.LineTo(cornerArrowPoint1);
        linePick.MoveTo(drawEndPoint);
        linePick.LineTo(cornerArrowPoint2);

        using var outlinePick = new SKPath();
        paintArrowPick.GetFillPath(linePick, outlinePick);
        canvas.DrawPath(outlinePick, paintLinePick);
    }
}
