/*
 * Tests AnalysisRepository over a local projects folder and over a storage built from a descriptor
 * string. It covers background saving, listing headers, full loads by Id, moving to trash, local
 * file export and import, share links, a file whose full load fails and a storage listing that
 * fails. Saves run in the background, so the Until helper polls until a condition holds. A second
 * repository over the same folder checks that data came from disk. The DataDirectory collection
 * keeps these tests from running in parallel with others in that collection.
 */
using Once.VideoAnalyser.DAL.Repositories;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Resources;
using StorageInterfaces;
using Xunit;

namespace Once.Tests.DAL;

[Collection("DataDirectory")]
public class AnalysisRepositoryTests : IDisposable
{
    /// <summary>
    /// Each test gets its own temp folder, which Dispose deletes with its contents.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "once-repo-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times at 25 ms, about five seconds in all, then asserts once more so a
        // timeout fails the test.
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

        // A fresh repository over the same folder can only know the analysis by reading what the
        // first one saved.
        var other = new AnalysisRepository("Local", projects, null, null, 0.02);
        // GetAll gives header-only analyses, so the action count is 0 even though the saved
        // analysis has one.
        var header = Assert.Single(await other.GetAll().ToListAsync());
        Assert.Equal((analysis.Id, "Match", 0), (header.Id, header.Title, header.VideoActions.Count));
        var full = await other.GetById(analysis.Id!);
        Assert.Equal("Goal", Assert.Single(full!.VideoActions).ActionName);
        Assert.Null(await other.GetById("missing"));

        other.MoveToTrash(full);
        other.SaveAll();
        // These checks run right after SaveAll without polling, so the move into the trash
        // subfolder is expected to be done by then.
        Assert.False(File.Exists(file));
        Assert.True(File.Exists(Path.Combine(projects, "trash", analysis.Id + ".xml")));
        Assert.Empty(await other.GetAll().ToListAsync());
    }

    [Fact]
    public async Task Repository_from_a_storage_descriptor_saves_and_lists_through_the_storage()
    {
        // The descriptor joins a name, a storage kind and a root folder with the storage
        // separator.
        var def = string.Join(StorageInterface.SEPARATOR, "mine", "local", root);
        var repo = EncryptedStorageLoader.LoadFromString(def);
        Assert.Equal("mine", repo.GetName());
        // Connect reports success as an empty string.
        Assert.Equal("", await repo.Connect());
        var analysis = AnalysisRWTests.MakeAnalysis();
        repo.AddOrUpdate(analysis);
        await Until(() => repo.GetById(analysis.Id!).Result != null);
        repo.AddOrUpdate(analysis);
        repo.SaveAll();
        // Files land directly in the storage root, named by analysis Id with an .xml extension.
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
        // Loading from a local file records that file's path on the analysis and reads its
        // actions.
        Assert.Equal((path, 1), (loaded!.FilePath, loaded.VideoActions.Count));
        Assert.Single(repo.ConvertFromLocalFile(path)!.VideoActions);
        Assert.Null(repo.LoadAnalysisFromLocalFile(Path.Combine(root, "missing.xml")));

        repo.SaveGeneratedLink("https://one");
        repo.SaveGeneratedLink("https://two");
        // The newest link is written first, so the file lists them in reverse order of saving.
        Assert.Equal(["https://two", "https://one"], File.ReadAllLines(Path.Combine(new ResourceManager().GetDataDirectory(), "cloud_share_links.txt")));
    }

    [Fact]
    public async Task An_analysis_whose_full_load_fails_keeps_its_summary_in_the_list()
    {
        var projects = Path.Combine(root, "projects");
        Directory.CreateDirectory(projects);
        // The drawing lacks isChromaKeyOn, which only the full load reads.
        File.WriteAllText(Path.Combine(projects, "broken.xml"), """
            <analysis dbVersion="1" id="broken" title="Broken" type="0" creationDate="2020-01-01T00:00:00Z" videoFilepath="v.mp4" actionConfigurationId="c">
              <actions>
                <action id="a" actionName="Goal" actionType="Other" isBad="False" isFavorite="False" isGood="False" remark="" videoFilepath="v.mp4" startTime="00:00:01" endTime="00:00:02">
                  <players/>
                  <drawingelements><drawingelement id="d" type="PlayerCircle2" drawingTimeStart="00:00:01" drawingTimeEnd="00:00:02"/></drawingelements>
                </action>
              </actions>
            </analysis>
            """);
        var repo = new AnalysisRepository("Local", projects, null, null, 60);
        Assert.Equal("Broken", Assert.Single(await repo.GetAll().ToListAsync()).Title);

        Assert.Null(await repo.GetById("broken"));
        Assert.Equal("Broken", Assert.Single(await repo.GetAll().ToListAsync()).Title);
        repo.SaveAll();
    }

    /// <summary>Runs what is posted to it at once and keeps what that throws, as an async void method's context sees it.</summary>
    private sealed class RecordingContext : SynchronizationContext
    {
        /// <summary>
        /// Holds the exception the async void method would otherwise rethrow onto this context.
        /// </summary>
        public Exception? Thrown;
        /// <summary>
        /// Async void methods call OperationCompleted on their captured context when they finish,
        /// which completes this task. Running continuations asynchronously keeps the test from
        /// resuming inside that call.
        /// </summary>
        public readonly TaskCompletionSource Done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public override void Post(SendOrPostCallback d, object? state)
        {
            try { d(state); }
            catch (Exception ex) { Thrown = ex; }
        }
        public override void OperationCompleted() => Done.TrySetResult();
    }

    [Fact]
    public async Task AddOrUpdate_logs_a_storage_listing_that_fails_and_throws_nothing()
    {
        // The folder "missing" does not exist under the storage root, so listing it fails.
        var repo = new AnalysisRepository("Remote", "missing", new LocalFileSystemInterface("local", root));
        var context = new RecordingContext();
        var previous = SynchronizationContext.Current;
        // The context must be current when AddOrUpdate starts so that the async void method
        // captures it. The finally block restores the previous context for everything else.
        SynchronizationContext.SetSynchronizationContext(context);
        try
        {
            repo.AddOrUpdate(AnalysisRWTests.MakeAnalysis());
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(previous);
        }
        // Waiting for OperationCompleted means the whole method has run before Thrown is checked.
        await context.Done.Task;
        Assert.Null(context.Thrown);
    }
}
