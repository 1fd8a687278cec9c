using Nornevia;
using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser.VideoManager;

/// <summary>
/// Exports the video actions of an analysis to video files. Each action's part of its video file
/// (StartTime to EndTime, in the file's own timestamps, as the player shows them) is decoded with
/// Nornevia's FrameReader and encoded with its FrameWriter.
/// </summary>
public class VideoExportManager
{
    private const string PixFmt = "rgb24";
    // Sound travels as interleaved S16 48 kHz stereo: 4 bytes a sample.
    private const int SampleRate = 48000, SampleBytes = 4;

    private readonly Action<string> log = Console.WriteLine;

    /// <summary>
    /// Encodes the actions' parts, in list order, into the one file outputFilePath (the container
    /// follows its extension). The output takes the size of the first action's video, and later
    /// parts are scaled to it; the frames are set on the framerate grid, so a source with more
    /// frames per second loses the extra ones. Sound is kept only when every action's video has
    /// sound. bitrate is given as ffmpeg writes it ("8M", "800k" or a plain number), and a key
    /// frame comes every gopSeconds. Drawings are not drawn into the video (withDrawings; the
    /// headless export passes false), and the parts are always decoded and encoded again
    /// (reEncode). Throws when there is no action or a video cannot be opened.
    /// </summary>
    public Task ExportToSingleFile(List<DBVideoAction> actions, double framerate, string bitrate, bool withDrawings, string outputFilePath, int gopSeconds, bool start, bool reEncode)
    {
        return Task.Run(() =>
        {
            log("ExportToSingleFile: " + actions.Count + " action(s) to " + outputFilePath);
            if (actions.Count == 0)
            {
                throw new InvalidOperationException("There is no action to export.");
            }

            int height = 0, width = 0;
            bool hasAudio = true;
            foreach (var action in actions)
            {
                var probe = OpenReader(action);
                if (height == 0)
                {
                    (height, width) = probe.GetResolution();
                }
                hasAudio &= probe.HasAudio();
                probe.Close();
            }

            var writer = new FrameWriter();
            if (!writer.Open(outputFilePath, width, height, framerate, PixFmt, ParseBitrate(bitrate), (int)(gopSeconds * framerate), hasAudio, onMessage: log))
            {
                throw new IOException("Cannot open the output video '" + outputFilePath + "'.");
            }

            try
            {
                double offset = 0;
                foreach (var action in actions)
                {
                    offset += ExportPart(action, writer, offset, framerate, height, width, hasAudio);
                }
            }
            finally
            {
                writer.Close();
            }
            log("ExportToSingleFile: done, " + outputFilePath);
        });
    }

    private FrameReader OpenReader(DBVideoAction action)
    {
        var reader = new FrameReader();
        if (string.IsNullOrEmpty(action.VideoFilepath) || !reader.Open(action.VideoFilepath, null, null, log))
        {
            throw new IOException("Cannot open the video '" + action.VideoFilepath + "' of action '" + action.ActionName + "'.");
        }
        return reader;
    }

    /// <summary>
    /// Writes the part from StartTime up to EndTime at offset seconds in the output, as its length
    /// in frames at framerate, and returns that length in seconds. Each source frame takes the
    /// frame slot nearest its time; a second frame for the same slot is left out. The reader loops
    /// back at the end of the file, so a frame earlier than the last one also ends the part.
    /// The writer lays the sound down back to back, so the part gives exactly the samples of that
    /// length: the chunk over StartTime loses its head and the one over the end its tail.
    /// </summary>
    private double ExportPart(DBVideoAction action, FrameWriter writer, double offset, double framerate, int height, int width, bool hasAudio)
    {
        var reader = OpenReader(action);
        double startTime = action.StartTime, endTime = action.EndTime;
        long frames = (long)Math.Round((endTime - startTime) * framerate);
        try
        {
            double last = double.MinValue;
            long lastIndex = -1, written = 0;
            long samples = (long)Math.Round((offset + frames / framerate) * SampleRate) - (long)Math.Round(offset * SampleRate);
            reader.Seek(startTime);
            reader.StartLoop(height, width, PixFmt, null, null,
                (data, size, t) =>
                {
                    // 1e-6 s settles a frame lying exactly between two slots the same way each
                    // time, whatever the rounding of t.
                    long index = Math.Max(0, (long)Math.Floor((t - startTime) * framerate + 0.5 + 1e-6));
                    if (index >= frames || t < last)
                    {
                        reader.ExitLoop();
                        return;
                    }
                    last = t;
                    if (index <= lastIndex)
                    {
                        return;
                    }
                    lastIndex = index;
                    if (writer.EncodeVideoFrame(data, offset + index / framerate) < 0)
                    {
                        log("ExportToSingleFile: frame at " + t + " s not encoded");
                    }
                },
                (data, size, t) =>
                {
                    long skip = Math.Max(0, (long)Math.Round((startTime - t) * SampleRate));
                    long count = Math.Min((long)size / SampleBytes - skip, samples - written);
                    if (hasAudio && count > 0)
                    {
                        writer.EncodeAudioSample(data + (nint)(skip * SampleBytes), (nuint)(count * SampleBytes), offset + (double)written / SampleRate);
                        written += count;
                    }
                });
        }
        finally
        {
            reader.Close();
        }
        return frames / framerate;
    }

    /// <summary>
    /// "8M" is 8000000 and "800k" is 800000 bits per second; a plain number is taken as it is.
    /// </summary>
    private static int ParseBitrate(string bitrate)
    {
        var s = bitrate.Trim().ToUpperInvariant();
        var factor = s.EndsWith('M') ? 1_000_000 : s.EndsWith('K') ? 1_000 : 1;
        return (int)(double.Parse(factor == 1 ? s : s[..^1], System.Globalization.CultureInfo.InvariantCulture) * factor);
    }
}
