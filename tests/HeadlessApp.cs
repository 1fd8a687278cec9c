using Avalonia;
using Avalonia.Dialogs;
using Avalonia.Headless;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Once.Tests.HeadlessApp))]

namespace Once.Tests;

/// <summary>The Avalonia application [AvaloniaFact] tests run under: headless, Skia drawing.</summary>
public class HeadlessApp : Application
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<HeadlessApp>()
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
            // The headless platform has no file pickers: Avalonia's managed ones open as windows
            // that tests can answer.
            .UseManagedSystemDialogs();
}
