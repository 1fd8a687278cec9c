/*
 * Shows a saturation/value square for one hue, which is taken from HsvColor and which pointer
 * input never changes. Pressing and dragging with the left button maps the pointer to saturation
 * (horizontal) and value (vertical) inside a margin, stores the result and raises ColorChange.
 * Rendering draws a white-to-hue gradient overlaid with a black-to-clear gradient, plus a circular
 * cursor at the current S and V. Render caches the control size that pointer mapping later uses,
 * so positions are mapped against the size from the last render.
 */
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Color = Avalonia.Media.Color;


namespace Once.CoachBoard.UI.Controls.Color;

using SkiaSharp;

public class ColorPickerSpectrum : UserControl
{
    private HsvColor hsvColor;
    private const float CursorRadius = 10;

    private float localWidth;
    private float localHeight;

    public event EventHandler<EventArgs> ColorChange;

    /// <summary>
    /// Inset on every side between the control edge and the gradient square.
    /// </summary>
    internal int Margine = 15;

    /// <summary>
    /// Set by a left-button press and cleared on release; moves only recolour while it is set.
    /// </summary>
    bool isPointerPressed = false;
    
    public HsvColor HsvColor
    {
        get { return hsvColor; }
        set
        {
            hsvColor = value;
            InvalidateVisual();
        }
    }
    
    public int ColorPickerCornerRadius { get; set; } = 10;

    public ColorPickerSpectrum()
    {
        HsvColor = new HsvColor(Colors.Red);

        Focusable = false;
        PointerMoved += ColorPickerSpectrum_PointerMoved;
        this.PointerPressed += ColorPickerSpectrum_PointerPressed;
        this.PointerReleased += ColorPickerSpectrum_PointerReleased;
    }

    private void ColorPickerSpectrum_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        isPointerPressed = false;
    }

    private void ColorPickerSpectrum_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var current = e.GetCurrentPoint(this);
        if (current.Properties.IsLeftButtonPressed)
        {
            isPointerPressed = true;
            setColorToPosition((float)current.Position.X, (float)current.Position.Y);
        }
    }

    private void ColorPickerSpectrum_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (isPointerPressed)
        {
            var current = e.GetCurrentPoint(this);
            setColorToPosition((float)current.Position.X, (float)current.Position.Y);
        }
    }

    /// <summary>
    /// Clamps the point into the inner square and converts it to saturation and value. Example:
    /// width 230 and Margine 15 give an inner width of 200, so x = 115 gives s = 100 / 200 = 0.5,
    /// and y = 15 gives v = 1.
    /// </summary>
    private void setColorToPosition(float x, float y)
    {
        SKRect innerBounds = new SKRect(
                Margine,
                Margine,
                localWidth - Margine,
                localHeight - Margine
            );
        if (x < Margine)
            x = Margine;
        if(y < Margine)
            y = Margine;
        if(x > localWidth-Margine)
            x = localWidth-Margine;
        if(y > localHeight-Margine)
            y = localHeight-Margine ;
        x -= Margine;
        y -= Margine;
        
        var s = x / innerBounds.Width;
        var v = 1 - y / innerBounds.Height;
        
        // Keeps the current hue, sets alpha to 1, and replaces only saturation and value.
        HsvColor = new HsvColor(1, HsvColor.H, s, v);

        InvalidateVisual();
        
        // Raised with null event args.
        ColorChange?.Invoke(this, null);
    }
    
    public override void Render(DrawingContext context)
    {
        // Cached here for setColorToPosition, DrawBackground and DrawCursor.
        localWidth = (float)this.Bounds.Width;
        localHeight = (float)this.Bounds.Height;
        
        context.Custom(new CustomDrawOp(new Avalonia.Rect(0,0,Bounds.Width, Bounds.Height), RenderToCanvas));
    }
    
    public void RenderToCanvas(SKCanvas canvas)
    {
        DrawBackground(canvas);
        DrawCursor(canvas);
    }

    private void DrawBackground(SKCanvas canvas)
    {
        SKRect innerBounds = new SKRect(
            Margine,
            Margine,
            localWidth - Margine,
            localHeight - Margine
        );
        
        SKRoundRect rrect = new SKRoundRect(innerBounds, ColorPickerCornerRadius);
        // Takes the fully saturated colour of the current hue, at HSL lightness 0.5, as the right
        // end of the horizontal gradient.
        Avalonia.Media.Color colorAtMaxSaturation = new HslColor(1, HsvColor.H, 1, 0.5).ToRgb();

        SKPaint paint = new SKPaint();
        paint.Style = SKPaintStyle.Fill;
        paint.Shader = SKShader.CreateLinearGradient(
            new SKPoint(innerBounds.Left, innerBounds.Top),
            new SKPoint(innerBounds.Right, innerBounds.Top),
            new [] { SKColors.White, new SKColor(colorAtMaxSaturation.ToUInt32()) },
            new float[] { 0, 1 },
            SKShaderTileMode.Clamp);
        canvas.DrawRoundRect(rrect, paint);

        SKPaint paint2 = new SKPaint();
        paint2.Style = SKPaintStyle.Fill;
        // Black at the bottom fading to clear at the top, so value falls toward the bottom edge.
        paint2.Shader = SKShader.CreateLinearGradient(
            new SKPoint(innerBounds.Left, innerBounds.Bottom),
            new SKPoint(innerBounds.Left, innerBounds.Top),
            new [] { SKColors.Black, SKColors.Black.WithAlpha(0) },
            new float[] { 0, 1 },
            SKShaderTileMode.Clamp);
        canvas.DrawRoundRect(rrect, paint2);
    }

    private void DrawCursor(SKCanvas canvas)
    {
        SKRect innerBounds = new SKRect(
            Margine,
            Margine,
            localWidth - Margine,
            localHeight - Margine
        );
        
        
        // Inverse of the mapping in setColorToPosition: saturation goes left to right and value
        // goes from top (1) to bottom (0).
        var cursorX = (float) HsvColor.S * innerBounds.Width+Margine;
        var cursorY = (1.0f - (float) HsvColor.V) * innerBounds.Height+Margine;

        var maxRadius = CursorRadius;
        var innerRadius = maxRadius + 1;

        // Due to the restriction to stay within the canvas, the coordinates
        // must be limited on small sizes or "out of bound exceptions" occur.
        if (localWidth >= innerRadius * 2 && localHeight >= innerRadius * 2)
        {
            cursorX = Math.Clamp(cursorX, innerRadius, localWidth - innerRadius);
            cursorY = Math.Clamp(cursorY, innerRadius, localHeight - innerRadius);
        }
            
        
        // Draw cursor fill with current color
        SKPaint defaultCursorPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = new SKColor(HsvColor.ToRgb().ToUInt32()).WithAlpha(255),
        };
        canvas.DrawCircle(cursorX, cursorY, maxRadius, defaultCursorPaint);
    
        
        // Draw cursor outline
        SKPaint cursorOutline = new SKPaint
        {
            StrokeWidth = 2,
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            IsAntialias = true
        };
        // A 2 px black ring with a 1.5 px white ring drawn over it keeps the cursor outline
        // visible on both light and dark areas.
        canvas.DrawCircle(cursorX, cursorY, maxRadius, cursorOutline);
        cursorOutline.StrokeWidth = 1.5f;
        cursorOutline.Color = SKColors.White;
        canvas.DrawCircle(cursorX, cursorY, maxRadius, cursorOutline);
    }
}
