/*
 * Writes a 10 s noise recording holding one tone burst as a PCM WAV file, decodes it through
 * ffmpeg resampled to 22050 Hz, and feeds pre-emphasis, a short-time power spectrum and the
 * whistle detector in that order. Exactly one event near the burst is expected. A second test asks
 * ffmpeg to decode a missing file and checks the empty, zero-rate, message-bearing result.
 */
using Once.VideoAnalyser.AI;
using Xunit;

namespace Once.Tests.AI;

/// <summary>Needs Debian's ffmpeg program on PATH.</summary>
public class WhistleTests
{
    [Fact]
    public void Whistle_tone_in_audio_decoded_by_ffmpeg_is_found_once()
    {
        // 10 s of 44.1 kHz noise with a 0.4 s 3.2 kHz tone at 4.0 s, as a 16-bit mono WAV file.
        const int rate = 44100;
        var rnd = new Random(3);
        var samples = new short[10 * rate];
        for (int i = 0; i < samples.Length; i++)
        {
            double t = (double)i / rate;
            // Uniform noise of amplitude 0.05, plus a sine of amplitude 0.3 only while 4.0 <= t <
            // 4.4; the sum stays within ±0.35, so scaling by 32767 fits a short.
            double v = 0.05 * (rnd.NextDouble() * 2 - 1) + (t >= 4.0 && t < 4.4 ? 0.3 * Math.Sin(2 * Math.PI * 3200 * t) : 0);
            samples[i] = (short)(v * 32767);
        }
        var path = Path.Combine(Path.GetTempPath(), "once-whistle-" + Guid.NewGuid().ToString("N") + ".wav");
        using (var bw = new BinaryWriter(File.Create(path)))
        {
            // A 44-byte PCM header: the RIFF size is 36 plus the data bytes, the fmt chunk is 16
            // bytes, format 1, 1 channel, byte rate rate * 2 and block align 2 for 16-bit mono.
            bw.Write("RIFF"u8); bw.Write(36 + samples.Length * 2); bw.Write("WAVEfmt "u8);
            bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(rate); bw.Write(rate * 2); bw.Write((short)2); bw.Write((short)16);
            bw.Write("data"u8); bw.Write(samples.Length * 2);
            foreach (var s in samples) bw.Write(s);
        }
        try
        {
            var (audio, sr, err) = AudioUtils.ReadPcmWithFfmpeg("ffmpeg", path, 22050);
            Assert.Equal(string.Empty, err);
            Assert.Equal(22050, sr);
            // 220500 samples expected at the new rate, with 100 samples of slack either way.
            Assert.InRange(audio.Length, 10 * 22050 - 100, 10 * 22050 + 100);

            // Window and hop go in as milliseconds: 1024 and 512 samples at 22050 Hz are about
            // 46.4 and 23.2 ms.
            SignalProcessing.StftMagSq(AudioUtils.Preemphasis(audio), sr, 1024 * 1000.0 / sr, 512 * 1000.0 / sr, out var S, out var freqs, out int nhop);
            var events = WhistleDetector.DetectWhistles(S, freqs, nhop, sr).ToList();

            var ev = Assert.Single(events);
            // The start may fall 0.15 s before to 0.1 s after the tone's onset, the end 0.1 s
            // before to 0.15 s after the tone stops.
            Assert.InRange(ev.Start, 3.85, 4.1);
            Assert.InRange(ev.End, 4.3, 4.55);
            Assert.True(ev.Confidence > 0.5);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Ffmpeg_failure_comes_back_as_message_and_zero_rate()
    {
        // A path that doesn't exist makes the decode fail; the failure comes back as values, not
        // as an exception.
        var (audio, sr, err) = AudioUtils.ReadPcmWithFfmpeg("ffmpeg", Path.Combine(Path.GetTempPath(), "once-no-such-video.mp4"), 22050);
        Assert.Empty(audio);
        Assert.Equal(0, sr);
        Assert.StartsWith("ERROR: ffmpeg failed to decode audio", err);
    }
}
