/*
 * An immutable description of a field: a positive length, width and line width, plus five lists of
 * shapes. The constructor rejects any non-positive size with ArgumentOutOfRangeException before it
 * stores anything. It then copies each shape sequence into a read-only list of its own.
 */
using System;
using System.Collections.Generic;

namespace Once.CoachBoard.Fields;

public sealed class FieldDefinition
{
    public FieldDefinition(float lengthM, float widthM, float lineWidthM, IEnumerable<FieldSegment> segments, IEnumerable<FieldRect> rects,
        IEnumerable<FieldCircle> circles, IEnumerable<FieldArc> arcs, IEnumerable<FieldDot> dots)
    {
        if (lengthM <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(lengthM));
        }

        if (widthM <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(widthM));
        }

        if (lineWidthM <= 0f)
        {
            throw new ArgumentOutOfRangeException(nameof(lineWidthM));
        }

        LengthM = lengthM;
        WidthM = widthM;
        LineWidthM = lineWidthM;
        Segments = ToReadOnlyList(segments);
        Rects = ToReadOnlyList(rects);
        Circles = ToReadOnlyList(circles);
        Arcs = ToReadOnlyList(arcs);
        Dots = ToReadOnlyList(dots);
    }

    public float LengthM { get; }
    public float WidthM { get; }
    public float LineWidthM { get; }

    public IReadOnlyList<FieldSegment> Segments { get; }
    public IReadOnlyList<FieldRect> Rects { get; }
    public IReadOnlyList<FieldCircle> Circles { get; }
    public IReadOnlyList<FieldArc> Arcs { get; }
    public IReadOnlyList<FieldDot> Dots { get; }

    private static IReadOnlyList<T> ToReadOnlyList<T>(IEnumerable<T> items)
    {
        // Copying into a new List takes a snapshot of the input, so later changes to the caller's
        // collection never reach the definition. A null sequence becomes an empty list, so none of
        // the shape properties is ever null.
        return new List<T>(items ?? Array.Empty<T>()).AsReadOnly();
    }
}
