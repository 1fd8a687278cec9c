/*
 * Maps label names to translated text for the current language, using a name-to-language-to-text
 * map read from an embedded JSON resource. GetLabel loads the map through Init on first use, then
 * tries an exact language match, a case-insensitive match and en-GB, in that order.
 * SetLanguageCode changes which language later lookups use.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace Once.VideoAnalyser.Localization;

/// <summary>
/// Localized label lookup with en-GB fallback, backed by an embedded localization.json resource.
/// </summary>
public static class Labels
{
    private static string LanguageCode = "en-GB";
    private static LocalizationMap? Map = null;

    /// Loads the embedded localization.json.
    public static void Init()
    {
        var assembly = typeof(Labels).Assembly;
        // Tries the exact resource name first, then the first resource whose name ends with
        // .localization.json.
        var stream = assembly.GetManifestResourceStream("Once.VideoAnalyser.Localization.localization.json");
        if (stream == null)
        {
            var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".localization.json", StringComparison.Ordinal));
            stream = resourceName != null ? assembly.GetManifestResourceStream(resourceName) : null;
        }
        if (stream == null)
            throw new InvalidOperationException($"Embedded localization.json not found in assembly {assembly.GetName().Name}. Available: {string.Join(", ", assembly.GetManifestResourceNames())}");

        using (stream)
        {
            string utf8Json;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                utf8Json = reader.ReadToEnd();
            Map = JsonSerializer.Deserialize(utf8Json, LocalizationJsonContext.Default.LocalizationMap);
        }
    }

    /// Returns `name` unchanged when the label or the requested/fallback translations can't be found.
    public static string GetLabel(string name)
    {
        if (Map == null)
            Init();

        if (!Map!.ContainsKey(name))
            return name;

        var t = Map[name];
        // Exact key lookup comes first. The loop below matches keys that differ only in case, such
        // as en-gb against en-GB.
        if (t.TryGetValue(LanguageCode, out var translated))
            return translated;

        foreach (var kv in t)
            if (string.Equals(kv.Key, LanguageCode, StringComparison.OrdinalIgnoreCase))
                return kv.Value;

        // en-GB is the fallback whatever the current code is.
        if (t.TryGetValue("en-GB", out var en))
            return en;

        return name;
    }

    public static string GetLanguageCode() => LanguageCode;

    public static void SetLanguageCode(string lang)
    {
        // Null, empty or case-only changes leave the stored code unchanged.
        if (string.IsNullOrEmpty(lang))
            return;
        if (string.Equals(LanguageCode, lang, StringComparison.OrdinalIgnoreCase))
            return;
        LanguageCode = lang;
    }
}
