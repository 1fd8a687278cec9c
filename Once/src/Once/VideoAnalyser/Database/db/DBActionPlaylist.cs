using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Once.VideoAnalyser.Database.db;

/// <summary>
/// Represents a playlist of actions that can be managed and played in sequence.
/// </summary>
public class DBActionPlaylist
{
    /// <summary>
    /// Gets or sets the unique identifier for the playlist.
    /// </summary>
    public string? Id { get; set; }
    /// <summary>
    /// The Add handler reads Analysis.VideoFilePath, so Analysis must be set before adding actions
    /// without a file path, or a NullReferenceException follows.
    /// </summary>
    public DBVideoAnalysis Analysis { get; set; }

    /// <summary>
    /// Gets or sets the name of the playlist.
    /// </summary>
    public string? PlaylistName { get; set; }

    /// <summary>
    /// Gets the observable collection of videom actions in the playlist.
    /// </summary>
    public ObservableCollection<DBVideoAction> VideoActions => videoActions;

    /// <summary>
    /// Only this collection instance is watched. Adds change the items in place: each gets a new
    /// Id, a back-reference and defaults.
    /// </summary>
    private ObservableCollection<DBVideoAction> videoActions = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="DBActionPlaylist"/> class.
    /// </summary>
    public DBActionPlaylist()
    {
        videoActions.CollectionChanged += OnVideoActionsCollectionChanged;
    }

    // Handle the CollectionChanged event
    private void OnVideoActionsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (var newItem in e.NewItems!)
            {
                if (newItem is DBVideoAction videoAction)
                {
                    // Every added action gets a new Id, even one that already has an Id. Adding an
                    // existing action therefore renumbers it.
                    videoAction.Id = Guid.NewGuid().ToString();
                    videoAction.Playlist = this;
                    // An EndTime of 0 means unset, and the action becomes a zero-length point at
                    // StartTime.
                    if (videoAction.EndTime == 0) videoAction.EndTime = videoAction.StartTime;
                    if (String.IsNullOrEmpty(videoAction.VideoFilepath)) videoAction.VideoFilepath = Analysis.VideoFilePath;
                }
            }
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DBActionPlaylist"/> class with the specified name.
    /// </summary>
    /// <param name="playlistName">The name of the playlist.</param>
    public DBActionPlaylist(string playlistName) : this()
    {
        PlaylistName = playlistName;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="DBActionPlaylist"/> class with a generated Id.
    /// </summary>
    /// <returns>A new <see cref="DBActionPlaylist"/> instance.</returns>
    public static DBActionPlaylist CreateNew()
    {
        // Uses the parameterless constructor, so the add handler is active.
        return new DBActionPlaylist
        {
            Id = Guid.NewGuid().ToString(format: "D"),
        };
    }

    /// <summary>
    /// Creates a new instance of the <see cref="DBActionPlaylist"/> class with the specified name and a generated Id.
    /// </summary>
    /// <param name="title">The name of the new playlist.</param>
    /// <returns>A new <see cref="DBActionPlaylist"/> instance.</returns>
    public static DBActionPlaylist CreateNew(string title)
    {
        return new DBActionPlaylist
        {
            Id = Guid.NewGuid().ToString(format: "D"),
            PlaylistName = title,
        };
    }

    /// <summary>
    /// Creates a copy of the original playlist.
    /// </summary>
    /// <param name="original">The original playlist to copy.</param>
    /// <param name="copyDrawings">Indicates whether to copy drawings associated with video actions.</param>
    /// <returns>A new <see cref="DBActionPlaylist"/> instance that is a copy of the original.</returns>
    public static DBActionPlaylist CreateCopy(DBActionPlaylist original, bool copyDrawings = true)
    {
        var copy = new DBActionPlaylist();
        copy.PlaylistName = original.PlaylistName;
        copy.Id = System.Guid.NewGuid().ToString("D");

        foreach (var va in original.VideoActions)
        {
            // The third argument is passed as false. Each added copy still receives a fresh Id and
            // this playlist from the add handler.
            copy.VideoActions.Add(DBVideoAction.CreateCopy(va, copyDrawings, false));
        }

        return copy;
    }
}
