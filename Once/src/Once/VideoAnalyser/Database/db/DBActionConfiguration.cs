namespace Once.VideoAnalyser.Database.db;

using VideoAnalyser.Infrastructure.Enums;

[Serializable]
public class DBActionConfiguration
{
    /// <summary>
    /// Both lists are read-only references, so callers mutate them in place and cannot replace
    /// them.
    /// </summary>
    private readonly List<DBActionTemplate> _actions = [];
    private readonly List<DBPlayerOrLabel> playersAndLabels = [];

    public string? Id { get; set; }
    public string? DbVersion { get; set; }
    public string? Name { get; set; }

    public List<DBActionTemplate> Actions => _actions;
    public List<DBPlayerOrLabel> PlayersAndLabels => playersAndLabels;

    /// <summary>
    /// Creates a new action configuration with the specified name.
    /// </summary>
    /// <param name="name">Name for the new action configuratione.</param>
    /// <returns>A new <see cref="DBActionConfiguration"/> instance.</returns>
    public static DBActionConfiguration CreateNewActionConfiguration(string name)
    {
        return new()
        {
            Id = Guid.NewGuid().ToString(),
            Name = name
        };
    }

    /// <summary>
    /// Creates a copy of the original action configuration.
    /// </summary>
    /// <param name="original">The original action configuration to copy.</param>
    /// <returns>A new <see cref="DBActionConfiguration"/> instance that is a copy of the original.</returns>
    public static DBActionConfiguration CreateCopy(DBActionConfiguration original)
    {
        // The copy gets a fresh Id. Every action template also gets a new Id, and Active and
        // ExtraLabelsToShow are not carried over, so copied templates come back Active.
        var copy = CreateNewActionConfiguration(original.Name!);

        foreach (var action in original.Actions)
        {
            var newAction = DBActionTemplate.CreateNew();
            newAction.Name = action.Name;
            newAction.Ordinal = action.Ordinal;
            newAction.Visible = action.Visible;
            newAction.ActionType = action.ActionType;
            newAction.DefaultStart = action.DefaultStart;
            newAction.DefaultEnd = action.DefaultEnd;
            newAction.RecordingType = action.RecordingType;
            newAction.RecordingHotkey = action.RecordingHotkey;
            newAction.RecordingHotKeyModifier = action.RecordingHotKeyModifier;

            copy.Actions.Add(newAction);
        }

        // Only Name is copied for players and labels; any other state starts at its default.
        foreach (var p in original.PlayersAndLabels)
        {
            var np = new DBPlayerOrLabel();
            np.Name = p.Name;
            copy.PlayersAndLabels.Add(np);
        }

        return copy;
    }
}
