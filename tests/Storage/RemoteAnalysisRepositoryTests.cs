/*
 * Runs the same analysis repository tests against each kind of storage server; each subclass
 * supplies a descriptor for its server fixture. An analysis with one action and one drawing is
 * saved, then a second repository lists it, loads it fully and moves it to trash. Adding and
 * saving run in the background, so each step polls storage until the expected file appears or
 * disappears. One test checks the gzipped single-file layout built from a descriptor string; the
 * other checks the sharded layout of a directly built repository.
 */
using Once.VideoAnalyser.DAL.Repositories;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Enums;
using StorageInterfaces;
using Xunit;

namespace Once.Tests.Storage;

/// <summary>
/// An analysis repository kept on a storage server, run for each kind of server by the classes below.
/// </summary>
public abstract class RemoteAnalysisRepositoryTests
{
    /// <summary>
    /// A short alias, so each subclass's descriptor reads as fields joined by the separator.
    /// </summary>
    protected const string S = StorageInterface.SEPARATOR;

    /// <summary>A storage descriptor whose files live under their own folder.</summary>
    protected abstract string Descriptor(string folder);

    /// <summary>
    /// The condition runs first; while it is false, the body fails the test once 30 seconds have
    /// passed, and otherwise waits 100 ms and tries again.
    /// </summary>
    private static async Task Until(Func<Task<bool>> done)
    {
        for (var until = DateTime.UtcNow.AddSeconds(30); !await done(); await Task.Delay(100))
            Assert.True(DateTime.UtcNow < until, "timed out");
    }

    private static DBVideoAnalysis NewAnalysis()
    {
        var analysis = new DBVideoAnalysis { Id = Guid.NewGuid().ToString(), DbVersion = "4", Title = "Derby", CreationDate = DateTime.UtcNow, VideoFilePath = "/videos/derby.mp4" };
        var action = new DBVideoAction { Id = "a1", ActionName = "Goal", ActionType = ActionType.Attacking, VideoFilepath = "/videos/derby.mp4", StartTime = 10, EndTime = 15 };
        var drawing = new DBDrawingElement { Type = "PlayerCircle2", DrawingTimeStart = 11, DrawingTimeEnd = 12 };
        // 0.125 is exact in binary, so the reloaded double can be compared without tolerance.
        drawing.Properties["Radius"] = 0.125;
        action.DrawingElements.Add(drawing);
        analysis.VideoActions.Add(action);
        return analysis;
    }

    /// <summary>AddOrUpdate (it returns before it is done), then the background save of SaveAll.</summary>
    private static async Task AddAndSave(AnalysisRepository repo, DBVideoAnalysis analysis, StorageInterface storage, string savedPath)
    {
        repo.AddOrUpdate(analysis);
        // SaveAll runs only after GetById sees the analysis, so the save includes it.
        await Until(async () => await repo.GetById(analysis.Id!) != null);
        repo.SaveAll();
        await Until(async () => (await storage.Exists(savedPath)).Item1);
    }

    private static async Task ListLoadAndTrash(AnalysisRepository repo, DBVideoAnalysis analysis, StorageInterface storage, string savedPath, string trashPath)
    {
        // Repository Connect signals success with "", unlike the storage interface's null.
        Assert.Equal("", await repo.Connect());
        var listed = Assert.Single(await repo.GetAll().ToListAsync());
        Assert.Equal((analysis.Id, "Derby"), (listed.Id, listed.Title));

        // GetById returns the full analysis with its actions and drawings; the listing is checked
        // only for Id and title.
        var full = await repo.GetById(analysis.Id!);
        var action = Assert.Single(full!.VideoActions);
        Assert.Equal("Goal", action.ActionName);
        Assert.Equal(0.125, Assert.Single(action.DrawingElements).Properties["Radius"]);

        repo.MoveToTrash(full);
        repo.SaveAll();
        // After the trash move, the file must exist under trash/ and be gone from its old path.
        await Until(async () => (await storage.Exists(trashPath)).Item1 && !(await storage.Exists(savedPath)).Item1);
    }

    [Fact]
    public async Task Repository_from_a_saved_descriptor_keeps_analyses_as_gzipped_xml()
    {
        var def = Descriptor("repo-" + Guid.NewGuid().ToString("N"));
        // The loader returns a more general type, so the result is cast to reach
        // AnalysisRepository members.
        var repo = (AnalysisRepository)EncryptedStorageLoader.LoadFromString(def);
        Assert.Equal("", await repo.Connect());
        // A separate storage client on the same descriptor checks the files without going through
        // the repository.
        var storage = Factory.Create(def)!;
        Assert.Null(await storage.Connect());

        var analysis = NewAnalysis();
        var path = $"Projects/{analysis.Id}.xml.gz";
        await AddAndSave(repo, analysis, storage, path);

        // A new repository from the same descriptor has to load from the server, not from memory.
        await ListLoadAndTrash((AnalysisRepository)EncryptedStorageLoader.LoadFromString(def), analysis, storage, path, $"Projects/trash/{analysis.Id}.xml.gz");
    }

    [Fact]
    public async Task Repository_without_an_extension_keeps_analyses_sharded()
    {
        var def = Descriptor("shards-" + Guid.NewGuid().ToString("N"));
        var storage = Factory.Create(def)!;
        // A 0.2 s save interval keeps the polling waits short.
        var repo = new AnalysisRepository("cloud", "Projects", storage, saveFreqSeconds: 0.2);
        Assert.Equal("", await repo.Connect());

        var analysis = NewAnalysis();
        var folder = $"Projects/{analysis.Id}.shrd";
        await AddAndSave(repo, analysis, storage, folder + "/root.xml");
        var shard = analysis.VideoActions[0].DrawingElements[0].Id;
        // Besides root.xml, the drawing element gets its own file in the .shrd folder, named by
        // its Id.
        Assert.True((await storage.Exists($"{folder}/{shard}")).Item1);

        var other = Factory.Create(def)!;
        await ListLoadAndTrash(new AnalysisRepository("cloud", "Projects", other, saveFreqSeconds: 0.2), analysis, other, folder + "/root.xml", $"Projects/trash/{analysis.Id}.shrd/root.xml");
    }
}

/// <summary>
/// The S3 descriptor is name, kind, URL, bucket, folder, key and secret.
/// </summary>
public class S3AnalysisRepositoryTests(S3Server server) : RemoteAnalysisRepositoryTests, IClassFixture<S3Server>
{
    protected override string Descriptor(string folder) =>
        $"cloud{S}s3{S}{server.Url}{S}{S3Server.Bucket}{S}{folder}{S}test-key{S}test-secret";
}

public class WebDavAnalysisRepositoryTests(WebDavServer server) : RemoteAnalysisRepositoryTests, IClassFixture<WebDavServer>
{
    /// <summary>
    /// The WebDAV descriptor is name, kind, URL, folder, user and password.
    /// </summary>
    protected override string Descriptor(string folder) =>
        $"cloud{S}webdav{S}{server.Url}{S}{folder}{S}{WebDavServer.User}{S}{WebDavServer.Password}";
}
