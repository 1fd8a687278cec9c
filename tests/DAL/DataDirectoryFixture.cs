using Once.VideoAnalyser;
using Xunit;

namespace Once.Tests.DAL;

/// <summary>
/// Points the per-user data directory (ResourceManager.GetDataDirectory: LocalApplicationData,
/// i.e. $XDG_DATA_HOME on Linux) at a temp folder for the tests of this collection, and restores it.
/// AppSettings is reloaded from the (empty) temp folder; it is not reloaded at the end, as that
/// would create the real data directory.
/// </summary>
public sealed class DataDirectoryFixture : IDisposable
{
    private readonly string? previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "once-data-" + Guid.NewGuid().ToString("N"));

    public DataDirectoryFixture()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        AppSettings.Load();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        Directory.Delete(Root, true);
    }
}

[CollectionDefinition("DataDirectory")]
public class DataDirectoryCollection : ICollectionFixture<DataDirectoryFixture> { }
