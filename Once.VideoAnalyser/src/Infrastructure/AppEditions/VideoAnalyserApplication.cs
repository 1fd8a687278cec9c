using System.Diagnostics;
using Once.UserBase;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Repositories;
using Once.VideoAnalyser.Infrastructure.UI;

namespace Once.VideoAnalyser.Infrastructure.AppEditions;

/// <summary>
/// The program-wide services and state: set up by App and Program at start, read by the views.
/// </summary>
public static class VideoAnalyserApplication
{
    /// <summary>
    /// Runs from Main on; the [TIMER] log lines give start-up times from it.
    /// </summary>
    public static Stopwatch Timer { get; } = new();

    public static INavigationService NavigationService { get; set; } = null!;

    public static IDialogService DialogService { get; set; } = null!;

    public static IActionConfigurationRepository? ActionConfigRepo { get; set; }

    /// <summary>
    /// The licence manager built by Program.CheckLicence; null until then.
    /// </summary>
    public static Manager? UserBaseManager { get; set; }

    /// <summary>
    /// Builds a repository from a saved storage descriptor (EncryptedStorageLoader.LoadFromString).
    /// </summary>
    public static Func<string, IAnalysisRepository>? LoadRemoteRepoFromString { get; set; }

    /// <summary>
    /// The local repository first, then the saved remote storages.
    /// </summary>
    public static List<IAnalysisRepository> AnalysisRepos { get; } = new();

    public static Action<DBVideoAnalysis>? SaveRecentElementsGlobal { get; set; }

    public static Func<IEnumerable<DBRecentElement>>? LoadRecentElementsGlobal { get; set; }
}
