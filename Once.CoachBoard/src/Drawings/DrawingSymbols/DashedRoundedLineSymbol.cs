/*
 * Draws a dashed quadratic curve from StartPoint, bent by the CenterPoint control point, toward
 * EndPoint, with no arrowhead, and answers hit tests against it. Point and color values are kept
 * in a DashedRoundedLineSymbolViewModel over a DBDrawingElement, and the symbol's properties read
 * from it and write through to it. Three child handles, indexed start, end, center, stay in step
 * with those points through OnChildUpdated and the view model's PropertyChanged. Draw builds the
 * outline paths and stores the matrix that ContainsPoint needs, so hit tests report false until
 * Draw has run once.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class DashedRoundedLineSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Written into DBDrawingElement.Type when the constructor creates a fresh element.
    /// </summary>
    public const string Stringdef = nameof(DashedRoundedLineSymbol);

    /// <summary>
    /// Base width; Thickness scales it by a factor taken from the canvas width.
    /// </summary>
    private float thickness = 2f;

    /// <summary>
    /// Used only while ViewModel is null; otherwise the getters read the view model and the setters
    /// write both.
    /// </summary>
    private SKPoint startPoint;
    private SKPoint endPoint;
    private SKPoint centerPoint;

    public DashedRoundedLineSymbolViewModel GetViewModel()
    {
        return ViewModel as DashedRoundedLineSymbolViewModel;
    }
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
    public SKPoint CenterPoint
    {
        get => ViewModel != null ? GetViewModel().CenterPoint : centerPoint;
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
    /// Kept in the base Properties list, so the constructor's default entry must exist before the
    /// first read; the setter mirrors the value into the view model.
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
    /// Rebuilt on each Draw and null before the first: the dash outline that is drawn, and the
    /// full-width outline used for hit testing.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    private SKPath SelectedOutlinePath { get; set; }
    /// <summary>
    /// Recomputed on every read, e.g. CanvasSize.X 1500 gives 1500 / 150 × 2 = 20.
    /// </summary>
    private float Thickness
    {
        get => ((CanvasSize.X / 150f) * thickness);
        set => thickness = value;

    }
    /// <summary>
    /// Draw replaces this for the listed colors and for white; other colors keep the last value
    /// written.
    /// </summary>
    private SKColor ShadowColor = new SKColor(0, 0, 0, 120); // Ombre noire semi-transparente
    /// <summary>
    /// The view model is attached and Color's white default is added before any read. The handler
    /// is subscribed while Children is empty, so the self-assignments below, which write the values
    /// back to the element and raise PropertyChanged, stop at the guard in OnPropertyChanged. The
    /// element's Color is used only when it already has that key.
    /// </summary>
    public DashedRoundedLineSymbol(DrawingSymbolViewModelBase viewModel = null)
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

        // Première extrémité
        DrawingSymbol start = new DrawingSymbol
        {
            Position = StartPoint,
            ParentSymbol = this
        };
        // Indexes 0 start, 1 end, 2 center are what OnPropertyChanged and OnChildUpdated rely on.
        Children.Add(start);

        // Deuxième extrémité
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
    /// Moves the handle that matches a changed point; it does nothing until the constructor has
    /// added the handles.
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
    /// Pushes a dragged handle's position into the matching point, which stores it in the element
    /// and raises PropertyChanged back to the same handle.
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
    /// The query point is mapped into the space of the Draw paths. Being within 20 units of any of
    /// the three control points counts as a hit; otherwise the point must lie inside the full-width
    /// outline.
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
    /// Changes only Position, not the three points.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        Position = position;
    }
    public override void Draw(SKCanvas canvas)
    {
        // Inverse of the canvas matrix: drawing at inverse-mapped points puts each one at its
        // ConvertToAbsolutePoint position on the device, and ContainsPoint reuses the stored copy.
        TransformationMatrix = canvas.TotalMatrix.Invert();

        SKMatrix inverseMatrix = canvas.TotalMatrix.Invert();
        var localStart = inverseMatrix.MapPoint(ConvertToAbsolutePoint(StartPoint));
        var localEnd = inverseMatrix.MapPoint(ConvertToAbsolutePoint(EndPoint));
        var localControl = inverseMatrix.MapPoint(ConvertToAbsolutePoint(CenterPoint));

        // Channels scaled to 75% and truncated, e.g. 201 gives 150.
        var darkerColor = Avalonia.Media.Color.FromArgb(255, (byte)(Color.Red * 0.75f), (byte)(Color.Green * 0.75f), (byte)(Color.Blue * 0.75f));

        var safeRadius = 0f;

        var shadowOpacity = 3.8f;
        SKColor color1 = Color;
        SKColor color2 = new SKColor(darkerColor.R, darkerColor.G, darkerColor.B, darkerColor.A);
        // Picks the shadow blur divisor and alpha: 7.2 for the three listed colors, 4 for white,
        // 5.5 otherwise, so Thickness 20 gives a blur of 20 / 5.5 ≈ 3.6 in the last case.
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

        // Width Thickness / 5.8 for the listed colors, else Thickness / 7; dashes of Thickness/4
        // on and Thickness/2 off, e.g. 5 and 10 at Thickness 20.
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

        // Stroke only, at the dash stroke width, so the dash shapes in OutlinePath come out
        // outlined rather than filled.
        SKPaint pointPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,

            StrokeWidth = Thickness / ((Color == new SKColor(0, 0, 0, 255)) || (Color == new SKColor(39, 40, 41, 255)) || (Color == new SKColor(0, 32, 96, 255)) ? 5.8f : 7f),
        };
        // Solid full-width stroke used only to build the hit-test outline.
        SKPaint solidPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,

            StrokeWidth = Thickness,
            StrokeCap = SKStrokeCap.Round,
        };
        // The curve stops 0.6 × Thickness short of EndPoint along the control-to-end direction,
        // e.g. length 100 at Thickness 20 ends 88 units from the control point. A zero length
        // leaves the end on the control point.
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

            // Both are fill paths of the curve: the dash shapes for drawing, and the solid band
            // for ContainsPoint.
            OutlinePath = strokePaint.GetFillPath(path);
            SelectedOutlinePath = solidPaint.GetFillPath(path);
            // Draw main line
            DrawWithShadow(canvas, OutlinePath, pointPaint, Thickness / safeRadius, shadowOpacity, ShadowColor);
        }
    }
}

// ------------------------------
// Logique du ViewModel (styles DrawingElementViewModel ci-dessous)
// ------------------------------
public class DashedRoundedLineSymbolViewModel : DrawingSymbolViewModelBase
{
    /// <summary>
    /// Stored under string keys in the element; the setter's nameof must match the checks in the
    /// symbol's OnPropertyChanged.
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
    /// The setter raises no PropertyChanged, so the symbol's handler never sees color changes.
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
    /// All properties read from and write to the wrapped element.
    /// </summary>
    public DashedRoundedLineSymbolViewModel(DBDrawingElement element)
    {
        Element = element;
    }
}
