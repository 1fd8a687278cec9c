namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// A player name or a label of an action configuration.
/// </summary>
public class DBPlayerOrLabel
{
    public string? Name { get; set; }
}
