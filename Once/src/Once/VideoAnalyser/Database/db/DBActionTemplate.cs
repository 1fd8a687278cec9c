/*
 * Describes one kind of action a user can record, with its recording hotkey, default start and end
 * values and display order. Each new template gets a fresh Id and default settings.
 */
namespace Once.VideoAnalyser.Database.db;

using Avalonia.Input;
using VideoAnalyser.Infrastructure.Enums;

public class DBActionTemplate : ICloneable
{
    public readonly List<string> ExtraLabelsToShow = [];

    public string? Id { get; set; }
    public ActionRecordingType RecordingType { get; set; }
    public string? RecordingHotkey { get; set; }
    public KeyModifiers RecordingHotKeyModifier { get; set; }
    public string? Name { get; set; }
    public bool Active { get; set; }
    public bool Visible { get; set; }
    public int DefaultStart { get; set; }
    public int DefaultEnd { get; set; }
    public int Ordinal { get; set; }
    public ActionType ActionType { get; set; }

    public DBActionTemplate()
    {
        Id = Guid.NewGuid().ToString();
        Active = true;
        Visible = true;
        DefaultStart = 4;
        DefaultEnd = 4;
        RecordingType = ActionRecordingType.Singleclick;
        RecordingHotkey = String.Empty;
        RecordingHotKeyModifier = KeyModifiers.None;
    }

    public static DBActionTemplate CreateNewAction(ActionType actionType, string name)
    {
        // Starts from the constructor defaults, then sets the type and name.
        return new()
        {
            ActionType = actionType,
            Name = name
        };
    }

    public static DBActionTemplate CreateNew()
    {
        return new DBActionTemplate();
    }

    public object Clone()
    {
        // Shallow copy: the clone keeps the same Id and shares the ExtraLabelsToShow list with the
        // original, so a label added to one shows in both.
        return this.MemberwiseClone();
    }
}
