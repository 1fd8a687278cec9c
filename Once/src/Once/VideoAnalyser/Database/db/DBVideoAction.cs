namespace Once.VideoAnalyser.Database.db;

using Once.VideoAnalyser.AI;
using VideoAnalyser.Infrastructure.Enums;

/// <summary>
/// One tagged scene of the video: a time range in seconds with its labels, drawings and field mapper.
/// </summary>
public class DBVideoAction
{
    public string? Id { get; set; }
    public string? ActionName { get; set; }
    public ActionType ActionType { get; set; }
    public bool IsBad { get; set; }
    public bool IsFavorite { get; set; }
    public bool IsGood { get; set; }
    public string? Remark { get; set; }
    public string? VideoFilepath { get; set; }
    public double StartTime { get; set; }
    public double EndTime { get; set; }
    public List<string> ExtraLabelsToShow { get; } = [];
    public List<string> PlayersAndLabels { get; } = [];
    public List<DBDrawingElement> DrawingElements { get; } = [];
    public FieldMapper FieldMapper { get; set; } = new FieldMapper(105, 68);

    /// <summary>
    /// Set by the playlist that holds this action.
    /// </summary>
    public DBActionPlaylist? Playlist { get; set; }

    /// <summary>
    /// Replaces the field mapper with the one stored in the analysis file; an unreadable text
    /// keeps the current mapper.
    /// </summary>
    public void LoadFieldMapper(string def)
    {
        FieldMapper = FieldMapper.Deserialize(def) ?? FieldMapper;
    }

    public static DBVideoAction CreateCopy(DBVideoAction original, bool copyDrawings, bool copyId)
    {
        var copy = new DBVideoAction
        {
            Id = copyId ? original.Id : Guid.NewGuid().ToString(),
            ActionName = original.ActionName,
            ActionType = original.ActionType,
            IsBad = original.IsBad,
            IsFavorite = original.IsFavorite,
            IsGood = original.IsGood,
            Remark = original.Remark,
            VideoFilepath = original.VideoFilepath,
            StartTime = original.StartTime,
            EndTime = original.EndTime,
            FieldMapper = FieldMapper.Deserialize(original.FieldMapper.Serialize()) ?? new FieldMapper(105, 68),
        };
        copy.ExtraLabelsToShow.AddRange(original.ExtraLabelsToShow);
        copy.PlayersAndLabels.AddRange(original.PlayersAndLabels);
        if (copyDrawings)
        {
            foreach (var element in original.DrawingElements)
            {
                copy.DrawingElements.Add(DBDrawingElement.CreateCopy(element));
            }
        }
        return copy;
    }
}
