/*
 * Decides whether a learned homography between image coordinates and field coordinates is usable,
 * returning an empty string on success or the message of the first failed check. It checks that
 * the mapping is learned, that there are enough points and that both matrices are finite. Each
 * correspondence must then project forward and back within error limits. When a field size is
 * given, the points must also cover enough of the image and field. Finally, a padded region around
 * them is projected into the image and its outline and a 5×5 grid are checked for instability, the
 * horizon crossing, folding and orientation flips.
 */
namespace Once.VideoAnalyser.AI;

public static class HomographyValidation
{
    /// <summary>
    /// Coordinates beyond these absolute values count as unusable: 50 on the image side and 1000 on
    /// the field side.
    /// </summary>
    public const double MaxUsableNormalizedCoordinate = 50;
    public const double MaxUsableTerrainCoordinate = 1000;

    /// <summary>
    /// Forward error is measured in field units and inverse error in image units.
    /// </summary>
    const double MaxForwardReprojectionErrorMeters = 3;
    const double MaxInverseReprojectionErrorNormalized = 0.15;
    const double MinimumSourceSpanNormalized = 0.05;
    /// <summary>
    /// A fraction of the field size; on a 105-wide field the points must span at least 8.4 in x.
    /// </summary>
    const double MinimumDestinationSpanFraction = 0.08;
    const double MinimumProjectedAreaNormalized = 0.0001;
    const double MaximumProjectedAreaNormalized = 400;
    const double MaximumGridNeighbourJumpNormalized = 20;
    const double ProjectionEpsilon = 1e-8;
    const double SupportedRegionMarginFraction = 0.35;
    const double SupportedRegionMinimumSizeMeters = 6;

    public static bool IsFinite(double value) => double.IsFinite(value);
    public static bool IsFinite((double x, double y) point) => IsFinite(point.x) && IsFinite(point.y);
    public static bool IsUsableNormalized((double x, double y) point) =>
        IsFinite(point) && Math.Abs(point.x) <= MaxUsableNormalizedCoordinate && Math.Abs(point.y) <= MaxUsableNormalizedCoordinate;
    public static bool IsUsableTerrain((double x, double y) point) =>
        IsFinite(point) && Math.Abs(point.x) <= MaxUsableTerrainCoordinate && Math.Abs(point.y) <= MaxUsableTerrainCoordinate;

    /// <summary>
    /// An empty result means acceptable; any other string is a failure message. A nonpositive width
    /// or height skips the coverage and projected-field checks.
    /// </summary>
    public static string Validate(
        SimpleHomographyPointMapper mapper,
        (double x, double y)[] srcPoints,
        (double x, double y)[] dstPoints,
        double fieldWidth = 0,
        double fieldHeight = 0)
    {
        if (mapper == null || !mapper.IsLearned())
            return "invalid field mapping: mapping has not been learned";
        if (srcPoints == null || dstPoints == null || srcPoints.Length != dstPoints.Length || srcPoints.Length < 4)
            return "invalid field mapping: need at least 4 correspondences";
        if (!IsFinite(mapper.GetHomography(false)) || !IsFinite(mapper.GetHomography(true)))
            return "invalid field mapping: homography matrix contains non-finite values";

        double maxForward = 0, maxInverse = 0;
        for (int i = 0; i < srcPoints.Length; i++)
        {
            if (!IsFinite(srcPoints[i]) || !IsFinite(dstPoints[i]))
                return "invalid field mapping: correspondence contains non-finite values";

            var projected = mapper.TransformPoint(srcPoints[i]);
            var inverted = mapper.InverseTransformPoint(dstPoints[i]);
            if (!IsUsableTerrain(projected) || !IsUsableNormalized(inverted))
                return "invalid field mapping: correspondence projection is unstable";

            // The maximum over all points is kept, so one bad correspondence is enough to fail.
            maxForward = Math.Max(maxForward, Dist(projected, dstPoints[i]));
            maxInverse = Math.Max(maxInverse, Dist(inverted, srcPoints[i]));
        }

        if (maxForward > MaxForwardReprojectionErrorMeters)
            return "invalid field mapping: reprojection error is too high";
        if (maxInverse > MaxInverseReprojectionErrorNormalized)
            return "invalid field mapping: inverse reprojection error is too high";
        if (fieldWidth <= 0 || fieldHeight <= 0)
            return "";

        string coverage = ValidateCorrespondenceCoverage(srcPoints, dstPoints, fieldWidth, fieldHeight);
        if (!string.IsNullOrEmpty(coverage))
            return coverage;

        return ValidateProjectedField(mapper, dstPoints, fieldWidth, fieldHeight);
    }

    static string ValidateCorrespondenceCoverage(
        IReadOnlyList<(double x, double y)> srcPoints,
        IReadOnlyList<(double x, double y)> dstPoints,
        double fieldWidth,
        double fieldHeight)
    {
        // The source points must spread at least 0.05 in both x and y.
        GetBounds(srcPoints, out double srcMinX, out double srcMaxX, out double srcMinY, out double srcMaxY);
        if (srcMaxX - srcMinX < MinimumSourceSpanNormalized || srcMaxY - srcMinY < MinimumSourceSpanNormalized)
            return "invalid field mapping: detected points do not cover enough of the image";

        GetBounds(dstPoints, out double dstMinX, out double dstMaxX, out double dstMinY, out double dstMaxY);
        if (dstMaxX - dstMinX < fieldWidth * MinimumDestinationSpanFraction
            || dstMaxY - dstMinY < fieldHeight * MinimumDestinationSpanFraction)
            return "invalid field mapping: detected points do not cover enough of the field";

        return "";
    }

    static string ValidateProjectedField(SimpleHomographyPointMapper mapper, IReadOnlyList<(double x, double y)> dstPoints, double fieldWidth, double fieldHeight)
    {
        // The third row of this matrix is used below as the projective denominator for field
        // points.
        double[,] homography = mapper.GetHomography(true);
        GetSupportedFieldBounds(dstPoints, fieldWidth, fieldHeight, out double minX, out double maxX, out double minY, out double maxY);

        var corners = new[]
        {
            (minX, minY), (maxX, minY), (maxX, maxY), (minX, maxY)
        };
        var projected = new (double x, double y)[corners.Length];
        for (int i = 0; i < corners.Length; i++)
        {
            projected[i] = mapper.InverseTransformPoint(corners[i]);
            if (!IsUsableNormalized(projected[i]))
                return "invalid field mapping: projected field boundary is unstable";
        }

        // This is the region's share of the field; the whole field gives 1, so the projected
        // outline must have an area of at least 0.0001.
        double fieldArea = (maxX - minX) * (maxY - minY) / (fieldWidth * fieldHeight);
        double minArea = MinimumProjectedAreaNormalized * fieldArea;
        // The absolute value is taken because the signed area depends on the corner order after
        // projection, which can mirror.
        double area = Math.Abs(PolygonArea(projected));
        if (area < minArea)
            return "invalid field mapping: projected field boundary is degenerate";
        if (area > MaximumProjectedAreaNormalized)
            return "invalid field mapping: projected field boundary is unreasonably large";
        if (!IsConvex(projected))
            return "invalid field mapping: projected field boundary crosses or folds";

        // The 5×5 grid samples the region at each quarter of its width and height.
        const int gridSize = 5;
        var grid = new (double x, double y)[gridSize, gridSize];
        int? horizon = null;
        for (int row = 0; row < gridSize; row++)
        {
            double ty = minY + (maxY - minY) * row / (gridSize - 1.0);
            for (int col = 0; col < gridSize; col++)
            {
                double tx = minX + (maxX - minX) * col / (gridSize - 1.0);
                // Where this denominator crosses zero, points project to infinity, so all 25
                // samples must share one sign and stay clear of zero.
                double denominator = homography[2, 0] * tx + homography[2, 1] * ty + homography[2, 2];
                if (!IsFinite(denominator) || Math.Abs(denominator) < ProjectionEpsilon)
                    return "invalid field mapping: projection horizon crosses the field";
                int sign = Math.Sign(denominator);
                if (!horizon.HasValue)
                    horizon = sign;
                else if (horizon.Value != sign)
                    return "invalid field mapping: projection horizon crosses the field";

                grid[row, col] = mapper.InverseTransformPoint((tx, ty));
                if (!IsUsableNormalized(grid[row, col]))
                    return "invalid field mapping: projected field grid is unstable";
                // Neighbouring samples more than 20 apart in the image fail the check, even when
                // both are individually usable.
                if (col > 0 && Dist(grid[row, col - 1], grid[row, col]) > MaximumGridNeighbourJumpNormalized)
                    return "invalid field mapping: projected field grid is discontinuous";
                if (row > 0 && Dist(grid[row - 1, col], grid[row, col]) > MaximumGridNeighbourJumpNormalized)
                    return "invalid field mapping: projected field grid is discontinuous";
            }
        }

        int? orientation = null;
        for (int row = 0; row < gridSize - 1; row++)
        {
            for (int col = 0; col < gridSize - 1; col++)
            {
                var quad = new[] { grid[row, col], grid[row, col + 1], grid[row + 1, col + 1], grid[row + 1, col] };
                double quadArea = PolygonArea(quad);
                // Every cell of the 4×4 grid must be convex and have an area of at least a
                // hundredth of minArea, and all cells must share one orientation sign.
                if (Math.Abs(quadArea) < minArea / 100 || !IsConvex(quad))
                    return "invalid field mapping: projected field grid folds or degenerates";
                int sign = Math.Sign(quadArea);
                if (!orientation.HasValue)
                    orientation = sign;
                else if (orientation.Value != sign)
                    return "invalid field mapping: projected field grid changes orientation";
            }
        }

        return "";
    }

    /// <summary>
    /// Pads the clamped bounds of the field points by 35% of their span, using at least 6 on each
    /// side. For example, x from 40 to 60 gives a span of 20 and a padding of max(6, 7) = 7, so the
    /// region runs from 33 to 67. Because the padding is at least 6, the widening steps below only
    /// change anything when a field dimension is under 6.
    /// </summary>
    static void GetSupportedFieldBounds(
        IReadOnlyList<(double x, double y)> dstPoints,
        double fieldWidth,
        double fieldHeight,
        out double minX,
        out double maxX,
        out double minY,
        out double maxY)
    {
        GetBounds(dstPoints, out minX, out maxX, out minY, out maxY);
        minX = Math.Clamp(minX, 0, fieldWidth);
        maxX = Math.Clamp(maxX, 0, fieldWidth);
        minY = Math.Clamp(minY, 0, fieldHeight);
        maxY = Math.Clamp(maxY, 0, fieldHeight);

        // Pad the covered region by a margin of at least the minimum size.
        double paddingX = Math.Max(SupportedRegionMinimumSizeMeters, Math.Max(maxX - minX, SupportedRegionMinimumSizeMeters) * SupportedRegionMarginFraction);
        double paddingY = Math.Max(SupportedRegionMinimumSizeMeters, Math.Max(maxY - minY, SupportedRegionMinimumSizeMeters) * SupportedRegionMarginFraction);
        minX = Math.Max(0, minX - paddingX);
        maxX = Math.Min(fieldWidth, maxX + paddingX);
        minY = Math.Max(0, minY - paddingY);
        maxY = Math.Min(fieldHeight, maxY + paddingY);

        if (maxX - minX < SupportedRegionMinimumSizeMeters)
        {
            double centre = (minX + maxX) / 2;
            minX = Math.Max(0, centre - SupportedRegionMinimumSizeMeters / 2);
            maxX = Math.Min(fieldWidth, centre + SupportedRegionMinimumSizeMeters / 2);
        }
        if (maxY - minY < SupportedRegionMinimumSizeMeters)
        {
            double centre = (minY + maxY) / 2;
            minY = Math.Max(0, centre - SupportedRegionMinimumSizeMeters / 2);
            maxY = Math.Min(fieldHeight, centre + SupportedRegionMinimumSizeMeters / 2);
        }
    }

    static void GetBounds(IReadOnlyList<(double x, double y)> points, out double minX, out double maxX, out double minY, out double maxY)
    {
        // Empty input would leave infinities, but Validate requires at least 4 points before any
        // call reaches this.
        minX = minY = double.PositiveInfinity;
        maxX = maxY = double.NegativeInfinity;
        foreach (var p in points)
        {
            minX = Math.Min(minX, p.x);
            maxX = Math.Max(maxX, p.x);
            minY = Math.Min(minY, p.y);
            maxY = Math.Max(maxY, p.y);
        }
    }

    /// <summary>
    /// Anything other than exactly 3×3 counts as not finite.
    /// </summary>
    static bool IsFinite(double[,] matrix)
    {
        if (matrix == null || matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3)
            return false;
        for (int r = 0; r < 3; r++)
            for (int c = 0; c < 3; c++)
                if (!IsFinite(matrix[r, c])) return false;
        return true;
    }

    /// <summary>
    /// Every run of three consecutive vertices must turn the same way and not be nearly collinear;
    /// for four vertices, this rejects self-crossing and folded shapes.
    /// </summary>
    static bool IsConvex(IReadOnlyList<(double x, double y)> polygon)
    {
        int? sign = null;
        for (int i = 0; i < polygon.Count; i++)
        {
            var a = polygon[i];
            var b = polygon[(i + 1) % polygon.Count];
            var c = polygon[(i + 2) % polygon.Count];
            double cross = Orientation(a, b, c);
            if (Math.Abs(cross) < ProjectionEpsilon) return false;
            int current = Math.Sign(cross);
            if (!sign.HasValue)
                sign = current;
            else if (sign.Value != current)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Shoelace formula; the unit square (0,0),(1,0),(1,1),(0,1) gives +1, and the reverse order
    /// gives −1.
    /// </summary>
    static double PolygonArea(IReadOnlyList<(double x, double y)> polygon)
    {
        double area = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            var p = polygon[i];
            var q = polygon[(i + 1) % polygon.Count];
            area += p.x * q.y - q.x * p.y;
        }
        return area * 0.5;
    }

    /// <summary>
    /// The z component of the cross product of a→b and a→c; zero means the three points are
    /// collinear.
    /// </summary>
    static double Orientation((double x, double y) a, (double x, double y) b, (double x, double y) c) =>
        (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

    static double Dist((double x, double y) a, (double x, double y) b)
    {
        double dx = a.x - b.x;
        double dy = a.y - b.y;
        return Math.Sqrt(dx * dx + dy * dy);
    }
}
