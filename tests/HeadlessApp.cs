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

/// <summary>
/// The test run's application is not the program's App, so an initialized App's theme, styles and
/// resources are lent to the running application until disposal.
/// </summary>
internal sealed class LentAppStyles : IDisposable
{
    private readonly Application current = Application.Current!;
    private readonly List<Avalonia.Styling.IStyle> styles;
    private readonly Avalonia.Controls.IResourceDictionary resources;

    public LentAppStyles(Application app)
    {
        app.Initialize();
        styles = app.Styles.ToList();
        app.Styles.Clear();
        resources = app.Resources;
        app.Resources = new Avalonia.Controls.ResourceDictionary();
        current.Styles.AddRange(styles);
        current.Resources.MergedDictionaries.Add(resources);
    }

    public void Dispose()
    {
        foreach (var style in styles)
            current.Styles.Remove(style);
        current.Resources.MergedDictionaries.Remove(resources);
    }
}
