/*
 * Draws a player marker as a rounded rectangle holding Text, filled with a vertical gradient from
 * Color to a half-brightness shade and outlined in black or white. With IsAutoFontSize off, each
 * draw resizes the rectangle to the measured text plus padding; with it on, the font is shrunk or
 * grown to fit the current size. A non-empty Pulsate adds a rounded-rectangle stroke that widens
 * and fades with PulseRadius. Settings are mirrored between the base property list and a view
 * model over the stored element. Hit testing uses the outline built by the latest draw.
 */
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

public class PlayerWithOnlyTextSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Written into the Type of the element the constructor creates when no view model is passed
    /// in.
    /// </summary>
    public const string Stringdef = "PlayerWithOnlyTextSymbol";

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
    /// Radius is half the relative width. The default of 0.045 gives Size (0.09, 0.09).
    /// </summary>
    public double Radius
    {
        get => Size.X / 2;
        set => Size = new SKPoint((float)value * 2, (float)value * 2);
    }

    public override float Width => (float)Radius * 2;

    /// <summary>
    /// On a 1600x900 canvas, Radius 0.045 gives Width 0.09 and Height 0.16, both 144 when each axis
    /// is multiplied by its canvas dimension.
    /// </summary>
    public override float Height => ((float)Radius * 2) * CanvasSize.X / CanvasSize.Y;

    public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

    private double fontSize;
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

    /// <summary>
    /// Rebuilt on every draw and null until the first one, so ContainsPoint returns false before
    /// then.
    /// </summary>
    private SKPath OutlinePath { get; set; }
    /// <summary>
    /// PulseRadius at which the pulse alpha reaches its floor of 40.
    /// </summary>
    private float maxPulseRadius = 25;
    private float thickness = 2;
    /// <summary>
    /// Scales with canvas width. At width 1500 and the default of 2 it is 20, giving an outline
    /// stroke near 1.8.
    /// </summary>
    public float Thickness { get => CanvasSize.X / 150 * thickness; set => thickness = value; }

    /// <summary>
    /// Returns null when the attached view model is of another type.
    /// </summary>
    private PlayerWithOnlyTextSymbolViewModel GetViewModel()
    {
        return ViewModel as PlayerWithOnlyTextSymbolViewModel;
    }

    /// <summary>
    /// The view model is attached before the properties are added and the stored values copied, so
    /// each setter writes through to the element.
    /// </summary>
    public PlayerWithOnlyTextSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;

        Radius = 0.045;

        if (viewModel == null)
            viewModel = CreateDrawingElementViewModel(new DBDrawingElement
            {
                Type = Stringdef
            });

        SetViewModel(viewModel);
        // Both colours default to white, which makes the text and outline black.
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(255, 255, 255)));
        Properties.Add(new DrawingSymbolProperty(nameof(BackgroundColor), new SKColor(255, 255, 255)));

        Position = GetViewModel().Position;
        Size = GetViewModel().Size;
        Layer = GetViewModel().Layer;

        // Each colour replaces its white default only when the element stores it.
        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
            Color = GetViewModel().Color;

        if (GetViewModel().Element.Properties.ContainsKey(nameof(BackgroundColor)))
            BackgroundColor = GetViewModel().BackgroundColor;

        FontSize = GetViewModel().FontSize;
        // Null Text and Pulsate become empty strings before any measuring or drawing uses them.
        Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    /// <summary>
    /// The point is mapped through the same matrix as the centre, so it is compared in the
    /// outline's space.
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
    /// Updates the property list, the view model and Position, then notifies any parent symbol.
    /// </summary>
    public override void UpdatePosition(SKPoint position)
    {
        SetProperty(nameof(Position), position);

        var viewModel = GetViewModel();
        viewModel.Position = position;
        Position = position;

        ParentSymbol?.OnChildUpdated(this);
    }

    public override bool IsColorPropertyDrawn(string propertyName)
    {
        return propertyName != nameof(BackgroundColor);
    }

    /// <summary>
    /// The inverse matrix is captured before rotating, and the pulse is drawn before the rectangle
    /// so the rectangle covers it.
    /// </summary>
    public override void Draw(SKCanvas canvas)
    {
        TransformationMatrix = canvas.TotalMatrix.Invert();

        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);
        if (!string.IsNullOrEmpty(Pulsate))
            DrawPulsatingRectangle(canvas);

        DrawRectangleWithNumber(canvas);
    }

    /// <summary>
    /// Measures the text at maxFontSize and scales by the tighter of the two ratios, then keeps a
    /// 0.85 margin. With maxFontSize 40, bounds of 100x30 and a box of 80x60, the scale is min(0.8,
    /// 2) = 0.8, giving 40 * 0.8 * 0.85 = 27.2.
    /// </summary>
    private float CalculateAutoFitFontSize(string text, float maxWidth, float maxHeight, float maxFontSize)
    {
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf"),
            TextSize = maxFontSize,
        };

        var bounds = new SKRect();
        paint.MeasureText(text, ref bounds);

        float scaleX = maxWidth / bounds.Width;
        float scaleY = maxHeight / bounds.Height;

        float scale = Math.Min(scaleX, scaleY);

        return maxFontSize * scale * 0.85f;
    }

    /// <summary>
    /// AbsoluteSize is the full rectangle, centred on TransformationPosition. The corner radius is
    /// 0.35 of the smaller half-extent, so a 120x60 size gives 10.5.
    /// </summary>
    private void CreateOutlineForRectangle(SKPaint textPaint = null)
    {
        float width = AbsoluteSize.X / 2;
        float height = AbsoluteSize.Y / 2;

        float left = TransformationPosition.X - width;
        float top = TransformationPosition.Y - height;
        var rect = new SKRect(left, top, left + width * 2, top + height * 2);

        float radius = Math.Min(width, height) * 0.35f;

        var path = new SKPath();
        path.AddRoundRect(rect, radius, radius);

        OutlinePath = path;
    }

    /// <summary>
    /// A Color matching either listed blue pulses in pure blue, and any other colour pulses in
    /// Color. The box grows by PulseRadius on every side and its corner radius by half that.
    /// Half-extents of 60 and 30 with PulseRadius 10 give a 140x80 box with corners of 15.5.
    /// </summary>
    private void DrawPulsatingRectangle(SKCanvas canvas)
    {
        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == new SKColor(31, 95, 255) || Color == new SKColor(0,112,192) ? SKColors.Blue.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius)))) : Color.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius)))),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2
        };

        float halfWidth = AbsoluteSize.X / 2;
        float halfHeight = AbsoluteSize.Y / 2;

        float width = halfWidth * 2 + PulseRadius * 2;
        float height = halfHeight * 2 + PulseRadius * 2;

        float left = TransformationPosition.X - width / 2;
        float top = TransformationPosition.Y - height / 2;

        var rect = new SKRect(left, top, left + width, top + height);

        float cornerRadius = Math.Min(halfWidth, halfHeight) * 0.35f + PulseRadius * 0.5f;

        canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, paint);
    }

    /// <summary>
    /// The order matters: choose the font size, resize to the text when auto-fit is off, then build
    /// the outline from the new size before filling, stroking and writing text.
    /// </summary>
    private void DrawRectangleWithNumber(SKCanvas canvas)
    {
        float halfWidth = AbsoluteSize.X / 2;
        float halfHeight = AbsoluteSize.Y / 2;
        var alpha = (byte)255;
        // The gradient's end colour halves each channel, truncating; white becomes (127, 127,
        // 127).
        var shadowCol = new Color(alpha, (byte)(Color.Red * 0.5), (byte)(Color.Green * 0.5), (byte)(Color.Blue * 0.5)); 

        float fontSize = (float)FontSize;

        // Auto-fit uses FontSize as the reference size and fits the text inside the current full
        // width and height.
        if (IsAutoFontSize)
        {
            fontSize = CalculateAutoFitFontSize(Text, halfWidth * 2, halfHeight * 2, (float)FontSize);
        }

        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = fontSize,
            Typeface = BitmapExtensions.GetTypeface(this.GetType(), "DINNextLTPro-Heavy.ttf"),
        };

        // Without auto-fit, the rectangle adopts the text's measured size plus padding.
        if (!IsAutoFontSize)
            UpdateRectangleFromText(paint);

        CreateOutlineForRectangle(paint);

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
            Style = SKPaintStyle.Fill,
            Shader = SKShader.CreateLinearGradient(
                        new SKPoint(TransformationPosition.X, TransformationPosition.Y - halfHeight),
                        new SKPoint(TransformationPosition.X, TransformationPosition.Y + halfHeight),
                        [Color, new SKColor(shadowCol.R, shadowCol.G, shadowCol.B, shadowCol.A)],
                        null, SKShaderTileMode.Clamp),
        };

        canvas.DrawPath(OutlinePath, fillPaint);
        canvas.DrawPath(OutlinePath, outlinePaint);

        var bounds = new SKRect();
        paint.MeasureText(Text, ref bounds);
        float x = TransformationPosition.X;
        // Subtracting MidY centres the glyph bounds vertically. Bounds from -30 to 0 put the
        // baseline 15 below the centre.
        float y = TransformationPosition.Y - bounds.MidY;

        canvas.DrawText(Text, x, y, paint);

        // An underscore a quarter of halfHeight below the text marks 6 and 9.
        if (Text == "6" || Text == "9")
        {
            canvas.DrawText("_", x, y + halfHeight * 0.25f, paint);
        }
    }

    /// <summary>
    /// Adds 20 to each measured dimension, which is 10 on each side. Text bounds of 52x30 yield an
    /// AbsoluteSize of 72x50.
    /// </summary>
    private void UpdateRectangleFromText(SKPaint textPaint)
    {
        var bounds = new SKRect();
        textPaint.MeasureText(Text, ref bounds);

        float paddingX = 20f;
        float paddingY = 20f;

        float newWidth = bounds.Width + paddingX;
        float newHeight = bounds.Height + paddingY;

        AbsoluteSize = new SKPoint(newWidth, newHeight);
    }
}
