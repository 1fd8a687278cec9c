using Once.VideoAnalyser.DAL.Repositories;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Resources;
using StorageInterfaces;
using Xunit;

namespace Once.Tests.DAL;

[Collection("DataDirectory")]
public class AnalysisRepositoryTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "once-repo-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    /// <summary>
    /// Polls every 25 ms up to 200 times (about 5 s). The final assert turns a timeout into a test
    /// failure.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(25);
        Assert.True(done());
    }

    [Fact]
    public async Task Local_repository_saves_in_the_background_lists_loads_and_trashes()
    {
        var projects = Path.Combine(root, "projects");
        var repo = new AnalysisRepository("Local", projects, null, null, 0.02);
        var analysis = AnalysisRWTests.MakeAnalysis();
        var file = Path.Combine(projects, analysis.Id + ".xml");

        // AddOrUpdate is async void: the first call returns before the folder is listed. Once the
        // analysis is known, a second call runs to its end at once, so SaveAll sees it.
        repo.AddOrUpdate(analysis);
        await Until(() => repo.GetById(analysis.Id!).Result != null);
        repo.AddOrUpdate(analysis);
        repo.SaveAll();
        await Until(() => File.Exists(file));

        // A second repository on the same folder sees the saved file. GetAll lists headers only,
        // so the action count is 0.
        var other = new AnalysisRepository("Local", projects, null, null, 0.02);
        var header = Assert.Single(await other.GetAll().ToListAsync());
        Assert.Equal((analysis.Id, "Match", 0), (header.Id, header.Title, header.VideoActions.Count));
        var full = await other.GetById(analysis.Id!);
        Assert.Equal("Goal", Assert.Single(full!.VideoActions).ActionName);
        Assert.Null(await other.GetById("missing"));

        // The trash move is checked straight after SaveAll, with no polling. The file moves into a
        // "trash" subfolder and drops out of GetAll.
        other.MoveToTrash(full);
        other.SaveAll();
        Assert.False(File.Exists(file));
        Assert.True(File.Exists(Path.Combine(projects, "trash", analysis.Id + ".xml")));
        Assert.Empty(await other.GetAll().ToListAsync());
    }

    [Fact]
    public async Task Repository_from_a_storage_descriptor_saves_and_lists_through_the_storage()
    {
        // A descriptor is name, storage type and path joined by StorageInterface.SEPARATOR.
        var def = string.Join(StorageInterface.SEPARATOR, "mine", "local", root);
        var repo = EncryptedStorageLoader.LoadFromString(def);
        Assert.Equal("mine", repo.GetName());
        // An empty string from Connect means it connected.
        Assert.Equal("", await repo.Connect());
        var analysis = AnalysisRWTests.MakeAnalysis();
        repo.AddOrUpdate(analysis);
        await Until(() => repo.GetById(analysis.Id!).Result != null);
        repo.AddOrUpdate(analysis);
        repo.SaveAll();
        await Until(() => File.Exists(Path.Combine(root, analysis.Id + ".xml")));

        var other = EncryptedStorageLoader.LoadFromString(def);
        Assert.Equal(analysis.Id, Assert.Single(await other.GetAll().ToListAsync()).Id);
        Assert.Single((await other.GetById(analysis.Id!))!.VideoActions);
        // An empty descriptor gives no repository.
        Assert.Null(EncryptedStorageLoader.LoadFromString(""));
    }

    [Fact]
    public void Local_file_export_import_and_share_links()
    {
        var repo = new AnalysisRepository("Local", Path.Combine(root, "projects"), null, null, 60);
        var path = Path.Combine(root, "export.xml");
        Assert.True(repo.SaveAnalysisToLocalFile(AnalysisRWTests.MakeAnalysis(), path));
        var loaded = repo.LoadAnalysisFromLocalFile(path);
        // The loaded analysis carries the path it was read from.
        Assert.Equal((path, 1), (loaded!.FilePath, loaded.VideoActions.Count));
        Assert.Single(repo.ConvertFromLocalFile(path)!.VideoActions);
        Assert.Null(repo.LoadAnalysisFromLocalFile(Path.Combine(root, "missing.xml")));

        // Links go to the data directory, which the fixture points at a temp folder, with the
        // newest first.
        repo.SaveGeneratedLink("https://one");
        repo.SaveGeneratedLink("https://two");
        Assert.Equal(["https://two", "https://one"], File.ReadAllLines(Path.Combine(new ResourceManager().GetDataDirectory(), "cloud_share_links.txt")));
    }
}
