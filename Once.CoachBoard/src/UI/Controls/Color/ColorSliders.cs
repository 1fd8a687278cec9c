/*
 * Draws a horizontal slider strip with SkiaSharp and turns left-button presses and drags on it
 * into a colour. ColorSliderBase maps a pointer x to a fraction 0..1 inside the horizontal
 * margins, asks the subclass's ColorAt for the colour there, stores it and raises ColorChange.
 * Rendering draws the subclass's strip and a round cursor at the subclass's Fraction. HueSlider
 * changes only the hue and TransparencySlider only the alpha, each keeping the other components of
 * the current colour. The width used to map pointer positions is the one recorded by the latest
 * Render.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls.Color;

/// <summary>
/// A horizontal Skia-drawn slider strip with a round cursor, shared by the hue and the
/// transparency slider of ColorControl. The strip is inset by MargineHorizontal/MargineVertical,
/// as ColorPickerSpectrum insets its area by Margine.
/// </summary>
public abstract class ColorSliderBase : UserControl
{
    /// <summary>
    /// The colour starts as opaque red until a host sets HsvColor.
    /// </summary>
    private HsvColor hsvColor = new HsvColor(Colors.Red);
    private bool isPointerPressed;
    /// <summary>
    /// Set from Bounds in each Render and read by the pointer handlers and the Skia callback; both
    /// stay 0 until the first Render.
    /// </summary>
    private float localWidth;
    private float localHeight;

    public event EventHandler<EventArgs> ColorChange;

    public int MargineHorizontal { get; set; } = 3;
    public int MargineVertical { get; set; } = 6;
    public double CursorRadius { get; set; } = 8;
    /// <summary>Draws the current colour under the cursor.</summary>
    public bool DrawPreview { get; set; } = true;

    public HsvColor HsvColor
    {
        get => hsvColor;
        // Setting the colour only redraws; ColorChange is raised by pointer input alone, so a host
        // that sets HsvColor gets no event back.
        set
        {
            hsvColor = value;
            InvalidateVisual();
        }
    }

    /// <summary>The slider position, 0 at the left, 1 at the right.</summary>
    protected abstract double Fraction { get; }

    /// <summary>The colour the slider gives for a position 0..1.</summary>
    protected abstract HsvColor ColorAt(double fraction);

    /// <summary>Paints the strip into its rectangle.</summary>
    protected abstract void DrawStrip(SKCanvas canvas, SKRoundRect strip);

    protected ColorSliderBase()
    {
        Focusable = false;
        // Only a left-button press starts a drag, and the cursor jumps to the press position at
        // once.
        PointerPressed += (s, e) =>
        {
            var p = e.GetCurrentPoint(this);
            if (!p.Properties.IsLeftButtonPressed)
                return;
            isPointerPressed = true;
            SetToPosition((float)p.Position.X);
        };
        // Moves change nothing until a left press, so hovering leaves the colour alone; a release
        // ends the drag.
        PointerMoved += (s, e) =>
        {
            if (isPointerPressed)
                SetToPosition((float)e.GetCurrentPoint(this).Position.X);
        };
        PointerReleased += (s, e) => isPointerPressed = false;
    }

    private void SetToPosition(float x)
    {
        // Before the first Render localWidth is 0, so inner is negative and the position is
        // ignored.
        float inner = localWidth - 2 * MargineHorizontal;
        if (inner <= 0)
            return;
        // With a width of 200 and a margin of 3, inner is 194; x = 100 gives (100 − 3) / 194 =
        // 0.5, which HueSlider turns into hue 180. Positions past either end clamp to 0 or 1.
        double fraction = Math.Clamp((x - MargineHorizontal) / inner, 0, 1);
        HsvColor = ColorAt(fraction);
        ColorChange?.Invoke(this, EventArgs.Empty);
    }

    public override void Render(DrawingContext context)
    {
        localWidth = (float)Bounds.Width;
        localHeight = (float)Bounds.Height;
        context.Custom(new CustomDrawOp(new Rect(0, 0, Bounds.Width, Bounds.Height), RenderToCanvas));
    }

    private void RenderToCanvas(SKCanvas canvas)
    {
        // The strip is the bounds less the margins on each side; a control too small to leave a
        // positive width and height draws neither strip nor cursor.
        var rect = new SKRect(MargineHorizontal, MargineVertical, localWidth - MargineHorizontal, localHeight - MargineVertical);
        if (rect.Width <= 0 || rect.Height <= 0)
            return;
        // A corner radius of half the height gives the strip round ends.
        DrawStrip(canvas, new SKRoundRect(rect, rect.Height / 2));

        // The cursor sits on the strip's middle line, Fraction of the way along its width.
        float cx = rect.Left + (float)Fraction * rect.Width;
        float cy = rect.MidY;
        float r = (float)CursorRadius;
        // With DrawPreview the cursor shows the current colour, alpha included; otherwise it is
        // white.
        using var fill = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true, Color = DrawPreview ? new SKColor(HsvColor.ToRgb().ToUInt32()) : SKColors.White };
        canvas.DrawCircle(cx, cy, r, fill);
        // A 2-pixel black ring under a 1.5-pixel white one leaves a thin dark edge outside a white
        // ring, visible on light and dark parts of the strip.
        using var outline = new SKPaint { Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeWidth = 2, Color = SKColors.Black };
        canvas.DrawCircle(cx, cy, r, outline);
        outline.StrokeWidth = 1.5f;
        outline.Color = SKColors.White;
        canvas.DrawCircle(cx, cy, r, outline);
    }
}

/// <summary>Hue slider: Value is the hue in degrees, 0..360.</summary>
public class HueSlider : ColorSliderBase
{
    public double Value => HsvColor.H;

    /// <summary>
    /// Hue 90 puts the cursor a quarter of the way along.
    /// </summary>
    protected override double Fraction => HsvColor.H / 360.0;

    /// <summary>
    /// Keeps alpha, saturation and value; the right end gives hue 360.
    /// </summary>
    protected override HsvColor ColorAt(double fraction) => new HsvColor(HsvColor.A, fraction * 360.0, HsvColor.S, HsvColor.V);

    protected override void DrawStrip(SKCanvas canvas, SKRoundRect strip)
    {
        var colors = new SKColor[7];
        for (int i = 0; i < colors.Length; i++)
            colors[i] = SKColor.FromHsv(i * 60f % 360f, 100, 100);
        // The last stop is replaced by hue 359.9, a red, so both ends of the strip are red.
        colors[6] = SKColor.FromHsv(359.9f, 100, 100);
        using var paint = new SKPaint { IsAntialias = true };
        paint.Shader = SKShader.CreateLinearGradient(new SKPoint(strip.Rect.Left, 0), new SKPoint(strip.Rect.Right, 0), colors, null, SKShaderTileMode.Clamp);
        canvas.DrawRoundRect(strip, paint);
    }
}

/// <summary>Transparency slider: Value is the alpha, 0 (transparent) .. 1 (opaque).</summary>
public class TransparencySlider : ColorSliderBase
{
    public double Value => HsvColor.A;

    /// <summary>
    /// Alpha 0..1 is used directly as the position: 0.25 puts the cursor a quarter of the way
    /// along.
    /// </summary>
    protected override double Fraction => HsvColor.A;

    protected override HsvColor ColorAt(double fraction) => new HsvColor(fraction, HsvColor.H, HsvColor.S, HsvColor.V);

    protected override void DrawStrip(SKCanvas canvas, SKRoundRect strip)
    {
        // A checkerboard shows through the transparent end.
        canvas.Save();
        // The clip keeps the squares inside the round ends, and Save/Restore removes the clip
        // before the gradient is drawn.
        canvas.ClipRoundRect(strip, antialias: true);
        using var check = new SKPaint { Color = new SKColor(0xFFCCCCCC) };
        // Cells are half the strip height, so there are two rows on a white base: even columns get
        // a grey square on top, odd columns one below.
        float cell = strip.Rect.Height / 2;
        canvas.DrawRect(strip.Rect, new SKPaint { Color = SKColors.White });
        for (float x = strip.Rect.Left, i = 0; x < strip.Rect.Right; x += cell, i++)
            canvas.DrawRect(new SKRect(x, strip.Rect.Top + (i % 2 == 0 ? 0 : cell), x + cell, strip.Rect.Top + (i % 2 == 0 ? cell : 2 * cell)), check);
        canvas.Restore();
        // The gradient runs from the current colour at alpha 0 on the left to alpha 255 on the
        // right; the colour's own alpha is replaced at both stops.
        var rgb = new SKColor(HsvColor.ToRgb().ToUInt32());
        using var paint = new SKPaint { IsAntialias = true };
        paint.Shader = SKShader.CreateLinearGradient(new SKPoint(strip.Rect.Left, 0), new SKPoint(strip.Rect.Right, 0),
            new[] { rgb.WithAlpha(0), rgb.WithAlpha(255) }, null, SKShaderTileMode.Clamp);
        canvas.DrawRoundRect(strip, paint);
    }
}
