/*
 * Draws a straight dashed line between two stored points with a blurred dashed shadow shifted to
 * one side, keeping the points and color in a DBDrawingElement through DashedLineSymbolViewModel.
 * Two child symbols serve as end handles: moving one calls OnChildUpdated, which stores the point,
 * then the view model raises PropertyChanged and OnPropertyChanged moves the matching handle. Draw
 * cancels the canvas transform with its inverse and chooses the line width, shadow offset and
 * shadow alpha from the color.
 */
using System.ComponentModel;
using SkiaSharp;
using System.Text.Json;
using MigraDocCore.DocumentObjectModel;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using MColor = Avalonia.Media.Color;
using SKColor = SkiaSharp.SKColor;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedLineSymbol : DrawingSymbol, IDrawingSymbol
{

    public const string Stringdef = "DashedLineSymbol";
    
    private SKPoint startPoint;
    private SKPoint endPoint;
    
    private DashedLineSymbolViewModel? GetViewModel()
    {
        return ViewModel as DashedLineSymbolViewModel;
    }

    /// <summary>
    /// Reads and writes through the view model when one is set, so the element holds the point; the
    /// field mirrors it and is used only without a view model.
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
    
    /// <summary>
    /// Depends on the "Color" entry added in the constructor; the value is also copied into the
    /// element.
    /// </summary>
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
    /// Line width, shadow offset and dash lengths all derive from this: a canvas width of 900 gives
    /// (900 / 150) * 2 = 12.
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
    /// Draw overwrites this for the listed dark colors and for white; any other color draws with
    /// its current value.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120);
    
    /// <summary>
    /// PropertyChanged is hooked before the handles exist, so the early return in OnPropertyChanged
    /// covers the point writes below. Reassigning StartPoint, EndPoint and Color pushes the current
    /// values through the setters, putting the white default into the element when it had no color.
    /// The start handle goes to index 0 and the end handle to index 1.
    /// </summary>
    public DashedLineSymbol(DrawingSymbolViewModelBase? viewModel = null)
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
    /// Moves a handle when its stored point changes; a property name other than StartPoint or
    /// EndPoint does nothing.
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
    /// Index 0 is the start handle and any other child is treated as the end.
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
        // With Thickness 12, a point counts as on the line within 8 units, as
        // DistanceFromPointToLine measures it.
        return DistanceFromPointToLine(ConvertToAbsolutePoint(StartPoint), ConvertToAbsolutePoint(EndPoint), ConvertToAbsolutePoint(point)) < Thickness / 1.5f;
    }

    public override void Draw(SKCanvas canvas)
    {
        
        SKMatrix matrix = canvas.TotalMatrix;
        TransformationMatrix = matrix.Invert();

        SKMatrix invertedMatrix = TransformationMatrix;

        // Mapped through the inverse matrix, so after the canvas transform the line sits at
        // absolute device positions.
        SKPoint adjustedStart = invertedMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        SKPoint adjustedEnd = invertedMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        
float thinLineThickness = 0;
float dynamicMargin = 0;
        
        // Dynamische Werte für dünne Linie je nach Farbe
        if (Color == new SKColor(0, 0, 0, 255) ||
            Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            // With Thickness 12: the dark colors give a width of 12 / 3.8 ≈ 3.2 and an offset of
            // 3, white gives 12 / 4.3 ≈ 2.8 and 3.6, and other colors give 12 / 4.25 ≈ 2.8 and
            // about 3.1.
            thinLineThickness = 3.8f;
            dynamicMargin = Thickness * 0.25f; // Kleinerer Abstand für klare Sicht
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            thinLineThickness = 4.3f;
            dynamicMargin = Thickness * 0.3f; // Engerer Abstand für klare Sicht
            ShadowColor = new SKColor(0, 0, 0, 110); // **Stärkere Schatten für weiße Linien**
        }
        else
        {
            dynamicMargin = Thickness * 0.26f;
thinLineThickness = 4.25f;
        }
        

        // Berechne die Richtung der Linie
        float angle = (float)Math.Atan2(adjustedEnd.Y - adjustedStart.Y, adjustedEnd.X - adjustedStart.X);
        
        // The offset is dynamicMargin along the direction turned by 90 degrees, so for a line
        // pointing right (angle 0) the shadow moves dynamicMargin units toward positive y.
        var perpendicularOffset = new SKPoint(
            dynamicMargin * (float)Math.Cos(angle + Math.PI / 2),
            dynamicMargin * (float)Math.Sin(angle + Math.PI / 2)
        );

        SKPoint detailStartPoint = new SKPoint(
            adjustedStart.X + perpendicularOffset.X,
            adjustedStart.Y + perpendicularOffset.Y
        );
        SKPoint detailEndPoint = new SKPoint(
            adjustedEnd.X + perpendicularOffset.X,
            adjustedEnd.Y + perpendicularOffset.Y
        );


        // Same width and dash pattern as the line, plus a blur, so its dashes run parallel to the
        // line's dashes: Thickness 12 gives 6 on, 6 off.
        SKPaint shadowPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = ShadowColor,
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = Thickness / (thinLineThickness),
            StrokeMiter = 2,
            StrokeCap = SKStrokeCap.Round,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1),
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2, Thickness / 2 }, 0)
        };

        // The shadow is drawn first, so the colored line covers it where they overlap.
        canvas.DrawLine(detailStartPoint, detailEndPoint, shadowPaint);

        SKPaint detailStrokePaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color, // ✅ **Linie exakt in `Color` ohne überschreiben!**
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / (thinLineThickness),
            StrokeMiter = 2, // **Liniensauberkeit beibehalten**
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 2, Thickness / 2 }, 0)
        };

        canvas.DrawLine(adjustedStart, adjustedEnd, detailStrokePaint);
    }
}

/// <summary>
/// The point setters raise PropertyChanged with the property name, which DashedLineSymbol uses to
/// move its handles; setting Color raises nothing.
/// </summary>
public class DashedLineSymbolViewModel : DrawingSymbolViewModelBase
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
    
    public DashedLineSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
