/*
 * Renders a checkered square moving across a dimmed noise background into each buffer that
 * TrackProducer's read callback receives. It seeds a CSRT tracker with the square's first box,
 * given in fractions of width and height. It then checks the track that OnFinished hands back: its
 * length, its last time and how close its last box lies to where the square really ends.
 */
using System.Runtime.InteropServices;
using Once.VideoAnalyser.AI;
using Xunit;

namespace Once.Tests.AI;

public class TrackingTests
{
    [Fact]
    public void Track_producer_with_csrt_follows_a_moving_square()
    {
        const int w = 160, h = 120, size = 24, frames = 25;
        var background = new byte[w * h * 4];
        new Random(7).NextBytes(background);
        // Byte 3 of each 4-byte pixel is set to 255; the three other bytes keep the random noise.
        for (int i = 3; i < background.Length; i += 4) background[i] = 255;
        // Frame k: a red/white checkered square at (20 + 3k, 30 + 2k) on a dim noise background.
        (int X, int Y) At(int k) => (20 + 3 * k, 30 + 2 * k);
        int frame = 0;
        (bool, double) Read(IntPtr buffer)
        {
            // Returning false once all 25 frames are given ends the producer's run.
            if (frame == frames) return (false, 0);
            // The three colour bytes are divided by 4 and byte 3 is left alone, so the square
            // stands out against the dim noise.
            var img = background.Select((b, i) => (i & 3) == 3 ? b : (byte)(b / 4)).ToArray();
            var (sx, sy) = At(frame);
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    // Byte offset of pixel (sx + x, sy + y) in rows of w pixels, 4 bytes each; the
                    // square's last corner is (92, 78), so 92 + 24 and 78 + 24 stay inside 160 x
                    // 120.
                    int o = ((sy + y) * w + sx + x) * 4;
                    // Cells are 6 px, 4 x 4 across the square; byte 0 is always 255, while bytes 1
                    // and 2 are 255 on cells whose indices sum to an even number and 0 on the
                    // others.
                    bool white = ((x / 6) + (y / 6)) % 2 == 0;
                    img[o] = 255; img[o + 1] = img[o + 2] = white ? (byte)255 : (byte)0;
                }
            Marshal.Copy(img, 0, buffer, img.Length);
            // The post-increment stamps the current frame (frame 0 at 0 s), then moves on; frames
            // are 0.04 s apart.
            return (true, frame++ * 0.04);
        }

        var producer = new TrackProducer<TrackerCSRT>();
        List<(double, double, double, double, double)>? finished = null;
        producer.OnFinished += (_, t) => finished = t;
        // The seed box is frame 0 in fractions: 20/160 = 0.125, 30/120 = 0.25, 24/160 = 0.15,
        // 24/120 = 0.2.
        producer.Run(w, h, 4, Read, (20f / w, 30f / h, (float)size / w, (float)size / h));

        // The first frame seeds the tracker; each later frame adds (time, x, y, w, h), normalized.
        Assert.NotNull(finished);
        Assert.Equal(frames - 1, finished.Count);
        var last = finished[^1];
        Assert.Equal((frames - 1) * 0.04, last.Item1, 6);
        var (ex, ey) = At(frames - 1);
        // Fractions are scaled back to pixels; the last box must lie within 3 px of (92, 78).
        Assert.InRange(last.Item2 * w, ex - 3, ex + 3);
        Assert.InRange(last.Item3 * h, ey - 3, ey + 3);
        Assert.InRange(last.Item4 * w, size - 4, size + 4);
    }
}
