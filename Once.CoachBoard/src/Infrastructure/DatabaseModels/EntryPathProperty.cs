using System;
using System.Collections.Generic;

namespace Once.CoachBoard.Infrastructure.DatabaseModels
{
    /// <summary>
    /// Helpers for the optional entry path of a drawing element: an element
    /// property named <c>EntryPath</c>, a list of points, each a
    /// <c>double[2]</c> in normalized field coordinates. Elements without the
    /// key behave as before.
    /// </summary>
    public static class EntryPathProperty
    {
        /// <summary>Property name (exact casing is the .cob contract).</summary>
        public const string Key = "EntryPath";

        /// <summary>Maximum number of control points.</summary>
        public const int MaxControlPoints = 40;

        /// <summary>Minimum number of control points.</summary>
        public const int MinControlPoints = 2;

        /// <summary>Largest accepted absolute value of a stored normalized coordinate.</summary>
        public const double MaxCoordinateMagnitude = 100.0;

        private const int ComponentsPerPoint = 2; // x, y

        /// <summary>True when the element carries a valid path.</summary>
        public static bool Has(DBDrawingElement element) => CountValidPoints(element) >= MinControlPoints;

        /// <summary>
        /// The normalized control points (fresh arrays), or null when absent,
        /// invalid or outside the allowed point count. Null and wrong-length
        /// entries are skipped.
        /// </summary>
        public static List<double[]> Get(DBDrawingElement element)
        {
            // An empty list counts as absent.
            if (GetStored(element) is not { } stored)
            {
                return null;
            }

            var result = new List<double[]>();
            foreach (var point in stored)
            {
                // Malformed entries are skipped, but a single bad coordinate rejects the whole
                // path.
                if (point == null || point.Length != ComponentsPerPoint)
                {
                    continue;
                }

                if (!IsValidCoordinate(point[0]) || !IsValidCoordinate(point[1]))
                {
                    return null;
                }

                result.Add((double[])point.Clone());
            }

            // Counted after skipping, so e.g. three entries with one null still make a valid
            // two-point path.
            if (result.Count < MinControlPoints || result.Count > MaxControlPoints)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Stores the path under the exact contract key. Clears instead on a
        /// null or empty list, so the property is either a valid path or absent.
        /// </summary>
        public static void Set(DBDrawingElement element, IEnumerable<double[]> points)
        {
            if (element?.Properties == null)
            {
                return;
            }

            var copies = new List<double[]>();
            if (points != null)
            {
                foreach (var point in points)
                {
                    if (point == null || point.Length != ComponentsPerPoint)
                    {
                        throw new ArgumentException(
                            "EntryPath points must be non-null double[" + ComponentsPerPoint + "].",
                            nameof(points));
                    }

                    if (!IsValidCoordinate(point[0]) || !IsValidCoordinate(point[1]))
                    {
                        throw new ArgumentException($"EntryPath coordinates must be finite and within +-{MaxCoordinateMagnitude} of the normalized board.", nameof(points));
                    }

                    copies.Add((double[])point.Clone());
                }
            }

            // Clear only when nothing was given; one valid point throws instead.
            if (copies.Count == 0)
            {
                Clear(element);
                return;
            }

            if (copies.Count < MinControlPoints || copies.Count > MaxControlPoints)
            {
                throw new ArgumentException(
                    $"EntryPath needs {MinControlPoints}..{MaxControlPoints} points, got {copies.Count}.",
                    nameof(points));
            }

            // Plain clone: the List<double[]> deep-clone keeps every point intact.
            element.Properties[Key] = copies;
        }

        /// <summary>Removes any stored path (no-op when absent).</summary>
        public static void Clear(DBDrawingElement element)
        {
            element?.Properties?.Remove(Key);
        }

        /// <summary>The raw stored value, or null when absent or not a list.</summary>
        private static List<double[]> GetStored(DBDrawingElement element)
        {
            if (element?.Properties is { } properties
                && properties.TryGetValue(Key, out var value)
                && value is List<double[]> points
                && points.Count > 0)
            {
                return points;
            }

            return null;
        }

        private static int CountValidPoints(DBDrawingElement element)
        {
            if (GetStored(element) is not { } stored)
            {
                return 0;
            }

            var count = 0;
            foreach (var point in stored)
            {
                if (point != null && point.Length == ComponentsPerPoint)
                {
                    if (!IsValidCoordinate(point[0]) || !IsValidCoordinate(point[1])) return 0;
                    count++;
                }
            }
            // More than MaxControlPoints counts as zero, so Has stays in line with Get.
            return count <= MaxControlPoints ? count : 0;
        }

        public static bool IsValidCoordinate(double value) => double.IsFinite(value) && Math.Abs(value) <= MaxCoordinateMagnitude;
    }
}
