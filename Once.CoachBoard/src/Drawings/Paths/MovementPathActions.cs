using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

/// <summary>
/// Clears an element's <see cref="EntryPathProperty"/>, leaving every other stored property untouched.
/// </summary>
public static class MovementPathActions
{
    /// <summary>
    /// True only when the element already holds an entry path, so Straighten returns false when
    /// there is nothing to clear.
    /// </summary>
    public static bool CanStraighten(DBDrawingElement element) => EntryPathProperty.Has(element);

    public static bool Straighten(DBDrawingElement element)
    {
        if (!CanStraighten(element))
        {
            return false;
        }
        EntryPathProperty.Clear(element);
        return true;
    }
}
