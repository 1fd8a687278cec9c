using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Avalonia.Rendering.SceneGraph;
using Avalonia;
using Avalonia.Media;

namespace Once.CoachBoard.UI.Controls;

/// <summary>
/// Custom draw operation: paints through the Skia canvas leased from this operation's immediate
/// drawing context. A context that does not lease skips the callback for the frame.
/// </summary>
class CustomDrawOp : ICustomDrawOperation
{
    public System.Action<SKCanvas> DrawToCanvas;

    public CustomDrawOp(Rect bounds, System.Action<SKCanvas> drawToCanvas)
    {
        Bounds = bounds;
        DrawToCanvas = drawToCanvas;
    }

    public Rect Bounds { get; }

    public bool HitTest(Point p) => true;

    /// <summary>
    /// Always unequal, so the renderer never treats two operations as the same and repaints every
    /// frame.
    /// </summary>
    public bool Equals(ICustomDrawOperation other) => false;

    public void Dispose()
    {
        // Nothing unmanaged is held; the leased canvas is per-frame.
    }

    public void Render(ImmediateDrawingContext context)
    {
        if (DrawToCanvas == null)
        {
            return;
        }

        // Without the Skia lease feature the frame is skipped rather than drawn another way.
        var lease = context.TryGetFeature<Avalonia.Skia.ISkiaSharpApiLeaseFeature>();
        if (lease is null)
        {
            return;
        }

        // The lease is disposed when Render returns, so the canvas must not be kept beyond the
        // callback.
        using var skia = lease.Lease();
        var canvas = skia.SkCanvas;
        // A null GrContext means Skia is drawing to a CPU raster surface.
        PaintLog.OnGraphicsCard = skia.GrContext != null;
        if (canvas != null)
        {
            DrawToCanvas(canvas);
        }
    }
}

/// <summary>
/// Accumulates paint timings per part and publishes them as one <c>BOARD PERF</c> line per second.
/// </summary>
static class PaintLog
{
    // The accumulator is shared and taken under one lock.
    static readonly Dictionary<string, (int n, long ticks)> parts = [];
    static long written = Stopwatch.GetTimestamp();
    static readonly Process program = Process.GetCurrentProcess();
    static TimeSpan processor = program.TotalProcessorTime;

    /// <summary>Which surface paints; written into each line.</summary>
    public static volatile string Board = "";

    /// <summary>
    /// Whether the Skia behind the last paint was backed by the graphics card.
    /// </summary>
    public static volatile bool OnGraphicsCard;

    /// <summary>
    /// Whether paint lines write; always off.
    /// </summary>
    public static bool On => false;

    /// <summary>
    /// Counts one paint under its part and, once a second has passed, writes the process's processor
    /// use over that second together with each part's count and average duration.
    /// </summary>
    public static void Add(string part, long started)
    {
        var now = Stopwatch.GetTimestamp();
        var elapsed = now - started;
        lock (parts)
        {
            // A missing part yields the default (0, 0), so its first paint counts as one.
            parts.TryGetValue(part, out var entry);
            parts[part] = (entry.n + 1, entry.ticks + elapsed);

            // Only the call that finds a second has passed writes a line; quieter seconds stretch
            // the window, and the averages cover that whole window.
            var seconds = Stopwatch.GetElapsedTime(written, now).TotalSeconds;
            if (seconds < 1d)
            {
                return;
            }

            program.Refresh();
            var processor = program.TotalProcessorTime;

            // Processor time over wall time gives cores in use, e.g. 0.5 s of processor time over
            // 1 s prints cpu=0.50c.
            Once.CoachBoard.Infrastructure.CoachBoardLog.Info?.Invoke(
                $"BOARD PERF {(OnGraphicsCard ? "gpu" : "cpu-canvas")} cpu={(processor - PaintLog.processor).TotalSeconds / seconds:0.00}c {Board} " +
                string.Join(" ", parts.Select(p => $"{p.Key}={p.Value.n}x{Stopwatch.GetElapsedTime(0, p.Value.ticks).TotalMilliseconds / p.Value.n:0.00}ms")));

            // Clearing the parts and moving both baselines starts the next window from this
            // moment.
            parts.Clear();
            written = now;
            PaintLog.processor = processor;
        }
    }

}
