using System.Diagnostics;

namespace Once.Tests.Video;

/// <summary>
/// Short clips made once per run with Debian's ffmpeg program: 64x48 test pattern at 10 fps with a
/// 440 Hz tone, 1.5 s long.
/// </summary>
static class TestClip
{
    public const int Width = 64, Height = 48;
    public const double Fps = 10, Duration = 1.5;

    static readonly Lazy<string> dir = new(() => Directory.CreateTempSubdirectory("once-video-").FullName);
    static readonly Lazy<string> withSound = new(() => Make("clip.mp4",
        $"-f lavfi -i testsrc=size={Width}x{Height}:rate={Fps}:duration={Duration} -f lavfi -i sine=frequency=440:duration={Duration} -c:v mpeg4 -c:a aac -shortest"));

    public static string Dir => dir.Value;
    public static string WithSound => withSound.Value;

    static string Make(string name, string args)
    {
        var path = Path.Combine(Dir, name);
        using var p = Process.Start(new ProcessStartInfo("ffmpeg", $"-v error -y {args} \"{path}\"") { RedirectStandardError = true })!;
        var err = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new InvalidOperationException($"ffmpeg failed: {err}");
        return path;
    }
}
