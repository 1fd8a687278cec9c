/*
 * Draws a dashed quadratic curve from StartPoint, bent by the CenterPoint control point, toward
 * EndPoint, ends it in a filled triangular arrowhead, and answers hit tests against it. The three
 * points and the color live in a DashedRoundedLineArrowSymbolViewModel backed by a
 * DBDrawingElement. The symbol's properties read from that view model and write through to it.
 * Three child DrawingSymbols act as handles in the order start, end, center. Dragging a handle
 * reaches OnChildUpdated, which writes the point back, and a point change in the view model moves
 * the matching handle through OnPropertyChanged. Draw must run before ContainsPoint can report a
 * hit, because it builds the outline paths and the matrix that hit testing uses.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedRoundedLineArrowSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Written into DBDrawingElement.Type when the constructor has to create a fresh element.
    /// </summary>
    public const string Stringdef = nameof(DashedRoundedLineArrowSymbol);

    /// <summary>
    /// Base width before scaling; Thickness multiplies it by a factor taken from the canvas width.
    /// </summary>
    private float thickness = 2f;

    /// <summary>
    /// Backing values read only while ViewModel is null; once a view model is set, the getters read
    /// it and the setters write both.
    /// </summary>
    private SKPoint startPoint;
    private SKPoint endPoint;
    private SKPoint centerPoint;
    private DashedRoundedLineArrowSymbolViewModel GetViewModel()
    {
        return ViewModel as DashedRoundedLineArrowSymbolViewModel;
    }
    public SKPoint StartPoint
    {
        get
        {
            return ViewModel != null ? GetViewModel().StartPoint : startPoint;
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
            return ViewModel != null ? GetViewModel().EndPoint : endPoint;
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
    public SKPoint CenterPoint
    {
        get
        {
            return ViewModel != null ? GetViewModel().CenterPoint : centerPoint;
        }
        set
        {
            if (ViewModel != null)
            {
                GetViewModel().CenterPoint = value;
            }
            centerPoint = value;
        }
    }
    /// <summary>
    /// The value lives in the base Properties list, so the constructor must add the Color entry
    /// before this getter first runs; the setter also mirrors the value into the view model.
    /// </summary>
    public SKColor Color
    {
        get => (SKColor)GetProperty(nameof(Color)).Value;
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
            {
                GetViewModel().Color = value; // Update ViewModel value
            }
        }
    }
    /// <summary>
    /// Both paths are rebuilt on each Draw and are null until the first one: OutlinePath is the
    /// outline of the dashes, SelectedOutlinePath the full-width solid outline that ContainsPoint
    /// tests against.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    private SKPath SelectedOutlinePath { get; set; }
    /// <summary>
    /// Recomputed on every read from CanvasSize.X, e.g. a canvas 1500 wide gives 1500 / 150 × 2 =
    /// 20; the setter changes only the base value.
    /// </summary>
    private float Thickness
    {
        get => ((CanvasSize.X / 150f) * thickness);
        set => thickness = value;

    }
    /// <summary>
    /// Draw overwrites this for the listed colors and for white; its final branch leaves it
    /// unchanged, so any other color uses the last value written.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120); // Ombre noire semi-transparente
    /// <summary>
    /// Order matters here. The view model is attached before any point is read, and Color gets its
    /// white default in Properties before any read. The handler is subscribed while Children is
    /// still empty, so the re-assignments below, which write every value back to the element and
    /// raise PropertyChanged, return at the empty-children guard. Color is taken from the element
    /// only when it already holds a Color entry.
    /// </summary>
    public DashedRoundedLineArrowSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        IsLineSymbol = true;
        if (viewModel == null)
        {
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement{ Type = Stringdef });
        }
        SetViewModel(viewModel);

        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255, 255)));

        viewModel.PropertyChanged += OnPropertyChanged;

        StartPoint = GetViewModel().StartPoint;
        CenterPoint = GetViewModel().CenterPoint;
        EndPoint = GetViewModel().EndPoint;

        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
        {
            Color = GetViewModel().Color;
        }

        // Init properties values
        StartPoint = StartPoint;
        CenterPoint = CenterPoint;
        EndPoint = EndPoint;
        Color = Color;

        Layer = GetViewModel().Layer;

        // Première extrémité (sans flèche)
        DrawingSymbol start = new DrawingSymbol
        {
            Position = StartPoint,
            ParentSymbol = this
        };
        // Handle positions are fixed as 0 start, 1 end, 2 center; OnPropertyChanged and
        // OnChildUpdated look handles up by these indexes.
        Children.Add(start);

        // Deuxième extrémité (avec flèche)
        DrawingSymbol end = new DrawingSymbol
        {
            Position = EndPoint,
            ParentSymbol = this
        };
        Children.Add(end);

        // Extrémité centrale (point de contrôle)
        DrawingSymbol center = new DrawingSymbol
        {
            Position = CenterPoint,
            ParentSymbol = this
        };
        Children.Add(center);
    }
    /// <summary>
    /// Moves the handle that matches a changed view-model point, and returns early during
    /// construction, before the handles exist. The view model's Color setter raises nothing, so
    /// only the three points arrive here.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (Children.Count == 0) return;

        if (e.PropertyName == nameof(StartPoint))
        {
            Children[0].Position = GetViewModel().StartPoint;
        }
        if (e.PropertyName == nameof(EndPoint))
        {
            Children[1].Position = GetViewModel().EndPoint;
        }
        if (e.PropertyName == nameof(CenterPoint))
        {
            Children[2].Position = GetViewModel().CenterPoint;
        }
    }
    /// <summary>
    /// Writes a dragged handle's position back through the point setters, which store it in the
    /// element and raise PropertyChanged; the handler then sets that same handle to the same
    /// position.
    /// </summary>
    public override void OnChildUpdated(DrawingSymbol childSymbol)
    {
        if (childSymbol == Children[0])
        {
            StartPoint = childSymbol.Position;
        }
        if (childSymbol == Children[1])
        {
            EndPoint = childSymbol.Position;
        }
        if (childSymbol == Children[2])
        {
            CenterPoint = childSymbol.Position;
        }
    }
    /// <summary>
    /// Maps the query point into the same space as the paths built in Draw. A point within 20 units
    /// of any of the three control points counts as a hit, so handles can be grabbed even off the
    /// curve; otherwise the point must lie inside the full-width outline. Before the first Draw
    /// this returns false.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var localPoint = ConvertToAbsolutePoint(point);
        var transformedPoint = TransformationMatrix.MapPoint(localPoint);
        var transformedStart = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(CenterPoint));
        var transformedControl = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var transformedEnd = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        var l = new List<SKPoint> { transformedStart, transformedControl, transformedEnd };
        if (SelectedOutlinePath != null)
        {
            float detectionMargin = 20;
            foreach (var p in l)
            {
                var distance = SKPoint.Distance(transformedPoint, p);
                if (distance <= detectionMargin)
                {
                    return true;
                }
            }
            return SelectedOutlinePath.Contains(transformedPoint.X, transformedPoint.Y);
        }
        return false;
    }
    /// <summary>
    /// Sets only the symbol's Position; StartPoint, CenterPoint and EndPoint are left as they are.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }
    public override void Draw(SKCanvas canvas)
    {
        // Both matrices are the inverse of the canvas matrix. Drawing at inverse-mapped points
        // cancels the canvas transform, so each point lands at its ConvertToAbsolutePoint position
        // on the device; ContainsPoint reuses the stored matrix.
        TransformationMatrix = canvas.TotalMatrix.Invert();

        SKMatrix inverseMatrix = canvas.TotalMatrix.Invert();
        var localStart = inverseMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var localEnd = inverseMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        var localControl = inverseMatrix.MapPoint(ConvertToAbsolutePoint(CenterPoint));

        // Each channel is scaled to 75% and truncated, e.g. red 201 gives 150.75, stored as 150.
        var darkerColor = Avalonia.Media.Color.FromArgb(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));

        var safeRadius = 0f;

        var shadowOpacity = 3.8f;
        SKColor color1 = Color;
        SKColor color2 = new SKColor(darkerColor.R, darkerColor.G, darkerColor.B, darkerColor.A);
        // The three listed opaque colors, and separately white, get their own blur divisor and
        // shadow alpha. The blur passed to DrawWithShadow is Thickness / safeRadius, so Thickness
        // 20 with any other color gives 20 / 5.5 ≈ 3.6.
        if (Color == new SKColor(0, 0, 0, 255) || Color == new SKColor(39, 40, 41, 255) || Color == new SKColor(0, 32, 96, 255))
        {
            safeRadius = 7.2f;
            ShadowColor = new SKColor(0, 0, 0, 90);
        }
        else if (Color == new SKColor(255, 255, 255, 255))
        {
            safeRadius = 4f;
            ShadowColor = new SKColor(0, 0, 0, 105);
        }
        else
        {
            safeRadius = 5.5f;
        }

        // Dash stroke width is Thickness / 5.8 for the listed colors and Thickness / 7 otherwise;
        // dashes run Thickness/4 on and Thickness/2 off, e.g. 5 on and 10 off at Thickness 20.
        SKPaint strokePaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / ((Color == new SKColor(0, 0, 0, 255)) || (Color == new SKColor(39, 40, 41, 255)) || (Color == new SKColor(0, 32, 96, 255)) ? 5.8f : 7f),
            StrokeMiter = 5f,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { Thickness / 4f, Thickness / 2f }, 0)
        };

        // Fills and strokes the arrowhead triangle.
        SKPaint pointPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.StrokeAndFill
        };
        // Strokes the outline of the dash shapes instead of filling them, at the same width as the
        // dash stroke.
        SKPaint outlinePaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / ((Color == new SKColor(0, 0, 0, 255)) || (Color == new SKColor(39, 40, 41, 255)) || (Color == new SKColor(0, 32, 96, 255)) ? 5.8f : 7f)
        };
        // Solid stroke at the full Thickness, used only to build the hit-test outline.
        SKPaint solidPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,

            StrokeWidth = Thickness,
            StrokeCap = SKStrokeCap.Round,
        };
        // Shortens the last leg of the curve. The control-to-end direction is normalized, then
        // scaled to length minus 0.6 × Thickness, e.g. length 100 at Thickness 20 ends 88 units
        // from the control point, inside the arrowhead. When length is 0 the direction stays zero
        // and the end falls on the control point.
        float dx = localEnd.X - localControl.X;
        float dy = localEnd.Y - localControl.Y;
        float length = (float)Math.Sqrt(dx * dx + dy * dy);

        if (length > 0)
        {
            dx /= length;
            dy /= length;
        }

        dx *= (length - (Thickness * 0.6f));
        dy *= (length - (Thickness * 0.6f));

        // Nouveau point de fin (raccourci le long de la même direction)
        float shortenedEndX = localControl.X + dx;
        float shortenedEndY = localControl.Y + dy;

        var shortenedDestination = new SKPoint(shortenedEndX, shortenedEndY);

        SKShader gradientShader = SKShader.CreateLinearGradient(
            localStart,
            shortenedDestination,
            new[] { color1, color2 },
            new[] { 0.0f, 1.0f },
            SKShaderTileMode.Clamp
        );

        using (var path = new SKPath())
        {
            path.MoveTo(localStart);
            path.QuadTo(localControl, shortenedDestination);

            // Both outlines are fill paths of the curve, so drawing and hit testing work on filled
            // shapes rather than on the centerline.
            OutlinePath = strokePaint.GetFillPath(path);
            SelectedOutlinePath = solidPaint.GetFillPath(path);

            // Drawing arrow at end point

            var path2 = new SKPath();

            // Three vertices in order: one base corner, the tip at localEnd, then the other base
            // corner.
            var vertices = GeneratePathVertices(localControl, localEnd);

            path2.MoveTo(vertices[0]);
            foreach (var v in vertices)
            {
                path2.LineTo(v);
            }
            path2.Close();

            // Cuts the triangle out of both outlines so the dashes and the hit area do not overlap
            // the arrowhead.
            OutlinePath.Op(path2, SKPathOp.Difference, OutlinePath);
            SelectedOutlinePath.Op(path2, SKPathOp.Difference, SelectedOutlinePath);


            // Draw arrowhead and main line
            DrawWithShadow(canvas, path2, pointPaint, Thickness / safeRadius, shadowOpacity, ShadowColor);
            DrawWithShadow(canvas, OutlinePath, outlinePaint, Thickness / safeRadius, shadowOpacity, ShadowColor);
        }
    }
    /// <summary>
    /// Builds the arrowhead triangle with its tip at end. The base is centered Thickness / 1.05
    /// back from end along the start-to-end line and spreads that amount / 1.45 to each side, at
    /// angles a quarter turn either side of the line. E.g. Thickness 20 puts the base 19.05 back,
    /// with corners 13.1 off the line.
    /// </summary>
    private List<SKPoint> GeneratePathVertices(SKPoint start, SKPoint end)
    {
        List<SKPoint> vertices = new List<SKPoint>();

        float thickness = Thickness / 1.05f;
        float width = thickness / 1.45f;

        double angle1 = Math.Atan2(end.Y - start.Y, end.X - start.X) - 1.57075; // Première orientation perpendiculaire
        double angle2 = Math.Atan2(end.Y - start.Y, end.X - start.X) + 1.57075; // Deuxième orientation perpendiculaire

        double l = (end - start).Length;
        // f is how far along from start to end the base center sits, and px, py interpolate to
        // that point.
        double f = (l - thickness) / l;
        double px = f * end.X + (1 - f) * start.X;
        double py = f * end.Y + (1 - f) * start.Y;

        vertices.Add(new SKPoint((float)(px + Math.Cos(angle1) * width), (float)(py + Math.Sin(angle1) * width)));
        vertices.Add(end);
        vertices.Add(new SKPoint((float)(px + Math.Cos(angle2) * width), (float)(py + Math.Sin(angle2) * width)));

        return vertices;
    }
}

// ------------------------------
// Logique du ViewModel (styles DrawingElementViewModel ci-dessous)
// ------------------------------
public class DashedRoundedLineArrowSymbolViewModel : DrawingSymbolViewModelBase
{
    /// <summary>
    /// Each point is stored in the element under its own string key. The setters raise
    /// PropertyChanged with the property name, which the symbol's handler matches by nameof.
    /// </summary>
    public SKPoint StartPoint
    {
        get
        {
            return Element.GetPointOrDefault("StartPoint");
        }
        set
        {
            Element.SetPoint("StartPoint", value);
            OnPropertyChanged(nameof(StartPoint));
        }
    }
    public SKPoint EndPoint
    {
        get
        {
            return Element.GetPointOrDefault("EndPoint");
        }
        set
        {
            Element.SetPoint("EndPoint", value);
            OnPropertyChanged(nameof(EndPoint));
        }
    }
    public SKPoint CenterPoint
    {
        get
        {
            return Element.GetPointOrDefault("CenterPoint");
        }
        set
        {
            Element.SetPoint("CenterPoint", value);
            OnPropertyChanged(nameof(CenterPoint));
        }
    }
    /// <summary>
    /// Stored under the Color key that the symbol's constructor checks for; unlike the points,
    /// setting it raises no PropertyChanged.
    /// </summary>
    public SKColor Color
    {
        get => Element.GetColorOrDefault("Color");
        set
        {
            Element.SetColor("Color", value);
        }
    }
    /// <summary>
    /// Wraps an existing element; every property reads from it and writes to it.
    /// </summary>
    public DashedRoundedLineArrowSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
