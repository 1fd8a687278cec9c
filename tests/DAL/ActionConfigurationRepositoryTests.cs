/*
 * Checks the action configuration repository against an empty temp folder. On first use it seeds
 * eight sport configurations as XML files. The tests read back their actions and players, pick the
 * default and the sport through AppSettings, and check that saves, deletes, exports and imports
 * survive a reload by a new repository on the same folder. Dispose clears both settings the tests
 * set and deletes the folder.
 */
using Once.VideoAnalyser;
using Once.VideoAnalyser.DAL.Repositories;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure.Enums;
using Xunit;

namespace Once.Tests.DAL;

/// <summary>
/// Joining this collection gives the class DataDirectoryFixture, so AppSettings writes land in the
/// fixture's temp data directory, and its tests never run in parallel with the collection's other
/// tests.
/// </summary>
[Collection("DataDirectory")]
public class ActionConfigurationRepositoryTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder and seeding
    /// runs again.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "once-cfg-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Clearing both keys keeps a default set by one test out of the next, which expects
        // GetDefault to start as null.
        AppSettings.Set("DefaultActionConfigurationId", null);
        AppSettings.Set("DefaultSportType", null);
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    [Fact]
    public void Seeds_from_the_workbooks_and_finds_the_default_and_the_sport()
    {
        // The folder does not exist yet; building the repository and calling GetAll must create it
        // and write the seeded configurations.
        var repo = new ActionConfigurationRepository(Path.Combine(root, "configurations"));
        var all = repo.GetAll().ToList();
        // Order() sorts the names, so the check does not depend on the order GetAll returns.
        Assert.Equal(["American football", "Basketball", "Football", "Futsal", "Handball", "Ice hockey", "Other", "Rugby"], all.Select(c => c.Name).Order());
        // One XML file is written for each of the eight seeded configurations.
        Assert.Equal(8, Directory.GetFiles(Path.Combine(root, "configurations"), "*.xml").Length);

        var football = all.Single(c => c.Name == "Football");
        Assert.Equal(9, football.Actions.Count);
        var counter = football.Actions.Single(a => a.Name == "Counter attack");
        Assert.Equal((ActionType.Attacking, ActionRecordingType.Continuous), (counter.ActionType, counter.RecordingType));
        var tackle = football.Actions.Single(a => a.Name == "Tackle");
        Assert.Equal((ActionType.Defending, ActionRecordingType.Singleclick), (tackle.ActionType, tackle.RecordingType));
        Assert.Equal(ActionType.Other, football.Actions.Single(a => a.Name == "Corner kick").ActionType);
        Assert.Equal(["Goalkeeper", "Defender", "Midfielder", "Striker"], football.PlayersAndLabels.Select(p => p.Name));

        // With no DefaultActionConfigurationId stored, there is no default.
        Assert.Null(repo.GetDefault());
        AppSettings.Set("DefaultActionConfigurationId", football.Id);
        // Assert.Same shows GetDefault hands back the instance already held from GetAll, not a
        // fresh load.
        Assert.Same(football, repo.GetDefault());

        // With DefaultSportType unset, the lookup yields the Football configuration.
        Assert.Same(football, repo.GetByDefaultSportType());
        AppSettings.Set("DefaultSportType", "IceHockey");
        // The setting "IceHockey" finds the configuration named "Ice hockey", so the match is not
        // by equal strings.
        Assert.Equal("Ice hockey", repo.GetByDefaultSportType().Name);
    }

    [Fact]
    public void AddOrUpdate_Delete_Save_and_export_import_round_trip()
    {
        var dir = Path.Combine(root, "configurations");
        var repo = new ActionConfigurationRepository(dir);
        // The copy must get a new Id: adding it raises the count to 9 instead of replacing
        // Handball.
        var copy = DBActionConfiguration.CreateCopy(repo.GetAll().Single(c => c.Name == "Handball"));
        copy.Name = "My handball";
        repo.AddOrUpdate(copy);
        repo.Save();
        Assert.True(File.Exists(Path.Combine(dir, copy.Id + ".xml")));
        // A new repository rereads the folder: 8 seeded files plus the copy give 9, so seeding
        // adds no duplicates when files already exist.
        Assert.Equal(9, new ActionConfigurationRepository(dir).GetAll().Count());

        var exported = Path.Combine(root, "export.xml");
        Assert.True(repo.ExportConfiguration(copy, exported));
        // Import keeps the Id and name stored in the file rather than assigning new ones.
        var imported = repo.ImportConfiguration(exported);
        Assert.Equal((copy.Id, "My handball"), (imported.Id, imported.Name));
        // Actions are compared field by field and in order, since objects read from different
        // files are never the same references.
        Assert.Equal(copy.Actions.Select(a => (a.Id, a.Name, a.ActionType, a.RecordingType, a.RecordingHotkey)),
            imported.Actions.Select(a => (a.Id, a.Name, a.ActionType, a.RecordingType, a.RecordingHotkey)));
        Assert.Equal(copy.PlayersAndLabels.Select(p => p.Name), imported.PlayersAndLabels.Select(p => p.Name));
        // A missing file yields null, not an exception.
        Assert.Null(repo.ImportConfiguration(Path.Combine(root, "missing.xml")));

        // The imported object replaces the stored one with its id, so its changes are saved.
        imported.Name = "Handball drills";
        repo.AddOrUpdate(imported);
        repo.Save();
        // A new repository reads from disk, so this checks the saved file and not the in-memory
        // object.
        Assert.Equal("Handball drills", new ActionConfigurationRepository(dir).GetById(copy.Id).Name);

        // Delete only marks the removal; the file disappears at Save.
        repo.Delete(copy);
        repo.Save();
        Assert.False(File.Exists(Path.Combine(dir, copy.Id + ".xml")));
        Assert.Null(new ActionConfigurationRepository(dir).GetById(copy.Id));
    }
}
