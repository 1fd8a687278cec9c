using System;
using SkiaSharp;

namespace Once.CoachBoard.Fields;

/// <summary>
/// Pixel placement of a field on a canvas. Pure functions of the field
/// definition and the available canvas size — no rendering, no state.
/// </summary>
public static class FieldLayout
{
    /// <summary>
    /// Safety inset subtracted from each side of the available canvas before fitting.
    /// </summary>
    public const float SafetyInsetPx = 2f;

    /// <summary>
    /// Fit the field — including its run-off — uniformly into the given
    /// fraction of the inset canvas, then center it on the canvas.
    /// </summary>
    /// <param name="fillFraction">
    /// Which part of each dimension the board itself spans, in (0, 1].
    /// </param>
    public static SKRect DestRect(FieldDefinition definition,
                                  float canvasW,
                                  float canvasH,
                                  float fillFraction)
    {
        if (definition == null) throw new ArgumentNullException(nameof(definition));
        if (fillFraction <= 0) throw new ArgumentOutOfRangeException(nameof(fillFraction));
        var extW = definition.LengthM + FieldRenderer.RunOffM * 2f;
        var extH = definition.WidthM + FieldRenderer.RunOffM * 2f;
        // The inset comes off both sides; Max keeps the available size at least 1 px so a tiny or
        // negative canvas never yields a negative board.
        var avW = System.Math.Max(1f, canvasW - SafetyInsetPx * 2f);
        var avH = System.Math.Max(1f, canvasH - SafetyInsetPx * 2f);
        // fillFraction scales the whole board (markings + run-off) within the
        // canvas, keeping its aspect ratio.
        var boardW = avW * fillFraction;
        var boardH = avH * fillFraction;
        // A board of one pixel or less cannot hold the field, so callers get an empty rect and
        // must skip drawing rather than pass it to TransformFor, which rejects zero size.
        if (boardW <= 1 || boardH <= 1) return SKRect.Empty;
        // The smaller ratio wins so the whole extent fits both ways. Example: extents 113 x 76 m
        // on a 1000 x 500 board give min(8.85, 6.58) = 6.58 px/m, so width limits.
        var scale = System.Math.Min(boardW / extW, boardH / extH);
        var w = extW * scale;
        var h = extH * scale;
        // Centring uses the full canvas, not the inset area, so equal margins fall on both sides.
        var ox = canvasW / 2f - w / 2f;
        var oy = canvasH / 2f - h / 2f;
        // Edges are rounded to whole pixels so lines land on stable pixel positions; the rect may
        // therefore differ from the exact fit by up to half a pixel per edge.
        return new SKRect(MathF.Round(ox), MathF.Round(oy), MathF.Round(ox + w), MathF.Round(oy + h));
    }

    /// <summary>
    /// The field→screen transform a rect produces: origin at field (0,0) plus
    /// the uniform scale that fits the field and its run-off into it.
    /// </summary>
    public static FieldTransform TransformFor(FieldDefinition definition, SKRect destRect)
    {
        if (definition == null) throw new ArgumentNullException(nameof(definition));
        // Rejecting zero or negative size also keeps the scale positive, which FieldTransform
        // requires.
        if (destRect.Width <= 0 || destRect.Height <= 0) throw new ArgumentOutOfRangeException(nameof(destRect));
        var extW = definition.LengthM + FieldRenderer.RunOffM * 2f;
        var extH = definition.WidthM + FieldRenderer.RunOffM * 2f;
        // Uniform scale, identical to DestRect's fit, so the inset equals the
        // run-off in pixels.
        var scalePx = MathF.Min(destRect.Width / extW, destRect.Height / extH);
        var w = extW * scalePx;
        var h = extH * scalePx;
        // Recomputes the fit inside the given rect, so a rounded or caller-made rect with a
        // different aspect still keeps the field centred in it.
        var ox = destRect.MidX - w / 2f;
        var oy = destRect.MidY - h / 2f;
        // The origin is moved in by the run-off so field (0,0) is the pitch corner; with 4 m and
        // 6.58 px/m that is about 26.3 px from the board's edge.
        return new FieldTransform(
            new SKPoint(ox + FieldRenderer.RunOffM * scalePx, oy + FieldRenderer.RunOffM * scalePx),
            scalePx);
    }
}
