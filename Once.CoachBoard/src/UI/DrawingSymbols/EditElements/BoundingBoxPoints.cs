namespace Once.CoachBoard.UI.DrawingSymbols.EditElements
{
    /// <summary>Index of each handle in a bounding-box handle list (the order CreateBoundingBox builds).</summary>
    public enum BoundingBoxPoints
    {
        Center = 0,
        UpperLeft = 1,
        UpperRight = 2,
        BottomLeft = 3,
        BottomRight = 4
    }

    /// <summary>
    /// Values of ImageSymbol.LockedAspectRatio. New images get 0, and ImageSymbol.FillCanvas keeps
    /// the proportions for 0, so UnLocked (0) is the state in which resizing keeps the aspect ratio.
    /// </summary>
    public enum LockedAspectRatio
    {
        UnLocked = 0,
        Locked = 1
    }
}
