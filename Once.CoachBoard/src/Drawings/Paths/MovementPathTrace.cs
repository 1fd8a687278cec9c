using System.Collections.Generic;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Per-element path trace between two frames. An element's stored entry path is resolved onto its
/// previous and current positions; without one the element falls back to the straight
/// previous→current chord.
/// </summary>
public static class MovementPathTrace
{
    /// <summary>
    /// Positions of the previous frame's elements, keyed by element id. Elements without an id or a
    /// stored position are skipped.
    /// </summary>
    public static Dictionary<string, SKPoint> PreviousPositions(IEnumerable<DBDrawingElement> previousElements)
    {
        var positions = new Dictionary<string, SKPoint>();
        if (previousElements == null)
            return positions;

        foreach (var element in previousElements)
        {
            // Elements without an id cannot be matched across frames.
            if (element == null || string.IsNullOrEmpty(element.Id) || element.Properties == null)
                continue;
            if (!element.Properties.ContainsKey(MovementPathTrace.PositionKey))
                continue;
            positions[element.Id] = element.GetPointOrDefault(MovementPathTrace.PositionKey);
        }
        return positions;
    }

    /// <summary>
    /// Route for ONE element from its previous position to its current position: the sampled spline
    /// points when a stored path exists, otherwise the two-point chord, or null when the element has no
    /// previous or current position or did not move.
    /// </summary>
    public static IReadOnlyList<SKPoint> TryBuild(DBDrawingElement targetElement,
        IReadOnlyDictionary<string, SKPoint> previousPositions, double aspect)
    {
        if (targetElement?.Properties == null || previousPositions == null) return null;
        if (string.IsNullOrEmpty(targetElement.Id)) return null;
        if (!previousPositions.TryGetValue(targetElement.Id, out var oldPosition)) return null;
        if (!targetElement.Properties.ContainsKey(PositionKey)) return null;

        var newPosition = targetElement.GetPointOrDefault(PositionKey);
        // A stored route is resolved onto this exact previous→current pair, so it always starts
        // and ends at the two positions.
        var storedPoints = MovementPathPlayback.GetSpline(targetElement, oldPosition, newPosition, aspect)?.Points;
        if (storedPoints != null)
            return storedPoints;

        // No stored route: fall back to the old→new chord, or null for a zero-length move.
        if (oldPosition == newPosition) return null;
        return new[] { oldPosition, newPosition };
    }

    /// <summary>
    /// Routes for every target element that has a previous position and a buildable route.
    /// Elements with no previous position yield nothing.
    /// </summary>
    public static List<IReadOnlyList<SKPoint>> Collect(IEnumerable<DBDrawingElement> targetElements,
        IEnumerable<DBDrawingElement> previousElements, double aspect)
    {
        var paths = new List<IReadOnlyList<SKPoint>>();
        if (targetElements == null) return paths;
        var previousByID = PreviousPositions(previousElements);
        // Without previous positions no element can have a route, so the scan is skipped.
        if (previousByID.Count == 0) return paths;

        foreach (var element in targetElements)
        {
            var built = TryBuild(element, previousByID, aspect);
            if (built != null && built.Count >= 2)
                paths.Add(built);
        }

        return paths;
    }
    private const string PositionKey = "Position";
}
