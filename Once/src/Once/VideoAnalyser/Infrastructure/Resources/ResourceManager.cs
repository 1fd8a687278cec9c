namespace Once.VideoAnalyser.Infrastructure.Resources;

/// <summary>
/// Where the program keeps its files: the per-user data directory (log, database, shared links),
/// the program's own directory and the example projects shipped with it.
/// </summary>
public class ResourceManager
{
    /// <summary>
    /// The per-user data folder, created if missing.
    /// </summary>
    public string GetDataDirectory()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create), "Once");
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The folder the program's assemblies run from.
    /// </summary>
    public static string GetAppDirectory()
    {
        return AppContext.BaseDirectory;
    }

    /// <summary>
    /// "WinNT" on Windows, "OSX" on macOS, otherwise the platform name (e.g. "Linux").
    /// </summary>
    public string GetOperatingSystem()
    {
        if (OperatingSystem.IsWindows())
            return "WinNT";
        if (OperatingSystem.IsMacOS())
            return "OSX";
        return OperatingSystem.IsLinux() ? "Linux" : Environment.OSVersion.Platform.ToString();
    }

    /// <summary>
    /// Paths of the example projects shipped under XmlDb in the program's folder that match the
    /// pattern (e.g. "analysis_*.xml"); none when the folder is absent.
    /// </summary>
    public static IEnumerable<string> GetDefaultXmlProjects(string pattern)
    {
        var path = Path.Join(GetAppDirectory(), "XmlDb");
        if (!Directory.Exists(path))
            return [];
        return Directory.GetFiles(path, pattern, SearchOption.AllDirectories);
    }
}
