namespace Once.CoachBoard.DAL.Repositories;

/// <summary>
/// Result of a board save.
/// </summary>
public enum BoardSaveOutcome
{
    Saved,

    Failed,

    /// <summary>
    /// The save did not apply because the board was no longer current.
    /// </summary>
    NotCurrent,
}
