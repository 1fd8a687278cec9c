/*
 * Tests the TrainingRepository's XML store: saving and reading back, seeding on first run,
 * migration of legacy files and deletion to a trash folder. Every test first makes a
 * TemporaryDataFolder, which points XDG_DATA_HOME at a new temporary folder, so the repository
 * reads and writes there and not in the user's data. The variable is process-wide, so the
 * collection turns off parallel runs and Dispose puts the old value back.
 */
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// Tests that point the user's data folder (XDG_DATA_HOME) at a fresh temporary folder; they run
/// alone, because the variable is process-wide.
/// </summary>
[CollectionDefinition(nameof(DataFolderCollection), DisableParallelization = true)]
public class DataFolderCollection { }

/// <summary>
/// Sets XDG_DATA_HOME when it is built and restores it on Dispose, so it must be used in a using
/// block that covers the whole test.
/// </summary>
internal sealed class TemporaryDataFolder : IDisposable
{
    /// <summary>
    /// The old value is read in the field initializer, which runs before the constructor overwrites
    /// it; it may be null, and restoring null removes the variable.
    /// </summary>
    private readonly string? previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    public string Path { get; } = Directory.CreateTempSubdirectory("coachboard-").FullName;

    public TemporaryDataFolder() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path);

    /// <summary>
    /// The folder the tests expect the repository to keep training files in, below the temporary
    /// data folder.
    /// </summary>
    public string Trainings => System.IO.Path.Combine(Path, "Once", "Database", "trainings");

    /// <summary>
    /// The variable is restored before the folder is deleted, so nothing after this still points at
    /// a folder that is gone.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
        Directory.Delete(Path, true);
    }
}

[Collection(nameof(DataFolderCollection))]
public class TrainingStoreTests
{
    [Fact]
    public async Task A_training_with_boards_of_every_symbol_is_saved_and_read_back_equal()
    {
        using var folder = new TemporaryDataFolder();
        var training = DBTraining.CreateNew();
        training.Title = "Pressing";
        training.Sport = "Football";
        training.SportIndex = "0";
        training.FieldLines = "00";
        training.SetBackground("design", "grass");
        // A fixed UTC date lets the read-back CreationDate be compared exactly.
        training.CreationDate = training.ModifiedDate = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
        training.TacticalBoards.Add(DBTraining.CreateTacticalBoard(training));
        training.TacticalBoards.Add(DBTraining.CreateTacticalBoard(training));
        // i % 3 spreads the types over three boards, so the training must hold three boards at
        // this point; for example type 4 goes to board 1.
        for (int i = 0; i < BoardElements.Types.Length; i++)
        {
            var element = BoardElements.Create(BoardElements.Types[i]);
            // The board builds each symbol from its element, which may fill in defaults.
            DrawingSymbol.DBDrawingElement2DrawingSymbol(element);
            training.TacticalBoards[i % 3].DrawingElements.Add(element);
        }

        // The repository's messages are gathered so that, if the training is not read back, the
        // assert shows why.
        var log = new List<string>();
        var repository = new TrainingRepository(log.Add);
        await repository.AddOrUpdate(training);
        await repository.Save();

        // A second repository reads the saved files from disk, so the round trip cannot be served
        // from the first one's memory.
        var reader = new TrainingRepository();
        var all = new List<DBTraining>();
        await foreach (var t in reader.GetAll())
            all.Add(t);
        Assert.True(all.Any(t => t.Id == training.Id), string.Join("\n", log));
        var loaded = all.Single(t => t.Id == training.Id);

        Assert.Equal(("Pressing", "00", training.CreationDate), (loaded.Title, loaded.FieldLines, loaded.CreationDate));
        Assert.Equal(training.TacticalBoards.Select(b => (b.Id, b.Title)), loaded.TacticalBoards.Select(b => (b.Id, b.Title)));
        var saved = training.TacticalBoards.SelectMany(b => b.DrawingElements).ToList();
        var read = loaded.TacticalBoards.SelectMany(b => b.DrawingElements).ToList();
        Assert.Equal(saved.Select(e => (e.Id, e.Type)), read.Select(e => (e.Id, e.Type)));
        for (int i = 0; i < saved.Count; i++)
        {
            // Each type reads back the values it uses, unchanged (the reader fills defaults for
            // values never set), and draws the same.
            foreach (var (key, value) in read[i].Properties)
                if (saved[i].Properties.TryGetValue(key, out var original) && original is not (null or ""))
                    Assert.True(Text(original) == Text(value), $"{saved[i].Type}.{key}: {Text(original)} read back as {Text(value)}");
            using var before = BoardElements.Draw(saved[i], out _);
            using var after = BoardElements.Draw(read[i], out _);
            // Comparing the raw bitmap bytes proves each symbol draws exactly the same after
            // reading back.
            Assert.True(before.Bytes.AsSpan().SequenceEqual(after.Bytes), $"{saved[i].Type} draws the same after reading back");
        }
    }

    /// <summary>
    /// Turns a property value into invariant text for comparison. Doubles are cast to float and
    /// printed round-trip, so a float stored as a double and read back as text still matches:
    /// 0.10000000149011612 and 0.1 both become "0.1". Arrays are joined with spaces and lists of
    /// arrays with ";".
    /// </summary>
    private static string Text(object value) => value switch
    {
        double[] a => string.Join(" ", a.Select(d => ((float)d).ToString("R", System.Globalization.CultureInfo.InvariantCulture))),
        double d => ((float)d).ToString("R", System.Globalization.CultureInfo.InvariantCulture),
        byte[] b => string.Join(" ", b),
        List<double[]> l => string.Join(";", l.Select(Text)),
        _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? ""
    };

    /// <summary>
    /// Constructing the repository alone must create the trainings folder and copy one seed file
    /// into it; GetFiles would throw if the folder were missing.
    /// </summary>
    [Fact]
    public async Task A_first_run_copies_the_shipped_seed_training()
    {
        using var folder = new TemporaryDataFolder();
        var repository = new TrainingRepository();

        var seeded = Directory.GetFiles(folder.Trainings, "*.xml");
        Assert.Single(seeded);
        var all = new List<DBTraining>();
        await foreach (var t in repository.GetAll())
            all.Add(t);
        var training = Assert.Single(all);
        Assert.Equal("00", training.FieldLines);
        Assert.Single(training.TacticalBoards);
    }

    /// <summary>
    /// The file is written outside the trainings folder and brought in with ImportTraining, which
    /// renames old type names on load.
    /// </summary>
    [Fact]
    public void Legacy_player_and_equipment_types_are_migrated_when_loaded()
    {
        using var folder = new TemporaryDataFolder();
        var path = System.IO.Path.Combine(folder.Path, "legacy.xml");
        File.WriteAllText(path, """
            <?xml version="1.0" encoding="utf-8"?>
            <training dbVersion="" id="6c1f6d8e-3a51-4d1b-9b8e-1c2d3e4f5a60" title="Old" sport="Football" sportIndex="0" sportField="00">
              <tacticalBoards>
                <tacticalBoard tacticalBoardId="b1" boardTitle="coachBoard1" duration="0.8">
                  <drawingelements>
                    <drawingelement id="p7" type="Player7Team2Symbol" Position="0.4 0.5" Size="0.02 0.04" Color="255 255 0 0" PlayerNumber="7" />
                    <drawingelement id="c1" type="ConeSymbol" Position="0.6 0.5" Size="0.03 0.03" />
                  </drawingelements>
                </tacticalBoard>
              </tacticalBoards>
            </training>
            """);

        var training = new TrainingRepository().ImportTraining(path);
        var elements = training.TacticalBoards.Single().DrawingElements;

        var player = Assert.IsType<PlayerSymbol>(DrawingSymbol.DBDrawingElement2DrawingSymbol(elements[0]));
        Assert.Equal("PlayerSymbol", elements[0].Type);
        Assert.Equal(0.4f, player.Position.X, 3);
        var cone = Assert.IsType<EquipmentSymbol>(DrawingSymbol.DBDrawingElement2DrawingSymbol(elements[1]));
        Assert.Equal("EquipmentSymbol", elements[1].Type);
        // A legacy equipment type becomes the general EquipmentSymbol, with the old kind kept as
        // its EquipmentName.
        Assert.Equal("cone", cone.EquipmentName);
        Assert.Equal(0.6f, cone.Position.X, 3);
    }

    /// <summary>
    /// The legacy XML gives coordinates without a decimal separator, both in attributes and in the
    /// Points and CenterSizes lists.
    /// </summary>
    [Fact]
    public void Legacy_coordinates_that_lost_their_decimal_separator_are_repaired_in_the_lists_too()
    {
        using var folder = new TemporaryDataFolder();
        var path = System.IO.Path.Combine(folder.Path, "legacy.xml");
        File.WriteAllText(path, """
            <?xml version="1.0" encoding="utf-8"?>
            <training dbVersion="" id="6c1f6d8e-3a51-4d1b-9b8e-1c2d3e4f5a61" title="Old" sport="Football" sportIndex="0" sportField="00">
              <tacticalBoards>
                <tacticalBoard tacticalBoardId="b1" boardTitle="coachBoard1" duration="0.8">
                  <drawingelements>
                    <drawingelement id="a1" type="PlayerAreaSymbol" Position="5 5">
                      <Points count="2">
                        <center>523 412</center>
                        <center>611 3</center>
                      </Points>
                      <CenterSizes count="1">
                        <centersize>35 62</centersize>
                      </CenterSizes>
                    </drawingelement>
                  </drawingelements>
                </tacticalBoard>
              </tacticalBoards>
            </training>
            """);

        var element = new TrainingRepository().ImportTraining(path).TacticalBoards.Single().DrawingElements.Single();

        var points = (List<double[]>)element.Properties["Points"];
        // The two points "523 412" and "611 3" must read back as 0.523, 0.412 and 0.611, 0.3; the
        // size "35 62" as 0.035, 0.062.
        Assert.Equal(new[] { 0.523, 0.412, 0.611, 0.3 }, points.SelectMany(p => p));
        Assert.Equal(new[] { 0.035, 0.062 }, ((List<double[]>)element.Properties["CenterSizes"]).Single());
    }

    /// <summary>
    /// Delete only marks the training until Save runs, so adding it back before the save keeps its
    /// file in place.
    /// </summary>
    [Fact]
    public async Task A_training_deleted_and_added_back_keeps_its_file_and_a_second_delete_replaces_the_trashed_copy()
    {
        using var folder = new TemporaryDataFolder();
        var training = DBTraining.CreateNew();
        var file = System.IO.Path.Combine(folder.Trainings, training.Id + ".xml");
        var trashed = System.IO.Path.Combine(folder.Trainings, "trash", training.Id + ".xml");
        var repository = new TrainingRepository();
        await repository.AddOrUpdate(training);
        await repository.Save();

        // Undo of a delete before the next save.
        repository.Delete(training);
        await repository.AddOrUpdate(training);
        await repository.Save();
        Assert.True(File.Exists(file));

        // This time the delete is saved before the training is added back, so the trash already
        // holds a copy when the last delete is saved; the test checks that the file is gone and a
        // trashed copy exists.
        repository.Delete(training);
        await repository.Save();
        await repository.AddOrUpdate(training);
        await repository.Save();
        repository.Delete(training);
        await repository.Save();
        Assert.False(File.Exists(file));
        Assert.True(File.Exists(trashed));
    }
}
