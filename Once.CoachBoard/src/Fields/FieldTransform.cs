using System;
using SkiaSharp;

namespace Once.CoachBoard.Fields;

/// <summary>
/// Uniform meters-to-pixels transform that maps field space (0,0) at the board
/// corner onto a fixed pixel origin.
/// </summary>
public readonly struct FieldTransform
{
    public FieldTransform(SKPoint originPx, float pxPerMeter)
    {
        // A zero scale would make ToField and ToMeters divide by zero, and a negative one would
        // mirror the field, so only positive scales are accepted.
        if (pxPerMeter <= 0)
            throw new ArgumentOutOfRangeException(nameof(pxPerMeter));
        OriginPx = originPx;
        PxPerMeter = pxPerMeter;
    }

    /// <summary>Where field (0,0) lands, in pixels.</summary>
    public SKPoint OriginPx { get; }

    /// <summary>Uniform scale: a “square canvas” field never stretches.</summary>
    public float PxPerMeter { get; }

    public SKPoint ToScreen(float xM, float yM) =>
        new SKPoint(OriginPx.X + xM * PxPerMeter, OriginPx.Y + yM * PxPerMeter);

    public SKPoint ToScreen(SKPoint pointM) => ToScreen(pointM.X, pointM.Y);

    /// <summary>
    /// Exact inverse of ToScreen, so ToField(ToScreen(p)) returns p up to float rounding; used to
    /// turn pointer pixels back into meters.
    /// </summary>
    public SKPoint ToField(SKPoint pointPx) =>
        new SKPoint((pointPx.X - OriginPx.X) / PxPerMeter,
                    (pointPx.Y - OriginPx.Y) / PxPerMeter);

    /// <summary>
    /// A length, not a position: the origin is not subtracted, so this converts distances such as
    /// hit radii.
    /// </summary>
    public float ToMeters(float pixels) => pixels / PxPerMeter;
}
