/*
 * Tests each export of a board built by ExportBoard. An export starts from an option in the export
 * sidebar or from the screenshot command, then the save picker is answered with a path in the
 * board's folder. RunUntil then waits until the progress dialog reports the export finished or a
 * message box appears. Output files are checked by decoding pictures with SkiaSharp and by running
 * pdftotext, pdfinfo, pdftoppm and ffprobe through Run, which fails the test on a nonzero exit
 * code. Process-wide settings that a test changes (PATH, FFmpegPathProvider) are put back in
 * finally blocks.
 */
using System.Diagnostics;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Dialogs.MessageBox;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.VideoManager;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// Each export of a desktop board with two frames, started from its control (the export sidebar,
/// or the screenshot command), with the file read back. PDF and MP4 need their licence features.
/// </summary>
[Collection("DataDirectory")]
public class BoardExportTests
{
    /// <summary>
    /// Label keys naming the PDF and MP4 options, both when they are pressed and when they are
    /// looked up.
    /// </summary>
    private const string Pdf = "CoachBoard_ExportOptionsDialog_ExportToPDF_Tooltip";
    private const string Mp4 = "CoachBoard_ExportOptionsDialog_ExportToMP4_Tooltip";

    [AvaloniaFact]
    public void Png_export_is_the_board_picture_with_the_training_details_below()
    {
        using var board = new ExportBoard();
        string path = Path.Combine(board.Folder, "drill.png");

        board.PressExportOption("CoachBoard_ExportOptionsDialog_ExportToPNG_Tooltip");
        board.AnswerSavePicker(path);
        // The ?. keeps the condition false while no progress dialog model exists yet.
        ExportBoard.RunUntil(() => board.Vm.ProgressDialogViewModel?.ExportFinished == true);

        using var png = SKBitmap.Decode(path);
        AssertBoardPicture(png);
        // The board itself is 874 px high, as the screenshot test shows, so more than 974 px means
        // a details area lies below it.
        Assert.True(png.Height > 874 + 100, $"height {png.Height}");
        // The details area is white at x = 1500, 10 px above the bottom.
        Assert.Equal(SKColors.White, png.GetPixel(1500, png.Height - 10));
        // A dark pixel somewhere in the first 200 columns, 50 px below the board, shows that text
        // was drawn there.
        Assert.Contains(Enumerable.Range(0, 200), x => png.GetPixel(x, 874 + 50).Red < 100);
    }

    [AvaloniaFact]
    public void Jpeg_export_decodes_to_the_board_picture()
    {
        using var board = new ExportBoard();
        string path = Path.Combine(board.Folder, "drill.jpg");

        board.PressExportOption("CoachBoard_ExportOptionsDialog_ExportToJPEG_Tooltip");
        board.AnswerSavePicker(path);
        ExportBoard.RunUntil(() => board.Vm.ProgressDialogViewModel?.ExportFinished == true);

        // The progress dialog records the path given to the picker.
        Assert.Equal(path, board.Vm.ProgressDialogViewModel!.ExportedFilePath);
        using var codec = SKCodec.Create(path);
        // SKCodec reads the format from the file's bytes, so this checks a real JPEG and not only
        // the extension.
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
        using var jpeg = SKBitmap.Decode(codec);
        AssertBoardPicture(jpeg);
    }

    [AvaloniaFact]
    public void Screenshot_is_written_and_its_folder_handed_to_the_desktop()
    {
        using var board = new ExportBoard();
        string path = Path.Combine(board.Folder, "shot.png");
        // The desktop's opener (xdg-open) is a script that notes the folder it is given.
        string bin = Path.Combine(board.Folder, "bin");
        // The script writes its first argument, the path it is asked to open, into this file.
        string opened = Path.Combine(board.Folder, "opened.txt");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        // The script needs execute permission to be run by name from PATH.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string? pathVariable = Environment.GetEnvironmentVariable("PATH");
        // Putting bin first makes this script the xdg-open that is found.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + pathVariable);
        try
        {
            board.Vm.MakeScreenshotCommand.Execute(null);
            board.AnswerSavePicker(path);
            MessageBoxCard? box = null;
            // The assignment inside the lambda keeps the message box found in the window's visual
            // tree.
            ExportBoard.RunUntil(() => (box = board.Window.GetVisualDescendants().OfType<MessageBoxCard>().FirstOrDefault()) != null);
            // Clicks the box's only button; Single fails if the box has none or several.
            box!.GetVisualDescendants().OfType<Button>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            // Waits for content as well, since the file can exist before echo has written into it.
            ExportBoard.RunUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
        }
        finally
        {
            // Restored even when a wait or assert above throws.
            Environment.SetEnvironmentVariable("PATH", pathVariable);
        }

        // echo ends the path with a newline, hence Trim.
        Assert.Equal(board.Folder, File.ReadAllText(opened).Trim());
        using var png = SKBitmap.Decode(path);
        // A screenshot is exactly the board's 874 px height, with no details area below.
        Assert.Equal(874, png.Height);
        AssertBoardPicture(png);
    }

    [AvaloniaFact]
    public void Screenshot_that_cannot_be_written_reports_the_error()
    {
        using var board = new ExportBoard();

        board.Vm.MakeScreenshotCommand.Execute(null);
        // A file name longer than the file system allows cannot be created.
        board.AnswerSavePicker(Path.Combine(board.Folder, new string('s', 300) + ".png"));
        MessageBoxCard? box = null;
        ExportBoard.RunUntil(() => (box = board.Window.GetVisualDescendants().OfType<MessageBoxCard>().FirstOrDefault()) != null);

        // The box is titled with the localized export error label.
        Assert.Equal(Labels.GetLabel("CoachBoard_Export_ErrorDuringExport_Title"), box!.Title);
    }

    [AvaloniaFact]
    public void An_export_frame_without_a_field_picture_is_drawn_at_the_asked_size()
    {
        // Only the size is given; the other arguments are null.
        using var frame = DynamicRenderer.RenderExportFrame(null!, new(), 200, 100, null!);

        Assert.Equal((200, 100), (frame.Width, frame.Height));
    }

    [AvaloniaFact]
    public void Pdf_export_has_the_training_details_and_a_page_for_each_frame()
    {
        // The feature name passed in switches the PDF option on for this board.
        using var board = new ExportBoard("CoachBoardPRO_ExportToPDF");
        string path = Path.Combine(board.Folder, "drill.pdf");

        board.PressExportOption(Pdf);
        board.AnswerSavePicker(path);
        ExportBoard.RunUntil(() => board.Vm.ProgressDialogViewModel?.ExportFinished == true);

        // -layout keeps the page layout and - sends the text to standard output; pdftotext
        // separates pages with form feeds.
        string text = Run("pdftotext", $"-layout \"{path}\" -");
        string[] pages = text.Split('\f', StringSplitOptions.None);
        // The first page holds the training details.
        Assert.Contains("Pressing drill", pages[0]);
        Assert.Contains("Win the ball high", pages[0]);
        Assert.Contains("Half pitch", pages[0]);
        Assert.Contains("Two teams press in turn", pages[0]);
        // pdfinfo prints a Pages: line; 3 means one details page and one page for each of the two
        // frames.
        Assert.Equal("3", Run("pdfinfo", $"\"{path}\"").Split('\n').Single(l => l.StartsWith("Pages:")).Split(':')[1].Trim());
        // Pages 2 and 3 hold the frames: in the second everything stands a fifth of the board
        // further right (the board spans about 83 % of the page).
        Run("pdftoppm", $"-r 30 -png \"{path}\" \"{Path.Combine(board.Folder, "page")}\"");
        // pdftoppm names files prefix-N.png, so pages 2 and 3 are the two frames.
        using var first = SKBitmap.Decode(Path.Combine(board.Folder, "page-2.png"));
        using var second = SKBitmap.Decode(Path.Combine(board.Folder, "page-3.png"));
        // A fifth of a board spanning about 83 % of the page is about 0.17 of the page width, so
        // the shift of the mean red x is divided by the page width and must fall between 0.13 and
        // 0.20.
        Assert.InRange((RedCentreX(second) - RedCentreX(first)) / first.Width, 0.13, 0.20);
    }

    [AvaloniaFact]
    public void Mp4_export_plays_for_the_frames_total_duration()
    {
        // The provider is static, so the previous one is kept and restored in finally.
        var previousProvider = VideoExportManager.FFmpegPathProvider;
        // As the desktop program sets it (Once.VideoAnalyser.App).
        VideoExportManager.FFmpegPathProvider = () => "ffmpeg";
        try
        {
            using var board = new ExportBoard("CoachBoardPRO_ExportToVideo");
            string path = Path.Combine(board.Folder, "drill.mp4");
            var progress = new List<double>();
            VideoExportProgressDialogViewModel? shown = null;
            // The progress is followed from the moment the DialogService adds the dialog, before
            // the first frame is encoded, however fast the export then runs.
            board.DialogContainer.Children.CollectionChanged += (_, e) =>
            {
                // NewItems is null when items are removed or reset, and ?? [] treats that as no
                // new dialog.
                foreach (var vm in e.NewItems?.OfType<Control>().Select(c => c.DataContext).OfType<VideoExportProgressDialogViewModel>() ?? [])
                {
                    shown = vm;
                    // Every change of Progress is recorded, so the last value can be checked after
                    // the export.
                    vm.PropertyChanged += (_, p) =>
                    {
                        if (p.PropertyName == "Progress") progress.Add(vm.Progress);
                    };
                }
            };

            board.PressExportOption(Mp4);
            board.AnswerSavePicker(path);
            // A longer limit than the other tests use, to leave time for encoding.
            ExportBoard.RunUntil(() => shown?.ExportFinished == true, 120);

            // The dialog caught from the container is the one the board's view model holds.
            Assert.Same(board.Vm.ProgressDialogViewModel, shown);
            Assert.Equal(path, shown!.ExportedFilePath);
            // Asks for codec_name and duration of the first video stream, one key=value per line,
            // without section wrappers (nw=1).
            string duration = Run("ffprobe", $"-v error -select_streams v:0 -show_entries stream=duration,codec_name -of default=nw=1 \"{path}\"");
            Assert.Contains("codec_name=mpeg4", duration);
            // Parsed with the invariant culture so the decimal point reads the same under any
            // locale.
            double seconds = double.Parse(duration.Split('\n').Single(l => l.StartsWith("duration=")).Split('=')[1], CultureInfo.InvariantCulture);
            // The frames' total duration is expected near 2.5 s, within 0.1 s either way.
            Assert.InRange(seconds, 2.4, 2.6);
            // The progress ends at 100.
            Assert.Equal(100, progress.Last());
        }
        finally
        {
            VideoExportManager.FFmpegPathProvider = previousProvider;
        }
    }

    [AvaloniaFact]
    public void Web_board_saves_its_training_as_an_xml_project_the_user_picks()
    {
        using var board = new ExportBoard(web: true);
        string path = Path.Combine(board.Folder, "drill.xml");

        board.PressExportOption("CoachBoard_ExportOptionsDialog_SaveAsXmlProject");
        board.AnswerSavePicker(path);
        DBTraining? saved = null;
        // The wait ends only once TrainingRepository can import the file; the assignment keeps the
        // imported training.
        ExportBoard.RunUntil(() => File.Exists(path) && (saved = new TrainingRepository().ImportTraining(path)) != null);

        Assert.Equal("Pressing drill", saved!.Title);
        // Both tactical boards come back with three drawing elements each.
        Assert.Equal(new[] { 3, 3 }, saved.TacticalBoards.Select(b => b.DrawingElements.Count));
    }

    [AvaloniaFact]
    public void Mp4_export_whose_encoder_fails_closes_the_progress_dialog_and_reports_the_error()
    {
        var previousProvider = VideoExportManager.FFmpegPathProvider;
        // false is a program that only exits with failure, so the encoder fails at once.
        VideoExportManager.FFmpegPathProvider = () => "false";
        try
        {
            using var board = new ExportBoard("CoachBoardPRO_ExportToVideo");

            board.PressExportOption(Mp4);
            board.AnswerSavePicker(Path.Combine(board.Folder, "drill.mp4"));
            MessageBoxCard? box = null;
            // Waits for the error box instead of a finished export.
            ExportBoard.RunUntil(() => (box = board.Window.GetVisualDescendants().OfType<MessageBoxCard>().FirstOrDefault()) != null);

            Assert.Equal(Labels.GetLabel("CoachBoard_Export_ErrorDuringExport_Title"), box!.Title);
            // The export never finishes, and no visual in the window still has the progress dialog
            // model as its DataContext, so the dialog is closed.
            Assert.False(board.Vm.ProgressDialogViewModel!.ExportFinished);
            Assert.DoesNotContain(board.Window.GetVisualDescendants(), v => v.DataContext == board.Vm.ProgressDialogViewModel);
        }
        finally
        {
            VideoExportManager.FFmpegPathProvider = previousProvider;
        }
    }

    [AvaloniaFact]
    public void Pdf_and_mp4_exports_are_not_offered_without_their_licence_features()
    {
        using var board = new ExportBoard();

        // Opens the sidebar without pressing anything, so the offered options can be inspected.
        board.OpenExportOptions();

        Assert.NotNull(board.ExportOption("CoachBoard_ExportOptionsDialog_ExportToPNG_Tooltip"));
        Assert.Null(board.ExportOption(Pdf));
        Assert.Null(board.ExportOption(Mp4));
        // The view model's flags agree with the options that are missing.
        Assert.False(board.Vm.CanExportPdf);
        Assert.False(board.Vm.CanExportVideo);
    }

    /// <summary>
    /// The first frame as the board draws it, 1554 px wide: the red player in the middle, its red
    /// arrow from 30 % of the width, grass in the corner.
    /// </summary>
    private static void AssertBoardPicture(SKBitmap picture)
    {
        Assert.Equal(1554, picture.Width);
        // In a 1554 x 874 picture, (727, 437) lies near the middle, where the player stands, and
        // 466 is 30 % of 1554, on the arrow; both sit at half the height.
        foreach (var (x, y) in new[] { (727, 437), (466, 437) })
        {
            var red = picture.GetPixel(x, y);
            Assert.True(red.Red > 150 && red.Green < 80, $"({x}, {y}) {red}");
        }
        var grass = picture.GetPixel(40, 40);
        // Grass: at (40, 40) green exceeds both red and blue by more than 30.
        Assert.True(grass.Green > grass.Red + 30 && grass.Green > grass.Blue + 30, $"grass {grass}");
    }

    /// <summary>Mean x of the strongly red pixels (the player and its arrow).</summary>
    private static double RedCentreX(SKBitmap page)
    {
        var xs = new List<int>();
        for (int y = 0; y < page.Height; y++)
            for (int x = 0; x < page.Width; x++)
            {
                var c = page.GetPixel(x, y);
                // Only strongly red pixels count: red above 150, green and blue below 60.
                if (c.Red > 150 && c.Green < 60 && c.Blue < 60) xs.Add(x);
            }
        // Fails with a clear message when there are no red pixels, before Average would throw on
        // an empty list.
        Assert.NotEmpty(xs);
        return xs.Average();
    }

    private static string Run(string program, string arguments)
    {
        // Both streams are redirected; standard error is kept for the failure message.
        using var p = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        string output = p.StandardOutput.ReadToEnd();
        string error = p.StandardError.ReadToEnd();
        p.WaitForExit();
        // Output is returned only for exit code 0; otherwise the message names the program and
        // gives its standard error.
        Assert.True(p.ExitCode == 0, $"{program}: {error}");
        return output;
    }
}
