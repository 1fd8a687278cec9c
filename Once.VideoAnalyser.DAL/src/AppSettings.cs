using System.Text.Json;
using Once.UserBase;
using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.VideoAnalyser;

/// <summary>
/// The program's settings (CurrentLanguageCode, DefaultActionConfigurationId, DefaultSportType,
/// the licence server settings, StorageInterface_N, ...), kept as a JSON object of string values in
/// settings.json in the data directory; read on first use or by Load. Set writes the file at once.
/// A key never set gives its default (see Defaults) or null. Values read with GetEncrypted are stored as base64 of a 16-byte IV followed by the AES-CBC
/// ciphertext (Crypto.Encrypt); the AES key is the base64 text in settings.key beside
/// settings.json, which belongs to the user's installation and is never shipped.
/// </summary>
public static class AppSettings
{
    private static readonly object sync = new();
    private static Dictionary<string, string?>? values;

    /// <summary>
    /// Values used while a key is not in the settings file. The licence server address points at
    /// the local licence server stand-in (stubs/licence-server); the API key is empty. The key that
    /// verifies licences is the program's own, not a setting.
    /// </summary>
    private static readonly Dictionary<string, string> Defaults = new()
    {
        { "LicenceServerAddress", "http://127.0.0.1:5088" },
        { "LicenceApiKey", "" },
    };

    private static string GetFilePath() => Path.Combine(new ResourceManager().GetDataDirectory(), "settings.json");

    private static string GetKeyFilePath() => Path.Combine(new ResourceManager().GetDataDirectory(), "settings.key");

    /// <summary>
    /// (Re)reads the settings file; a missing or unreadable file gives empty settings.
    /// </summary>
    public static void Load()
    {
        lock (sync)
        {
            values = new Dictionary<string, string?>();
            var path = GetFilePath();
            if (!File.Exists(path)) return;
            try
            {
                values = JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(path)) ?? new();
            }
            catch (JsonException)
            {
            }
        }
    }

    public static string? Get(string key)
    {
        lock (sync)
        {
            if (values == null) Load();
            if (values!.TryGetValue(key, out var v)) return v;
            return Defaults.TryGetValue(key, out var d) ? d : null;
        }
    }

    public static void Set(string key, string? value)
    {
        lock (sync)
        {
            if (values == null) Load();
            values![key] = value;
            File.WriteAllText(GetFilePath(), JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    /// <summary>
    /// The decrypted value of key, or null when it is not set, there is no key file, or it does
    /// not decrypt.
    /// </summary>
    public static string? GetEncrypted(string key)
    {
        var stored = Get(key);
        if (string.IsNullOrEmpty(stored) || !File.Exists(GetKeyFilePath())) return null;
        try
        {
            var aesKey = Convert.FromBase64String(File.ReadAllText(GetKeyFilePath()).Trim());
            var data = Convert.FromBase64String(stored);
            return Crypto.Decrypt(data[16..], aesKey, data[..16]);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }
}
