/*
 * When a frame is inserted, removes the entry path from every element of one frame: the new frame
 * when inserting after, otherwise the source frame.
 */
using Once.CoachBoard.Infrastructure.DatabaseModels;

namespace Once.CoachBoard.Drawings.Paths;

public static class MovementPathFrameRules
{
    public const int InsertAfterPlace = 1;

    public static void ApplyFrameInsert(DBCoachBoard newFrame, DBCoachBoard sourceFrame, int insertPlace)
    {
        var host = insertPlace == InsertAfterPlace ? newFrame : sourceFrame;
        if (host == null)
        {
            return;
        }
        foreach (var element in host.DrawingElements)
        {
            EntryPathProperty.Clear(element);
        }
    }
}
