using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Deterministic polyline sampler for movement paths.
///
/// The builder generates a centripetal Catmull–Rom curve that interpolates the cleaned control
/// points; an arc-length table then makes <see cref="PositionAt"/> sample the route by approximate
/// arc length deterministically, with no caller-held mutable state. The first and last samples equal
/// the input endpoints exactly.
/// </summary>
/// <remarks>
/// The cumulative lengths are computed once at construction in aspect-corrected units and never
/// mutated afterwards, so concurrent reads of a shared, cached spline are safe.
/// </remarks>
public sealed class MovementPathSpline
{
    // Centripetal Catmull–Rom (alpha = 0.5): avoids the self-intersection and cusp overshoot of
    // uniform/chordal knots on uneven joints.
    private const double Alpha = 0.5;
    /// <summary>
    /// Each control-point interval becomes 16 samples: 5 distinct points give 4 × 16 + 1 = 65
    /// samples.
    /// </summary>
    private const int SamplesPerSegment = 16;

    // Degenerate epsilon in aspect-corrected units.
    private const double LengthEpsilon = 1e-6;

    private readonly SKPoint[] _points;
    private readonly double[] _lengths;

    private MovementPathSpline(SKPoint[] points, double[] lengths)
    {
        _points = points;
        _lengths = lengths;
    }

    /// <summary>Total sampled route length in aspect-corrected units.</summary>
    public double TotalLength => _lengths[_lengths.Length - 1];

    /// <summary>Number of sampled points used for the arc-length table.</summary>
    public int SampleCount => _points.Length;

    /// <summary>
    /// Normalised-space samples of the route, the same table <see cref="PositionAt"/> walks.
    /// </summary>
    public IReadOnlyList<SKPoint> Points => _points;

    /// <summary>
    /// Centripetal Catmull–Rom curve through the control points with exact normalised endpoints. Two or
    /// fewer distinct points give the straight start→end chord. Returns null for an empty input.
    /// </summary>
    public static MovementPathSpline Build(IReadOnlyList<SKPoint> controlPoints, double aspect)
    {
        if (controlPoints == null || controlPoints.Count == 0) return null;
        aspect = MovementPathGeometry.SafeAspect(aspect);

        // The builder never mutates the caller's points.
        var start = controlPoints[0];
        var end = controlPoints[controlPoints.Count - 1];
        var metric = new List<(double X, double Y)>(controlPoints.Count);
        foreach (var p in controlPoints)
        {
            // Control points are in normalised space, so X is scaled by the aspect to keep knot
            // spacing isotropic.
            var current = ((double)p.X * aspect, (double)p.Y);
            // Drop zero-length joints before the knot grid so every knot interval stays well-formed.
            if (metric.Count > 0 && Dist(metric[metric.Count - 1], current) <= LengthEpsilon)
                continue;
            metric.Add(current);
        }
        // Two or fewer distinct points: keep the exact start→end chord.
        int n = metric.Count;
        // Both the original start and end are used, even if deduplication dropped a near-duplicate
        // end.
        if (n <= 2) return FromPolyline(new[] { start, end }, aspect);

        // Knot parameters t_i (cumulative chord^alpha) over the extended node stream P_(-1), P_0..P_(n-1),
        // P_n where the two padding nodes are mirror reflections of their neighbour, p_i + (p_i - p_(i+1)).
        var padded = new (double X, double Y)[n + 2];
        // Reflection gives the end segments a tangent that continues the neighbouring segment,
        // since there is no real node beyond either end.
        padded[0] = Reflect(metric[0], metric[1]);
        for (int i = 0; i < n; i++) padded[i + 1] = metric[i];
        padded[n + 1] = Reflect(metric[n - 1], metric[n - 2]);

        var knot = new double[n + 2];
        for (int i = 1; i < padded.Length; i++)
            knot[i] = knot[i - 1] + Math.Max(LengthEpsilon, Math.Pow(Dist(padded[i - 1], padded[i]), Alpha));

        var samples = new SKPoint[(n - 1) * SamplesPerSegment + 1];
        int k = 0;
        for (int i = 1; i < n; i++)
        {
            for (int s = 0; s < SamplesPerSegment; s++)
            {
                // s stops before SamplesPerSegment, so each segment's end sample is written as the
                // next segment's start; the final node is added after the loop.
                double t = knot[i] + (knot[i + 1] - knot[i]) * s / SamplesPerSegment;
                var (mx, my) = Evaluate(padded, knot, i, t);
                samples[k++] = new SKPoint((float)(mx / aspect), (float)my);
            }
        }
        var (ex, ey) = padded[n];
        samples[k] = new SKPoint((float)(ex / aspect), (float)ey);

        // Exact-endpoint invariant: the first and last samples are the caller's endpoints bit-for-bit.
        samples[0] = start;
        samples[samples.Length - 1] = end;
        return FromPolyline(samples, aspect);
    }

    /// <summary>
    /// Normalised-space position at activation time <paramref name="t"/> (0..1): a binary search over
    /// the cumulative arc-length table finds the bracketing samples, then a local interpolation between
    /// them produces the position. No state is mutated. NaN times resolve to the start sample.
    /// </summary>
    public SKPoint PositionAt(double t)
    {
        if (double.IsNaN(t) || t <= 0.0) return _points[0];
        if (t >= 1.0) return _points[_points.Length - 1];
        double total = TotalLength;
        // A route with all samples coincident has no arc length to walk, so the time is lerped
        // directly.
        if (total <= LengthEpsilon) return Lerp(_points[0], _points[_points.Length - 1], t);

        double target = t * total;
        int segment = FindSegment(target);
        double span = _lengths[segment + 1] - _lengths[segment];
        // A zero-span interval returns its first sample instead of dividing by zero.
        double local = span <= LengthEpsilon ? 0.0 : (target - _lengths[segment]) / span;
        return Lerp(_points[segment], _points[segment + 1], local);
    }

    /// <summary>
    /// Builds the cumulative arc-length table over a polyline. Zero-length intervals are tolerated and
    /// resolve to the interval's first sample in <see cref="PositionAt"/>.
    /// </summary>
    private static MovementPathSpline FromPolyline(SKPoint[] points, double aspect)
    {
        var lengths = new double[points.Length];
        for (int i = 1; i < points.Length; i++)
        {
            double dx = ((double)points[i].X - points[i - 1].X) * aspect;
            double dy = (double)points[i].Y - points[i - 1].Y;
            lengths[i] = lengths[i - 1] + Math.Sqrt(dx * dx + dy * dy);
        }
        return new MovementPathSpline(points, lengths);
    }

    /// <summary>
    /// Binary search for the largest sample index whose cumulative length is less than or equal to
    /// <paramref name="target"/>. Clamped so the result is always a valid interval start for
    /// <see cref="PositionAt"/> (<c>[0, length-2]</c>).
    /// </summary>
    private int FindSegment(double target)
    {
        int lo = 0;
        int hi = _lengths.Length - 1;
        while (lo < hi)
        {
            // Rounding mid up prevents an endless loop when lo = hi - 1 and lo = mid.
            int mid = (lo + hi + 1) / 2;
            if (_lengths[mid] <= target) lo = mid;
            else hi = mid - 1;
        }
        // A target at or past the last cumulative length would give the final index, which has no
        // following sample.
        return Math.Min(lo, _points.Length - 2);
    }

    /// <summary>
    /// Pyramid evaluation of the Catmull–Rom segment (<paramref name="i"/>, i+1) of the padded node
    /// stream at knot value <paramref name="t"/>: three linear blends, two blends of those, then the
    /// final blend over the segment's knot interval.
    /// </summary>
    private static (double X, double Y) Evaluate((double X, double Y)[] p, double[] k, int i, double t)
    {
        var a0 = Blend(p[i - 1], p[i], k[i - 1], k[i], t);
        var a1 = Blend(p[i], p[i + 1], k[i], k[i + 1], t);
        var a2 = Blend(p[i + 1], p[i + 2], k[i + 1], k[i + 2], t);

        var b0 = Blend(a0, a1, k[i - 1], k[i + 1], t);
        var b1 = Blend(a1, a2, k[i], k[i + 2], t);

        return Blend(b0, b1, k[i], k[i + 1], t);
    }

    private static (double X, double Y) Blend((double X, double Y) a, (double X, double Y) b, double ka, double kb, double t)
    {
        double span = kb - ka;
        // A collapsed knot interval returns the later node instead of dividing by near zero.
        if (span <= LengthEpsilon) return b;
        double wa = (kb - t) / span;
        return (wa * a.X + (1.0 - wa) * b.X, wa * a.Y + (1.0 - wa) * b.Y);
    }

    /// <summary>
    /// Mirror reflection of <paramref name="neighbour"/> about <paramref name="anchor"/>, used for the
    /// open-ended spline's padding nodes.
    /// </summary>
    private static (double X, double Y) Reflect((double X, double Y) anchor, (double X, double Y) neighbour)
        => (2.0 * anchor.X - neighbour.X, 2.0 * anchor.Y - neighbour.Y);

    private static SKPoint Lerp(SKPoint a, SKPoint b, double t)
        => new SKPoint((float)((1.0 - t) * a.X + t * b.X), (float)((1.0 - t) * a.Y + t * b.Y));

    private static double Dist((double X, double Y) a, (double X, double Y) b)
    {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}
