using System.Collections.ObjectModel;

namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// One analysis project: the header read from the analysis XML, its actions, playlists and the
/// recent drawing elements used in it.
/// </summary>
public class DBVideoAnalysis
{
    public string? Id { get; set; }
    public string? DbVersion { get; set; }
    public string? Title { get; set; }
    public int Type { get; set; }
    public DateTime CreationDate { get; set; }
    public string? FilePath { get; set; }
    public string? VideoFilePath { get; set; }
    public string? ActionConfigurationId { get; set; }

    public ObservableCollection<DBVideoAction> VideoActions { get; } = [];
    public ObservableCollection<DBActionPlaylist> ActionPlaylists { get; } = [];
    public List<DBRecentElement> RecentDrawingElements { get; } = [];
}
