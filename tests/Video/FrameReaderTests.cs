/*
 * Checks FrameReader against the generated TestClip: metadata after Open, failure on a missing
 * file, single-frame grabs through the static GetFrame, and durations of a file and of an ffmpeg
 * concat list. Readers opened with Open are closed at the end of each test.
 */
using Nornevia;
using Xunit;

namespace Once.Tests.Video;

public class FrameReaderTests
{
    [Fact]
    public void Open_ReportsClipMetadata()
    {
        var reader = new FrameReader();
        Assert.True(reader.Open(TestClip.WithSound, null, null, _ => { }));

        // The third argument is the number of decimal places compared.
        Assert.Equal(TestClip.Fps, reader.GetFps(), 3);
        Assert.Equal(TestClip.Duration, reader.GetDuration(), 1);
        // GetResolution gives height first, then width.
        Assert.Equal((TestClip.Height, TestClip.Width), reader.GetResolution());
        Assert.Equal("mpeg4", reader.GetVideoCodec());
        Assert.Equal("aac", reader.GetAudioCodec());
        Assert.True(reader.HasAudio());
        Assert.Equal(0, reader.GetStartTime(), 2);
        reader.Close();
    }

    [Fact]
    public void Open_MissingFile_FailsAndGetFrameReturnsNull()
    {
        var missing = Path.Combine(TestClip.Dir, "missing.mp4");
        var messages = new List<string>();

        Assert.False(new FrameReader().Open(missing, null, null, messages.Add));
        Assert.Contains(messages, m => m.Contains("missing.mp4"));
        // GetFrame reports failure as (null, 0).
        Assert.Equal((null, 0), FrameReader.GetFrame(missing, 24, 32, "rgb24", 0.5, _ => { }));
    }

    [Fact]
    public void GetFrame_ReturnsScaledFrameAtRequestedTime()
    {
        var (bytes, t) = FrameReader.GetFrame(TestClip.WithSound, 24, 32, "rgb24", 0.8, _ => { });

        Assert.NotNull(bytes);
        // rgb24 is 3 bytes per pixel: 24 × 32 × 3 = 2304 bytes.
        Assert.Equal(24 * 32 * 3, bytes!.Length);
        // At 10 fps, 0.8 s lies on a frame, so the returned time matches to two places.
        Assert.Equal(0.8, t, 2);
    }

    [Fact]
    public void GetDuration_OfFileAndOfConcatList()
    {
        Assert.Equal(TestClip.Duration, FrameReader.GetDuration(TestClip.WithSound, _ => { }), 1);

        var list = Path.Combine(TestClip.Dir, "list.txt");
        File.WriteAllText(list, $"file '{TestClip.WithSound}'\nfile '{TestClip.WithSound}'\n");
        var reader = new FrameReader();
        // The "concat" format reads the list, and safe = "0" allows its absolute paths; two
        // entries of the 1.5 s clip give 3.0 s.
        Assert.True(reader.Open(list, new() { ["safe"] = "0" }, "concat", _ => { }));
        Assert.Equal(2 * TestClip.Duration, reader.GetDuration(), 1);
        reader.Close();

        // Relative entries are found beside the list, as ffmpeg finds them.
        File.WriteAllText(list, $"file '{Path.GetFileName(TestClip.WithSound)}'\n");
        reader = new FrameReader();
        Assert.True(reader.Open(list, new() { ["safe"] = "0" }, "concat", _ => { }));
        Assert.Equal(TestClip.Duration, reader.GetDuration(), 1);
        reader.Close();
    }
}
