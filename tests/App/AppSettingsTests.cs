/*
 * Uses AppStartEnvironment for an empty data directory. One test sets values, reloads them from
 * settings.json and reads them back. The other stores a value encrypted with Crypto.Encrypt, as
 * base64 of its 16-byte IV followed by the ciphertext, and checks that GetEncrypted returns the
 * plain text only while settings.key holds the key that encrypted it.
 */
using System.Security.Cryptography;
using Once.UserBase;
using Once.VideoAnalyser;
using Xunit;

namespace Once.Tests.App;

[Collection("AppStart")]
public class AppSettingsTests
{
    [Fact]
    public void Set_is_kept_in_the_settings_file_and_Load_reads_it_back()
    {
        using var env = new AppStartEnvironment();
        // A fresh data directory has no language set.
        Assert.Null(AppSettings.Get("CurrentLanguageCode"));

        AppSettings.Set("CurrentLanguageCode", "en-GB");
        AppSettings.Set("DefaultSportType", null);
        // Load rereads the file written by Set, so the asserts below check what was stored, not
        // only memory.
        AppSettings.Load();

        Assert.Equal("en-GB", AppSettings.Get("CurrentLanguageCode"));
        Assert.Null(AppSettings.Get("DefaultSportType"));
        Assert.True(File.Exists(Path.Combine(env.DataDirectory, "settings.json")));
    }

    [Fact]
    public void GetEncrypted_decrypts_with_the_installation_key_and_gives_null_without_it()
    {
        using var env = new AppStartEnvironment();
        const string descriptor = "Team<::sep::>local<::sep::>/srv/analyses";
        var key = RandomNumberGenerator.GetBytes(32);
        var iv = RandomNumberGenerator.GetBytes(16);
        AppSettings.Set("StorageInterface_1", Convert.ToBase64String([.. iv, .. Crypto.Encrypt(descriptor, key, iv)]));

        // There is no settings.key yet, so nothing can be decrypted and null comes back.
        Assert.Null(AppSettings.GetEncrypted("StorageInterface_1"));

        File.WriteAllText(Path.Combine(env.DataDirectory, "settings.key"), Convert.ToBase64String(key));
        Assert.Equal(descriptor, AppSettings.GetEncrypted("StorageInterface_1"));
        // A key that was never set also gives null.
        Assert.Null(AppSettings.GetEncrypted("StorageInterface_2"));

        // A different random 32-byte key gives null, not garbled text.
        File.WriteAllText(Path.Combine(env.DataDirectory, "settings.key"), Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        Assert.Null(AppSettings.GetEncrypted("StorageInterface_1"));
    }
}
