using System;
using System.Collections.Generic;
using SkiaSharp;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Pure geometry for drag-drawn movement paths.
///
/// Aspect discipline: cleaning, simplification and distance checks run in aspect-corrected units
/// (normalised x multiplied by the canvas aspect). Stored points always return to normalised space,
/// so every canvas, export and GIF consumer interprets them identically.
///
/// Tolerances are fractions of the chord or path length, so a fixed absolute epsilon never erases
/// deliberate movement.
/// </summary>
public static class MovementPathGeometry
{
    // Tolerances are fractions of the chord (first-to-last distance), so each job scales with how far
    // the path actually travels.
    public const double SimplifyToleranceFraction = 0.02;
    /// <summary>
    /// Interior points may stray up to twice as far from the chord as simplification allows before
    /// a route stops counting as straight.
    /// </summary>
    public const double StraightToleranceFraction = 0.04;
    public const double SampleMergeFraction = 0.004;

    // Absolute floors keep tiny manoeuvres from collapsing below intentional motion.
    public const double SimplifyToleranceFloor = 0.005;
    public const double StraightToleranceFloor = 0.01;

    /// <summary>
    /// Composite journey length limit in aspect-corrected units: if the resolved head plus the drawn
    /// samples exceed this, the head is replaced by a straight previous-position→drag-start segment.
    /// </summary>
    public const double CompositeJourneyLimit = 6.0;

    /// <summary>
    /// Below this many aspect-corrected units, lengths and distances count as zero.
    /// </summary>
    private const double LengthEpsilon = 1e-6;

    /// <summary>
    /// Margin outside the unit board, in normalised coordinates, within which a resolved path is accepted.
    /// </summary>
    public const double ResolvedBoardMargin = 1.0;

    /// <summary>
    /// Returns a finite positive aspect, falling back to <c>1.0</c> for degenerate/unset values so a
    /// corrupt or not-yet-measured aspect can never poison distances with NaN/Infinity.
    /// </summary>
    public static double SafeAspect(double aspect)
    {
        // NaN fails every comparison, so it needs its own check before the sign test.
        if (double.IsNaN(aspect) || double.IsInfinity(aspect) || aspect <= 0) return 1.0;
        return aspect;
    }

    /// <summary>
    /// Open-polyline length in aspect-corrected units.
    /// </summary>
    public static double Length(IReadOnlyList<SKPoint> points, double aspect)
    {
        if (points == null || points.Count < 2) return 0.0;
        // The X axis is scaled by the aspect, so with an aspect of 2 a move of 0.1 in X counts as
        // 0.2.
        aspect = SafeAspect(aspect);
        double total = 0.0;
        for (int i = 1; i < points.Count; i++)
            total += Distance(ToMetric(points[i - 1], aspect), ToMetric(points[i], aspect));
        return total;
    }

    /// <summary>
    /// Straight-line distance between the path's first and last metric points. 0 for fewer than two points.
    /// </summary>
    private static double Chord(IReadOnlyList<SKPoint> metric)
    {
        if (metric == null || metric.Count < 2) return 0.0;
        return Distance(metric[0], metric[metric.Count - 1]);
    }

    /// <summary>
    /// Floored tolerance for a job: the larger of the absolute floor and <paramref name="fraction"/> of
    /// the chord.
    /// </summary>
    private static double Tolerance(IReadOnlyList<SKPoint> metric, double fraction, double floor)
    {
        // With a chord of 0.1 the fraction gives 0.002, so the floor of 0.005 wins; with a chord
        // of 2.0 the fraction gives 0.04.
        return Math.Max(floor, fraction * Chord(metric));
    }

    /// <summary>
    /// Drops drag samples that sit closer than a fraction of the path length to the last kept sample.
    /// The first sample is always kept and the last sample always ends the result, replacing the last
    /// kept sample when it was merged away.
    /// </summary>
    public static List<SKPoint> Clean(IReadOnlyList<SKPoint> points, double aspect)
    {
        var result = new List<SKPoint>();
        if (points == null || points.Count == 0) return result;
        aspect = SafeAspect(aspect);
        // The merge distance scales with the whole path length: a 3.0-unit drag merges samples
        // closer than 0.012. The epsilon keeps a zero-length drag from using a zero threshold.
        double minDistance = Math.Max(LengthEpsilon, SampleMergeFraction * Length(points, aspect));
        result.Add(points[0]);
        var last = ToMetric(points[0], aspect);
        for (int i = 1; i < points.Count; i++)
        {
            var metric = ToMetric(points[i], aspect);
            // Distances are measured to the last kept sample, not the previous raw one, so a slow
            // creep still adds a point once it has moved far enough.
            if (Distance(metric, last) < minDistance) continue;
            result.Add(points[i]);
            last = metric;
        }
        var end = points[points.Count - 1];
        // When the end was merged away, it overwrites the last kept sample, which may move that
        // sample slightly. When only the first sample survived, the end is appended so the result
        // still has both ends.
        if (result[result.Count - 1] != end)
        {
            if (result.Count >= 2) result[result.Count - 1] = end;
            else result.Add(end);
        }
        return result;
    }

    /// <summary>
    /// Ramer–Douglas–Peucker keeping the first and last points and at most <paramref name="maxPoints"/>
    /// points. The epsilon derives from the chord.
    /// </summary>
    public static List<SKPoint> Simplify(IReadOnlyList<SKPoint> points, double aspect, int maxPoints)
    {
        var result = new List<SKPoint>();
        if (points == null || points.Count == 0) return result;
        if (points.Count <= 2)
        {
            result.AddRange(points);
            return result;
        }
        // Two is the minimum because both endpoints are always kept.
        if (maxPoints < 2) maxPoints = 2;
        aspect = SafeAspect(aspect);

        var metric = ToMetric(points, aspect);
        double epsilon = Tolerance(metric, SimplifyToleranceFraction, SimplifyToleranceFloor);
        bool[] keep = new bool[points.Count];
        keep[0] = true;
        keep[points.Count - 1] = true;
        // RDP runs on metric points but only marks indices, so the output reuses the caller's
        // original normalised points.
        Rdp(metric, 0, points.Count - 1, epsilon, keep);

        var retained = new List<int>();
        for (int i = 0; i < keep.Length; i++) if (keep[i]) retained.Add(i);

        // Point cap: repeatedly drop the interior point least distinguishable from its neighbours'
        // chord until the cap is met. Endpoints are never removed.
        while (retained.Count > maxPoints)
        {
            int best = -1;
            double bestDistance = double.MaxValue;
            for (int i = 1; i < retained.Count - 1; i++)
            {
                // Each interior point is scored against the segment between its current
                // neighbours, so scores change as points are removed. This loop is quadratic in
                // the retained count.
                double d = SegmentDistance(metric[retained[i]], metric[retained[i - 1]], metric[retained[i + 1]]);
                if (d < bestDistance) { bestDistance = d; best = i; }
            }
            if (best < 0) break;
            retained.RemoveAt(best);
        }
        foreach (int index in retained) result.Add(points[index]);
        return result;
    }

    /// <summary>
    /// True when every interior point lies within a fraction of the chord of the start-to-end segment.
    /// A zero-length path is straight by definition.
    /// </summary>
    public static bool IsStraight(IReadOnlyList<SKPoint> points, double aspect)
    {
        if (points == null || points.Count <= 2) return true;
        aspect = SafeAspect(aspect);
        // A path that does not move would otherwise give a zero chord and only the absolute floor
        // as tolerance.
        if (Length(points, aspect) <= LengthEpsilon) return true;
        var metric = ToMetric(points, aspect);
        var a = metric[0];
        var b = metric[metric.Count - 1];
        double deviation = 0.0;
        for (int i = 1; i < metric.Count - 1; i++)
            deviation = Math.Max(deviation, SegmentDistance(metric[i], a, b));
        return deviation <= Tolerance(metric, StraightToleranceFraction, StraightToleranceFloor);
    }

    /// <summary>
    /// Resolve a stored path: rotate/scale/translate it so its endpoints map to
    /// <paramref name="liveStart"/> and <paramref name="liveEnd"/>, with endpoints forced to the live
    /// points. When the stored chord or the live target has no length, the stored points are translated,
    /// blending from the start offset to the end offset along the path length.
    ///
    /// When any resolved point falls outside the board expanded by <see cref="ResolvedBoardMargin"/>, the
    /// method falls back to the straight live start→end segment.
    /// </summary>
    /// <returns>
    /// The resolved points in normalised space with first point exactly <paramref name="liveStart"/> and
    /// last point exactly <paramref name="liveEnd"/>. Never null; falls back to the two live endpoints
    /// for unusable input.
    /// </returns>
    public static List<SKPoint> Resolve(IReadOnlyList<SKPoint> stored, SKPoint liveStart, SKPoint liveEnd, double aspect)
    {
        var fallback = new List<SKPoint> { liveStart, liveEnd };
        if (stored == null || stored.Count < 2) return fallback;
        aspect = SafeAspect(aspect);
        double total = Length(stored, aspect);
        // A stored path with no length carries no shape to map, so the live segment is used.
        if (total <= LengthEpsilon) return fallback;

        var source = ToMetric(stored, aspect);
        var targetStart = ToMetric(liveStart, aspect);
        var targetEnd = ToMetric(liveEnd, aspect);
        var sourceStart = source[0];
        var sourceEnd = source[source.Count - 1];
        double sourceLength = Distance(sourceStart, sourceEnd);
        double targetLength = Distance(targetStart, targetEnd);

        var resolved = new List<SKPoint>(source.Count);
        // Both a closed loop (start equals end) and a zero-length live move land here, because the
        // direction vectors would divide by zero.
        if (sourceLength <= LengthEpsilon || targetLength <= LengthEpsilon)
        {
            // Degenerate chord: translate the stored geometry onto the live endpoints, blending the
            // offset along the path length. No rotation/scale is meaningful in that case.
            double dx = targetStart.X - sourceStart.X;
            double dy = targetStart.Y - sourceStart.Y;
            double dxEnd = targetEnd.X - sourceEnd.X;
            double dyEnd = targetEnd.Y - sourceEnd.Y;
            double cumulative = 0.0;
            for (int i = 0; i < source.Count; i++)
            {
                if (i > 0) cumulative += Distance(source[i - 1], source[i]);
                // t runs from 0 at the start to 1 at the end by path length, so the start receives
                // the start offset and the end receives the end offset. Min guards against
                // rounding past 1.
                double t = Math.Min(1.0, cumulative / total);
                resolved.Add(new SKPoint((float)(source[i].X + dx + (dxEnd - dx) * t),
                                         (float)(source[i].Y + dy + (dyEnd - dy) * t)));
            }
        }
        else
        {
            double sourceDirX = (sourceEnd.X - sourceStart.X) / sourceLength;
            double sourceDirY = (sourceEnd.Y - sourceStart.Y) / sourceLength;
            double targetDirX = (targetEnd.X - targetStart.X) / targetLength;
            double targetDirY = (targetEnd.Y - targetStart.Y) / targetLength;
            foreach (var point in source)
            {
                double rx = point.X - sourceStart.X;
                double ry = point.Y - sourceStart.Y;
                // The along and across coordinates are expressed relative to the stored chord
                // length, so the path keeps its shape while scaling. A point at along 0.5, across
                // 0.1 on the stored chord lands at the same relative spot on the live chord.
                double along = (rx * sourceDirX + ry * sourceDirY) / sourceLength;
                double across = (rx * -sourceDirY + ry * sourceDirX) / sourceLength;
                double tx = targetStart.X + targetDirX * along * targetLength + -targetDirY * across * targetLength;
                double ty = targetStart.Y + targetDirY * along * targetLength + targetDirX * across * targetLength;
                resolved.Add(new SKPoint((float)tx, (float)ty));
            }
        }
        // Endpoints are forced afterwards because the float round trip through metric space can
        // drift by an ulp.
        var result = FromMetric(resolved, aspect);
        result[0] = liveStart;
        result[result.Count - 1] = liveEnd;

        // Bounded fallback: if the resolved path would swing outside the board margin, replace it with a
        // straight start→end segment.
        if (!WithinBoardMargin(result)) return fallback;
        return result;
    }

    /// <summary>
    /// True when every point is finite and sits inside the board expanded by
    /// <see cref="ResolvedBoardMargin"/> on each axis, in normalised board coordinates.
    /// </summary>
    private static bool WithinBoardMargin(IReadOnlyList<SKPoint> points)
    {
        foreach (var point in points)
        {
            if (!IsWithinBoardMargin(point.X) || !IsWithinBoardMargin(point.Y))
                return false;
        }
        return true;
    }

    private static bool IsWithinBoardMargin(float value)
    {
        if (!float.IsFinite(value)) return false;
        // With a margin of 1.0, accepted coordinates lie in [-1, 2].
        return value >= -ResolvedBoardMargin && value <= 1.0 + ResolvedBoardMargin;
    }

    /// <summary>
    /// Append a tail path after a head path without repeating the shared joint. Open polylines only (no
    /// wrap); a duplicate point across the join is dropped.
    /// </summary>
    public static List<SKPoint> Concat(IReadOnlyList<SKPoint> head, IReadOnlyList<SKPoint> tail, double aspect)
    {
        var result = new List<SKPoint>();
        if (head != null) result.AddRange(head);
        if (tail == null || tail.Count == 0) return result;
        aspect = SafeAspect(aspect);
        int skip = 0;
        // The joint is compared in metric space, so the epsilon means the same on wide and tall
        // boards.
        if (result.Count > 0 && Distance(ToMetric(result[result.Count - 1], aspect), ToMetric(tail[0], aspect)) <= LengthEpsilon)
            skip = 1;
        for (int i = skip; i < tail.Count; i++) result.Add(tail[i]);
        return result;
    }

    /// <summary>
    /// Build a drag-recorded entry path end-to-end. Returns <c>null</c> when no storable route exists.
    /// </summary>
    public static List<SKPoint> BuildEntryPath(IReadOnlyList<SKPoint> stored, SKPoint previousFramePosition,
        SKPoint dragStartPosition, IReadOnlyList<SKPoint> samples, double aspect, int maxPoints)
    {
        // Unstorable samples make the whole drag unrecordable. An unusable head only downgrades to
        // a straight segment.
        if (!AllStorable(samples)) return null;

        List<SKPoint> head;
        if (stored == null || stored.Count < 2)
        {
            head = new List<SKPoint> { previousFramePosition, dragStartPosition };
        }
        else
        {
            head = Resolve(stored, previousFramePosition, dragStartPosition, aspect);
        }
        // Resolve falls back to the live endpoints, but those can still carry invalid coordinates,
        // so the result is checked again.
        if (!AllStorable(head)) head = new List<SKPoint> { previousFramePosition, dragStartPosition };

        var drawnCleaned = Clean(Concat(head, samples, aspect), aspect);
        // An overly long composite means the resolved head carried a large stored route, so it is
        // dropped in favour of the direct segment. The drawn samples are kept unchanged.
        if (Length(drawnCleaned, aspect) > CompositeJourneyLimit)
        {
            drawnCleaned = Clean(Concat(
                new[] { previousFramePosition, dragStartPosition },
                samples,
                aspect), aspect);
        }

        var simplified = Simplify(drawnCleaned, aspect, maxPoints);
        if (!AllStorable(simplified)) return null;
        // A straight route returns null, so nothing is stored and playback uses linear motion
        // between positions.
        if (simplified.Count < 2 || IsStraight(simplified, aspect)) return null;
        return simplified;
    }

    /// <summary>
    /// Converts persisted route arrays ([x,y] normalised) into SKPoints. Skips malformed items.
    /// </summary>
    public static List<SKPoint> ToPoints(IReadOnlyList<double[]> stored)
    {
        var result = new List<SKPoint>();
        if (stored == null) return result;
        foreach (var item in stored)
        {
            // Extra elements beyond x and y are ignored.
            if (item == null || item.Length < 2) continue;
            result.Add(new SKPoint((float)item[0], (float)item[1]));
        }
        return result;
    }

    /// <summary>Converts to [x,y] arrays for persistence (caller validates).</summary>
    public static List<double[]> ToArrays(IReadOnlyList<SKPoint> points)
    {
        var result = new List<double[]>();
        if (points == null) return result;
        foreach (var p in points) result.Add(new[] { (double)p.X, (double)p.Y });
        return result;
    }

    private static bool AllStorable(IReadOnlyList<SKPoint> points)
    {
        // Null counts as storable here. Callers that need points check the count separately.
        if (points == null) return true;
        foreach (var point in points)
            if (!EntryPathProperty.IsValidCoordinate(point.X) || !EntryPathProperty.IsValidCoordinate(point.Y)) return false;
        return true;
    }

    private static void Rdp(List<SKPoint> metric, int first, int last, double epsilon, bool[] keep)
    {
        // No interior points remain between first and last.
        if (last <= first + 1) return;
        double worst = -1.0;
        int index = -1;
        for (int i = first + 1; i < last; i++)
        {
            double d = SegmentDistance(metric[i], metric[first], metric[last]);
            if (d > worst) { worst = d; index = i; }
        }
        // Ties keep the first farthest index. A worst distance of zero or below epsilon keeps the
        // whole span as one straight run.
        if (index < 0 || worst <= epsilon) return;
        keep[index] = true;
        Rdp(metric, first, index, epsilon, keep);
        Rdp(metric, index, last, epsilon, keep);
    }

    /// <summary>
    /// Distance from a point to a finite segment in metric space (clamped to endpoints).
    /// </summary>
    private static double SegmentDistance(SKPoint point, SKPoint a, SKPoint b)
    {
        double ax = a.X, ay = a.Y;
        double dx = b.X - ax;
        double dy = b.Y - ay;
        double lengthSquared = dx * dx + dy * dy;
        // A zero-length segment means the distance is measured to the single point.
        if (lengthSquared <= 1e-12) return Distance(point, a);
        double t = ((point.X - ax) * dx + (point.Y - ay) * dy) / lengthSquared;
        // Clamping measures to the segment, not the infinite line, so points beyond an end are
        // judged by their distance to that end.
        if (t < 0.0) t = 0.0; else if (t > 1.0) t = 1.0;
        double cx = point.X - (ax + t * dx);
        double cy = point.Y - (ay + t * dy);
        return Math.Sqrt(cx * cx + cy * cy);
    }

    private static double Distance(SKPoint a, SKPoint b)
    {
        // Widening to double before subtracting avoids float cancellation on nearby points.
        double dx = (double)a.X - b.X;
        double dy = (double)a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    private static SKPoint ToMetric(SKPoint point, double aspect) => new SKPoint((float)(point.X * aspect), point.Y);

    private static List<SKPoint> ToMetric(IReadOnlyList<SKPoint> points, double aspect)
    {
        var result = new List<SKPoint>(points.Count);
        foreach (var point in points) result.Add(ToMetric(point, aspect));
        return result;
    }

    private static List<SKPoint> FromMetric(IReadOnlyList<SKPoint> points, double aspect)
    {
        var result = new List<SKPoint>(points.Count);
        // This only reverses ToMetric for the same aspect value that SafeAspect produced.
        foreach (var point in points) result.Add(new SKPoint((float)(point.X / aspect), point.Y));
        return result;
    }
}
