using System;
using SkiaSharp;

namespace Once.CoachBoard.Fields;

/// <summary>
/// Rasterizes a <see cref="FieldDefinition"/> into a destination rectangle on a
/// canvas. Pure geometry: no selection or marker work.
/// </summary>
public static class FieldRenderer
{
    /// <summary>
    /// Run-off depth around the pitch, in meters, used by the fit in
    /// <see cref="FieldLayout"/>.
    /// </summary>
    public const float RunOffM = 4f;

    /// <summary>
    /// The shared line-colour alpha: every field stroke and marking renders at
    /// this opacity — 3/4 of fully opaque.
    /// </summary>
    private const float LineOpacity = 0.75f;

    /// <summary>
    /// The line colour for a background image: white or black, whichever
    /// reads better against the image's centre pixel. Black when no image is given.
    /// </summary>
    public static SKColor PickLineColor(SKBitmap? bitmap)
    {
        if (bitmap == null) return SKColors.Black;

        // Only the middle pixel is read, so a background that is light at the edges but dark in
        // the middle still gets white lines.
        var center = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
        // BT.601 luminance: 0.299 R + 0.587 G + 0.114 B.
        var lum = 0.299f * center.Red + 0.587f * center.Green + 0.114f * center.Blue;
        // Lines go white unless the centre is bright (above 180).
        return lum > 180 ? SKColors.Black : SKColors.White;
    }

    /// <summary>
    /// Draws the field's markings into the destination rectangle and returns
    /// the field→screen transform used.
    /// </summary>
    public static FieldTransform Draw(
        SKCanvas canvas,
        FieldDefinition definition,
        SKRect destinationRect,
        SKColor lineColor)
    {
        if (canvas == null) throw new ArgumentNullException(nameof(canvas));
        if (definition == null) throw new ArgumentNullException(nameof(definition));
        if (destinationRect.Width <= 0 || destinationRect.Height <= 0)
            throw new ArgumentOutOfRangeException(nameof(destinationRect));

        // 255 x 0.75 = 191.25, rounded to 191.
        byte shadeAlpha = (byte)Math.Round(255.0 * LineOpacity);
        var shadeColor = lineColor.WithAlpha(shadeAlpha);
        // The transform comes from the rect actually passed in, so markings line up with any
        // hit-testing that uses the returned value.
        var transform = FieldLayout.TransformFor(definition, destinationRect);
        var pxPerM = transform.PxPerMeter;

        // All outlines in one path and one stroke, so overlapping lines are
        // painted once rather than stacked.
        using (var strokePath = new SKPath())
        {
            BuildStrokePath(strokePath, definition, transform);
            // The stroke width scales with the board; 0.4 m at 6.58 px/m is about 2.6 px. Round
            // caps and joins hide the seams where lines meet.
            using var strokePaint = new SKPaint
            {
                IsAntialias = true,
                Color = shadeColor,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = definition.LineWidthM * pxPerM,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };
            canvas.DrawPath(strokePath, strokePaint);

            // Dots are filled, not stroked, so they need a path of their own; with none, no extra
            // paint is made.
            if (definition.Dots.Count > 0)
            {
                using var dotPath = new SKPath();
                foreach (var dot in definition.Dots)
                {
                    var center = transform.ToScreen(dot.Center);
                    dotPath.AddCircle(center.X, center.Y, dot.Radius * pxPerM);
                }
                using var dotPaint = new SKPaint
                {
                    IsAntialias = true,
                    Color = shadeColor,
                    Style = SKPaintStyle.Fill
                };
                canvas.DrawPath(dotPath, dotPaint);
            }
        }

        // Returned so the caller converts pointer positions with the same scale and origin the
        // lines were drawn with.
        return transform;
    }

    private static void BuildStrokePath(SKPath path, FieldDefinition definition, FieldTransform transform)
    {
        foreach (var segment in definition.Segments)
        {
            var a = transform.ToScreen(segment.A);
            var b = transform.ToScreen(segment.B);
            // MoveTo starts a new contour, so segments are never joined to the previous shape.
            path.MoveTo(a);
            path.LineTo(b);
        }
        foreach (var rect in definition.Rects)
        {
            var origin = transform.ToScreen(rect.X, rect.Y);
            path.AddRect(new SKRect(
                origin.X, origin.Y,
                origin.X + rect.Width * transform.PxPerMeter,
                origin.Y + rect.Height * transform.PxPerMeter));
        }
        foreach (var circle in definition.Circles)
        {
            var center = transform.ToScreen(circle.Center);
            path.AddCircle(center.X, center.Y, circle.Radius * transform.PxPerMeter);
        }
        foreach (var arc in definition.Arcs)
        {
            var center = transform.ToScreen(arc.Center);
            var radius = arc.Radius * transform.PxPerMeter;
            // AddArc takes the arc's bounding square; Skia's 0° points along +X and positive
            // sweeps turn toward +Y, which matches the FieldArc convention.
            path.AddArc(
                new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius),
                arc.StartDegrees, arc.SweepDegrees);
        }
    }
}
