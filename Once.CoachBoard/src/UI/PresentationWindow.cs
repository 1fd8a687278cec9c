/*
 * Shows a Skia-drawn picture in a window, scaled uniformly to fit, and double-tapping switches
 * between full screen and normal. SetRenderingStuff passes a draw callback and a logical size to
 * the inner RenderControl. On each Avalonia render pass, RenderControl wraps the callback in a
 * DrawOp, which draws onto a leased SKCanvas when the platform offers one. Each render posts
 * another invalidation, so the control keeps redrawing and the callback runs about once per frame.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Rendering.SceneGraph;
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.UI;
using SkiaSharp;
using System;

namespace Once.CoachBoard.UI
{
    public class PresentationWindow : Window
    {
        public PresentationWindow(string title)
        {
            Title = title;
            ClientSize = new(640, 360);
            Background = Brushes.Black;
            // The Viewbox scales the fixed-size RenderControl to the window while keeping its
            // aspect ratio, and the black window background fills the leftover bands.
            var content = new Viewbox
            {
                Stretch = Stretch.Uniform,
                Child = new RenderControl()
            };
            Content = content;

            DoubleTapped += (a, b) => {
                if (WindowState != WindowState.FullScreen)
                {
                    WindowState = WindowState.FullScreen;
                }
                else
                {
                    WindowState = WindowState.Normal;
                }
            };
        }
        /// <summary>
        /// Relies on Content still being the Viewbox built in the constructor, with a RenderControl
        /// as its child.
        /// </summary>
        public void SetRenderingStuff(System.Action<SKCanvas> RenderToCanvas, int width, int height)
        {
            ((Content as Viewbox).Child as RenderControl).SetSize(width, height);
            ((Content as Viewbox).Child as RenderControl).RenderToCanvas = RenderToCanvas;
        }
    }
    /// <summary>
    /// A simple control which renders using Skia using ICustomDrawOperation.
    /// </summary>
    public class RenderControl : UserControl
    {
        public Action<SKCanvas> RenderToCanvas;

        public void SetSize(int width, int height)
        {
            // Posted to the UI thread so callers on any thread can use it, which means the new
            // size takes effect after this method returns.
            Dispatcher.UIThread.Post(() => {
                Width = width; Height = height;
            });
        }

        public override void Render(DrawingContext context)
        {
            // custom draw with Skia
            context.Custom(new DrawOp(Bounds, RenderToCanvas));
            // Queuing a redraw at background priority after every render makes the control animate
            // continuously while letting higher-priority UI work run first.
            Dispatcher.UIThread.Post(InvalidateVisual, DispatcherPriority.Background);
        }
    }

    /// <summary>
    /// Render using Skia SkCanvas directly
    /// </summary>
    internal class DrawOp : ICustomDrawOperation, IDisposable, IEquatable<ICustomDrawOperation>
    {
        public Action<SKCanvas> DrawToCanvas;
        public DrawOp(Rect bounds, Action<SKCanvas> drawToCanvas)
        {
            Bounds = bounds;
            DrawToCanvas = drawToCanvas;
        }

        public Rect Bounds { get; }

        public bool HitTest(Point p) => false;

        /// <summary>
        /// Reporting no operation as equal to another makes every frame's DrawOp count as changed,
        /// so a redraw is never skipped.
        /// </summary>
        public bool Equals(ICustomDrawOperation other) => false;

        public void Render(ImmediateDrawingContext context)
        {
            if (DrawToCanvas == null)
                return;
            // The lease feature exists only on a Skia-backed renderer, and without it nothing is
            // drawn.
            var leaseFeature = context.PlatformImpl.GetFeature<ISkiaSharpApiLeaseFeature>();
            if (leaseFeature == null)
                return;
            using var lease = leaseFeature.Lease();
            DrawToCanvas(lease.SkCanvas);
        }

        public void Dispose()
        {
            // No-op
        }
    }
}
