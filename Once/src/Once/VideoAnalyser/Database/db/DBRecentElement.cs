namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// A drawing tool setting the user used recently. Two entries are equal when their type and
/// properties match; the interaction count and the pinned state are not compared, so the merges
/// of recent lists find the same entry and combine those.
/// </summary>
public class DBRecentElement
{
    public string? Type { get; set; }
    public int InteractionCount { get; set; }
    public bool IsPinned { get; set; }
    public List<DBDrawingSymbolProperty> Properties { get; set; } = [];

    public override bool Equals(object? obj)
    {
        if (obj is not DBRecentElement other || Type != other.Type)
        {
            return false;
        }

        var mine = Properties ?? [];
        var theirs = other.Properties ?? [];
        return mine.Count == theirs.Count && mine.All(p => theirs.Any(o => o.Equals(p)));
    }

    public override int GetHashCode() => Type?.GetHashCode() ?? 0;
}
