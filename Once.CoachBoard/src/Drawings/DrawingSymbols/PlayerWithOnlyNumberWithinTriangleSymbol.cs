/*
 * Draws a player marker as a rounded, apex-up equilateral triangle labelled with Text. The
 * triangle is filled with a vertical gradient from Color down to a half-brightness shade and
 * outlined in black or white, with an optional widening stroke while Pulsate is non-empty.
 * Settings live in the base property list and in a view model wrapping the stored element, and the
 * setters write to both so the element is kept current. Draw must run before hit testing, because
 * it records the inverted canvas matrix and builds OutlinePath, and ContainsPoint depends on both.
 * Within Draw the pulse is painted first and the triangle on top of it.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Once.CoachBoard.Drawings;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using System.ComponentModel.Design;
using System.Xml.Linq;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyNumberWithinTriangleSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Written into the Type of the element the constructor creates when no view model is passed
    /// in.
    /// </summary>
    public const string Stringdef = "PlayerWithOnlyNumberWithinTriangleSymbol";

    /// <summary>
    /// Reads from the base property list, which the constructor fills before any read. The setter
    /// also writes through to the view model so the element stores the colour.
    /// </summary>
    public SKColor Color
    {
        get => (SKColor)GetProperty(nameof(Color)).Value;
        set
        {
            SetProperty(nameof(Color), value);
            if (ViewModel != null) GetViewModel().Color = value;
        }
    }

    public SKColor BackgroundColor
    {
        get => (SKColor)GetProperty(nameof(BackgroundColor)).Value;
        set
        {
            SetProperty(nameof(BackgroundColor), value);
            if (ViewModel != null) GetViewModel().BackgroundColor = value;
        }
    }
    
    /// <summary>
    /// Radius is half the relative width. Setting 0.045 makes Size (0.09, 0.09), and reading it
    /// back gives 0.045 until Size changes.
    /// </summary>
    public double Radius
    {
        get => Size.X / 2;
        set => Size = new SKPoint((float)value * 2, (float)value * 2);
    }

    public override float Width => (float)Radius * 2;

    /// <summary>
    /// Height is widened by the canvas aspect ratio. On a 1600x900 canvas, Radius 0.045 gives Width
    /// 0.09 and Height 0.16, and both come to 144 when each axis is multiplied by its canvas
    /// dimension.
    /// </summary>
    public override float Height => ((float)Radius * 2) * CanvasSize.X / CanvasSize.Y;

    /// <summary>
    /// Position is converted to absolute coordinates and then passed through the inverted canvas
    /// matrix captured at the start of Draw. The result is the centre that the outline, gradient
    /// and text are placed around.
    /// </summary>
    public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

    private double fontSize;
    /// <summary>
    /// The view model is the source whenever one is attached. The backing field only answers before
    /// SetViewModel has run.
    /// </summary>
    public double FontSize
    {
        get => ViewModel != null ? GetViewModel().FontSize : fontSize;
        set
        {
            if (ViewModel != null)
                GetViewModel().FontSize = value;

            fontSize = value;
        }
    }

    private string text = string.Empty;

    public string Text
    {
        get => ViewModel != null ? GetViewModel().Text : text;
        set
        {
            if (ViewModel != null)
                GetViewModel().Text = value;

            text = value;
        }
    }

    private float thickness = 2;
    /// <summary>
    /// Scales with canvas width. At width 1500 and the default of 2 it returns 20, so the outline
    /// stroke of Thickness / 11 is about 1.8.
    /// </summary>
    public float Thickness { get => CanvasSize.X / 150 * thickness; set => thickness = value; }

    private string pulsate;
    public string Pulsate
    {
        get => ViewModel != null ? GetViewModel().Pulsate : pulsate;
        set
        {
            if (ViewModel != null)
                GetViewModel().Pulsate = value;

            pulsate = value;
        }
    }

    /// <summary>
    /// Rebuilt at the current centre on every draw. It stays null until the first draw, so hit
    /// tests fail before then.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    /// <summary>
    /// PulseRadius at which the pulse stroke reaches its faintest alpha, 255 - 215 = 40.
    /// </summary>
    private float maxPulseRadius = 25;
    /// <summary>
    /// Set by both outline and pulse code, and read for the gradient ends and text size.
    /// DrawTriangleWithNumber rebuilds the outline before reading it, so the value matches the
    /// current size.
    /// </summary>
    private float halfWidth;

    /// <summary>
    /// Returns null when the attached view model is of another type, and callers dereference the
    /// result without checking.
    /// </summary>
    private PlayerWithOnlyNumberWithinTriangleSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyNumberWithinTriangleSymbolViewModel;
    }

    /// <summary>
    /// The view model is attached before the properties are added and the stored values copied in,
    /// so each setter call below also writes back into the element.
    /// </summary>
    public PlayerWithOnlyNumberWithinTriangleSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;

        // Sets a default size, which the view model's stored Size replaces a few lines further
        // down.
        Radius = 0.045;

        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement
            {
                Type = Stringdef
            });

        SetViewModel(viewModel);
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(31, 95, 255))); // #1f5fff
        Properties.Add(new DrawingSymbolProperty(nameof(BackgroundColor), new SKColor(31, 95, 255))); // #1f5fff

        Position = GetViewModel().Position;
        Size = GetViewModel().Size;

        // Only a stored Color replaces the default blue. BackgroundColor, by contrast, is copied
        // unconditionally, taking whatever GetColorOrDefault yields.
        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
            Color = GetViewModel().Color;

        BackgroundColor = GetViewModel().BackgroundColor;
        Layer = GetViewModel().Layer;

        FontSize = GetViewModel().FontSize;
        // Null Text and Pulsate become empty strings, so Text.Length in the text sizing and the
        // IsNullOrEmpty check in Draw never see null.
        Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    /// <summary>
    /// The point is mapped exactly as the centre is, so it lands in the same space as OutlinePath.
    /// The result is false while no outline has been built.
    /// </summary>
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        var transformedPoint = TransformationMatrix.MapPoint(ConvertToAbsolutePoint(point));
        bool isTargetTriangle = false;

        if (OutlinePath != null && OutlinePath.Contains(transformedPoint.X, transformedPoint.Y))
        { 
            isTargetTriangle = true;
        }

        return isTargetTriangle;
    }

    /// <summary>
    /// Writes the position to the property list, the view model and Position in turn, then lets a
    /// parent symbol react to the move.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);

        var viewModel = GetViewModel();
        viewModel.Position = position;
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    /// <summary>
    /// Scales the outline about the centre so its half-width grows by PulseRadius: halfWidth 40 and
    /// PulseRadius 10 give a scale of 1.25. Alpha fades from 255 at PulseRadius 0 to 40 at
    /// maxPulseRadius, and halfway, at 12.5, it is 147.5 cast to 147.
    /// </summary>
    private void DrawPulsatingTriangle(SKCanvas canvas)
    {        
        halfWidth = AbsoluteSize.X / 2;

        // Builds the outline only if no draw has produced one yet; otherwise the existing path is
        // scaled.
        if (OutlinePath == null || OutlinePath.IsEmpty)
        {
            CreateOutlineForTriangle();
        }

        float centerX = TransformationPosition.X;
        float centerY = TransformationPosition.Y;

        float scale = 1 + PulseRadius / halfWidth;

        var expandedPath = new SKPath();
        expandedPath.AddPath(OutlinePath);
        var scaleMatrix = SKMatrix.CreateScale(scale, scale, centerX, centerY);
        expandedPath.Transform(scaleMatrix);

        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Color.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius)))),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2
        };

        canvas.DrawPath(expandedPath, paint);
    }

    private void DrawTriangleWithNumber(SKCanvas canvas)
    {
        var alpha = (byte)255;
        // The gradient's end colour halves each channel, truncating. The default (31, 95, 255)
        // becomes (15, 47, 127).
        var shadowCol = new Color(alpha, (byte)(Color.Red * 0.5), (byte)(Color.Green * 0.5), (byte)(Color.Blue * 0.5));

        // Rebuilt on every draw so the outline and halfWidth follow the current position and size.
        CreateOutlineForTriangle();

        var outlinePaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = Thickness / 11f
        };

        var fillPaint = new SKPaint
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Fill,
            Shader = SKShader.CreateLinearGradient(
                new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfWidth), 
                new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfWidth), 
                [Color, new SKColor(shadowCol.R, shadowCol.G, shadowCol.B, shadowCol.A)], 
                null, SKShaderTileMode.Clamp),
        };

        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 1 ? halfWidth * 0.8f : halfWidth * 1.14375f,
            Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf"),
        };

        canvas.DrawPath(OutlinePath, fillPaint);
        canvas.DrawPath(OutlinePath, outlinePaint);

        var text = Text;

        var bounds = new SKRect();
        paint.MeasureText(text, ref bounds);
        // MidY is negative for glyphs above the baseline, so subtracting 1.4 times it lowers the
        // baseline below the centre. Bounds from -30 to 0 give MidY -15, putting the baseline 21
        // below the centre.
        float offsetY = TransformationPosition.Y - bounds.MidY * 1.4f;

        canvas.DrawText(text, new SKPoint(TransformationPosition.X, offsetY), paint);

        // An underscore drawn at the same baseline marks 6 and 9.
        if (Text == "6" || Text == "9")
        {
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, offsetY), paint);
        }
    }

    /// <summary>
    /// Builds a triangle whose side is 2 * halfWidth and whose height is halfWidth * 1.732, split
    /// evenly above and below the centre. With halfWidth 40 the vertices are (cx, cy - 34.64) and
    /// (cx ± 40, cy + 34.64), and the corner radius is 7.2.
    /// </summary>
    private void CreateOutlineForTriangle()
    {            
        halfWidth = AbsoluteSize.X / 2;

        float cx = TransformationPosition.X;
        float cy = TransformationPosition.Y;
        float h = halfWidth * 1.732f;

        float w = halfWidth;

        var p1 = new SKPoint(cx, cy - h / 2);
        var p2 = new SKPoint(cx - w, cy + h / 2);
        var p3 = new SKPoint(cx + w, cy + h / 2);

        var r = halfWidth * 0.18f;
        var path = CreateRoundedTrianglePath(p1, p2, p3, r);
        OutlinePath = path;
    }

    /// <summary>
    /// 0.57735026 is tan 30°. At a 60° corner, an arc of radius r touches each side r / tan 30° ≈
    /// 1.732r from the vertex, so each side is trimmed by d1 at both ends. With r 7.2, d1 is about
    /// 12.47. ArcTo, using the vertex as its tangent corner, joins the trimmed ends.
    /// </summary>
    private SKPath CreateRoundedTrianglePath(SKPoint p1, SKPoint p2, SKPoint p3, float radius)
    {
        SKPoint Offset(SKPoint from, SKPoint to, float dist)
        {
            var dx = to.X - from.X;
            var dy = to.Y - from.Y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            return new SKPoint(from.X + dx / len * dist, from.Y + dy / len * dist);
        }

        var d1 = radius / 0.57735026f;

        var a1 = Offset(p1, p2, d1);
        var a2 = Offset(p2, p1, d1);
        var b1 = Offset(p2, p3, d1);
        var b2 = Offset(p3, p2, d1);
        var c1 = Offset(p3, p1, d1);
        var c2 = Offset(p1, p3, d1);

        var path = new SKPath();

        // Runs from near p1 along side p1-p2, rounds p2, then rounds p3 and p1. The final arc ends
        // back at a1, where the path starts.
        path.MoveTo(a1);
        path.LineTo(a2);
        path.ArcTo(p2, b1, radius);

        path.LineTo(b2);
        path.ArcTo(p3, c1, radius);

        path.LineTo(c2);
        path.ArcTo(p1, a1, radius);

        path.Close();
        return path;
    }

    /// <summary>
    /// Every colour property except BackgroundColor is reported as drawn. The drawing code reads
    /// only Color.
    /// </summary>
    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return propertyName != nameof(BackgroundColor);
    }

    /// <summary>
    /// The inverse is captured before the rotation, so centres mapped through it ignore Rotation.
    /// The rotation applied afterwards turns both the pulse and the triangle about
    /// AbsolutePosition.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        if (!string.IsNullOrEmpty(Pulsate))
            DrawPulsatingTriangle(canvas);

        DrawTriangleWithNumber(canvas);
    }
}
