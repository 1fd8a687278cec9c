using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Once.CoachBoard.Fields;

/// <summary>
/// The atomic line primitive: a straight segment between two field points.
/// </summary>
public readonly struct FieldSegment
{
    /// <summary>
    /// Endpoints are in meters; the segment is stroked on its own and not joined to any other
    /// segment.
    /// </summary>
    public FieldSegment(SKPoint a, SKPoint b)
    {
        A = a;
        B = b;
    }

    public SKPoint A { get; }
    public SKPoint B { get; }
}

/// <summary>An axis-aligned rectangle outline in field space.</summary>
public readonly struct FieldRect
{
    /// <summary>
    /// X and Y are the top-left corner in meters with y growing downward; a negative X is allowed,
    /// which lets the goal frames sit behind the goal line.
    /// </summary>
    public FieldRect(float x, float y, float width, float height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
    }

    public float X { get; }
    public float Y { get; }
    public float Width { get; }
    public float Height { get; }
}

/// <summary>A circle outline in field space, centre in meters.</summary>
public readonly struct FieldCircle
{
    /// <summary>
    /// The radius is in meters and is scaled by the same factor as positions, so the circle stays
    /// round at any canvas size.
    /// </summary>
    public FieldCircle(SKPoint center, float radius)
    {
        Center = center;
        Radius = radius;
    }

    public SKPoint Center { get; }
    public float Radius { get; }
}

/// <summary>A circular arc in field space; angles in degrees (0 = +X, 90 = +Y / down).</summary>
public readonly struct FieldArc
{
    /// <summary>
    /// SweepDegrees is measured from StartDegrees in the same direction, clockwise on screen
    /// because y points down; the start is not reduced into 0–360.
    /// </summary>
    public FieldArc(SKPoint center, float radius, float startDegrees, float sweepDegrees)
    {
        Center = center;
        Radius = radius;
        StartDegrees = startDegrees;
        SweepDegrees = sweepDegrees;
    }

    public SKPoint Center { get; }
    public float Radius { get; }
    public float StartDegrees { get; }
    public float SweepDegrees { get; }
}

/// <summary>A filled disc in field space — penalty spots, centre spot.</summary>
public readonly struct FieldDot
{
    /// <summary>
    /// The radius is in meters, so spots grow with the board rather than staying a fixed pixel
    /// size.
    /// </summary>
    public FieldDot(SKPoint center, float radius)
    {
        Center = center;
        Radius = radius;
    }

    public SKPoint Center { get; }
    public float Radius { get; }
}

/// <summary>
/// Resolution-independent description of a field diagram: segments and
/// geometric primitives in meters, rendered by <see cref="FieldRenderer"/>.
/// </summary>
public sealed class FieldDefinition
{
    public FieldDefinition(
        float lengthM,
        float widthM,
        float lineWidthM,
        IReadOnlyList<FieldSegment>? segments = null,
        IReadOnlyList<FieldRect>? rects = null,
        IReadOnlyList<FieldCircle>? circles = null,
        IReadOnlyList<FieldArc>? arcs = null,
        IReadOnlyList<FieldDot>? dots = null)
    {
        // A zero extent would give a zero-width fit and a zero pixel scale, which FieldTransform
        // rejects.
        if (lengthM <= 0 || widthM <= 0)
            throw new ArgumentOutOfRangeException("lengthM/widthM", "field extents must be positive");
        // A zero width would give a zero stroke, which Skia draws as a one-pixel hairline instead
        // of hiding the lines.
        if (lineWidthM <= 0)
            throw new ArgumentOutOfRangeException(nameof(lineWidthM), "line width must be positive");

        LengthM = lengthM;
        WidthM = widthM;
        LineWidthM = lineWidthM;
        // Missing lists become empty so drawing code can loop without null checks; given lists are
        // kept as passed.
        Segments = segments ?? Array.Empty<FieldSegment>();
        Rects = rects ?? Array.Empty<FieldRect>();
        Circles = circles ?? Array.Empty<FieldCircle>();
        Arcs = arcs ?? Array.Empty<FieldArc>();
        Dots = dots ?? Array.Empty<FieldDot>();
    }

    /// <summary>Field length in meters (x extent).</summary>
    public float LengthM { get; }

    /// <summary>Field width in meters (y extent).</summary>
    public float WidthM { get; }

    /// <summary>Line width in meters.</summary>
    public float LineWidthM { get; }

    /// <summary>Straight line segments.</summary>
    public IReadOnlyList<FieldSegment> Segments { get; }

    /// <summary>Rectangle outlines: field border, penalty/goal boxes, goal frames.</summary>
    public IReadOnlyList<FieldRect> Rects { get; }

    /// <summary>Circle outlines: the centre circle.</summary>
    public IReadOnlyList<FieldCircle> Circles { get; }

    /// <summary>Arc outlines: the penalty-spot arcs, the corner arcs.</summary>
    public IReadOnlyList<FieldArc> Arcs { get; }

    /// <summary>Filled discs: penalty spots, centre spot, goal post markers.</summary>
    public IReadOnlyList<FieldDot> Dots { get; }
}
