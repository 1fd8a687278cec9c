using System.Diagnostics;
using System.Globalization;
using Once.VideoAnalyser.DAL.AnalysisRW;
using Once.VideoAnalyser.Database.db;
using Xunit;

namespace Once.Tests.Export;

/// <summary>
/// The headless export as a user runs it: the program (Once.VideoAnalyser.dll beside the tests)
/// started with "--export analysis output" under an empty HOME. JustExport ends the process with
/// Environment.Exit, so it runs in a process of its own, apart from other tests so that its
/// load does not slow their timed playback.
/// </summary>
[Collection("Export")]
public class JustExportTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("once-export-").FullName;

    public void Dispose() => Directory.Delete(dir, true);

    private static (int, string) Run(string file, string args, string? home = null)
    {
        var psi = new ProcessStartInfo(file, args) { RedirectStandardOutput = true, RedirectStandardError = true };
        if (home != null) psi.Environment["HOME"] = home;
        using var p = Process.Start(psi)!;
        var err = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120_000)) p.Kill(true);
        return (p.ExitCode, output + err.Result);
    }

    private int Export(string analysisPath, string outputPath)
    {
        var home = Directory.CreateDirectory(Path.Combine(dir, "home")).FullName;
        var program = Path.Combine(AppContext.BaseDirectory, "Once.VideoAnalyser.dll");
        var (code, output) = Run("dotnet", $"\"{program}\" --export \"{analysisPath}\" \"{outputPath}\"", home);
        TestContext.Current.TestOutputHelper?.WriteLine(output);
        return code;
    }

    [Fact]
    public void Export_WritesBothActionPartsIntoOneVideo()
    {
        var clip = Path.Combine(dir, "clip.mp4");
        Assert.Equal(0, Run("ffmpeg", $"-v error -y -f lavfi -i testsrc=size=160x120:rate=25 -f lavfi -i sine=frequency=440 -t 4 -c:v mpeg4 \"{clip}\"").Item1);
        var analysis = new DBVideoAnalysis { Id = "a", DbVersion = "4", Title = "Export", VideoFilePath = clip, CreationDate = DateTime.UtcNow };
        analysis.VideoActions.Add(new DBVideoAction { Id = "1", ActionName = "First", VideoFilepath = clip, StartTime = 0.4, EndTime = 1.4 });
        analysis.VideoActions.Add(new DBVideoAction { Id = "2", ActionName = "Second", VideoFilepath = clip, StartTime = 1.8, EndTime = 3.0 });
        var analysisPath = Path.Combine(dir, "analysis.xml");
        using (var file = File.Create(analysisPath))
            AnalysisRW.Save(file, analysis);
        var output = Path.Combine(dir, "out.mp4");

        Assert.Equal(0, Export(analysisPath, output));

        var (_, duration) = Run("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{output}\"");
        Assert.Equal(1.0 + 1.2, double.Parse(duration.Trim(), CultureInfo.InvariantCulture), 0.02);
        // Each part's sound is its picture's span, so the sound ends with the picture.
        double StreamDuration(string stream) => double.Parse(Run("ffprobe", $"-v error -select_streams {stream} -show_entries stream=duration -of csv=p=0 \"{output}\"").Item2.Trim(), CultureInfo.InvariantCulture);
        Assert.Equal(StreamDuration("v:0"), StreamDuration("a:0"), 0.005);
    }

    [Fact]
    public void Export_MissingAnalysisFile_ExitsWithOne()
    {
        Assert.Equal(1, Export(Path.Combine(dir, "missing.xml"), Path.Combine(dir, "out.mp4")));
    }
}

[CollectionDefinition("Export", DisableParallelization = true)]
public class ExportCollection;
