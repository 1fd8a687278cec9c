/*
 * Tests the global file of recent drawing elements. Each save from an analysis merges its elements
 * into the file, and loading returns at most 20 elements, pinned ones first. Both the constructor
 * and Dispose delete the global file, so each test starts and ends without it.
 */
using Once.VideoAnalyser.DAL;
using Once.VideoAnalyser.Database.db;
using Xunit;

namespace Once.Tests.DAL;

[Collection("DataDirectory")]
public class RecentElementsTests : IDisposable
{
    private static string GlobalFile => Path.Combine(RecentElements.GetRecentElementsDirectoryPath(), RecentElements.RecentElementsFilenameGlobal);

    /// <summary>
    /// Running Dispose here removes a file left by an earlier test before this one starts.
    /// </summary>
    public RecentElementsTests() => Dispose();

    public void Dispose()
    {
        if (File.Exists(GlobalFile))
            File.Delete(GlobalFile);
    }

    /// <summary>
    /// The elements differ only in their Color value, which the tests use to tell them apart.
    /// </summary>
    private static DBRecentElement Element(string color, int count, bool pinned = false, string type = "PlayerCircle2") =>
        new() { Type = type, InteractionCount = count, IsPinned = pinned, Properties = [new DBDrawingSymbolProperty { Name = "Color", DataType = "byte[]", Value = color }] };

    private static DBVideoAnalysis Analysis(params DBRecentElement[] elements)
    {
        var analysis = new DBVideoAnalysis();
        analysis.RecentDrawingElements.AddRange(elements);
        return analysis;
    }

    [Fact]
    public void SaveRecentElementsGlobal_merges_into_the_global_file()
    {
        RecentElements.SaveRecentElementsGlobal(Analysis(Element("1", 5, pinned: true), Element("2", 2)));
        // "1" arrives again with count 8 and unpinned, and the result holds 8 and false, so the
        // later values replace the stored ones (not 5+8=13). The Text2DWithNumber element never
        // reaches the global file.
        RecentElements.SaveRecentElementsGlobal(Analysis(Element("1", 8), Element("3", 1), Element("4", 9, type: "Text2DWithNumber")));

        var global = RecentElements.LoadRecentElementsGlobal().ToList();
        // Ordered by count, highest first: 8, 2, 1.
        Assert.Equal([("1", 8, false), ("2", 2, false), ("3", 1, false)], global.Select(e => (e.Properties[0].Value, e.InteractionCount, e.IsPinned)));
    }

    [Fact]
    public void LoadRecentElementsGlobal_gives_the_top_20_with_pinned_first()
    {
        // Counts run 0..24, and only elements 0 and 1 are pinned.
        var elements = Enumerable.Range(0, 25).Select(i => Element(i.ToString(), i, pinned: i < 2)).ToArray();
        RecentElements.SaveRecentElementsGlobal(Analysis(elements));

        var global = RecentElements.LoadRecentElementsGlobal().ToList();
        Assert.Equal(20, global.Count);
        // Pinned elements lead ("1" with count 1 before "0" with count 0), then the unpinned ones
        // by falling count. Two pinned plus 18 unpinned (24 down to 7) make 20, so "7" comes last.
        Assert.Equal(["1", "0", "24", "23"], global.Take(4).Select(e => e.Properties[0].Value));
        Assert.Equal("7", global[^1].Properties[0].Value);
    }
}
