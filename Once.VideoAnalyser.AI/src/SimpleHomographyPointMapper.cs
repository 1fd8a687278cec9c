/*
 * Fits a 3x3 projective transform (homography) from paired source and destination points, then
 * maps points forward and back with it. LearnMapping picks an exact 8x8 solve for exactly four
 * pairs, or a least-squares solve through the normal equations for other counts. Both paths centre
 * and scale the points, solve with the in-place LUP decomposition and substitution below, map the
 * result back to the original coordinates, and rescale it so H[2,2] is 1. The forward and inverse
 * matrices are stored together. Only the point lists are serialized, and Deserialize rebuilds the
 * matrices by fitting again.
 */
using System.Text.Json;

namespace Once.VideoAnalyser.AI;

public class SimpleHomographyPointMapper : PointMapper
{
	/// <summary>
	/// Hold the pairs from the last successful LearnMapping, matched by index. They are replaced
	/// only after both matrices have been computed.
	/// </summary>
	public List<(double X, double Y)> SrcPoints { get; private set; } = new();
	public List<(double X, double Y)> DstPoints { get; private set; } = new();
	/// <summary>
	/// Maps source to destination and is null until a fit succeeds. Each LearnMapping call resets
	/// it first, and IsLearned tests only this field.
	/// </summary>
	private double[,]? HomographyMatrix;
	private double[,]? InverseHomographyMatrix;
	/// <summary>
	/// One absolute threshold shared by the pivot, substitution, determinant, divisor and
	/// mean-distance checks, whatever the scale of the coordinates.
	/// </summary>
	private const double Epsilon = 1e-9;
	private const string Magic = "SimpleHomographyPointMapper";

	public override string Serialize()
	{
		// Each point becomes a two-element JSON array, so the output looks like "Magic <>
		// [[1,2],[3,4]] <> [[5,6],[7,8]]". JSON numbers contain no " <> ", so Deserialize can
		// split on that separator.
		var src_json = JsonSerializer.Serialize(SrcPoints.Select(p => new double[] { p.X, p.Y }).ToList());
		var dst_json = JsonSerializer.Serialize(DstPoints.Select(p => new double[] { p.X, p.Y }).ToList());
		return $"{Magic} <> {src_json} <> {dst_json}";
	}

	public static bool Is(string data)
	{
		if (string.IsNullOrEmpty(data)) return false;
		// Only the prefix is tested. A malformed string with the right prefix still passes here
		// and then fails inside Deserialize.
		return data.StartsWith(Magic);
	}

	public static SimpleHomographyPointMapper? Deserialize(string data)
	{
		if (!Is(data)) return null;
		// A missing field (IndexOutOfRange), bad JSON, a short inner array, or a fitting error all
		// land in the catch and give null.
		try
		{
			var src_json = data.Split(" <> ")[1];
			var dst_json = data.Split(" <> ")[2];
			var src_list = JsonSerializer.Deserialize<List<double[]>>(src_json)!.Select(p => (p[0], p[1])).ToList();
			var dst_list = JsonSerializer.Deserialize<List<double[]>>(dst_json)!.Select(p => (p[0], p[1])).ToList();
			var instance = new SimpleHomographyPointMapper();
			// Fits again from the stored pairs. A non-empty error code is thrown so that it
			// reaches the same null-returning catch.
			var ret = instance.LearnMapping(src_list.ToArray(), dst_list.ToArray());
			if (!string.IsNullOrEmpty(ret)) throw new Exception(ret);
			return instance;
		}
		catch
		{
			return null;
		}
	}

	public double[,]? GetHomography(bool inverse = false)
	{
		// Returns the stored array itself, not a copy. Writing to it changes later transforms.
		return inverse ? InverseHomographyMatrix : HomographyMatrix;
	}

	public override string? LearnMapping((double X, double Y)[] srcPoints, (double X, double Y)[] dstPoints)
	{
		// Cleared before validation so that a null input or a solver failure does not leave an
		// earlier fit in use.
		HomographyMatrix = null;
		InverseHomographyMatrix = null;

		if (srcPoints == null || dstPoints == null) return "PointMapper_PointsIsNull";
		string? ret;
		// Exactly four pairs gives a square system. Every other count goes to the least-squares
		// path, which rejects unequal lengths and fewer than four pairs. So 4 source points
		// against 5 destination points returns the length error.
		if (srcPoints.Length == 4 && dstPoints.Length == 4)
		{
			(HomographyMatrix, ret) = ComputeHomography4(srcPoints, dstPoints);
		}
		else
		{
			(HomographyMatrix, ret) = ComputeHomography(srcPoints, dstPoints);
		}
		if (!string.IsNullOrEmpty(ret)) return ret;
		// The inverse is needed for InverseTransformPoint. It fails when the determinant is below
		// Epsilon, for example when three of four points are collinear.
		if (!TryInvertHomography(HomographyMatrix!, out var inverse))
		{
			return "PointMapper_InverseHomography_Error";
		}
		InverseHomographyMatrix = inverse;
		// The points are copied into the lists so that Serialize and GetPairedPoints reflect the
		// fit that succeeded.
		SrcPoints.Clear();
		SrcPoints.AddRange(srcPoints);
		DstPoints.Clear();
		DstPoints.AddRange(dstPoints);
		return null;
	}

	/// <summary>
	/// Fixing h9 at 1, u = (h1x+h2y+h3)/(h7x+h8y+1) rearranges to h1x+h2y+h3-h7xu-h8yu = u, and
	/// likewise for v. So four pairs give eight equations in the eight unknowns.
	/// </summary>
	private static (double[,]?, string?) ComputeHomography4((double X, double Y)[] srcPoints, (double X, double Y)[] dstPoints)
	{
		var (srcNormalization, normalizedSrc) = NormalizePoints(srcPoints);
		var (dstNormalization, normalizedDst) = NormalizePoints(dstPoints);

		var A_mat = new double[8, 8]; // Coefficient matrix in 2D array
		var b = new double[8];      // Right-hand side vector

		// Set up the system of 8 linear equations using normalized points
		// Ax = b, where x are the 8 elements of the homography matrix (h1..h8)
		for (var i = 0; i < 4; ++i)
		{
			var src = normalizedSrc[i];
			var dst = normalizedDst[i];
			var row_x = 2 * i;
			var row_y = 2 * i + 1;
			// Equation for transformed_x_norm : h1*srcX + h2*srcY + h3 + 0 + 0 + 0 - srcX*dstX_norm*h7 - srcY*dstX_norm*h8 = dstX_norm
			A_mat[row_x, 0] = src.X;          // h1
			A_mat[row_x, 1] = src.Y;          // h2
			A_mat[row_x, 2] = 1.0;            // h3
			A_mat[row_x, 3] = 0.0;            // h4
			A_mat[row_x, 4] = 0.0;            // h5
			A_mat[row_x, 5] = 0.0;            // h6
			A_mat[row_x, 6] = -src.X * dst.X; // Original h7 term, but from normalized points
			A_mat[row_x, 7] = -src.Y * dst.X; // Original h8 term, but from normalized points
			b[row_x] = dst.X;               // Normalized destination X

			// Equation for transformed_y_norm : 0 + 0 + 0 + h4*srcX + h5*srcY + h6 - srcX*dstY_norm*h7 - srcY*dstY_norm*h8 = dstY_norm
			A_mat[row_y, 0] = 0.0;            // h1
			A_mat[row_y, 1] = 0.0;            // h2
			A_mat[row_y, 2] = 0.0;            // h3
			A_mat[row_y, 3] = src.X;          // h4
			A_mat[row_y, 4] = src.Y;          // h5
			A_mat[row_y, 5] = 1.0;            // h6
			A_mat[row_y, 6] = -src.X * dst.Y; // Original h7 term, but from normalized points
			A_mat[row_y, 7] = -src.Y * dst.Y; // Original h8 term, but from normalized points
			b[row_y] = dst.Y;               // Normalized destination Y
		}

		// Convert 2D A_mat to 1D flat array for LUPDecomposition and SolveLUPSystem
		var A_flat = new double[64];
		for (var r_idx = 0; r_idx < 8; ++r_idx)
		{
			for (var c_idx = 0; c_idx < 8; ++c_idx)
			{
				A_flat[r_idx * 8 + c_idx] = A_mat[r_idx, c_idx];
			}
		}

		// Perform LUP decomposition
		var p = new uint[8];
		// Overwrites A_flat with the L and U factors and fills p with the row order. A near-zero
		// pivot, from degenerate point sets, returns an error code.
		var ret = LUPDecomposition(A_flat, p, 8, Epsilon);
		if (!string.IsNullOrEmpty(ret)) return (null, ret);

		var x_sol = new double[8]; // Solution vector x
		ret = SolveLUPSystem(A_flat, p, x_sol, b, 8, Epsilon);
		if (!string.IsNullOrEmpty(ret)) return (null, ret);

		// Denormalize the homography
		// H_abs = T'inv * H_norm * T
		// A_sol (x_sol) are the h1...h8 parameters for the normalized case.
		// Construct H_norm from x_sol
		var normalizedHomography = new double[,]
		{
			{ x_sol[0], x_sol[1], x_sol[2] },
			{ x_sol[3], x_sol[4], x_sol[5] },
			{ x_sol[6], x_sol[7], 1.0     }
		};

		// Undoes the centring and scaling so that H works on the caller's original coordinates.
		var denormalizedMatrix = DenormalizeHomography(normalizedHomography, srcNormalization, dstNormalization);
		// A homography is only defined up to a common factor. Dividing by H[2,2] gives a canonical
		// form that is comparable between fits.
		NormalizeMatrixScale(denormalizedMatrix);
		RemoveNegativeZero(denormalizedMatrix);
		return (denormalizedMatrix, null);
	}

	/// <summary>
	/// Stacks two rows per pair, so 5 pairs give a 10x8 system. Multiplying by A-transpose reduces
	/// it to an 8x8 system whose solution minimizes the squared residual of these linearized
	/// equations.
	/// </summary>
	private static (double[,]?, string?) ComputeHomography((double X, double Y)[] srcPoints, (double X, double Y)[] dstPoints)
	{
		if (srcPoints.Length != dstPoints.Length) return (null, "FieldMapping_PointMapper_srcPointLength");
		if (srcPoints.Length < 4 || dstPoints.Length < 4) return (null, "FieldMapping_PointMapper_AtLeast4Point");
		// Normalize points before computing homography
		var (srcNormalization, normalizedSrc) = NormalizePoints(srcPoints);
		var (dstNormalization, normalizedDst) = NormalizePoints(dstPoints);

		var n = srcPoints.Length;
		var numRows = 2 * n;
		// Coefficient matrix A, 8 columns for h1..h8 (h9 fixed by normalization)
		var A = new double[numRows, 8];
		var b = new double[numRows];
		// Construct the linear system using normalized points
		for (var i = 0; i < n; i++)
		{
			var xSrc = normalizedSrc[i].X;
			var ySrc = normalizedSrc[i].Y;
			var xDst = normalizedDst[i].X;
			var yDst = normalizedDst[i].Y;
			var rowX = 2 * i;
			var rowY = 2 * i + 1;
			A[rowX, 0] = xSrc;
			A[rowX, 1] = ySrc;
			A[rowX, 2] = 1.0;
			A[rowX, 3] = 0.0;
			A[rowX, 4] = 0.0;
            A[rowX, 5] = 0.0;
			A[rowX, 6] = -xSrc * xDst;
			A[rowX, 7] = -ySrc * xDst;
			b[rowX] = xDst;
			A[rowY, 0] = 0.0;
			A[rowY, 1] = 0.0;
			A[rowY, 2] = 0.0;
			A[rowY, 3] = xSrc;
			A[rowY, 4] = ySrc;
			A[rowY, 5] = 1.0;
			A[rowY, 6] = -xSrc * yDst;
			A[rowY, 7] = -ySrc * yDst;
			b[rowY] = yDst;
			// If the third component of destination points (wDst) were not 1, b should be multiplied by wDst.
		}
		// Solve the least squares problem (A^T A x = A^T b) for normalized points
		var aT = Transpose(A);
		var aTa_m = Multiply(aT, A);
		var aTb_m = Multiply(aT, b);
		// Convert 2D ATA_m to 1D flat array for LUPDecomposition and SolveLUPSystem
		const int luSize = 8; // h_vec是8x1
		var A_flat = new double[luSize * luSize];
		for (var r_idx = 0; r_idx < luSize; ++r_idx)
		{
			for (var c_idx = 0; c_idx < luSize; ++c_idx)
			{
				A_flat[r_idx * luSize + c_idx] = aTa_m[r_idx, c_idx];
			}
		}
		// Perform LUP decomposition
		var p = new uint[luSize];
		var ret = LUPDecomposition(A_flat, p, luSize, Epsilon);
		if (!string.IsNullOrEmpty(ret)) return (null, ret);
        // Solve for h_norm (which are h1 to h8 of the normalized homography)
		var h_norm = new double[luSize]; // Solution vector
		ret = SolveLUPSystem(A_flat, p, h_norm, aTb_m, luSize, Epsilon);
		if (!string.IsNullOrEmpty(ret)) return (null, ret);
		// Construct the normalized homography matrix H_n
		var normalizedHomography = new double[,]
		{
			{ h_norm[0], h_norm[1], h_norm[2] },
			{ h_norm[3], h_norm[4], h_norm[5] },
			{ h_norm[6], h_norm[7], 1.0     }
		};
		// Denormalize the homography
		// H_denorm = Tdst_inv * H_normalized * Tsrc
		var denormalizedMatrix = DenormalizeHomography(normalizedHomography, srcNormalization, dstNormalization);
		NormalizeMatrixScale(denormalizedMatrix);
		RemoveNegativeZero(denormalizedMatrix);
		return (denormalizedMatrix, null);
	}

	public override IEnumerable<(double X, double Y, double NX, double NY)> GetPairedPoints()
	{
		var pairs = new List<(double X, double Y, double NX, double NY)>();
		// Pairs by index up to the shorter list. Before any successful fit, the result is empty.
		for (var i = 0; i < Math.Min(SrcPoints.Count, DstPoints.Count); i++)
		{
			pairs.Add((
				SrcPoints[i].X,
				SrcPoints[i].Y,
				DstPoints[i].X,
				DstPoints[i].Y
			));
		}
		return pairs;
	}

	public override (double X, double Y) TransformPoint((double X, double Y) p)
	{
		// Throws before a successful fit. A point whose homogeneous divisor is near zero comes
		// back as (NaN, NaN).
		if (!IsLearned()) throw new InvalidOperationException("Mapping has not been learned. Call LearnMapping() first.");
		var (transformedX, transformedY) = Transform_H(p, HomographyMatrix!);
		return (transformedX, transformedY);
	}

	public override (double X, double Y) InverseTransformPoint((double X, double Y) p)
	{
		if (!IsLearned()) throw new InvalidOperationException("Mapping has not been learned. Call LearnMapping() first.");
		var (inverseTransformedX, inverseTransformedY) = Transform_H(p, InverseHomographyMatrix!);
		return (inverseTransformedX, inverseTransformedY);
	}

	private static (double X, double Y) Transform_H((double X, double Y) p, double[,] H)
	{
		// Lifts (x,y) to (x,y,1), multiplies by H, and divides by the third component. For
		// example, with H the identity except H[2,0]=0.5, the point (2,4) gives u=2, v=4, s=2, so
		// the result is (1,2).
		var u = H[0, 0] * p.X + H[0, 1] * p.Y + H[0, 2];
		var v = H[1, 0] * p.X + H[1, 1] * p.Y + H[1, 2];
		var s = H[2, 0] * p.X + H[2, 1] * p.Y + H[2, 2];
		if (Math.Abs(s) < Epsilon) return (double.NaN, double.NaN); // 避免除以零
		return (u / s, v / s);
	}

	public override bool IsLearned()
	{
		return HomographyMatrix != null;
	}

	// --- LUP Decomposition and Solver Implementation ---
	/// LUPDecomposition：设计一个算法求得PA=LU。输入：非奇异矩阵A。输出：矩阵P以向量的形式输出。
	/// 矩阵L和U的形式和矩阵P均可折叠到一个原矩阵存储的n×n矩阵里（平面存储形式）
	private static string? LUPDecomposition(double[] A_LU_flat, uint[] p, uint n, double tolerance)
	{
		uint i;
		for (i = 0; i < n; ++i)
		{ p[i] = i; /*矩阵P，用一个一维数组表示就行了*/}
		for (i = 0; i < n - 1; ++i)
		{
			var pivot = i;
			for (uint j = i + 1; j < n; ++j)
			{
				// Partial pivoting picks the remaining row with the largest absolute entry in
				// column i, which limits the growth of rounding error.
				if (Math.Abs(A_LU_flat[p[j] * n + i]) > Math.Abs(A_LU_flat[p[pivot] * n + i]))
				{
					pivot = j;
				}
			}
			(p[pivot], p[i]) = (p[i], p[pivot]);
			if (Math.Abs(A_LU_flat[p[i] * n + i]) < tolerance)
				return "PointMapper_LUPDecomposition_Error";
			for (uint j = i + 1; j < n; ++j)
			{
				// Stores the multiplier in the eliminated position, then subtracts that multiple
				// of the pivot row from columns to its right only.
				A_LU_flat[p[j] * n + i] /= A_LU_flat[p[i] * n + i];
				for (var k = i + 1; k < n; ++k)
				{
					A_LU_flat[p[j] * n + k] -= A_LU_flat[p[i] * n + k] * A_LU_flat[p[j] * n + i];
				}
			}
		}
		return null;
	}

	// SolveLUPSystem: Solves PAx=b or A_orig x = b using LUP decomposition.
	private static string? SolveLUPSystem(double[] LU_flat, uint[] p, double[] x, double[] b, uint n, double tolerance)
	{
		for (var i = 0; i < n; ++i)
		{
			// Reading b through p applies the same row permutation as the decomposition.
			x[i] = b[p[i]];
			for (var j = 0; j < i; ++j)
			{
				x[i] -= LU_flat[p[i] * n + j] * x[j];
			}
		}
		for (var i = (int)n - 1; i >= 0; --i)
		{
			for (var j = i + 1; j < n; ++j)
			{
				x[i] -= LU_flat[p[i] * n + j] * x[j];
			}
			if (Math.Abs(LU_flat[p[i] * n + i]) < tolerance)
			{
				if (Math.Abs(x[i]) > tolerance)
				{
					return "PointMapper_SolveLUPSystem_Error";
				}
				x[i] = 0.0;
			}
			else
			{
				x[i] /= LU_flat[p[i] * n + i];
			}
		}
		return null;
	}

	/// <summary>
	/// Builds a new cols x rows array, so a 2n x 8 input gives 8 x 2n.
	/// </summary>
	private static double[,] Transpose(double[,] matrix)
	{
		var rows = matrix.GetLength(0);
		var cols = matrix.GetLength(1);
		var result = new double[cols, rows];
		for (var i = 0; i < rows; i++)
		{
			for (var j = 0; j < cols; j++)
			{
				result[j, i] = matrix[i, j];
			}
		}
		return result;
	}

	/// <summary>
	/// Plain triple loop accumulating into a zero-initialized result. The number of rows of B is
	/// taken to equal colsA.
	/// </summary>
	private static double[,] Multiply(double[,] A, double[,] B)
	{
		var rowsA = A.GetLength(0);
		var colsA = A.GetLength(1);
		var colsB = B.GetLength(1);
		// colsA should be equal to rowsB
		var result = new double[rowsA, colsB];
		for (var i = 0; i < rowsA; i++)
		{
			for (var j = 0; j < colsB; j++)
			{
				for (var k = 0; k < colsA; k++)
				{
					result[i, j] += A[i, k] * B[k, j];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Matrix-vector product. x needs at least as many entries as A has columns.
	/// </summary>
	private static double[] Multiply(double[,] A, double[] x)
	{
		var numRows = A.GetLength(0);
		var numCols = A.GetLength(1);
		var result = new double[numRows];
		for (var i = 0; i < numRows; i++)
		{
			for (var j = 0; j < numCols; j++)
			{
				result[i] += A[i, j] * x[j];
			}
		}
		return result;
	}

	private static (double[,] T, (double X, double Y)[] Normalized) NormalizePoints((double X, double Y)[] points)
	{
		// Moves the centroid to the origin and scales so that the mean distance to it is √2. For
		// the square (0,0),(2,0),(2,2),(0,2), the mean is (1,1), the scale is 1, and the points
		// become (±1,±1).
		var meanX = points.Average(p => p.X);
		var meanY = points.Average(p => p.Y);
		// 计算平均到原点的距离
		var avgDist = points.Average(p =>
		{
			var dx = p.X - meanX;
			var dy = p.Y - meanY;
			return Math.Sqrt(dx * dx + dy * dy);
		});
		// With all points identical, the scale falls back to √2. Every normalized point is then
		// the origin, and the later solve fails at a pivot.
		if (avgDist < Epsilon) avgDist = 1; // 避免除以零
		// 缩放因子 sqrt(2)/d_mean
		var scale = Math.Sqrt(2) / avgDist;
		// 正规化矩阵 T = scale * [1 0 -mean_x; 0 1 -mean_y; 0 0 1/scale]
		var T = new double[,]
		{
			{ scale, 0, -scale * meanX },
			{ 0, scale, -scale * meanY },
			{ 0, 0, 1 }
		};
		// 对所有点应用正规化
		var normalized = points.Select(p => (scale * (p.X - meanX), scale * (p.Y - meanY))).ToArray();
		return (T, normalized);
	}

	/// <summary>
	/// A source point is normalized by Tsrc, mapped by the normalized H, then returned to
	/// destination coordinates by Tdst's inverse.
	/// </summary>
	private static double[,] DenormalizeHomography(double[,] normalizedHomography, double[,] srcNormalization, double[,] dstNormalization)
	{
		// 求目标点正规化矩阵的逆
		if (!TryInvertHomography(dstNormalization, out var dstNormalizationInv))
		{
			// Tdst's determinant is scale². This throw is reached only when scale² is below
			// Epsilon, that is, when destination points average more than about 44,700 units from
			// their centroid.
			throw new InvalidOperationException("Failed to invert destination normalization matrix.");
		}
		// H_denorm = Tdst_inv * H_normalized * Tsrc
		return Multiply(Multiply(dstNormalizationInv!, normalizedHomography), srcNormalization);
	}

	private static void NormalizeMatrixScale(double[,] H)
	{
		// 使 H[2][2] = 1.0
		if (H == null) return;
		// Left unscaled when H[2,2] is near zero, because dividing would blow the entries up.
		if (Math.Abs(H[2, 2]) < Epsilon) return; // 避免除以零
		var normalizationFactor = 1.0 / H[2, 2];
		for (var i = 0; i < 3; ++i)
		{
			for (var j = 0; j < 3; ++j)
			{
				H[i, j] *= normalizationFactor;
			}
		}
	}

	private static void RemoveNegativeZero(double[,] H)
	{
		// 将 -0 转换为 0
		if (H == null) return;
		for (var i = 0; i < 3; ++i)
		{
			for (var j = 0; j < 3; ++j)
			{
				// -0.0 == 0.0 holds, so this assigns positive zero to every zero entry, and
				// formatting then shows no leading minus sign.
				if (H[i, j] == -0.0) H[i, j] = 0.0;
			}
		}
	}

	/// <summary>
	/// Inverts by the adjugate: cofactors, a determinant expanded along the first row, and a
	/// transposed placement (inverse[r,c] = cofactor[c,r]) scaled by 1/det. Returns false for null
	/// or |det| below Epsilon.
	/// </summary>
	private static bool TryInvertHomography(double[,] H, out double[,]? inverse)
	{
		inverse = null;
		if (H == null) return false;

		var a = H[0, 0];
		var b = H[0, 1];
		var c = H[0, 2];
		var d = H[1, 0];
		var e = H[1, 1];
		var f = H[1, 2];
		var g = H[2, 0];
		var h = H[2, 1];
		var i = H[2, 2];
		// 计算余子式
		var co00 = e * i - f * h;
		var co01 = -(d * i - f * g);
		var co02 = d * h - e * g;
		var co10 = -(b * i - c * h);
		var co11 = a * i - c * g;
		var co12 = -(a * h - b * g);
		var co20 = b * f - c * e;
		var co21 = -(a * f - c * d);
		var co22 = a * e - b * d;
		// 计算行列式
		var det = a * co00 + b * co01 + c * co02;
		if (Math.Abs(det) < Epsilon)
		{
			return false;
		}
		var invDet = 1.0 / det;
		// 伴随矩阵并乘以 1/det
		inverse = new double[,]
		{
			{ co00 * invDet, co10 * invDet, co20 * invDet },
			{ co01 * invDet, co11 * invDet, co21 * invDet },
			{ co02 * invDet, co12 * invDet, co22 * invDet }
		};
		return true;
	}

	public static void PrintMatrix(double[,] matrix, string name)
	{
		if (matrix == null)
		{
			Console.WriteLine($"{name} is null.");
			return;
		}
		// Prints each entry with six decimals, in invariant culture, right-aligned in width 12.
		Console.WriteLine($"{name} ({matrix.GetLength(0)}x{matrix.GetLength(1)}):");
		for (var i = 0; i < matrix.GetLength(0); ++i)
		{
			for (var j = 0; j < matrix.GetLength(1); ++j)
			{
				Console.Write(matrix[i, j].ToString("F6", System.Globalization.CultureInfo.InvariantCulture).PadLeft(12));
			}
			Console.WriteLine();
		}
	}

	/// <summary>
	/// Fits, prints H, and checks that each source point lands within 1e-5 of its destination. A
	/// failed fit surfaces as TransformPoint's exception, which the catch prints. Least-squares
	/// fits of inexact points can report mismatches even when the fit succeeded.
	/// </summary>
	private static void TestHomography(
	(double X, double Y)[] src,
	(double X, double Y)[] dest)
	{
		double tolerance = 1e-5; // Slightly increased tolerance for potentially larger numbers or different precision
		try
		{
			var hm = new SimpleHomographyPointMapper
			{ };
			hm.LearnMapping(src, dest);
			PrintMatrix(hm.HomographyMatrix!, "Calculated H (C#)");
			// Verify the transformation
			Console.WriteLine("Verifying transformation (C#):");
			var allMatch = true;
			for (var i = 0; i < src.Length; ++i)
			{
				var transformed = hm.TransformPoint(src[i]);
				var xMatch = Math.Abs(transformed.X - dest[i].X) < tolerance;
				var yMatch = Math.Abs(transformed.Y - dest[i].Y) < tolerance;
				Console.WriteLine($"  Src: {src[i]} -> Transformed: {transformed} (Expected Dest: {dest[i]}) - Match: {xMatch && yMatch}");
				if (!(xMatch && yMatch))
				{
					allMatch = false;
					Console.WriteLine($"     Mismatch details: dX = {Math.Abs(transformed.X - dest[i].X):E2}, dY = {Math.Abs(transformed.Y - dest[i].Y):E2}");
				}
			}
			if (allMatch)
				Console.WriteLine("  Verification SUCCESSFUL.");
			else
				Console.WriteLine("  Verification FAILED for one or more points.");
		}
		catch (Exception ex)
		{
			Console.WriteLine("  Error during test: " + ex.Message);
		}
		Console.WriteLine(new string('-', 40));
	}
}
