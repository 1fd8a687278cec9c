/*
 * Encodes synthetic frames with FrameWriter and MediaEncoder into TestClip's folder and reads each
 * file back with FrameReader to check size, length and audio. Frames are 32 × 24 at 10 fps, so 15
 * frames make 1.5 s. The last test checks that a MediaEncoder with a cancelled token still accepts
 * frames without blocking and then disposes.
 */
using System.Runtime.InteropServices;
using Nornevia;
using Xunit;

namespace Once.Tests.Video;

public class FrameWriterTests
{
    const int W = 32, H = 24, Frames = 15;
    const double Fps = 10;

    static FrameReader ReadBack(string path)
    {
        var reader = new FrameReader();
        Assert.True(reader.Open(path, null, null, _ => { }));
        return reader;
    }

    [Fact]
    public void FrameWriter_EncodesVideoAndAudio_FileReadsBackWithSizeAndLength()
    {
        var path = Path.Combine(TestClip.Dir, "writer.mp4");
        var writer = new FrameWriter();
        // bgra is 4 bytes per pixel, so each frame buffer is 32 × 24 × 4 = 3072 bytes.
        Assert.True(writer.Open(path, W, H, Fps, "bgra"));

        var frame = new byte[W * H * 4];
        // 0.1 s of interleaved S16 stereo at 48 kHz, the format FrameReader's audio callback gives
        var audio = new byte[4800 * 4];
        // Each frame is a different grey (i × 16) stamped at i / 10 s, and one 0.1 s audio block
        // per frame keeps the sound as long as the video.
        for (int i = 0; i < Frames; i++)
        {
            Array.Fill(frame, (byte)(i * 16));
            Assert.True(writer.EncodeVideoFrame(frame, i / Fps) >= 0);
            Assert.True(writer.EncodeAudioSample(audio, i / Fps) >= 0);
        }
        writer.Close();

        var reader = ReadBack(path);
        Assert.Equal((H, W), reader.GetResolution());
        // 15 frames at 10 fps give 1.5 s, compared to one decimal place.
        Assert.Equal(Frames / Fps, reader.GetDuration(), 1);
        Assert.True(reader.HasAudio());
        reader.Close();
    }

    [Fact]
    public void MediaEncoder_WithoutAudio_WritesQueuedFramesOnDispose()
    {
        var path = Path.Combine(TestClip.Dir, "encoder.mkv");
        // MediaEncoder takes height before width, the reverse of FrameWriter.Open.
        var encoder = new MediaEncoder(path, "rgb24", H, W, Fps, 1_000_000, hasAudio: false);
        var frame = Marshal.AllocHGlobal(W * H * 3);
        try
        {
            for (int i = 0; i < Frames; i++)
                encoder.EnqueueVideoData(frame, W * H * 3, i / Fps);
            // An audio chunk sent to an encoder built without audio must not break it; the file
            // read back still has no audio stream.
            encoder.EnqueueAudioData(frame, 4, 0);
            encoder.Dispose();
        }
        finally
        {
            Marshal.FreeHGlobal(frame);
        }

        var reader = ReadBack(path);
        Assert.Equal((H, W), reader.GetResolution());
        Assert.Equal(Frames / Fps, reader.GetDuration(), 1);
        Assert.False(reader.HasAudio());
        reader.Close();
    }

    [Fact]
    public async Task MediaEncoder_WhoseTokenIsCancelled_StillTakesFramesAndDisposes()
    {
        using var cancel = new CancellationTokenSource();
        var encoder = new MediaEncoder(Path.Combine(TestClip.Dir, "cancelled.mkv"), "rgb24", H, W, Fps, 1_000_000,
            hasAudio: false, cancellationToken: cancel.Token);
        var frame = Marshal.AllocHGlobal(W * H * 3);
        try
        {
            // The token is cancelled before any frame is queued.
            cancel.Cancel();
            // More frames than the queue holds: a producer must not block once the encoder stops.
            await Task.Run(() =>
            {
                for (int i = 0; i < Frames; i++)
                    encoder.EnqueueVideoData(frame, W * H * 3, i / Fps);
            }).WaitAsync(TimeSpan.FromSeconds(30));
            encoder.Dispose();
        }
        finally
        {
            Marshal.FreeHGlobal(frame);
        }
    }
}
