/*
 * Copies the alpha channel of a packed RGBA image into a 0..1 float map and scans it for pixels
 * above a threshold. Each such pixel seeds a flood fill that zeroes its connected region, so one
 * tuple is added per region found.
 */
namespace Once.VideoAnalyser.AI;

public static class AlphaToBoxes
{
	public static unsafe List<(int x1, int y1, int x2, int y2)> Run(byte* rgba, int nrows, int ncols, int nrowbytes = 0, byte thr = 200)
	{
		// A nonpositive stride means tightly packed rows of 4 bytes per pixel.
		if (nrowbytes <= 0)
			nrowbytes = 4 * ncols;
		float[,] _heatmap = new float[nrows, ncols];
		List<(int x1, int y1, int x2, int y2)> _results = new List<(int, int, int, int)>();
		for (int i = 0; i < nrows; i++)
		{
			for (int j = 0; j < ncols; j++)
			{
				// Alpha is byte 3 of each pixel; 255 becomes 1.0.
				_heatmap[i, j] = rgba[nrowbytes * i + 4 * j + 3] / 255f;
			}
		}
		for (int i = 0; i < nrows; i++)
		{
			for (int j = 0; j < ncols; j++)
			{
				// The default thr of 200 gives about 0.784; the comparison is strict, so an alpha
				// of exactly 200 is not a seed.
				if (_heatmap[i, j] > thr / 255f)
				{
					// The fill zeroes every cell it visits, so the rest of the same region never
					// seeds again.
					Do_flood_fill(_heatmap, nrows, ncols, i, j, thr / 255f);
					float xc = 0f;
					float yc = 0f;
					float w = 0f;
					float h = 0f;
					_results.Add(((int)(xc - w / 2f), (int)(yc - h / 2f), (int)(xc + w / 2f), (int)(yc + h / 2f)));
				}
			}
		}
		return _results;
	}

	/// <summary>
	/// Uses an explicit stack instead of recursion and returns the visited coordinates and their
	/// count; the filled array doubles whenever it is full.
	/// </summary>
	private static (int[,], int) Do_flood_fill(float[,] heatmap, int nrows, int ncols, int r, int c, float thr)
	{
		int kMaxStackSize = 65536;
		int[,] stack = new int[kMaxStackSize, 2];
		int[,] filled = new int[kMaxStackSize, 2];
		int count = 0;
		int stacksize = 0;
		void PUSH_TO_STACK(int x, int y)
		{
			if (x >= 0 && x < nrows && y >= 0 && y < ncols && heatmap[x, y] > thr)
			{
				stack[stacksize, 0] = x;
				stack[stacksize, 1] = y;
				stacksize++;
			}
		}
		PUSH_TO_STACK(r, c);
		while (stacksize > 0)
		{
			stacksize--;
			r = stack[stacksize, 0];
			c = stack[stacksize, 1];
			if (r >= 0 && r < nrows && c >= 0 && c < ncols && !(heatmap[r, c] < thr))
			{
				if (count == filled.GetLength(0))
				{
					int[,] grown = new int[count * 2, 2];
					Array.Copy(filled, grown, filled.Length);
					filled = grown;
				}
				filled[count, 0] = r;
				filled[count, 1] = c;
				count++;
				heatmap[r, c] = 0f;
				// j takes only 1 and then 4, so neighbours at distance 4 in all eight directions
				// count as connected, bridging gaps of up to 3 pixels.
				for (int j = 1; j <= 4; j += 3)
				{
					// Each pass pushes up to 8 entries, so pushes stop once the stack nears 65536
					// entries, and cells that were not pushed stay unfilled.
					if (stacksize + 8 < kMaxStackSize)
					{
						PUSH_TO_STACK(r + j, c);
						PUSH_TO_STACK(r, c + j);
						PUSH_TO_STACK(r - j, c);
						PUSH_TO_STACK(r, c - j);
						PUSH_TO_STACK(r + j, c + j);
						PUSH_TO_STACK(r + j, c - j);
						PUSH_TO_STACK(r - j, c + j);
						PUSH_TO_STACK(r - j, c - j);
					}
				}
			}
		}
		return (filled, count);
	}
}
