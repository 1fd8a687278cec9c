/*
 * Draws an ellipse on a SkiaSharp canvas as a translucent fill under a dashed outline, and stores
 * its colors in a DBDrawingElement through DashedEllipseSymbolViewModel. Color and FillColor live
 * both in the symbol's property list and in the element, so each setter writes to both. Draw must
 * run before ContainsPoint is useful: Draw sets TransformationMatrix, then CreateOutline builds
 * the oval path that ContainsPoint reads. When a child symbol changes, OnChildUpdated takes over
 * the child's position and derives a width from the child's size.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.Text.Json;
using Avalonia.Media;
using MigraDocCore.DocumentObjectModel;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedEllipseSymbol : DrawingSymbol, IDrawingSymbol
{

    /// <summary>
    /// Type tag given to the new DBDrawingElement that the constructor creates when no view model
    /// is passed in.
    /// </summary>
    public const string Stringdef = "DashedEllipseSymbol";
    
    private DashedEllipseSymbolViewModel? GetViewModel()
    {
        return ViewModel as DashedEllipseSymbolViewModel;
    }

    public SKColor Color
    {
        get {
            // Relies on the "Color" entry that the constructor adds, and on its value being an
            // SKColor, because of the unboxing cast.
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
    
    public SKColor FillColor
    {
        get {
            return (SKColor)GetProperty("FillColor").Value;
        }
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
    /// Scales the base thickness with canvas width: a width of 1500 and the default 2 give (1500 /
    /// 150) * 2 = 20. The setter stores the unscaled base value, so after setting 2 on that canvas,
    /// reading back gives 20.
    /// </summary>
    public float Thickness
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
    
    /// <summary>
    /// The getter reads AbsoluteSize while the setter writes Size: a value of 40 sets Size.X to 80
    /// and keeps Size.Y.
    /// </summary>
    public double Radius  
    {
        get
        {
            return AbsoluteSize.X / 2;
        }
        set
        {
            Size = new SKPoint((float)value * 2, Size.Y);
        }
        
    }
    
    private float thickness = 2;

    /// <summary>
    /// Holds the single path built by the last CreateOutline call; it is empty until the first
    /// Draw, so ContainsPoint returns false before then.
    /// </summary>
    private List<SKPath> OutlinePath = [];
    
    /// <summary>
    /// Creates a fresh element of this type when none is given and registers dark default colors.
    /// It then copies position, size and layer from the view model. Stored colors replace the
    /// defaults only when the element already has those keys.
    /// </summary>
    public DashedEllipseSymbol(DrawingSymbolViewModelBase? viewModel = null)
    {
        RequiresMatrixTransform = false;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement() {Type = Stringdef });
        }
        SetViewModel(viewModel);

        // The defaults must be added before the Color and FillColor setters below, since the
        // getters read these entries.
        Properties.Add(new DrawingSymbolProperty("Color", new SKColor(39, 40, 41, 255)));
        Properties.Add(new DrawingSymbolProperty("FillColor", new SKColor(39, 40, 41, 255)));

        Position = GetViewModel().Position;

        if (GetViewModel().Element.Properties.ContainsKey("Color"))
        {
            Color = GetViewModel().Color;
        }
        
        if (GetViewModel().Element.Properties.ContainsKey("FillColor"))
        {
            FillColor = GetViewModel().FillColor;
        }

        Size = GetViewModel<DashedEllipseSymbolViewModel>().Size;
        Layer = GetViewModel().Layer;
    }
    
    /// <summary>
    /// Hit test against the path from the last Draw. A point counts when it is closer than
    /// Thickness to the segment between any two consecutive path points, with the last point
    /// wrapping to the first through the modulo. Otherwise it counts when it lies inside the path,
    /// so a click in the fill also hits.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var absolutePoint = ConvertToAbsolutePoint(point);
        var firstPath = OutlinePath?.Count > 0 ? OutlinePath[0] : null;
        if (firstPath != null)
        {
            // First, check if the point is close to any line segment
            SKPoint[] pathPoints = firstPath.Points;
            if (pathPoints != null)
            {
                for (int i = 0; i < pathPoints.Length; i++)
                {
                    SKPoint start = pathPoints[i];
                    // A lone point gets a made-up end one unit up and to the left, so the distance
                    // check still has a segment to measure against.
                    SKPoint end = pathPoints.Length > 1
                        ? pathPoints[(i + 1) % pathPoints.Length]
                        : new SKPoint(start.X - 1, start.Y - 1);
                
                    float distance = (float)DistanceFromPointToLine(start, end, ConvertToAbsolutePoint(point));
                    if (distance < Thickness) // Threshold in pixels
                    {
                        return true;
                    }
                }
            
                // Fallback: check if the point is inside the path
                return firstPath.Contains(absolutePoint.X, absolutePoint.Y);
            }
        }
    
        return false;
    }
    
    /// <summary>
    /// Centers the oval on the position mapped through TransformationMatrix, so it depends on Draw
    /// having set that matrix first. The half-extents are a third of AbsoluteSize, so the oval
    /// spans two thirds of it: 300 by 150 gives a 200 by 100 oval.
    /// </summary>
    private void CreateOutline()
    {
        var position = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));
        float xSize = AbsoluteSize.X / 3;
        float ySize = AbsoluteSize.Y / 3;
        SKPath ellipsePath = new();
        SKRect rect = new(position.X - xSize, position.Y - ySize, position.X + xSize, position.Y + ySize);
        ellipsePath.AddOval(rect, SKPathDirection.Clockwise);
        
        SKPath finalPath = new();
        finalPath.AddPath(ellipsePath, 0, 0, SKPathAddMode.Append);

        // Replaces the list, so only the newest outline is kept.
        OutlinePath = [finalPath];
    }

    /// <summary>
    /// Writes the position to the property list, the view model and Position, then lets a parent
    /// react.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty("Position", position);
        GetViewModel().Position = position;
        Position = position;
        ParentSymbol?.OnChildUpdated(this);
    }
    
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        Position = new SKPoint(childSymbol.Position.X, childSymbol.Position.Y);
        // sqrt(x*y) / 2 * 2 is just sqrt(x*y), the geometric mean of the child's size: a 4 by 9
        // child gives a width of 6. Height is kept as the Y value.
        Size = new SKPoint((float) (Math.Sqrt(childSymbol.Size.X * childSymbol.Size.Y) / 2) * 2, Height);
    }

    public override void Draw(SKCanvas canvas)
    {
        SKMatrix matrix = canvas.TotalMatrix;
        // Mapping absolute points through the inverse of the canvas matrix cancels the canvas
        // transform, so the outline lands at absolute device positions.
        TransformationMatrix = matrix.Invert();
        // Dashes and gaps are each Thickness / 2 long and the stroke is Thickness / 5 wide:
        // Thickness 20 gives 10 on, 10 off, 2 wide.
        SKPaint ellipseStrokePaint = new SKPaint()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 5,
            StrokeMiter = 2,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash([Thickness / 2, Thickness / 2], 0)
        };
        
        SKPaint fillPaint = new SKPaint()
        {
            IsAntialias = true,
            Color = FillColor != SKColors.Transparent ? FillColor.WithAlpha(150) : FillColor,
            Style = SKPaintStyle.StrokeAndFill
        };
        
        CreateOutline();
        if (OutlinePath.Count > 0)
        {
            // Fill first, then the dashed outline on top of it.
            canvas.DrawPath(OutlinePath[0], fillPaint);
            canvas.DrawPath(OutlinePath[0], ellipseStrokePaint);
        }
    }
}

/// <summary>
/// Maps the two colors onto named entries of the element; unlike the line view models, setting them
/// raises no change notification.
/// </summary>
public class DashedEllipseSymbolViewModel : DrawingSymbolViewModelBase
{
    public SKColor Color
    {
        get { return Element.GetColorOrDefault("Color"); }
        set { Element.SetColor("Color", value); }
    }
    
    public SKColor FillColor
    {
        get { return Element.GetColorOrDefault("FillColor"); }
        set { Element.SetColor("FillColor", value); }
    }

    public DashedEllipseSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
