/*
 * The fields save the process-wide state before the constructor body changes it: the XDG_DATA_HOME
 * variable, AppSettings' private static values field (read by reflection) and three static slots
 * of VideoAnalyserApplication. The constructor points the data home at a new temp folder, reloads
 * settings from it and records opened windows. Dispose undoes these steps and removes the folder.
 * CallProgram reaches Program's non-public static methods by reflection. The AppStart collection
 * runs its tests one at a time because all of this state is shared by the whole process.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Once.VideoAnalyser;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Xunit;

namespace Once.Tests.App;

/// <summary>
/// Runs a test as a new user would: an empty data directory (XDG_DATA_HOME points at a temp folder),
/// fresh settings and a fresh navigation service; records every window opened meanwhile. Dispose
/// puts the environment, the loaded settings and VideoAnalyserApplication's state back.
/// </summary>
sealed class AppStartEnvironment : IDisposable
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "once-app-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The tests read and write settings.json, settings.key and licence.payload in this folder.
    /// </summary>
    public string DataDirectory => Path.Combine(Root, "Once");
    public List<Window> Opened { get; } = new();

    /// <summary>
    /// Field initializers run before the constructor body, so these values are the ones from before
    /// the test.
    /// </summary>
    private readonly string? oldXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly VideoAnalyser.Infrastructure.UI.INavigationService oldNavigation = VideoAnalyserApplication.NavigationService;
    private readonly global::Once.UserBase.Manager? oldManager = VideoAnalyserApplication.UserBaseManager;
    private readonly VideoAnalyser.Infrastructure.Repositories.IActionConfigurationRepository? oldRepo = VideoAnalyserApplication.ActionConfigRepo;
    private readonly IDisposable windowOpened;
    /// <summary>
    /// Found by the name values; the settings object it holds is swapped back in Dispose.
    /// </summary>
    private static readonly System.Reflection.FieldInfo settings = typeof(AppSettings).GetField("values", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
    private readonly object? oldSettings = settings.GetValue(null);

    public AppStartEnvironment()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        // Loaded after XDG_DATA_HOME points at the empty Root, so settings start from nothing.
        AppSettings.Load();
        VideoAnalyserApplication.NavigationService = new VideoAnalyser.UI.Core.NavigationService();
        VideoAnalyserApplication.UserBaseManager = null;
        VideoAnalyserApplication.ActionConfigRepo = null;
        // A class handler with direct routing sees WindowOpened for every Window; the returned
        // IDisposable removes it in Dispose.
        windowOpened = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => Opened.Add((Window)s!), RoutingStrategies.Direct);
    }

    /// <summary>
    /// Program's private static methods, as the program calls them.
    /// </summary>
    public static void CallProgram(string method, params object[] args)
    {
        var program = typeof(VideoAnalyser.App).Assembly.GetType("Once.VideoAnalyser.Program")!;
        // Invoke passes args as the method's parameters, so their count and types must match the
        // method's own.
        program.GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, args);
    }

    public void Dispose()
    {
        windowOpened.Dispose();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldXdg);
        // Puts back the settings object captured before the constructor's Load replaced it.
        settings.SetValue(null, oldSettings);
        VideoAnalyserApplication.NavigationService = oldNavigation;
        VideoAnalyserApplication.UserBaseManager = oldManager;
        VideoAnalyserApplication.ActionConfigRepo = oldRepo;
        // An IOException leaves the folder behind instead of failing the test.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

[CollectionDefinition("AppStart", DisableParallelization = true)]
public class AppStartCollection
{
}
