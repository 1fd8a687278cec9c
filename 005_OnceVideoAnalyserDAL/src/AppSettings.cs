using System.Text.Json;
using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.VideoAnalyser;

/// <summary>
/// The program's settings (CurrentLanguageCode, DefaultActionConfigurationId, DefaultSportType, ...),
/// kept as a JSON object of strings in settings.json in the data directory.
/// </summary>
public static class AppSettings
{
    private static Dictionary<string, string?>? values;

    private static string GetFilePath() => Path.Combine(new ResourceManager().GetDataDirectory(), "settings.json");

    /// <summary>
    /// (Re)reads the settings file; a missing file gives no settings.
    /// </summary>
    public static void Load()
    {
        var path = GetFilePath();
        values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(path)) ?? []
            : [];
    }

    public static string? Get(string key)
    {
        if (values == null)
            Load();
        return values!.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Stores the value and writes the file at once.
    /// </summary>
    public static void Set(string key, string? value)
    {
        if (values == null)
            Load();
        values![key] = value;
        File.WriteAllText(GetFilePath(), JsonSerializer.Serialize(values));
    }
}
