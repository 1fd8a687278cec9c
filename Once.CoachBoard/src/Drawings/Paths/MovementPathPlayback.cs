using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Shared playback math and spline cache for movement paths. The spline and control points stay in
/// normalised space; aspect is used only for the metric builds and distances, matching
/// <see cref="MovementPathGeometry"/>.
/// </summary>
public static class MovementPathPlayback
{
    private const string EntryPathKey = "EntryPath";

    public static SKPoint Linear(SKPoint start, SKPoint end, double t)
    {
        var x = (float)((1.0 - t) * start.X + t * end.X);
        var y = (float)((1.0 - t) * start.Y + t * end.Y);
        return new SKPoint(x, y);
    }

    /// <summary>
    /// Evaluate position along an optional entry-path spline for activation time <paramref name="t"/>
    /// in [0, 1]. A null spline interpolates linearly between <paramref name="start"/> and
    /// <paramref name="end"/>.
    /// </summary>
    public static SKPoint Position(MovementPathSpline spline, SKPoint start, SKPoint end, double t)
    {
        if (spline == null)
            return Linear(start, end, t);

        // Clamping and NaN handling are left to PositionAt, since Map passes t through unchanged.
        var mapped = MovementTimeMapping.Map(t);
        return spline.PositionAt(mapped);
    }

    /// <summary>
    /// Returns the cached spline for a persisted movement path, or null when absent/unusable. The cache
    /// is keyed by the stored list's identity and count plus live endpoints and aspect.
    /// </summary>
    public static MovementPathSpline GetSpline(DrawingSymbol targetSymbol, SKPoint liveStart, SKPoint liveEnd, double aspect)
    {
        // Only token classes whose drags record a path get a spline.
        if (!SymbolDragTarget.SupportsEntryPathFor(targetSymbol))
            return null;
        return GetSpline(targetSymbol.Element, liveStart, liveEnd, aspect);
    }

    /// <summary>
    /// Element-level overload for callers without a bound DrawingSymbol.
    /// </summary>
    public static MovementPathSpline GetSpline(DBDrawingElement targetElement, SKPoint liveStart, SKPoint liveEnd, double aspect)
    {
        var properties = targetElement?.Properties;
        // Absence is checked on the raw property first, before EntryPathProperty.Get parses it.
        if (properties == null || !properties.TryGetValue(EntryPathKey, out var storedObj))
            return null;
        if (storedObj is not List<double[]> stored || stored.Count == 0)
            return null;
        aspect = MovementPathGeometry.SafeAspect(aspect);
        // The cache key compares the list by reference plus its count. An in-place edit that keeps
        // the same list and count would still hit the old spline.
        if (Cache.TryGetValue(targetElement, out var entry) && entry.Matches(stored, liveStart, liveEnd, aspect))
        {
            return entry.Spline;
        }

        var arrays = EntryPathProperty.Get(targetElement);
        // A null spline is cached as well, so a path that cannot be built is not rebuilt every
        // frame.
        var spline = arrays == null ? null : MovementPathSpline.Build(
            MovementPathGeometry.Resolve(MovementPathGeometry.ToPoints(arrays), liveStart, liveEnd, aspect),
            aspect);
        Cache.AddOrUpdate(targetElement, new CacheEntry(stored, liveStart, liveEnd, aspect, spline));
        return spline;
    }

    /// <summary>
    /// The table is weak-keyed, so entries die with their element and need no explicit eviction.
    /// </summary>
    private static readonly ConditionalWeakTable<DBDrawingElement, CacheEntry> Cache = new ConditionalWeakTable<DBDrawingElement, CacheEntry>();

    private sealed class CacheEntry
    {
        private readonly List<double[]> _stored;
        private readonly int _count;
        private readonly SKPoint _liveStart;
        private readonly SKPoint _liveEnd;
        private readonly double _aspect;

        public CacheEntry(List<double[]> stored, SKPoint liveStart, SKPoint liveEnd,
            double aspect, MovementPathSpline spline)
        {
            _stored = stored;
            _count = stored.Count;
            _liveStart = liveStart;
            _liveEnd = liveEnd;
            _aspect = aspect;
            Spline = spline;
        }

        public MovementPathSpline Spline { get; }

        public bool Matches(List<double[]> stored, SKPoint liveStart, SKPoint liveEnd, double aspect)
        {
            return ReferenceEquals(_stored, stored) && _count == stored.Count &&
                _liveStart == liveStart && _liveEnd == liveEnd && _aspect == aspect;
        }
    }
}
