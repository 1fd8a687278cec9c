/*
 * Lets the user pick a colour from anywhere in the window in two clicks. A press on the control
 * renders the whole top level into a bitmap at physical pixel size and adds a tunnelling press
 * handler to the top level. The next press reads the pixel under the pointer from that bitmap,
 * stores it in PickedColor, removes the handler and raises ColorChange. Disarm removes the handler
 * and frees the bitmap; it runs before each new arming, so a repeated click on the control
 * replaces the old snapshot.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls.Color;

/// <summary>
/// Eyedropper button of ColorControl. A click takes a picture of the window; the next click
/// anywhere in the window picks the colour under the pointer from that picture, sets
/// PickedColor and raises ColorChange.
/// </summary>
public class EyeDropColorPicker : UserControl
{
    private RenderTargetBitmap? snapshot;
    private TopLevel? armedTopLevel;

    public event EventHandler<EventArgs> ColorChange;

    public Avalonia.Media.Color PickedColor { get; private set; }

    public EyeDropColorPicker()
    {
        Cursor = new Cursor(StandardCursorType.Hand);
        PointerPressed += OnPressed;
    }

    private void OnPressed(object? sender, PointerPressedEventArgs e)
    {
        var topLevel = TopLevel.GetTopLevel(this);
        if (topLevel == null || topLevel.Bounds.Width < 1 || topLevel.Bounds.Height < 1)
            return;
        e.Handled = true;
        Disarm();
        double scale = topLevel.RenderScaling;
        // The size is in physical pixels, at least 1 each way: a 400 × 300 window at scaling 1.5
        // gives 600 × 450.
        var size = new PixelSize(Math.Max(1, (int)(topLevel.Bounds.Width * scale)), Math.Max(1, (int)(topLevel.Bounds.Height * scale)));
        snapshot = new RenderTargetBitmap(size, new Vector(96 * scale, 96 * scale));
        snapshot.Render(topLevel);
        armedTopLevel = topLevel;
        // Tunnel routing with handledEventsToo lets the next press anywhere in the window reach
        // OnPickPressed, even if a control under the pointer handles it.
        topLevel.AddHandler(PointerPressedEvent, OnPickPressed, RoutingStrategies.Tunnel, handledEventsToo: true);
    }

    private void OnPickPressed(object? sender, PointerPressedEventArgs e)
    {
        if (armedTopLevel == null || snapshot == null)
            return;
        // Window coordinates times RenderScaling give snapshot pixels, clamped to its edges:
        // (10.4, 20.7) at scaling 1.5 gives pixel (15, 31).
        var point = e.GetPosition(armedTopLevel) * armedTopLevel.RenderScaling;
        int x = Math.Clamp((int)point.X, 0, snapshot.PixelSize.Width - 1);
        int y = Math.Clamp((int)point.Y, 0, snapshot.PixelSize.Height - 1);
        var buffer = Marshal.AllocHGlobal(4);
        try
        {
            // One pixel is copied into the 4-byte unmanaged buffer with a 4-byte stride; its bytes
            // are read as blue, green, red, and the picked colour is always opaque.
            snapshot.CopyPixels(new PixelRect(x, y, 1, 1), buffer, 4, 4);
            var bgra = new byte[4];
            Marshal.Copy(buffer, bgra, 0, 4);
            PickedColor = Avalonia.Media.Color.FromArgb(255, bgra[2], bgra[1], bgra[0]);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
        // The picking press is marked handled, so handlers that skip handled events do not act on
        // it as well.
        e.Handled = true;
        Disarm();
        ColorChange?.Invoke(this, EventArgs.Empty);
    }

    private void Disarm()
    {
        armedTopLevel?.RemoveHandler(PointerPressedEvent, OnPickPressed);
        armedTopLevel = null;
        snapshot?.Dispose();
        snapshot = null;
    }

    public override void Render(DrawingContext context)
    {
        // A plain pipette mark: a ring with a dot.
        var pen = new Pen(Brushes.White, 1.5);
        var c = new Point(Bounds.Width / 2, Bounds.Height / 2);
        // The ring spans the smaller side less 2 pixels; a 24 × 24 control gives a radius of 10
        // and a dot of radius about 3.3.
        double r = Math.Min(Bounds.Width, Bounds.Height) / 2 - 2;
        context.DrawEllipse(Brushes.Transparent, pen, c, r, r);
        context.DrawEllipse(Brushes.White, null, c, r / 3, r / 3);
    }
}
