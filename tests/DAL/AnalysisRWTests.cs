/*
 * Tests that AnalysisRW gives back an analysis unchanged after saving and loading it. It covers
 * two formats: one XML stream, and a sharded folder on a storage interface with a root.xml file
 * plus one file per drawing. MakeAnalysis builds a single analysis with one action, one drawing
 * carrying many property shapes, a learned homography, a playlist and a recent element. The
 * repository tests reuse it. Stream round trips go through a rewound MemoryStream. Sharded tests
 * write under a per-instance temp folder, which Dispose removes.
 */
using System.Text;
using Once.VideoAnalyser.AI;
using Once.VideoAnalyser.DAL.AnalysisRW;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Drawings.DrawingSymbols.Animation;
using Once.VideoAnalyser.Infrastructure.Enums;
using Once.VideoAnalyser.Infrastructure.Tracking;
using SkiaSharp;
using StorageInterfaces;
using Xunit;

namespace Once.Tests.DAL;

public class AnalysisRWTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own empty folder name.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "once-rw-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Tests that never touch storage create no folder, so the check keeps Delete from
        // throwing.
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    internal static DBDrawingElement MakeDrawing()
    {
        // The round-trip test expects the last four camera arguments back as Distance, Height,
        // FieldOfView and TiltAngle.
        var d = new DBDrawingElement { Type = "PlayerCircle2", DrawingTimeStart = 1.25, DrawingTimeEnd = 3.5, IsChromaKeyOn = true,
            CameraInfo = new DBCameraInfo(0, 40, 12.5, 55, 3) };
        // Each property below has a different value shape: byte array, scalar double, double
        // array, SKPoint, TrackingInfo list, bool, nested KeyFrame lists and lists of double
        // arrays. The writer and reader must handle every one of them.
        d.Properties["Color"] = new byte[] { 255, 10, 20, 30 };
        d.Properties["Radius"] = 0.125;
        d.Properties["Position"] = new double[] { 0.5, 0.25 };
        d.Properties["TrackingBoundingBoxSize"] = new SKPoint(0.1f, 0.2f);
        d.Properties["TrackingBoundingBoxPosition"] = new SKPoint(0.3f, 0.4f);
        d.Properties["TrackingInfo"] = new List<TrackingInfo> { new() { BoundingBoxOffset = new SKPoint(1, 2), BoundingBoxSize = new SKSize(3, 4) } };
        d.Properties["IsTrackingStatic"] = true;
        d.Properties["KeyFrames"] = new List<List<KeyFrame>> { new() { new() { Time = 0.5, Position = new SKPoint(0.1f, 0.2f) }, new() { Time = 1.5, Position = new SKPoint(0.3f, 0.4f) } } };
        // The entries have lengths 2 and 4, so the format must keep each array's own length rather
        // than assume pairs.
        d.Properties["Centers"] = new List<double[]> { new double[] { 0.1, 0.2 }, new double[] { 0.3, 0.4, 0.5, 0.6 } };
        d.Properties["CenterSizes"] = new List<double[]> { new double[] { 0.05, 0.07 } };
        return d;
    }

    internal static DBVideoAnalysis MakeAnalysis()
    {
        // The milliseconds part (500) must survive, because the tuple equality below compares the
        // full DateTime value.
        var analysis = new DBVideoAnalysis { Id = Guid.NewGuid().ToString(), DbVersion = "4", Title = "Match", Type = 2,
            CreationDate = new DateTime(2026, 5, 1, 10, 20, 30, 500, DateTimeKind.Utc), VideoFilePath = "/videos/match.mp4", ActionConfigurationId = "cfg" };
        var action = new DBVideoAction { Id = "a1", ActionName = "Goal", ActionType = ActionType.Attacking, IsGood = true, Remark = "nice",
            VideoFilepath = "/videos/match.mp4", StartTime = 83.5, EndTime = 90.25 };
        // One label holds a comma and the other quotes, so a plain comma-joined list would split
        // or break them on reading.
        action.ExtraLabelsToShow.AddRange(["left, wing", "fast \"break\""]);
        action.PlayersAndLabels.AddRange(["Striker", "Goalkeeper"]);
        action.DrawingElements.Add(MakeDrawing());
        var homography = new SimpleHomographyPointMapper();
        // The corners of a 100 by 50 rectangle map to a 200 by 150 one shifted by (10, -5), which
        // gives four point pairs.
        homography.LearnMapping([(0, 0), (100, 0), (100, 50), (0, 50)], [(10, -5), (210, -5), (210, 145), (10, 145)]);
        // Time 84 lies inside the action's 83.5 to 90.25 span and is the time queried after
        // loading.
        action.FieldMapper.TemporalPointMapper.Add(homography, 84);
        analysis.VideoActions.Add(action);
        var playlist = DBActionPlaylist.CreateNew("Best");
        // This playlist action has no Id set, so the test checks only its name, type, path and
        // times.
        playlist.VideoActions.Add(new DBVideoAction { ActionName = "Shot", ActionType = ActionType.Defending, VideoFilepath = "/videos/b.mp4", StartTime = 5, EndTime = 7 });
        analysis.ActionPlaylists.Add(playlist);
        analysis.RecentDrawingElements.Add(new DBRecentElement { Type = "PlayerCircle2", InteractionCount = 3, IsPinned = true,
            Properties = [new DBDrawingSymbolProperty { Name = "Color", DataType = "byte[]", Value = "255 0 0 255" }] });
        return analysis;
    }

    /// <summary>
    /// Rewinding lets Load read from the first byte Save wrote, wherever Save left the position.
    /// </summary>
    private static DBVideoAnalysis? RoundTrip(DBVideoAnalysis analysis, bool loadAllData)
    {
        var stream = new MemoryStream();
        AnalysisRW.Save(stream, analysis);
        stream.Position = 0;
        return AnalysisRW.Load(stream, loadAllData);
    }

    [Fact]
    public void Save_then_Load_gives_the_same_analysis_back()
    {
        var original = MakeAnalysis();
        // Load returns null for input it rejects, so the null-forgiving operator states this input
        // is valid.
        var loaded = RoundTrip(original, true)!;

        Assert.Equal((original.Id, original.DbVersion, original.Title, original.Type, original.CreationDate, original.VideoFilePath, original.ActionConfigurationId),
            (loaded.Id, loaded.DbVersion, loaded.Title, loaded.Type, loaded.CreationDate, loaded.VideoFilePath, loaded.ActionConfigurationId));
        var a = Assert.Single(loaded.VideoActions);
        // IsBad was never set, so its default false must come back as false rather than be lost or
        // flipped.
        Assert.Equal(("a1", "Goal", ActionType.Attacking, true, false, "nice", 83.5, 90.25), (a.Id, a.ActionName, a.ActionType, a.IsGood, a.IsBad, a.Remark, a.StartTime, a.EndTime));
        Assert.Equal(["left, wing", "fast \"break\""], a.ExtraLabelsToShow);
        Assert.Equal(["Striker", "Goalkeeper"], a.PlayersAndLabels);
        // The mapper is compared through its serialized text, and then queried at time 84 for its
        // four learned pairs.
        Assert.Equal(original.VideoActions[0].FieldMapper.Serialize(), a.FieldMapper.Serialize());
        Assert.Equal(4, a.FieldMapper.GetPairedPoints(84).Count());

        var d = Assert.Single(a.DrawingElements);
        var o = original.VideoActions[0].DrawingElements[0];
        // The drawing Id is whatever the original held, so it is taken from the original instead
        // of a literal.
        Assert.Equal((o.Id, o.Type, 1.25, 3.5, true), (d.Id, d.Type, d.DrawingTimeStart, d.DrawingTimeEnd, d.IsChromaKeyOn));
        Assert.Equal((40.0, 12.5, 55.0, 3.0), (d.CameraInfo.Distance, d.CameraInfo.Height, d.CameraInfo.FieldOfView, d.CameraInfo.TiltAngle));
        Assert.Equal(new byte[] { 255, 10, 20, 30 }, d.GetValueOrDefault<byte[]>("Color"));
        Assert.Equal(0.125, d.GetValueOrDefault<double>("Radius"));
        Assert.Equal(new double[] { 0.5, 0.25 }, d.GetValueOrDefault<double[]>("Position"));
        Assert.Equal(new SKPoint(0.3f, 0.4f), d.GetValueOrDefault<SKPoint>("TrackingBoundingBoxPosition"));
        var t = Assert.Single(d.GetValueOrDefault<List<TrackingInfo>>("TrackingInfo"));
        Assert.Equal((new SKPoint(1, 2), new SKSize(3, 4)), (t.BoundingBoxOffset, t.BoundingBoxSize));
        Assert.True(d.GetValueOrDefault<bool>("IsTrackingStatic"));
        var keyFrames = Assert.Single(d.GetValueOrDefault<List<List<KeyFrame>>>("KeyFrames"));
        // Key frames are compared as (Time, Position) tuples in order, so their sequence must be
        // kept too.
        Assert.Equal([(0.5, new SKPoint(0.1f, 0.2f)), (1.5, new SKPoint(0.3f, 0.4f))], keyFrames.Select(k => (k.Time, k.Position)));
        Assert.Equal([[0.1, 0.2], [0.3, 0.4, 0.5, 0.6]], d.GetValueOrDefault<List<double[]>>("Centers"));
        Assert.Equal([[0.05, 0.07]], d.GetValueOrDefault<List<double[]>>("CenterSizes"));

        var p = Assert.Single(loaded.ActionPlaylists);
        Assert.Equal((original.ActionPlaylists[0].Id, "Best"), (p.Id, p.PlaylistName));
        var pa = Assert.Single(p.VideoActions);
        Assert.Equal(("Shot", ActionType.Defending, "/videos/b.mp4", 5.0, 7.0), (pa.ActionName, pa.ActionType, pa.VideoFilepath, pa.StartTime, pa.EndTime));

        var r = Assert.Single(loaded.RecentDrawingElements);
        Assert.Equal(original.RecentDrawingElements[0], r);
        Assert.Equal((3, true), (r.InteractionCount, r.IsPinned));
    }

    [Fact]
    public void Load_without_all_data_gives_the_header_only_and_rejects_files_without_dbVersion()
    {
        // With loadAllData false, only header fields such as the title are filled, and the
        // collections come back empty.
        var loaded = RoundTrip(MakeAnalysis(), false)!;
        Assert.Equal("Match", loaded.Title);
        Assert.Empty(loaded.VideoActions);
        Assert.Empty(loaded.ActionPlaylists);

        // The element lacks a dbVersion attribute, and that alone makes Load return null even with
        // loadAllData true.
        Assert.Null(AnalysisRW.Load(new MemoryStream(Encoding.UTF8.GetBytes("<analysis id=\"x\" title=\"t\" type=\"0\" creationDate=\"2026-01-01T00:00:00Z\"/>")), true));
    }

    [Fact]
    public void Load_migrates_legacy_drawing_types()
    {
        // A dbVersion 1 file uses comma decimals ("0,1"), clock-style times ("00:00:01"), an
        // AreaCenters element and the old PlayerDashedArrow type. It also holds an ExportOverlay
        // drawing, which Assert.Single below shows is dropped.
        const string xml = """
            <analysis dbVersion="1" id="old" title="Old" type="0" creationDate="2020-01-01T00:00:00Z" videoFilepath="v.mp4" actionConfigurationId="c">
              <actions>
                <action id="a" actionName="Goal" actionType="Other" isBad="False" isFavorite="False" isGood="False" remark="" videoFilepath="v.mp4" startTime="00:00:01" endTime="00:00:02">
                  <players/>
                  <drawingelements>
                    <drawingelement id="d1" type="PlayerDashedArrow" drawingTimeStart="00:00:01" drawingTimeEnd="00:00:02" isChromaKeyOn="False" StartPoint="0,1 0,2" EndPoint="0.3 0.4">
                      <AreaCenters count="1"><center>0.5 0.6</center></AreaCenters>
                    </drawingelement>
                    <drawingelement id="d2" type="ExportOverlay" drawingTimeStart="00:00:01" drawingTimeEnd="00:00:02" isChromaKeyOn="False"/>
                  </drawingelements>
                </action>
              </actions>
            </analysis>
            """;
        var loaded = AnalysisRW.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)), true)!;
        var d = Assert.Single(Assert.Single(loaded.VideoActions).DrawingElements);
        // The dashed arrow type becomes PlayerArrow with an IsDashed flag set to true.
        Assert.Equal("PlayerArrow", d.Type);
        Assert.True(d.GetValueOrDefault<bool>("IsDashed"));
        Assert.Equal(new double[] { 0.1, 0.2 }, d.GetValueOrDefault<double[]>("StartPoint"));
        // "00:00:01" is read as 1.0 second.
        Assert.Equal(1.0, d.DrawingTimeStart);
        Assert.Equal([[0.5, 0.6]], d.GetValueOrDefault<List<double[]>>("Centers"));
    }

    [Fact]
    public async Task SaveSharded_writes_only_changed_shards_and_LoadSharded_reads_them_back()
    {
        var storage = new LocalFileSystemInterface("local", root);
        var analysis = MakeAnalysis();
        var second = MakeDrawing();
        analysis.VideoActions[0].DrawingElements.Add(second);
        var first = analysis.VideoActions[0].DrawingElements[0];

        // SaveSharded returns null on success and an error value on failure, as the later tests
        // show.
        Assert.Null(await AnalysisRW.SaveSharded(analysis, storage, "a.shrd", _ => { }));
        var folder = Path.Combine(root, "a.shrd");
        // The folder holds root.xml plus one shard file named after each drawing's Id.
        Assert.Equal(new[] { "root.xml", first.Id, second.Id }.Order(), Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        // Back-dating every file makes a rewrite visible as a changed write time.
        var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        foreach (var f in Directory.GetFiles(folder))
            File.SetLastWriteTimeUtc(f, old);

        // Only the second drawing changes, so only its shard should be written again.
        second.Properties["Radius"] = 0.5;
        Assert.Null(await AnalysisRW.SaveSharded(analysis, storage, "a.shrd", _ => { }));
        Assert.Equal(old, File.GetLastWriteTimeUtc(Path.Combine(folder, first.Id)));
        Assert.NotEqual(old, File.GetLastWriteTimeUtc(Path.Combine(folder, second.Id)));

        var (loaded, err) = await AnalysisRW.LoadSharded(storage, "a.shrd", _ => { }, true);
        Assert.Null(err);
        var drawings = Assert.Single(loaded!.VideoActions).DrawingElements;
        // Drawings come back in their saved order, with the changed radius taken from the
        // rewritten shard.
        Assert.Equal([first.Id, second.Id], drawings.Select(d => d.Id));
        Assert.Equal(0.5, drawings[1].GetValueOrDefault<double>("Radius"));

        // A header-only sharded load gives the title and no actions, like the stream Load.
        var (header, _) = await AnalysisRW.LoadSharded(storage, "a.shrd", _ => { }, false);
        Assert.Equal(("Match", 0), (header!.Title, header.VideoActions.Count));
    }

    [Fact]
    public async Task SaveSharded_writes_every_shard_to_a_second_folder_and_again_after_a_failed_upload()
    {
        var storage = new LocalFileSystemInterface("local", root);
        var analysis = MakeAnalysis();
        // The shard path for the drawing is worked out before any save, so the test can block it
        // with a directory.
        var shard = Path.Combine(root, "second.shrd", analysis.VideoActions[0].DrawingElements[0].Id!);
        // Saving to first.shrd first checks that unchanged-shard skipping does not carry over to a
        // different folder.
        Assert.Null(await AnalysisRW.SaveSharded(analysis, storage, "first.shrd", _ => { }));

        // A folder in the place of one shard makes its upload fail.
        Directory.CreateDirectory(shard);
        // The blocked shard makes the save report an error, but root.xml is still written.
        Assert.NotNull(await AnalysisRW.SaveSharded(analysis, storage, "second.shrd", _ => { }));
        Assert.True(File.Exists(Path.Combine(root, "second.shrd", "root.xml")));
        Directory.Delete(shard);
        // After the block is removed, the failed shard is written even though its drawing did not
        // change.
        Assert.Null(await AnalysisRW.SaveSharded(analysis, storage, "second.shrd", _ => { }));
        Assert.True(File.Exists(shard));
    }

    [Fact]
    public async Task LoadSharded_leaves_out_an_export_overlay_as_Load_does()
    {
        var storage = new LocalFileSystemInterface("local", root);
        var analysis = MakeAnalysis();
        // An ExportOverlay drawing is added, which the sharded load must drop just as the legacy
        // stream test shows Load does.
        analysis.VideoActions[0].DrawingElements.Add(new DBDrawingElement { Type = "ExportOverlay", DrawingTimeEnd = 1 });
        Assert.Null(await AnalysisRW.SaveSharded(analysis, storage, "overlay.shrd", _ => { }));

        var (loaded, err) = await AnalysisRW.LoadSharded(storage, "overlay.shrd", _ => { }, true);
        Assert.Null(err);
        Assert.Equal("PlayerCircle2", Assert.Single(Assert.Single(loaded!.VideoActions).DrawingElements).Type);
    }
}
