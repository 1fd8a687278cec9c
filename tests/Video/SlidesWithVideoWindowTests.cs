/*
 * Opens SlidesWithVideoWindow on Avalonia's headless platform with two slides that both use
 * TestClip, and drives it by key press and button click. The test runs on the UI thread, so
 * WaitFor runs queued dispatcher jobs between polls and fails the test after 30 s.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Nornevia.Controls;
using Xunit;

namespace Once.Tests.Video;

public class SlidesWithVideoWindowTests
{
    static T? Find<T>(Window w, Func<T, bool> match) where T : class =>
        w.GetLogicalDescendants().OfType<T>().FirstOrDefault(match);

    static void WaitFor(Func<bool> condition)
    {
        var end = DateTime.UtcNow + TimeSpan.FromSeconds(30);
        while (!condition() && DateTime.UtcNow < end)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(20);
        }
        Assert.True(condition());
    }

    [AvaloniaFact]
    public void Window_PlaysSlideVideoOnSpace_AndNextButtonStepsSlide()
    {
        // Each tuple is a slide title, its video path and its subtitle text.
        var window = new SlidesWithVideoWindow("Tutorial", new[]
        {
            ("First", TestClip.WithSound, "sub 1"),
            ("Second", TestClip.WithSound, "sub 2"),
        });
        window.Show();

        // the slide's player shows its first frame paused; Space starts it
        WaitFor(() => Find<Slider>(window, _ => true) != null);
        var slider = Find<Slider>(window, _ => true)!;
        Assert.Equal(TestClip.Duration, slider.Maximum, 1);
        // The pause gives playback time to move if it had started on its own; the slider must
        // still read 0.
        Thread.Sleep(300);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(0, slider.Value, 2);
        window.KeyPressQwerty(PhysicalKey.Space, RawInputModifiers.None);
        WaitFor(() => slider.Value > 0.3);
        Assert.NotNull(Find<TextBlock>(window, t => t.Text == "sub 1"));

        // Clicking ">" moves to slide two, seen in the "2 / 2" counter and title; a Slider other
        // than the first one, for the second slide's player, is then awaited.
        Find<Button>(window, b => (string?)b.Content == ">")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.NotNull(Find<TextBlock>(window, t => t.Text == "2 / 2"));
        Assert.NotNull(Find<TextBlock>(window, t => t.Text == "Second"));
        WaitFor(() => Find<Slider>(window, s => s != slider) != null);

        window.Close();
    }
}
