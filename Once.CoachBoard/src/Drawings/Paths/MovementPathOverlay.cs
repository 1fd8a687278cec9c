using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Pure movement-path overlay drawing. Strokes a route over its moved token: a faint reference when
/// static, a clearly legible line when highlighted.
///
/// This class never stores SKPath instances — it only draws through an optional caller-supplied
/// scratch path, which the caller owns and disposes. Without one, a temporary path is created and
/// disposed per call.
/// </summary>
public static class MovementPathOverlay
{
    /// <summary>
    /// Stroke paint for the overlay. Owners that keep a paint field dispose it where they already
    /// dispose their other paints.
    /// </summary>
    public static SKPaint CreatePaint(bool highlighted)
    {
        return new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = highlighted ? 3f : 2f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            // White; stronger alpha marks highlighted paths.
            Color = new SKColor(255, 255, 255, highlighted ? (byte)220 : (byte)120)
        };
    }

    /// <summary>
    /// Strokes the normalised points as a polyline scaled to the canvas size. No-ops on null inputs,
    /// fewer than two points or a zero/negative size.
    /// </summary>
    public static void Draw(SKCanvas canvas, IReadOnlyList<SKPoint> points,
        float width, float height, SKPaint paint, SKPath scratch = null)
    {
        if (canvas == null || paint == null || points == null || points.Count < 2) return;
        if (width <= 0f || height <= 0f) return;
        var path = scratch;
        // A caller-supplied path is reset so an earlier call's geometry is not stroked again.
        path?.Reset();
        if (path == null) path = new SKPath();
        // Points are normalised, so they are scaled to pixels by canvas width and height
        // separately.
        path.MoveTo(points[0].X * width, points[0].Y * height);
        for (int i = 1; i < points.Count; i++)
            path.LineTo(points[i].X * width, points[i].Y * height);
        canvas.DrawPath(path, paint);
        // Only a path created here is disposed; a scratch path stays the caller's.
        if (scratch == null) path.Dispose();
    }
}
