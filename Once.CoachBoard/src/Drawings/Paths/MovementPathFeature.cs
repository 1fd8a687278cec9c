namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Switches for displaying and creating the curved (EntryPath) movement path.
/// </summary>
public static class MovementPathFeature
{
    /// <summary>
    /// False unless something sets it, and while false no target supports an entry path.
    /// </summary>
    public static bool CurvedMovementEnabled { get; set; }

    public static MovementPathDisplay DefaultDisplay = MovementPathDisplay.Selected;
}
