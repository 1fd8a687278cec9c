using System.ComponentModel;
using System.Globalization;
using System.Text.Json;
using Once.VideoAnalyser.Localization;

namespace Once.VideoAnalyser.UI.Windows.LanguageSelection;

/// <summary>
/// One language the labels are translated into.
/// </summary>
public class Language
{
    public CultureInfo Culture { get; }

    public string DisplayName => Culture.NativeName;

    public Language(CultureInfo culture)
    {
        Culture = culture;
    }

    public override string ToString() => DisplayName;
}

/// <summary>
/// The languages of the embedded localization.json (every language code that any label has),
/// with the current label language selected.
/// </summary>
public class WndLanguageSelectionViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public List<Language> Languages { get; }

    private Language selectedLanguage;
    public Language SelectedLanguage
    {
        get => selectedLanguage;
        set
        {
            selectedLanguage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedLanguage)));
        }
    }

    public WndLanguageSelectionViewModel()
    {
        Languages = ReadLanguageCodes().Select(c => new Language(CultureInfo.GetCultureInfo(c))).ToList();
        selectedLanguage = Languages.FirstOrDefault(l => l.Culture.Name == Labels.GetLanguageCode()) ?? Languages.First();
    }

    /// <summary>
    /// Labels offers no list of its languages, so the codes are read from the same embedded
    /// resource Labels.Init loads: { "Key": { "en-GB": "...", ... }, ... }.
    /// </summary>
    private static IEnumerable<string> ReadLanguageCodes()
    {
        var assembly = typeof(Labels).Assembly;
        var name = assembly.GetManifestResourceNames().First(n => n.EndsWith("localization.json", StringComparison.Ordinal));
        using var stream = assembly.GetManifestResourceStream(name)!;
        using var doc = JsonDocument.Parse(stream, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        return doc.RootElement.EnumerateObject()
            .Where(p => p.Value.ValueKind == JsonValueKind.Object)
            .SelectMany(p => p.Value.EnumerateObject().Select(t => t.Name))
            .Distinct()
            .OrderBy(c => c)
            .ToList();
    }
}
