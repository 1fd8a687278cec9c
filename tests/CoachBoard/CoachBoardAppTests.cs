using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CoachBoardHost;
using Once.CoachBoard;
using Once.CoachBoard.UI.Views.CoachBoard;
using Xunit;

namespace Once.Tests.CoachBoard;

// Once.Tests.App (the program start tests) would otherwise hide the board app here.
using App = Once.CoachBoard.App;

// The App's start saves its new training into the data directory.
[Collection("DataDirectory")]
public class CoachBoardAppTests
{
    [AvaloniaFact]
    public void App_start_in_a_single_view_lifetime_shows_the_board_of_the_new_training()
    {
        using var started = new StartedApp();
        var view = started.View;

        var vm = Assert.IsType<CoachBoardViewModel>(view.DataContext);
        Assert.Equal("Northwind training", vm.CommonViewModel.Training.Title);
        Assert.NotNull(vm.SelectedFrame);
        Assert.Same(view, vm.CoachBoardView);
        Assert.NotNull(vm.CanvasViewControl);
    }

    [AvaloniaFact]
    public void Rendered_canvas_shows_the_field_lines_and_a_placed_player()
    {
        using var started = new StartedApp();
        var view = started.View;
        var vm = (CoachBoardViewModel)view.DataContext!;
        var window = new Window { Width = 1280, Height = 800, Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var canvas = vm.CanvasViewControl;

        using (var frame = window.CaptureRenderedFrame()!)
        {
            // The halfway line runs down the middle of the football field.
            int lineRows = 0;
            for (double y = 0.3; y <= 0.7; y += 0.01)
            {
                if (Enumerable.Range(-3, 7).Any(dx => IsBright(Pixel(frame, window, canvas, 0.5, y, dx))))
                    lineRows++;
            }
            Assert.True(lineRows > 30, $"halfway line found in {lineRows} of 41 rows");
            Assert.True(IsGrass(Pixel(frame, window, canvas, 0.42, 0.30)));
        }

        int symbolsBefore = vm.DrawingSymbols.Count;
        vm.ToggleDrawingToolCommand.Execute("PlayerSymbol-5T1");
        var spot = canvas.TranslatePoint(new Point(canvas.Bounds.Width * 0.42, canvas.Bounds.Height * 0.30), window)!.Value;
        window.MouseDown(spot, MouseButton.Left);
        window.MouseUp(spot, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(symbolsBefore + 1, vm.DrawingSymbols.Count);
        using (var frame = window.CaptureRenderedFrame()!)
        {
            Assert.False(IsGrass(Pixel(frame, window, canvas, 0.42, 0.30)));
        }
        window.Close();
    }

    /// <summary>
    /// Starts the tactics board App the way its host does: a single-view lifetime, then the
    /// framework start. The test run's application is not the App, so the App's theme, styles and
    /// resources are lent to the running application until disposal.
    /// </summary>
    internal sealed class StartedApp : IDisposable
    {
        private readonly LentAppStyles lent;

        public CoachBoardView View { get; }

        public StartedApp()
        {
            var lifetime = SingleViewLifetime.Create();
            var app = new App { ApplicationLifetime = (ISingleViewApplicationLifetime)(object)lifetime };
            lent = new LentAppStyles(app);

            string? failure = null;
            var hostCallback = App.WebStartupFailed;
            App.WebStartupFailed = message => failure = message;
            try
            {
                app.OnFrameworkInitializationCompleted();
                // The App's start awaits the repository before it sets its view.
                var clock = Stopwatch.StartNew();
                while (lifetime.MainView == null && failure == null && clock.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Dispatcher.UIThread.RunJobs();
                    Thread.Sleep(10);
                }
            }
            finally
            {
                App.WebStartupFailed = hostCallback;
            }
            Assert.Null(failure);
            View = Assert.IsType<CoachBoardView>(lifetime.MainView);
        }

        public void Dispose()
        {
            lent.Dispose();
        }
    }

    /// <summary>The frame pixel at a point given as fractions of the canvas, shifted dx pixels.</summary>
    private static (byte R, byte G, byte B) Pixel(WriteableBitmap frame, Window window, Control canvas, double fx, double fy, int dx = 0)
    {
        var p = canvas.TranslatePoint(new Point(canvas.Bounds.Width * fx, canvas.Bounds.Height * fy), window)!.Value;
        using var buffer = frame.Lock();
        int x = (int)p.X + dx;
        int y = (int)p.Y;
        unsafe
        {
            byte* row = (byte*)buffer.Address + y * buffer.RowBytes;
            byte* px = row + x * 4;
            return buffer.Format == Avalonia.Platform.PixelFormat.Rgba8888 ? (px[0], px[1], px[2]) : (px[2], px[1], px[0]);
        }
    }

    private static bool IsBright((byte R, byte G, byte B) c) => c.R > 170 && c.G > 170 && c.B > 170;

    private static bool IsGrass((byte R, byte G, byte B) c) => c.G > c.R + 30 && c.G > c.B + 30;
}
