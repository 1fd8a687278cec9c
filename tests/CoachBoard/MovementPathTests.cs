/*
 * Tests recording a player's drag between two frames as a movement path, and replaying it.
 * TwoFrames builds two boards that hold the same player element. Drag opens a DragTransaction,
 * feeds it positions through a SymbolDragTarget and commits. The tests then check, through
 * MovementPathPlayback and MovementPathActions, whether a curved path was stored. Each test sets
 * the process-wide curved-movement switch and restores it afterwards.
 */
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// Tests that switch MovementPathFeature.CurvedMovementEnabled, which is process-wide, run alone.
/// </summary>
[CollectionDefinition(nameof(MovementPathFeature), DisableParallelization = true)]
public class MovementPathFeatureCollection { }

[Collection(nameof(MovementPathFeature))]
public class MovementPathTests
{
    /// <summary>
    /// The same aspect ratio goes to both the drag and the playback, so a recorded path is read
    /// back in the proportions it was made in.
    /// </summary>
    private const double Aspect = 16.0 / 9.0;

    // Two frames holding the same player (one element id) at the same place.
    private static (List<DBCoachBoard> frames, DrawingSymbol player) TwoFrames()
    {
        var first = new DBDrawingElement { Type = "PlayerSymbol" };
        first.SetPoint("Position", new SKPoint(0.2f, 0.5f));
        first.SetPoint("Size", new SKPoint(0.05f, 0.05f));
        // With copyId the copy keeps the element id, so both frames hold one player rather than
        // two.
        var second = DBDrawingElement.CreateDeepCopy(first, copyId: true);
        var frames = new List<DBCoachBoard> { new(), new() };
        frames[0].DrawingElements.Add(first);
        frames[1].DrawingElements.Add(second);
        // The symbol wraps the second frame's element, which is the one the drag moves and the one
        // that gets the path.
        return (frames, DrawingSymbol.DBDrawingElement2DrawingSymbol(second));
    }

    private static void Drag(List<DBCoachBoard> frames, DrawingSymbol player, params SKPoint[] moves)
    {
        // Begin returns null when no drag can start, so the assert stops the test there instead of
        // failing later on a null.
        var drag = DragTransaction.Begin(1, new[] { new SymbolDragTarget(player) }, frames, 1, Aspect);
        Assert.NotNull(drag);
        // Setting this target's Position moves the wrapped player, and each Sample records the
        // point reached; the moves list becomes the recorded trail.
        var target = new SymbolDragTarget(player);
        foreach (var p in moves)
        {
            target.Position = p;
            drag.Sample();
        }
        // Commit returns the ids of the elements it changed; exactly the one player is expected.
        Assert.Equal(new[] { player.Element.Id }, drag.Commit());
    }

    [Fact]
    public void A_curved_drag_is_recorded_played_back_along_the_curve_and_straightened()
    {
        // The flag is saved and restored in finally because it is process-wide; a failing assert
        // must not leave it set for other tests.
        var enabled = MovementPathFeature.CurvedMovementEnabled;
        MovementPathFeature.CurvedMovementEnabled = true;
        try
        {
            var (frames, player) = TwoFrames();
            var start = new SKPoint(0.2f, 0.5f);
            var end = new SKPoint(0.6f, 0.5f);
            // The drag arcs upward: y goes from 0.5 to 0.35, 0.3 and 0.35, then back to 0.5 at x
            // 0.6.
            Drag(frames, player, new SKPoint(0.3f, 0.35f), new SKPoint(0.4f, 0.3f), new SKPoint(0.5f, 0.35f), end);

            Assert.True(EntryPathProperty.Has(player.Element));
            Assert.Equal(end, player.Position);

            var spline = MovementPathPlayback.GetSpline(player, start, end, Aspect);
            Assert.NotNull(spline);
            var from = MovementPathPlayback.Position(spline, start, end, 0);
            var middle = MovementPathPlayback.Position(spline, start, end, 0.5);
            var to = MovementPathPlayback.Position(spline, start, end, 1);
            Assert.Equal(start.X, from.X, 3);
            Assert.Equal(end.X, to.X, 3);
            // The drag peaked at y 0.3, so a point halfway along the curve lies above (smaller y
            // than) 0.4, while a straight line would stay at 0.5.
            Assert.True(middle.Y < 0.4f, $"the middle of the path follows the drag's arc, got {middle}");

            // Straighten returns true when it removed a path; after that nothing is left to
            // straighten and no spline is built.
            Assert.True(MovementPathActions.Straighten(player.Element));
            Assert.False(MovementPathActions.CanStraighten(player.Element));
            Assert.Null(MovementPathPlayback.GetSpline(player, start, end, Aspect));
            // Without a spline the position is straight-line: halfway from (0.2, 0.5) to (0.6,
            // 0.5) gives (0.4, 0.5).
            Assert.Equal(new SKPoint(0.4f, 0.5f), MovementPathPlayback.Position(null, start, end, 0.5));
        }
        finally
        {
            MovementPathFeature.CurvedMovementEnabled = enabled;
        }
    }

    [Fact]
    public void With_curved_movement_off_a_drag_moves_the_player_but_records_no_path()
    {
        var enabled = MovementPathFeature.CurvedMovementEnabled;
        MovementPathFeature.CurvedMovementEnabled = false;
        try
        {
            var (frames, player) = TwoFrames();
            Drag(frames, player, new SKPoint(0.4f, 0.3f), new SKPoint(0.6f, 0.5f));

            // With the switch off the same kind of bent drag still ends at the last point, but no
            // entry path is stored on the element.
            Assert.False(EntryPathProperty.Has(player.Element));
            Assert.Equal(new SKPoint(0.6f, 0.5f), player.Position);
        }
        finally
        {
            MovementPathFeature.CurvedMovementEnabled = enabled;
        }
    }
}
