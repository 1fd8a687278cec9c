/*
 * Estimates a 3x3 homography that maps detected image keypoints onto their template coordinates
 * while tolerating wrong detections. Estimate pairs each detection with the template point it
 * indexes, then runs a seeded RANSAC loop. Each round draws four distinct pairs, skips samples
 * with a nearly collinear triple, fits a candidate with the normalized DLT and scores it by
 * reprojection distance. The inliers of the best candidate are refitted in one DLT over all of
 * them, and the mask is recomputed. The DLT finds the null vector of its design matrix by inverse
 * power iteration, using its own Gauss-Jordan solver and 3x3 helpers.
 */
namespace Once.VideoAnalyser.AI;

public static class HomographyRansac
{
    /// <summary>
    /// Returns H, with H[2,2] scaled to 1 when possible, and a mask parallel to detectedKeypoints
    /// that marks pairs whose projection lands within threshold of their template point. If no
    /// iteration yields a usable candidate, the result is the identity with an all-false mask.
    /// </summary>
    public static (double[,] H, bool[] inlierMask) Estimate(
        IReadOnlyList<DetectedKeypoint> detectedKeypoints,
        (double X, double Y)[] templatePoints,
        int iterations = 1000,
        double threshold = 12.0,
        int seed = 1234)
    {
        ArgumentNullException.ThrowIfNull(detectedKeypoints);
        ArgumentNullException.ThrowIfNull(templatePoints);

        if (detectedKeypoints.Count < 4)
        {
            throw new ArgumentException("Need at least 4 keypoints.", nameof(detectedKeypoints));
        }

        if (iterations < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(iterations));
        }

        if (!double.IsFinite(threshold) || threshold <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(threshold));
        }

        // Duplicate template indices are not rejected, so each detection becomes its own pair.
        var matches = new List<Match>(detectedKeypoints.Count);
        for (var i = 0; i < detectedKeypoints.Count; i++)
        {
            var dp = detectedKeypoints[i];
            if (dp.TemplateIndex < 0 || dp.TemplateIndex >= templatePoints.Length)
            {
                throw new ArgumentException("Detected keypoint has an invalid template index.", nameof(detectedKeypoints));
            }

            var tp = templatePoints[dp.TemplateIndex];
            if (!float.IsFinite(dp.X) || !float.IsFinite(dp.Y) || !double.IsFinite(tp.X) || !double.IsFinite(tp.Y))
            {
                throw new ArgumentException("Keypoint correspondences must be finite.", nameof(detectedKeypoints));
            }

            matches.Add(new Match(dp.X, dp.Y, tp.X, tp.Y));
        }

            var pool = Enumerable.Range(0, matches.Count).ToArray();

            // A fixed seed makes the sampling repeatable for identical input and arguments.
            var rng = new Random(seed);

            var bestH = Identity3();

            var bestInliers = new bool[matches.Count];

            // Starting at -1 lets the first valid candidate win even when it has zero inliers.
            var bestCount = -1;

            var bestErrorSum = double.PositiveInfinity;



            for (var it = 0; it < iterations; it++)
            {
                // With at least four pairs guaranteed above, the draw retries until four distinct
                // indices are collected.
                var pick = Sample4UniqueFromPool(rng, pool);
                var sample = new[] { matches[pick[0]], matches[pick[1]], matches[pick[2]], matches[pick[3]] };

                // Three nearly collinear points in either plane give a rank-deficient fit, so the
                // draw is discarded without scoring.
                if (IsDegenerateSample(sample))
                {
                    continue;
                }

                if (!TryComputeHomographyDLT(sample, out var hCandidate))
                {
                    continue;
                }

                // A candidate holding NaN or infinity would make every distance NaN, so rejecting
                // it keeps every sampled bestH finite.
                if (!IsFinite(hCandidate))
                {
                    continue;
                }

                var localInliers = new bool[matches.Count];

                var count = 0;
                var errSum = 0.0;

                for (var i = 0; i < matches.Count; i++)
                {
                    var m = matches[i];
                    // Project returns NaN when the point maps to infinity, and NaN fails the
                    // comparison below, so such pairs count as outliers.
                    var (px, py) = Project(hCandidate, m.xImg, m.yImg);
                    var d = Dist(px, py, m.xRef, m.yRef);

                    if (d < threshold)
                    {
                        localInliers[i] = true;
                        count++;
                        errSum += d;
                    }
                }

                // More inliers wins, and on a tie the lower summed inlier error wins: for example,
                // 6 inliers with error 20.0 beat 6 inliers with error 25.5.
                if (count > bestCount || (count == bestCount && errSum < bestErrorSum))
                {
                    bestCount = count;
                    bestErrorSum = errSum;
                    bestH = hCandidate;
                    bestInliers = localInliers;
                }
            }

            // Refine with inliers (standard DLT on inlier set).
            var inlierMatches = new List<Match>();
            for (var i = 0; i < matches.Count; i++)
            {
                if (bestInliers[i])
                {
                    inlierMatches.Add(matches[i]);
                }
            }

            // Four inliers are the DLT minimum; below that, or if the solver fails, the sampled
            // candidate and its mask are returned.
            if (inlierMatches.Count >= 4 && TryComputeHomographyDLT(inlierMatches, out var hRefined))
            {
                // The refined fit replaces the sampled one without comparing inlier counts, and
                // its mask is rebuilt with the same threshold.
                var refined = new bool[matches.Count];
                for (var i = 0; i < matches.Count; i++)
                {
                    var m = matches[i];
                    var (px, py) = Project(hRefined, m.xImg, m.yImg);
                    if (Dist(px, py, m.xRef, m.yRef) < threshold)
                    {
                        refined[i] = true;
                    }
                }

                bestH = hRefined;
                bestInliers = refined;
            }

            return (bestH, bestInliers);
    }

    /// <summary>
    /// A sample is degenerate if either its image points or its template points contain a
    /// near-collinear triple.
    /// </summary>
    private static bool IsDegenerateSample(IReadOnlyList<Match> sample)
    {
        return HasNearlyCollinearTriple(sample, imageCoordinates: true)
            || HasNearlyCollinearTriple(sample, imageCoordinates: false);
    }

    /// <summary>
    /// Tests every triple (four of them for a 4-point sample) by twice its triangle area, against a
    /// tolerance that grows with the squared bounding-box diagonal of the chosen coordinates.
    /// </summary>
    private static bool HasNearlyCollinearTriple(IReadOnlyList<Match> sample, bool imageCoordinates)
    {
        var minX = double.PositiveInfinity;
        var maxX = double.NegativeInfinity;
        var minY = double.PositiveInfinity;
        var maxY = double.NegativeInfinity;
        foreach (var m in sample)
        {
            var x = imageCoordinates ? m.xImg : m.xRef;
            var y = imageCoordinates ? m.yImg : m.yRef;
            minX = Math.Min(minX, x);
            maxX = Math.Max(maxX, x);
            minY = Math.Min(minY, y);
            maxY = Math.Max(maxY, y);
        }

        // For example, points spanning 100 by 100 give scale 20000 and threshold 2, so a triple
        // whose doubled area is at most 2 counts as collinear. The floor of 1.0 keeps the
        // tolerance at least 1e-4 for tiny spreads.
        var scale = Math.Max((maxX - minX) * (maxX - minX) + (maxY - minY) * (maxY - minY), 1.0);
        var threshold = scale * 1e-4;

        for (var a = 0; a < sample.Count - 2; a++)
        {
            for (var b = a + 1; b < sample.Count - 1; b++)
            {
                for (var c = b + 1; c < sample.Count; c++)
                {
                    var x1 = imageCoordinates ? sample[a].xImg : sample[a].xRef;
                    var y1 = imageCoordinates ? sample[a].yImg : sample[a].yRef;
                    var x2 = imageCoordinates ? sample[b].xImg : sample[b].xRef;
                    var y2 = imageCoordinates ? sample[b].yImg : sample[b].yRef;
                    var x3 = imageCoordinates ? sample[c].xImg : sample[c].xRef;
                    var y3 = imageCoordinates ? sample[c].yImg : sample[c].yRef;
                    // This is the cross product of the two edge vectors from point a, which equals
                    // twice the triangle area.
                    var cross = Math.Abs((x2 - x1) * (y3 - y1) - (y2 - y1) * (x3 - x1));
                    if (cross <= threshold)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private static bool IsFinite(double[,] matrix)
    {
        for (var row = 0; row < matrix.GetLength(0); row++)
        {
            for (var col = 0; col < matrix.GetLength(1); col++)
            {
                if (!double.IsFinite(matrix[row, col]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Uses rejection sampling through a HashSet: repeated draws are ignored until four distinct
    /// indices exist, so the pool must hold at least four, as Estimate ensures. Callers do not rely
    /// on the order of the returned indices.
    /// </summary>
    private static int[] Sample4UniqueFromPool(Random rng, IReadOnlyList<int> pool)
    {
        var set = new HashSet<int>();
        while (set.Count < 4)
        {
            var idx = pool[rng.Next(pool.Count)];
            set.Add(idx);
        }

        return set.ToArray();
    }

    private static double[,] Identity3()
    {
        return new double[,]
        {
            { 1, 0, 0 },
            { 0, 1, 0 },
            { 0, 0, 1 }
        };
    }

    private static double Dist(double x1, double y1, double x2, double y2)
    {
        var dx = x1 - x2;
        var dy = y1 - y2;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Applies H in homogeneous coordinates and divides by W. When |W| is below 1e-12 the point
    /// maps to infinity, and this is reported as NaN.
    /// </summary>
    private static (double X, double Y) Project(double[,] H, double x, double y)
    {
        var X = H[0, 0] * x + H[0, 1] * y + H[0, 2];
        var Y = H[1, 0] * x + H[1, 1] * y + H[1, 2];
        var W = H[2, 0] * x + H[2, 1] * y + H[2, 2];

        if (Math.Abs(W) < 1e-12)
        {
            return (double.NaN, double.NaN);
        }

        return (X / W, Y / W);
    }

    /// <summary>
    /// Fits an image-to-reference homography by the normalized DLT. With exactly four pairs this is
    /// an exact fit; with more pairs it is a least-squares fit in algebraic error. H is left as the
    /// identity whenever false is returned.
    /// </summary>
    private static bool TryComputeHomographyDLT(IReadOnlyList<Match> ms, out double[,] H)
    {
        H = Identity3();

        if (ms.Count < 4)
        {
            return false;
        }

        // Normalizing each point set before building the system improves conditioning; A and B are
        // the transforms applied to the image and reference points.
        var (A, Na) = Normalize(ms.Select(m => (m.xImg, m.yImg)).ToArray());
        var (B, Nb) = Normalize(ms.Select(m => (m.xRef, m.yRef)).ToArray());

        var n = ms.Count;
        var A_ = new double[2 * n, 9];

        for (var i = 0; i < n; i++)
        {
            var (u, v) = Na[i];
            var (x, y) = Nb[i];

            // Each pair gives two rows from x = (h0 u + h1 v + h2) / (h6 u + h7 v + h8) and the
            // matching y equation, cross-multiplied so that each row dotted with h is zero.
            A_[2 * i, 0] = -u; A_[2 * i, 1] = -v; A_[2 * i, 2] = -1;
            A_[2 * i, 6] = x * u; A_[2 * i, 7] = x * v; A_[2 * i, 8] = x;

            A_[2 * i + 1, 3] = -u; A_[2 * i + 1, 4] = -v; A_[2 * i + 1, 5] = -1;
            A_[2 * i + 1, 6] = y * u; A_[2 * i + 1, 7] = y * v; A_[2 * i + 1, 8] = y;
        }

        // The h that minimizes |A_ h| with |h| = 1 is the eigenvector of A_ᵀA_ with the smallest
        // eigenvalue.
        var AtA = MultiplyAtA(A_);
        var v9 = SmallestEigenvectorSymmetric(AtA);
        // An empty vector signals that the eigen solver failed.
        if (v9.Length != 9)
        {
            return false;
        }

        var Hn = new double[,]
        {
            { v9[0], v9[1], v9[2] },
            { v9[3], v9[4], v9[5] },
            { v9[6], v9[7], v9[8] }
        };

        // Hn maps normalized image points to normalized reference points, so the pixel-space
        // homography is B⁻¹ · Hn · A.
        var invB = Invert3x3(B);
        var tmp = Multiply3x3(Hn, A);
        H = Multiply3x3(invB, tmp);

        // Dividing by H[2,2] removes the arbitrary scale and sign of the eigenvector; if H[2,2] is
        // near zero, the matrix is returned unscaled.
        if (Math.Abs(H[2, 2]) > 1e-12)
        {
            var scale = 1.0 / H[2, 2];
            for (var r = 0; r < 3; r++)
            {
                for (var c = 0; c < 3; c++)
                {
                    H[r, c] *= scale;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Performs Hartley-style normalization: moves the centroid to the origin and scales so the
    /// mean distance from it is √2, and T is the same map as a homogeneous matrix. For example,
    /// (0,0) and (2,0) give centroid (1,0), mean distance 1, s = √2 and normalized points (-√2,0)
    /// and (√2,0).
    /// </summary>
    private static (double[,] T, (double X, double Y)[] norm) Normalize((double X, double Y)[] pts)
    {
        var cx = pts.Average(p => p.X);
        var cy = pts.Average(p => p.Y);

        var meanDist = pts
            .Select(p => Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy)))
            .Average();

        // If all points coincide, the division would be by zero; using 1 keeps s finite.
        if (meanDist < 1e-9)
        {
            meanDist = 1.0;
        }

        var s = Math.Sqrt(2) / meanDist;

        var T = new double[,]
        {
            { s, 0, -s * cx },
            { 0, s, -s * cy },
            { 0, 0, 1 }
        };

        var norm = new (double X, double Y)[pts.Length];

        for (var i = 0; i < pts.Length; i++)
        {
            norm[i] = (s * (pts[i].X - cx), s * (pts[i].Y - cy));
        }

        return (T, norm);
    }

    /// <summary>
    /// Computes AᵀA for an m×n matrix, filling the upper triangle and mirroring it because the
    /// product is symmetric.
    /// </summary>
    private static double[,] MultiplyAtA(double[,] A)
    {
        var m = A.GetLength(0);
        var n = A.GetLength(1);
        var R = new double[n, n];

        for (var i = 0; i < n; i++)
        {
            for (var j = i; j < n; j++)
            {
                var s = 0.0;
                for (var k = 0; k < m; k++)
                {
                    s += A[k, i] * A[k, j];
                }

                R[i, j] = s;
                R[j, i] = s;
            }
        }

        return R;
    }

    /// <summary>
    /// Performs inverse power iteration. Solving (M + εI)y = x repeatedly scales each
    /// eigen-component by 1/(λ + ε), so the direction with the smallest eigenvalue dominates after
    /// 30 fixed steps. Returns an empty array if a solve fails or the iterate vanishes.
    /// </summary>
    private static double[] SmallestEigenvectorSymmetric(double[,] M)
    {
        var n = M.GetLength(0);
        var x = new double[n];
        // Starts from the last basis vector; the iteration converges to the target as long as the
        // start has a nonzero component along that eigenvector.
        x[n - 1] = 1.0;

        for (var iter = 0; iter < 30; iter++)
        {
            var A = (double[,])M.Clone();
            for (var i = 0; i < n; i++)
            {
                // Because M is positive semidefinite, the 1e-6 shift keeps it nonsingular even
                // when M has an exact zero eigenvalue, as an exact four-point fit produces.
                A[i, i] += 1e-6;
            }

            if (!TrySolveLinear(A, x, out var y))
            {
                return Array.Empty<double>();
            }

            var norm = Math.Sqrt(y.Sum(t => t * t));
            if (norm < 1e-12)
            {
                return Array.Empty<double>();
            }

            for (var i = 0; i < n; i++)
            {
                x[i] = y[i] / norm;
            }
        }

        return x;
    }

    /// <summary>
    /// Runs Gauss-Jordan elimination with partial pivoting on copies, so A and b are left
    /// unchanged. After the loop A2 is the identity and b2 holds the solution. Returns false with a
    /// zero vector when the largest magnitude in a pivot column is below 1e-12.
    /// </summary>
    private static bool TrySolveLinear(double[,] A, double[] b, out double[] x)
    {
        var n = b.Length;
        x = new double[n];

        var A2 = (double[,])A.Clone();
        var b2 = (double[])b.Clone();

        for (var k = 0; k < n; k++)
        {
            var pivot = k;
            var max = Math.Abs(A2[k, k]);

            for (var i = k + 1; i < n; i++)
            {
                var val = Math.Abs(A2[i, k]);
                if (val > max)
                {
                    max = val;
                    pivot = i;
                }
            }

            if (max < 1e-12)
            {
                return false;
            }

            if (pivot != k)
            {
                // Columns left of k are already zero in both rows, so only column k onward is
                // swapped.
                for (var j = k; j < n; j++)
                {
                    var tmp = A2[k, j];
                    A2[k, j] = A2[pivot, j];
                    A2[pivot, j] = tmp;
                }

                var tb = b2[k];
                b2[k] = b2[pivot];
                b2[pivot] = tb;
            }

            var div = A2[k, k];
            for (var j = k; j < n; j++)
            {
                A2[k, j] /= div;
            }

            b2[k] /= div;

            // Clearing column k in the rows above as well as below makes back-substitution
            // unnecessary.
            for (var i = 0; i < n; i++)
            {
                if (i == k)
                {
                    continue;
                }

                var factor = A2[i, k];
                for (var j = k; j < n; j++)
                {
                    A2[i, j] -= factor * A2[k, j];
                }

                b2[i] -= factor * b2[k];
            }
        }

        for (var i = 0; i < n; i++)
        {
            x[i] = b2[i];
        }

        return true;
    }

    private static double[,] Multiply3x3(double[,] A, double[,] B)
    {
        var R = new double[3, 3];

        for (var i = 0; i < 3; i++)
        {
            for (var j = 0; j < 3; j++)
            {
                R[i, j] = A[i, 0] * B[0, j] + A[i, 1] * B[1, j] + A[i, 2] * B[2, j];
            }
        }

        return R;
    }

    private static double[,] Invert3x3(double[,] M)
    {
        var a = M[0, 0]; var b = M[0, 1]; var c = M[0, 2];
        var d = M[1, 0]; var e = M[1, 1]; var f = M[1, 2];
        var g = M[2, 0]; var h = M[2, 1]; var i = M[2, 2];

        var A = e * i - f * h;
        var B = -(d * i - f * g);
        var C = d * h - e * g;
        var D = -(b * i - c * h);
        var E = a * i - c * g;
        var F = -(a * h - b * g);
        var G = b * f - c * e;
        var H = -(a * f - c * d);
        var I = a * e - b * d;

        var det = a * A + b * B + c * C;
        if (Math.Abs(det) < 1e-12)
        {
            throw new InvalidOperationException("Matrix not invertible");
        }

        var invDet = 1.0 / det;

        return new double[,]
        {
            { A * invDet, D * invDet, G * invDet },
            { B * invDet, E * invDet, H * invDet },
            { C * invDet, F * invDet, I * invDet }
        };
    }

    /// <summary>
    /// Holds an image-space point and the template point it is paired with.
    /// </summary>
    private readonly record struct Match(double xImg, double yImg, double xRef, double yRef);
}
