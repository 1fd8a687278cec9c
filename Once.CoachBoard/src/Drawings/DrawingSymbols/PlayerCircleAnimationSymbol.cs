/*
 * Draws an animated player marker: a filled ring with borders, a glow, four rotating dots, an
 * intro sweep effect, an optional pulsing ring and a centered label. The three colors live in the
 * base Properties list, while pulse type, font size and text live in the view model's element,
 * with a local field as fallback when no view model is set. Setters write to both places so the
 * stored element stays in step. Each frame Draw records the inverse canvas matrix, rotates the
 * canvas, then calls DrawPulsatingRing, DrawAnimation and DrawNumber in that order. DrawAnimation
 * also rebuilds outlinePath, which ContainsPoint uses, so hit tests fail until the first Draw.
 */
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Helper;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.DrawingSymbols;

/// <summary>
/// Represents a drawing symbol with an animated player circle.
/// </summary>
public class PlayerCircleAnimationSymbol : DrawingSymbol, IDrawingSymbol
{
    /// <summary>
    /// Identifier.
    /// </summary>
    public const string Stringdef = "PlayerCircleAnimationSymbol";

    private string pulsate;
    private double fontSize;
    /// <summary>
    /// Circle outline of the last drawn frame, set by DrawAnimation and read by ContainsPoint; null
    /// until the first Draw.
    /// </summary>
    private SKPath outlinePath;
    private string text = string.Empty;
    /// <summary>
    /// Relative outline thickness, scaled by canvas width in the Thickness getter.
    /// </summary>
    private float thickness = 2;
    /// <summary>
    /// PulseRadius at which the pulsing ring reaches its lowest alpha, 255 − 215 = 40.
    /// </summary>
    private float maxPulseRadius = 25;
    /// <summary>
    /// Half the absolute symbol width, recomputed in DrawPulsatingRing and DrawNumber before each
    /// use.
    /// </summary>
    private float halfWidth;

    /// <inheritdoc />
    public override bool Animates => true;

    /// <summary>
    /// Gets the viewmodel as <see cref="PlayerCircleAnimationSymbolViewModel"/>.
    /// </summary>
    /// <returns>Returns the viewmodel as <see cref="PlayerCircleAnimationSymbolViewModel"/> if the viewmodel is set; otherwise, null.</returns>
    private PlayerCircleAnimationSymbolViewModel GetViewModel() => ViewModel as PlayerCircleAnimationSymbolViewModel;

    /// <summary>
    /// Gets or sets the color of the symbol.
    /// </summary>
    public SKColor Color
    {
        // Reads the entry registered in Properties by the constructor; the cast needs that entry
        // to exist, which is why the constructor adds the defaults before any color is read.
        get => (SKColor)GetProperty(nameof(Color)).Value;
        set
        {
            // Stores the value locally first, then mirrors it into the view model's element so the
            // change is kept with the drawing.
            SetProperty(nameof(Color), value);
            if (ViewModel != null)
                GetViewModel().Color = value;
        }
    }

    /// <summary>
    /// Gets or sets the color of the symbol background.
    /// </summary>
    public SKColor BackgroundColor
    {
        get => (SKColor)GetProperty(nameof(BackgroundColor)).Value;
        set
        {
            SetProperty(nameof(BackgroundColor), value);
            if (ViewModel != null)
                GetViewModel().BackgroundColor = value;
        }
    }

    /// <summary>
    /// Gets or sets the fill color of the symbol.
    /// </summary>
    public SKColor FillColor
    {
        get => (SKColor)GetProperty(nameof(FillColor)).Value;
        set
        {
            SetProperty(nameof(FillColor), value);
            if (ViewModel != null)
                GetViewModel().FillColor = value;
        }
    }

    /// <summary>
    /// Gets or sets the pulse type. e.g. "outer"/"all".
    /// </summary>
    public string Pulsate
    {
        // With a view model the element value wins, and the field only serves symbols without one;
        // an empty string turns the pulsing ring off in Draw.
        get => ViewModel != null ? GetViewModel().Pulsate : pulsate;
        set
        {
            if (ViewModel != null)
                GetViewModel().Pulsate = value;
            pulsate = value;
        }
    }

    /// <summary>
    /// Gets or sets the font size of associated text.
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

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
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
    /// Gets or sets the circle's radius.
    /// </summary>
    public double Radius
    {
        // Radius and Size are one value: setting Radius 10 gives Size (20, 20), and reading it
        // back halves Size.X.
        get => Size.X / 2;
        set => Size = new((float)value * 2, (float)value * 2);
    }

    /// <inheritdoc />
    public override float Width => (float)Size.X;

    /// <inheritdoc />
    public override float Height => (float)Radius * 2 * CanvasSize.X / CanvasSize.Y;

    /// <summary>
    /// Gets the transformed center.
    /// </summary>
    public SKPoint TransformationPosition => TransformationMatrix.MapPoint(ConvertToAbsolutePoint(Position));

    /// <summary>
    /// Gets the transformed radius.
    /// </summary>
    public double TransformedRadius => ConvertToAbsolutePoint(new SKPoint((float)Radius, 0)).X * 1.2;

    /// <summary>
    /// Gets or sets the outline thickness.
    /// </summary>
    public float Thickness
    {
        // Scales the stored thickness by canvas width: a canvas 1500 wide with the default 2 gives
        // 1500 / 150 × 2 = 20.
        get => (CanvasSize.X / 150) * thickness;
        set => thickness = value;
    }

    /// <inheritdoc />
    public override void SetCurrentAnimationIndex(int index)
    {
        // Only stores the index; DrawAnimation reads it, where indices 1 and 2 show the full ring
        // at once and index 1 also skips the specular sweep.
        AnimationIndex = index;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlayerCircleAnimationSymbol"/> class.
    /// </summary>
    /// <param name="viewModel">View model that should be associated with the symbol.</param>
    public PlayerCircleAnimationSymbol(DrawingSymbolViewModelBase viewModel = null)
    {
        RequiresMatrixTransform = false;
        IsPlayerSymbol = true;
        if (viewModel == null)
        {
            // Without a view model a new element typed with Stringdef is created, so the code
            // below always has a view model to read from.
            DBDrawingElement element = new()
            {
                Type = Stringdef
            };
            viewModel = CreateDrawingElementViewModel(element);
        }

        SetViewModel(viewModel);
        // The defaults are registered after SetViewModel but before any color is read or written,
        // since the color getters and setters look these entries up.
        Properties.Add(new DrawingSymbolProperty(nameof(Color), new SKColor(31, 95, 255)));
        Properties.Add(new DrawingSymbolProperty(nameof(BackgroundColor), new SKColor(255, 255, 255)));
        Properties.Add(new DrawingSymbolProperty(nameof(FillColor), new SKColor(255, 255, 255)));
        Position = GetViewModel().Position;
        Size = GetViewModel().Size;
        Layer = GetViewModel().Layer;
        // Color and FillColor keep their defaults unless the element stores them, whereas
        // BackgroundColor is always taken from the element's value or its default.
        if (GetViewModel().Element.Properties.ContainsKey(nameof(Color)))
            Color = GetViewModel().Color;
        BackgroundColor = GetViewModel().BackgroundColor;
        if (GetViewModel().Element.Properties.ContainsKey(nameof(FillColor)))
            FillColor = GetViewModel().FillColor;
        FontSize = GetViewModel().FontSize;
        // Nulls become empty strings, so Draw can test Pulsate and DrawNumber can read
        // Text.Length.
        Text = GetViewModel().Text == null ? string.Empty : GetViewModel().Text;
        Pulsate = GetViewModel().Pulsate == null ? string.Empty : GetViewModel().Pulsate;
    }

    /// <inheritdoc />
    public override bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
    {
        // The point is converted to absolute coordinates and compared with the bounds of the last
        // drawn circle, mapped back with the inverse of TransformationMatrix; the bounding
        // rectangle is used in either case of useBoundingBoxOnly.
        SKPoint transformedPoint = ConvertToAbsolutePoint(point);
        if (outlinePath != null)
        {
            SKRect transformedRect = outlinePath.Bounds;
            SKRect rect = TransformationMatrix
                .Invert()
                .MapRect(transformedRect);

            return rect.Contains(transformedPoint);
        }

        // No hit before the first Draw, since outlinePath is still null.
        return false;
    }

    /// <inheritdoc />
    public override void UpdatePosition(SKPoint position)
    {
        // Writes the position to the symbol property, the view model and Position, then lets the
        // parent react to the move.
        SetProperty(nameof(Position), position);
        GetViewModel().Position = position;
        Position = position;
        ParentSymbol?.OnChildUpdated(this);
    }

    /// <inheritdoc />
    public override void Draw(SKCanvas canvas)
    {
        // Records the inverse of the canvas matrix before the rotation; TransformationPosition and
        // ContainsPoint both rely on it.
        TransformationMatrix = canvas.TotalMatrix.Invert();
        canvas.RotateDegrees((float)Rotation, AbsolutePosition.X, AbsolutePosition.Y);

        if (!string.IsNullOrEmpty(Pulsate))
            DrawPulsatingRing(canvas);

        // The call order sets the stacking: the ring goes below, the animated circle over it and
        // the label on top.
        DrawAnimation(canvas);

        DrawNumber(canvas);
    }

    /// <summary>
    /// Draws the pulsating ring.
    /// </summary>
    /// <param name="canvas">Canvas to draw on.</param>
    private void DrawPulsatingRing(SKCanvas canvas)
    {
        // Alpha falls linearly with PulseRadius: 0 gives 255, 12.5 gives 255 − 107.5 ≈ 147 and 25
        // gives 40; the two listed blues are drawn as plain blue.
        SKPaint pulseStrokePaint = new()
        {
            IsAntialias = true,
            Color = Color == new SKColor(31, 95, 255) || Color == new SKColor(0, 112, 192)
                   ? SKColors.Blue.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius))))
                   : Color.WithAlpha((byte)(255 - (215 * (PulseRadius / maxPulseRadius)))),
            Style = SKPaintStyle.StrokeAndFill,
            StrokeWidth = 2,
        };

        // The ring starts at 78% of the half width and grows by PulseRadius; an absolute width of
        // 60 gives a base radius of 23.4.
        halfWidth = AbsoluteSize.X / 2;
        canvas.DrawCircle(
            cx: TransformationPosition.X,
            cy: TransformationPosition.Y,
            radius: (halfWidth * 0.78f) + PulseRadius,
            paint: pulseStrokePaint);
    }

    /// <summary>
    /// Draws the main animation.
    /// </summary>
    /// <param name="canvas">Canvas to draw on.</param>
    private void DrawAnimation(SKCanvas canvas)
    {
        int frame = AnimationFrame;
        // Half of each channel of Color at full opacity gives the darker glow fill drawn inside
        // the ring.
        Color convertedColor = new((byte)255, (byte)(Color.Red * 0.5f), (byte)(Color.Green * 0.5f), (byte)(Color.Blue * 0.5f));
        // The center is mapped through the inverse of the current, already rotated canvas matrix,
        // so the circles line up with the absolute position.
        SKPoint center = canvas.TotalMatrix.Invert().MapPoint(AbsolutePosition);
        double originalRadius = TransformedRadius;
        double radius = originalRadius;

        float introProgress = 1;
        // Traced with IntroAnimationFramesDuration 40: introAnimationFrames is 30 and
        // outroIntroAnimationFrame is 9. Frames 0 to 9 give progress 0, frames 10 to 39 give
        // (frame − 8) / 30, from 2/30 up to 31/30, and frames from 40 on keep 1.
        int introAnimationFrames = (int)(IntroAnimationFramesDuration * 0.75);
        int outroIntroAnimationFrame = IntroAnimationFramesDuration - introAnimationFrames - 1;
        if (frame < introAnimationFrames)
            introProgress = 0;

        if (frame > outroIntroAnimationFrame && frame < IntroAnimationFramesDuration)
        {
            float animationFrame = 1f / introAnimationFrames * Math.Max(0, frame - outroIntroAnimationFrame + 1);
            introProgress = animationFrame;
        }

        // Values above 0.99 and animation indices 1 and 2 snap to 1, so the ring is drawn at full
        // radius.
        float backgroundAnimationProgress = InCubic(introProgress);
        if (AnimationIndex == 1 || AnimationIndex == 2 || backgroundAnimationProgress > 0.99)
            backgroundAnimationProgress = 1;

        radius *= backgroundAnimationProgress;

        // Color background
        SKPaint colorPaint = new()
        {
            IsAntialias = true,
            Color = FillColor,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)radius * 0.1f,
            StrokeMiter = 5,
        };

        // The hit-test outline follows the current radius, which may still be growing.
        canvas.DrawCircle(center.X, center.Y, (float)radius, colorPaint);
        outlinePath = new SKPath();
        outlinePath.AddCircle(center.X, center.Y, (float)radius);

        // Darker border
        BackgroundColor.ToHsl(out float h, out float s, out float l);
        // The border reuses the background hue and saturation with lightness divided by 1.3 (90
        // becomes about 69) and keeps the background alpha.
        SKColor gray = SKColor.FromHsl(h, s, l / 1.3f);
        SKPaint borderPaint = new()
        {
            IsAntialias = true,
            Color = gray.WithAlpha(BackgroundColor.Alpha),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)radius * 0.05f,
        };

        canvas.DrawCircle(center.X, center.Y, (float)radius, borderPaint);

        // Glow outer
        SKPaint glowOuter = new()
        {
            IsAntialias = true,
            Color = new(convertedColor.R, convertedColor.G, convertedColor.B, convertedColor.A),
            Style = SKPaintStyle.Fill,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 1),
        };
        canvas.DrawCircle(center.X, center.Y, (float)radius * 0.8f, glowOuter);

        // Colored border
        SKPaint strokePaint = new()
        {
            IsAntialias = true,
            Color = Color,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)radius * 0.05f,
        };
        // Two thin colored rings at 70% and 80% of the radius frame the glow.
        canvas.DrawCircle(center.X, center.Y, (float)radius * 0.7f, strokePaint);
        canvas.DrawCircle(center.X, center.Y, (float)radius * 0.8f, strokePaint);

        // Cross animation
        SKPaint animPaint = new()
        {
            IsAntialias = true,
            Color = FillColor,
            Style = SKPaintStyle.Fill,
            MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 1),
        };

        // The modulo applies after the division, so the eased input is frame / 30 (frame 15 gives
        // 0.5). animRadius is at least 0.1, and a progress of 0.75 gives 1.5 / 10 = 0.15 of the
        // radius.
        float scaleAnimProgress = InOutSine((1f / 30) * frame % 30);
        float animRadius = Math.Max(1, (2 * scaleAnimProgress)) / 10;
        float dist = (float)radius * 0.9f;
        SKPoint[] points = new SKPoint[]
        {
            new SKPoint(dist, 0),
            new SKPoint(0, dist),
            new SKPoint(-dist, 0),
            new SKPoint(0, -dist),
        };
        // Four dots at 90% of the radius rotate 6 degrees per frame, so frame 10 turns them by 60
        // degrees; Save and Restore keep this rotation off the later drawing.
        float offset = (3 * frame) * 2;
        canvas.Save();
        canvas.RotateDegrees(offset, center.X, center.Y);
        foreach (var point in points)
            canvas.DrawOval(center.X + point.X, center.Y + point.Y, (float)radius * animRadius, (float)radius * animRadius, animPaint);
        canvas.Restore();

        // Specular effect
        float specularAnimFrame = 1f / introAnimationFrames * Math.Min(introAnimationFrames, frame);
        // With introAnimationFrames 30, the first value rises over frames 0–30, the outro over
        // 30–60 and the start over 15–45; at frame 15 they are 0.5, 0 and 0.
        float specularAnimFrameOutro = 1f / introAnimationFrames * Math.Max(0, frame - introAnimationFrames);
        float specularAnimFrameStart = 1f / introAnimationFrames * Math.Min(introAnimationFrames, Math.Max(0, frame - (introAnimationFrames / 2)));

        // Index 1 sets all three to their end, so the early return below skips the specular
        // effect.
        if (AnimationIndex == 1)
        {
            specularAnimFrame = 1;
            specularAnimFrameOutro = 1;
            specularAnimFrameStart = 1;
        }

        float firstHalfSpecularAnimProgress = InOutCubic(specularAnimFrame);
        float specularAnimProgress = OutCubic(specularAnimFrameOutro);
        float startSpecularAnimProgress = InOutCubic(specularAnimFrameStart);

        // Once all three are done nothing more is drawn this frame; with 30 intro frames this
        // holds from frame 60.
        if (firstHalfSpecularAnimProgress > 0.99 && specularAnimProgress > 0.99 && startSpecularAnimProgress > 0.99)
            return;

        // The colored specular circle starts 400 units above the center and slides down as the
        // first value grows. It fades from the color's own alpha to zero while its vertical blur
        // shrinks, capped at 100.
        float starttextPosYOffset = -400f + (firstHalfSpecularAnimProgress * 400);
        float blurpointX = 2 + (specularAnimProgress * 40);
        float blurpointY = 2 + ((1 - firstHalfSpecularAnimProgress) * 120) + (specularAnimProgress * 40);
        byte alpha = (byte)(255 * (1 - firstHalfSpecularAnimProgress) * (1f / 255f * Color.Alpha));
        SKPaint specularPaintColored = new()
        {
            Color = Color.WithAlpha(Math.Max((byte)0, alpha)),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)originalRadius * 0.2f,
            ImageFilter = SKImageFilter.CreateBlur(sigmaX: blurpointX, sigmaY: Math.Min(100, blurpointY), tileMode: SKShaderTileMode.Decal),
        };
        canvas.DrawCircle(center.X, center.Y + starttextPosYOffset, (float)originalRadius, specularPaintColored);

        // Second stop: the expanding blurred halo is drawn only while the start value is at most
        // 0.99.
        if (startSpecularAnimProgress > 0.99)
            return;

        byte alpha2 = (byte)Math.Max(0, 255 * (1 - startSpecularAnimProgress));
        SKPaint backgroundofcirclePaint = new()
        {
            Color = Color.WithAlpha(alpha2),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)originalRadius * 0.5f,
            ImageFilter = SKImageFilter.CreateBlur(50, 50, SKShaderTileMode.Decal),
        };
        // The halo grows toward twice the full radius as the start value approaches 1, and its
        // alpha fades at the same pace.
        canvas.DrawCircle(center.X, center.Y, (float)originalRadius * startSpecularAnimProgress * 2, backgroundofcirclePaint);
    }

    /// <summary>
    /// Draws the number.
    /// </summary>
    /// <param name="canvas">Canvas to draw on.</param>
    private void DrawNumber(SKCanvas canvas)
    {
        // Text size is the half width for labels longer than two characters, else 1.3 times it;
        // the text is black on a pure white symbol and white otherwise.
        halfWidth = AbsoluteSize.X / 2;

        SKPaint numberPaint = new()
        {
            IsAntialias = true,
            Color = Color == SKColors.White ? SKColors.Black : SKColors.White,
            TextAlign = SKTextAlign.Center,
            FilterQuality = SKFilterQuality.High,
            TextSize = Text.Length > 2 ? halfWidth : halfWidth * 1.3f,
        };

        numberPaint.Typeface = BitmapExtensions.GetTypeface(GetType(), "DINNextLTPro-Heavy.ttf");
        // The baseline sits FontSize / 2 below the center.
        canvas.DrawText(Text, new SKPoint(TransformationPosition.X, TransformationPosition.Y + (float)FontSize / 2), numberPaint);

        // An underline under 6 and 9 lets them be told apart when the symbol is rotated.
        if (Text == "6" || Text == "9")
            canvas.DrawText("_", new SKPoint(TransformationPosition.X, TransformationPosition.Y + (halfWidth / 1.9f)), numberPaint);
    }
}
