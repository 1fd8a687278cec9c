/*
 * Draws a dashed arrow between two points, with a blurred, sideways-shifted shadow under both the
 * line and the head, and keeps the endpoints and color in a DBDrawingElement through
 * DashedLineArrowSymbolViewModel. Two plain child symbols act as handles at the start and end.
 * Moving a handle calls OnChildUpdated, which writes the new point into the view model; the view
 * model raises PropertyChanged, and OnPropertyChanged moves the matching handle, so handles and
 * stored points stay equal. Draw maps the stored points through the inverse canvas matrix and
 * picks the shadow offset, line width and shadow strength from the color.
 */
using System.ComponentModel;
using SkiaSharp;
using System.Text.Json;
using MigraDocCore.DocumentObjectModel;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using MColor = Avalonia.Media.Color;
using SKColor = SkiaSharp.SKColor;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedLineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    
     public const string Stringdef = "DashedLineArrowSymbol";
    
    private SKPoint startPoint;
    private SKPoint endPoint;
    
    private DashedLineArrowSymbolViewModel? GetViewModel()
    {
        return ViewModel as DashedLineArrowSymbolViewModel;
    }

    /// <summary>
    /// With a view model, the element is the source of truth and the field is only a copy; without
    /// one, the field is used.
    /// </summary>
    public SKPoint StartPoint
    {
        get
        {
            if (ViewModel != null)
            {
                return GetViewModel().StartPoint;
            }

            return startPoint;
        }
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
        get
        {
            if (ViewModel != null)
            {
                return GetViewModel().EndPoint;
            }

            return endPoint;
        }
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().EndPoint = value;
            }

            endPoint = value;
        }
    }
    
    public SKColor Color
    {
        get
        {
            return (SKColor)GetProperty("Color").Value;
        }
        set
        {
            SetProperty("Color", value);
                
            if (ViewModel != null)
            {
                GetViewModel().Color = value;
            }
        }
    }

    /// <summary>
    /// Canvas width divided by 150, times the base value: a width of 1200 gives 8 * 2 = 16.
    /// </summary>
    private float Thickness
    {
        get
        {
            return (CanvasSize.X / 150) * thickness;
        }
        set
        {
            thickness = value;
        }
    }
    
    private float thickness = 2;
    
    /// <summary>
    /// Draw overwrites this for the listed dark colors and for white; any other color keeps its
    /// current value.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120);
    
    /// <summary>
    /// Subscribes before the points are set, while Children is still empty, which is why
    /// OnPropertyChanged returns early on an empty list. The self-assignments of StartPoint,
    /// EndPoint and Color write the current values back through the setters, so the default color
    /// lands in the element too. The handles are added last, start at index 0 and end at index 1;
    /// OnPropertyChanged and OnChildUpdated depend on that order.
    /// </summary>
    public DashedLineArrowSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        IsLineSymbol = true;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement() {Type = Stringdef });
        }
        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(255, 255, 255, 255)));
        viewModel.PropertyChanged += OnPropertyChanged;

        StartPoint = GetViewModel().StartPoint;
        EndPoint = GetViewModel().EndPoint;
       
        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        
        StartPoint = StartPoint;
        EndPoint = EndPoint;
        Color = Color;
        Layer = GetViewModel().Layer;
        
        DrawingSymbol startSymbol = new DrawingSymbol();
        startSymbol.Position = StartPoint;
        startSymbol.ParentSymbol = this;
        Children.Add(startSymbol);
        
        DrawingSymbol endSymbol = new DrawingSymbol();
        endSymbol.Position = EndPoint;
        endSymbol.ParentSymbol = this;
        Children.Add(endSymbol);
    }
    
    /// <summary>
    /// Keeps the handles on the stored points when the view model changes; once the list is
    /// non-empty it relies on both handles being present.
    /// </summary>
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
            Children[1].Position =  GetViewModel().EndPoint;
        }
    }

    /// <summary>
    /// Any child other than the first is taken as the end handle. Setting the point raises
    /// PropertyChanged, which writes the same position back to the handle.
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

    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // A point hits when it is within Thickness / 1.5 of the line, as DistanceFromPointToLine
        // measures it: Thickness 16 gives about 10.7.
        return DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint), ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point)) < Thickness / 1.5f;
    }
    
    /// <summary>
    /// Only sets Position; StartPoint, EndPoint and the handles are left as they are.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }

    public override void Draw(SKCanvas canvas)
    {
        SKMatrix matrix = canvas.TotalMatrix;
        // Mapping absolute points through the inverse canvas matrix cancels the canvas transform,
        // so the arrow lands at absolute device positions.
        TransformationMatrix = matrix.Invert();

        SKMatrix invertedMatrix = TransformationMatrix;

        SKPoint adjustedStart = invertedMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        SKPoint adjustedEnd = invertedMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        
float thinLineThickness = 0;
float dynamicMargin = 0;
        
        // Dynamische Werte für dünne Linie je nach Farbe
        if (Color == new SKColor(0, 0, 0, 255) ||
            Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            // Width divisor and shadow offset per color, with Thickness 20: black or the dark
            // colors give a stroke of 20 / 3.8 ≈ 5.3 and an offset of 5; white gives 20 / 4.3 ≈
            // 4.7 and 5.6; any other color gives 4.7 and 5.2.
            thinLineThickness = 3.8f;
            dynamicMargin = Thickness * 0.25f; // Kleinerer Abstand für klare Sicht
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            thinLineThickness = 4.3f;
            dynamicMargin = Thickness * 0.28f; // Engerer Abstand für klare Sicht
            ShadowColor = new SKColor(0, 0, 0, 110); // **Stärkere Schatten für weiße Linien**
        }
        else
        {
            dynamicMargin = Thickness * 0.26f;
thinLineThickness = 4.25f;
        }
        

        // Berechne die Richtung des Pfeils
        float angle = (float)Math.Atan2(adjustedEnd.Y - adjustedStart.Y, adjustedEnd.X - adjustedStart.X);
        
        // Turning the direction by 90 degrees and scaling by dynamicMargin gives the sideways
        // shadow offset; the two points below are the end and start moved by it.
        var perpendicularOffset = new SKPoint(
            dynamicMargin * (float)Math.Cos(angle + Math.PI / 2),
            dynamicMargin * (float)Math.Sin(angle + Math.PI / 2)
        );

        SKPoint adjustedEndedEndPoint = new SKPoint(
            adjustedEnd.X + dynamicMargin * (float)Math.Cos(angle + Math.PI / 2),
            adjustedEnd.Y + dynamicMargin * (float)Math.Sin(angle + Math.PI / 2)
        );

        SKPoint adjustedDetailEndPoint = new SKPoint(
            adjustedStart.X + perpendicularOffset.X,
            adjustedStart.Y + perpendicularOffset.Y
        );
        
        // Endpunkt leicht verkürzen, damit die dünne Linie nicht in den Pfeil reicht
        float shortenFactor = 0.95f; // 0.95 bedeutet, dass die Linie um 5% verkürzt wird
        // For a horizontal line of length 200, the shadow line runs from the shifted start to 190
        // units along, 10 short of the shifted end.
        SKPoint adjustedEndedEndPoint2 = new SKPoint(
            adjustedDetailEndPoint.X + (adjustedEndedEndPoint.X - adjustedDetailEndPoint.X) * shortenFactor,
            adjustedDetailEndPoint.Y + (adjustedEndedEndPoint.Y - adjustedDetailEndPoint.Y) * shortenFactor
        );
        
        // Blurred dashed stroke with the same dash lengths and phase 0 as the main line, so the
        // shadow dashes start aligned beside the line's dashes.
        SKPaint shadowPaint = new SKPaint()
{
    IsAntialias = true,
    Color = ShadowColor,
    Style = SKPaintStyle.StrokeAndFill,
    StrokeWidth = Thickness / thinLineThickness,
    StrokeMiter = 2,
    StrokeCap = SKStrokeCap.Round,
    MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1),
    PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2, Thickness / 2 }, 0)
};

canvas.DrawLine(adjustedDetailEndPoint, adjustedEndedEndPoint2, shadowPaint);

        SKPaint detailStrokePaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color, // ✅ **Linie exakt in `Color` ohne überschreiben!**
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / thinLineThickness,
            StrokeMiter = 2, // **Liniensauberkeit beibehalten**
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2, Thickness / 2 }, 0)

        };
        
        SKPaint strokePaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill
            
        };

        float arrowWidth = Thickness * 1.6f;
        
        // Shadow arrowhead: a closed triangle with its tip at the shifted end and two legs of
        // Thickness * 1.35, pointing back at 30 degrees on each side of the line.
        SKPoint strokeStart = new SKPoint(
            adjustedEndedEndPoint.X - Thickness * 1.35f * (float)Math.Cos(angle - Math.PI / 6),
            adjustedEndedEndPoint.Y - Thickness * 1.35f * (float)Math.Sin(angle - Math.PI / 6));
        SKPoint strokeEnd = adjustedEndedEndPoint;
        SKPoint strokeEnd2 = new SKPoint(
            adjustedEndedEndPoint.X - Thickness * 1.35f * (float)Math.Cos(angle + Math.PI / 6),
            adjustedEndedEndPoint.Y - Thickness * 1.35f * (float)Math.Sin(angle + Math.PI / 6));
            
        SKPath strokePath = new SKPath();
        strokePath.MoveTo(strokeStart);
        strokePath.LineTo(strokeEnd);
        strokePath.LineTo(strokeEnd2);
        strokePath.Close();
        
        canvas.DrawPath(strokePath, shadowPaint);
        
        SKPath detailPath2 = new SKPath();
        
        // Shrinks the start-to-end vector by length / (length + Thickness / 3.3): length 200 and
        // Thickness 20 give about 0.97, so the line ends near 194 units out, short of the tip of
        // the head. A zero-length line skips the division and stays at the start.
        float dx2 = adjustedEnd.X - adjustedStart.X;
        float dy2 = adjustedEnd.Y - adjustedStart.Y;
        float length2 = (float)Math.Sqrt(dx2 * dx2 + dy2 * dy2);
        
        // Kürze den Vektor, indem der Endpunkt entlang der Linie verschoben wird
        if (length2 > 0)
        {
            dx2 /= (length2 + (Thickness / 3.3f));
            dy2 /= (length2 + (Thickness / 3.3f));
        }

        // Den verkürzten Endpunkt berechnen
        dx2 *= length2;
        dy2 *= length2;
        
        var endPoint = new SKPoint(
            adjustedStart.X + dx2,
            adjustedStart.Y + dy2
        );
    
        detailPath2.MoveTo(adjustedStart);
        detailPath2.LineTo(endPoint);
        
        SKPath finalDetailPath = new SKPath();
        // GetFillPath turns the dashed stroke into filled dash outlines, which are then drawn
        // solid in Color with strokePaint.
        detailStrokePaint.GetFillPath(detailPath2, finalDetailPath);
        canvas.DrawPath(finalDetailPath, strokePaint);

        // Final arrowhead with legs of Thickness * 1.6 at 30 degrees on each side and its tip at
        // the true end; it is drawn last, so it sits on top of the line's end.
        SKPoint triangleStart = new SKPoint(adjustedEnd.X - arrowWidth * (float)Math.Cos(angle - Math.PI / 6), adjustedEnd.Y - arrowWidth * (float)Math.Sin(angle - Math.PI / 6));
        SKPoint triangleEnd = adjustedEnd;
        SKPoint triangleEnd4 = new SKPoint(adjustedEnd.X - arrowWidth * (float)Math.Cos(angle + Math.PI / 6), adjustedEnd.Y - arrowWidth * (float)Math.Sin(angle + Math.PI / 6));
        
        SKPath trianglePath = new SKPath();
        trianglePath.MoveTo(triangleStart);
        trianglePath.LineTo(triangleEnd);
        trianglePath.LineTo(triangleEnd4);
        trianglePath.Close();
        
        canvas.DrawPath(trianglePath, strokePaint);
    }
}

/// <summary>
/// Stores the points and color as named element entries. The point setters raise PropertyChanged
/// with the property name, which the symbol listens for; the color setter raises none.
/// </summary>
public class DashedLineArrowSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKPoint StartPoint
    {
        get { return Element.GetPointOrDefault("StartPoint"); }
        set { Element.SetPoint("StartPoint", value); OnPropertyChanged("StartPoint"); }
    }
    
    public SKPoint EndPoint
    {
        get { return Element.GetPointOrDefault("EndPoint"); }
        set { Element.SetPoint("EndPoint", value); OnPropertyChanged("EndPoint"); }
    }
    
    public SKColor Color
    {
        get { return Element.GetColorOrDefault("Color"); }
        set { Element.SetColor("Color", value); }
    }
    
    public DashedLineArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
