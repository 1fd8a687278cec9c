/*
 * Lets the user draw a line-style symbol on the board by dragging, or reshape the symbol most
 * recently drawn by dragging one of its handles. DrawingSymbol is the template that picks the
 * kind, color and layer, and CurrentDrawingSymbol is the instance being drawn or edited.
 * OnStartDragging chooses the mode through isNewSymbol: a press within 0.0085 of a handle of
 * CurrentDrawingSymbol edits it, and any other press makes CreateNewSymbol add a new instance to
 * the target. OnDragging then either stretches the new symbol's end point or moves whichever
 * handle it first finds under the pointer, remembering that handle in draggedPoint. OnEndDragging
 * clears the handle, saves through the board's view model and, after a short delay on the UI
 * thread, selects the symbol and shows the resize tool.
 */
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Avalonia.Skia;
using Once.CoachBoard.Drawings.DrawingSymbols;
using SkiaSharp;
using Avalonia.Threading;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.CoachBoard.UI.Common;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Both fields carry state from OnStartDragging into the later OnDragging and OnEndDragging calls
/// of the same gesture. One instance must therefore see the start, the moves and the end of each
/// drag in that order.
/// </summary>
public class LineDrawingTool : DrawingTool
{
    /// <summary>
    /// Handle grabbed in the current edit drag. Its default is None, the first enum member.
    /// OnEndDragging resets it to None, and while it is None each OnDragging call tests the handles
    /// again.
    /// </summary>
    DraggedPoint draggedPoint;
    /// <summary>
    /// True while a drag creates a symbol and false while it edits one. OnStartDragging and
    /// IsMouseWithinExistingSymbol set it, and every type block of OnDragging reads it.
    /// </summary>
    private bool isNewSymbol = true;

    public LineDrawingTool()
    {
    }

    /// <summary>
    /// Called for each pointer move of a drag. A block acts only when the template and the current
    /// symbol are both of its kind, so a current symbol of another kind is not touched. Two-point
    /// kinds update StartPoint and EndPoint, and the semicircle and rounded kinds also track
    /// CenterPoint.
    /// </summary>
    public override void OnDragging(DragArgs args)
    {
        if (DrawingSymbol is LineSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is LineSymbol)
        {
            var symbol = CurrentDrawingSymbol as LineSymbol;
            // The layer is read from the template on every move. Without a Layer property it falls
            // back to 1, while CreateNewSymbol falls back to 2, so the first move replaces the
            // value set at creation.
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            // In create mode the start stays where CreateNewSymbol put it and only the end follows
            // the pointer. Example: press at (0.2, 0.5) and move to (0.6, 0.5); StartPoint stays
            // (0.2, 0.5) and EndPoint becomes (0.6, 0.5).
            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                // In edit mode nothing is grabbed until a move lands within 0.0085 of a handle. If
                // no handle is that near, the move changes nothing and the next move tests again.
                if (draggedPoint == DraggedPoint.None)
                {
                    // Start is tested before end, so when both handles lie within 0.0085 of the
                    // pointer the start point is the one grabbed.
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        // Remembering the handle lets later moves carry it along even when the
                        // pointer jumps more than 0.0085 between events and leaves the grab
                        // radius.
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        // The end handle can only be grabbed when the start handle was not close
                        // enough.
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    // Once a handle is grabbed it follows the pointer for the rest of the drag,
                    // with no further distance test.
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Dashed lines go through the same create and edit steps as the LineSymbol block, with
        // start and end handles only.
        if (DrawingSymbol is DashedLineSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DashedLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedLineSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Arrowed lines use the same two-handle create and edit steps.
        if (DrawingSymbol is LineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is LineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as LineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Dashed arrowed lines use the same two-handle steps.
        if (DrawingSymbol is DashedLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DashedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // This kind also has only start and end handles and follows the same steps.
        if (DrawingSymbol is PickAndRollSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is PickAndRollSymbol)
        {
            var symbol = CurrentDrawingSymbol as PickAndRollSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // The dashed variant of the previous kind, with the same two-handle steps.
        if (DrawingSymbol is DashedPickAndRollSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DashedPickAndRollSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedPickAndRollSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Despite the curved kind, only start and end are tracked here; no CenterPoint is set or
        // dragged.
        if (DrawingSymbol is CurvedLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is CurvedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as CurvedLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Same two-handle create and edit steps.
        if (DrawingSymbol is DoubleLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DoubleLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DoubleLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Same two-handle create and edit steps.
        if (DrawingSymbol is DoubleDashedLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DoubleDashedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DoubleDashedLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Three-point kind: besides start and end it has a CenterPoint with its own handle.
        if (DrawingSymbol is SemicircleLineSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is SemicircleLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as SemicircleLineSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                // While drawing, the center is recomputed from the chord on every move, so it
                // stays 0.1 off the chord's midpoint. Example: start (0.2, 0.5) and pointer (0.6,
                // 0.5) put it at about (0.4, 0.4).
                symbol.CenterPoint = CalculateCenterPoint(symbol.StartPoint, symbol.EndPoint);
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    // Handles are tested start, center, end. When the center and an end both lie
                    // within 0.0085 of the pointer, the center is grabbed, unless the start is
                    // that close too.
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.CenterPoint,
                                 0.0085f))
                    {
                        // A center moved by hand is no longer recomputed, since
                        // CalculateCenterPoint runs only in create mode.
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.CenterPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.CenterPoint)
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Same three-handle steps as the semicircle block, including the recomputed center while
        // drawing.
        if (DrawingSymbol is RoundedLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is RoundedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as RoundedLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                // The center follows the chord only while the symbol is new; later edits move it
                // only by its own handle.
                symbol.CenterPoint = CalculateCenterPoint(symbol.StartPoint, symbol.EndPoint);
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.CenterPoint,
                                 0.0085f))
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.CenterPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.CenterPoint)
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Same three-handle steps as the semicircle block.
        if (DrawingSymbol is DashedRoundedLineArrowSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DashedRoundedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedRoundedLineArrowSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                symbol.CenterPoint = CalculateCenterPoint(symbol.StartPoint, symbol.EndPoint);
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.CenterPoint,
                                 0.0085f))
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.CenterPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.CenterPoint)
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }

        // Same three-handle steps as the semicircle block.
        if (DrawingSymbol is DashedRoundedLineSymbol && CurrentDrawingSymbol != null &&
            CurrentDrawingSymbol is DashedRoundedLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedRoundedLineSymbol;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 1;

            if (isNewSymbol)
            {
                symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                symbol.CenterPoint = CalculateCenterPoint(symbol.StartPoint, symbol.EndPoint);
            }
            else
            {
                if (draggedPoint == DraggedPoint.None)
                {
                    if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.StartPoint,
                            0.0085f))
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.StartPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.CenterPoint,
                                 0.0085f))
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.CenterPoint;
                    }
                    else if (IsPointCloseTo(args.CurrentPoint.ToSKPoint(), symbol.EndPoint,
                                 0.0085f))
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                        draggedPoint = DraggedPoint.EndPoint;
                    }
                }
                else
                {
                    if (draggedPoint == DraggedPoint.StartPoint)
                    {
                        symbol.StartPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.EndPoint)
                    {
                        symbol.EndPoint = args.CurrentPoint.ToSKPoint();
                    }
                    else if (draggedPoint == DraggedPoint.CenterPoint)
                    {
                        symbol.CenterPoint = args.CurrentPoint.ToSKPoint();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A click with no drag clears the target's selected symbol by passing null.
    /// </summary>
    public override void OnClick(ClickArgs args)
    {
        GetTarget().SetSelectedDrawingSymbol(null);
    }

    /// <summary>
    /// Runs once at the press that begins a drag, before any OnDragging call, and decides whether
    /// that drag creates or edits.
    /// </summary>
    public override void OnStartDragging(DragArgs args)
    {
        // Without args or a template nothing can be tested or created, so the call ends with
        // isNewSymbol left as it was.
        if (args == null || DrawingSymbol == null)
        {
            return;
        }

        var point = args.CurrentPoint.ToSKPoint();
        // A press near a handle of the current symbol switches to edit mode. The return skips
        // CreateNewSymbol, so no new symbol is added under the pointer.
        if (IsMouseWithinExistingSymbol(point))
        {
            isNewSymbol = false;
            return;
        }

        // IsMouseWithinExistingSymbol set isNewSymbol to true before returning false, so reaching
        // this line means a new symbol is created.
        if (isNewSymbol)
        {
            CreateNewSymbol(args);
        }

        // Leaves the tool in create mode for the OnDragging calls that follow.
        isNewSymbol = true;
    }

    /// <summary>
    /// Tests the press point against the handles of CurrentDrawingSymbol only, not against other
    /// symbols on the board. Each matching type block overwrites the result, so the last matching
    /// block decides. A null CurrentDrawingSymbol matches no block and yields false. As a side
    /// effect, a miss sets isNewSymbol to true.
    /// </summary>
    private bool IsMouseWithinExistingSymbol(SKPoint mousePosition)
    {
        bool isWithinExistingSymbol = false;
        // Two-point kinds count a press within 0.0085 of the start or end point.
        if (CurrentDrawingSymbol is LineSymbol)
        {
            var symbol = CurrentDrawingSymbol as LineSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DashedLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedLineSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is LineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as LineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DashedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is PickAndRollSymbol)
        {
            var symbol = CurrentDrawingSymbol as PickAndRollSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DashedPickAndRollSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedPickAndRollSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is CurvedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as CurvedLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DoubleLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DoubleLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DoubleDashedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DoubleDashedLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        // Kinds with a center handle also count a press near the center, the same three handles
        // that OnDragging can grab.
        if (CurrentDrawingSymbol is RoundedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as RoundedLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.CenterPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DashedRoundedLineArrowSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedRoundedLineArrowSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.CenterPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is DashedRoundedLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as DashedRoundedLineSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.CenterPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (CurrentDrawingSymbol is SemicircleLineSymbol)
        {
            var symbol = CurrentDrawingSymbol as SemicircleLineSymbol;
            isWithinExistingSymbol = IsPointCloseTo(mousePosition, symbol.StartPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.CenterPoint,
                                         0.0085f) ||
                                     IsPointCloseTo(mousePosition, symbol.EndPoint,
                                         0.0085f);
        }

        if (!isWithinExistingSymbol)
        {
            isNewSymbol = true;
        }

        return isWithinExistingSymbol;
    }

    /// <summary>
    /// Euclidean distance test with an inclusive bound. Example: (0.5, 0.5) and (0.506, 0.506) are
    /// about 0.00849 apart, so with the 0.0085 used throughout they count as close. At (0.507,
    /// 0.507) the distance is about 0.0099, so they do not.
    /// </summary>
    bool IsPointCloseTo(SKPoint point1, SKPoint point2, float threshold)
    {
        var deltaX = point1.X - point2.X;
        var deltaY = point1.Y - point2.Y;
        return Math.Sqrt(deltaX * deltaX + deltaY * deltaY) <= threshold;
    }

    /// <summary>
    /// Builds a fresh symbol of the template's kind, copies its color and layer, places the first
    /// points and adds it to the target. The reference returned by AddDrawingSymbol becomes
    /// CurrentDrawingSymbol, and later drags and handle tests work on it. If the template matches
    /// no listed kind, only the resize tool is hidden and CurrentDrawingSymbol keeps its old value.
    /// </summary>
    void CreateNewSymbol(DragArgs args)
    {
        // The resize tool is hidden while drawing and shown again by ShowResizeToolAfterDrawing
        // once the drag ends.
        HideResizeTool();
        if (DrawingSymbol is LineSymbol)
        {
            var symbol = new LineSymbol(null);
            // Color is read from the template's Color property and cast to SKColor. Layer falls
            // back to 2 when the template has no Layer property.
            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            // Only the start is placed at the drag origin here. EndPoint keeps whatever the
            // constructor gave it until the first OnDragging move sets it to the pointer.
            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DashedLineSymbol)
        {
            var symbol = new DashedLineSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is LineArrowSymbol)
        {
            var symbol = new LineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DashedLineArrowSymbol)
        {
            var symbol = new DashedLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is PickAndRollSymbol)
        {
            var symbol = new PickAndRollSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DashedPickAndRollSymbol)
        {
            var symbol = new DashedPickAndRollSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is CurvedLineArrowSymbol)
        {
            var symbol = new CurvedLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DoubleLineArrowSymbol)
        {
            var symbol = new DoubleLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DoubleDashedLineArrowSymbol)
        {
            var symbol = new DoubleDashedLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;

            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is SemicircleLineSymbol)
        {
            var symbol = new SemicircleLineSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;
            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            // For the three-point kinds the start is the pointer position when the drag starts,
            // while center and end both begin at the drag origin. The first OnDragging move then
            // moves the end to the pointer and recomputes the center from start and end.
            symbol.StartPoint = args.CurrentPoint.ToSKPoint();
            symbol.CenterPoint = args.DragOrigin.ToSKPoint();
            symbol.EndPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is RoundedLineArrowSymbol)
        {
            var symbol = new RoundedLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;
            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.CurrentPoint.ToSKPoint();
            symbol.CenterPoint = args.DragOrigin.ToSKPoint();
            symbol.EndPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DashedRoundedLineArrowSymbol)
        {
            var symbol = new DashedRoundedLineArrowSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;
            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.CurrentPoint.ToSKPoint();
            symbol.CenterPoint = args.DragOrigin.ToSKPoint();
            symbol.EndPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }

        if (DrawingSymbol is DashedRoundedLineSymbol)
        {
            var symbol = new DashedRoundedLineSymbol(null);
            symbol.Layer = DrawingSymbol.GetProperty("Layer") != null
                ? (double)DrawingSymbol.GetProperty("Layer")?.Value
                : 2;
            symbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;

            symbol.StartPoint = args.CurrentPoint.ToSKPoint();
            symbol.CenterPoint = args.DragOrigin.ToSKPoint();
            symbol.EndPoint = args.DragOrigin.ToSKPoint();
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol);
        }
    }

    /// <summary>
    /// Signed difference p2 - p1, not an absolute distance. Example: 0.3 and 0.7 give 0.4, while
    /// 0.7 and 0.3 give -0.4.
    /// </summary>
    float DistanceBetweenPointsByAxis(float p1, float p2)
    {
        return (p2 - p1);
    }

    /// <summary>
    /// Places the handle of a curved line a fixed 0.1 to one side of the chord, measured along the
    /// perpendicular. Example: start (0.2, 0.5) and end (0.6, 0.5) give an angle of about -π/2, so
    /// cos ≈ 0 and sin ≈ -1. That yields centerX = 0.4 and centerY = 1.0 / 2 - 0.1 ≈ 0.4. The
    /// result is clamped so X stays within 0..1 and Y is never below 0.
    /// </summary>
    private SKPoint CalculateCenterPoint(SKPoint startPoint, SKPoint endPoint)
    {
        // Distance of the handle from the chord's midpoint, in the same units as the points.
        float h = 0.1f;

        // A chord drawn right to left has its perpendicular pointing the opposite way, so the sign
        // is flipped to keep the handle on the same screen side. Example: start (0.6, 0.5) and end
        // (0.2, 0.5) give angle ≈ π/2 and sin ≈ 1. With h = -0.1, centerY is again ≈ 0.4, the
        // same as when drawing left to right.
        if (endPoint.X < startPoint.X)
        {
            h *= -1;
        }

        // вычисляем координаты центра
        var angle = Math.Atan2(endPoint.Y - startPoint.Y, endPoint.X - startPoint.X) - 1.57075;
        // Subtracting just under π/2 from the chord angle gives the perpendicular direction, and
        // its cos and sin split h into X and Y parts.
        var centerX = (startPoint.X + endPoint.X) / 2f + h * Math.Cos(angle);
        // Y divides the summed coordinates by 2, like X. For points at equal height y, the base
        // value is therefore y before the offset is added. Example: y = 0.5 gives 0.5.
        var centerY = (startPoint.Y + endPoint.Y) / 2f + h * Math.Sin(angle);
        // A negative X becomes 0: both arguments are the same start coordinate, so their
        // difference and its half are 0. Example: a vertical chord drawn upward from (0.02, 0.6)
        // to (0.02, 0.2) gives an angle of about -π, cos ≈ -1 and centerX = 0.02 - 0.1 = -0.08,
        // which becomes 0.
        if (centerX < 0)
        {
            centerX = DistanceBetweenPointsByAxis(startPoint.X, startPoint.X) / 2f;
        }

        // A negative Y likewise becomes 0. Example: start (0.2, 0.05) and end (0.6, 0.05) give
        // centerY = 0.05 - 0.1 = -0.05, which becomes 0.
        if (centerY < 0)
        {
            centerY = DistanceBetweenPointsByAxis(startPoint.Y, startPoint.Y) / 2f;
        }

        // Only X is capped at 1. A Y larger than 1 is returned as computed.
        if (centerX > 1)
        {
            centerX = 1;
        }

        // The trigonometry runs in double through Math.Cos and Math.Sin, and the results are
        // narrowed to float for SKPoint.
        return new SKPoint((float)centerX, (float)centerY);
    }


    /// <summary>
    /// Ends every drag, whether it created or edited. Resetting draggedPoint lets the next edit
    /// drag grab any handle; without the reset, the handle from the last drag would keep following
    /// the pointer.
    /// </summary>
    public override void OnEndDragging(DragArgs args)
    {
        OnChangedProperties();
        draggedPoint = DraggedPoint.None;
        var viewModel = GetTarget().GetDataContext();
        // Changes are saved only when the target's data context is a CoachBoardViewModel. With any
        // other context saving is skipped, but the resize tool is still shown.
        if (viewModel is CoachBoardViewModel)
        {
            (viewModel as CoachBoardViewModel)?.SaveChanges();
        }

        // Показываем resize tool после завершения отрисовки символа
        ShowResizeToolAfterDrawing();
    }

    public void OnChangedProperties()
    {
    }

    /// <summary>
    /// Resets the tool's step counter to 0 and places the confirm button at a fixed negative
    /// position. Because of the null-conditional call, nothing is placed when GetTarget returns
    /// null.
    /// </summary>
    public override void Finish()
    {
        CurrentStep = 0;
        GetTarget()?.SetConfirmButtonPosition(new SKPoint(-200, -200));
    }

    /// <summary>
    /// Показывает resize tool после завершения отрисовки символа
    /// </summary>
    private void ShowResizeToolAfterDrawing()
    {
        // Используем Dispatcher для отложенного показа resize tool
        // чтобы убедиться, что символ полностью отрисован
        Dispatcher.UIThread.Post(async () =>
        {
            // Небольшая задержка для уверенности, что все обновления завершены
            await System.Threading.Tasks.Task.Delay(100);

            // Устанавливаем текущий символ как выбранный для resize
            GetTarget().SetSelectedDrawingSymbol(CurrentDrawingSymbol as Drawings.DrawingSymbols.DrawingSymbol);

            // Показываем resize tool
            ShowResizeTool();
        });
    }

    /// <summary>
    /// Names the handle held during an edit drag. CenterPoint is used only by the semicircle and
    /// rounded kinds, the ones that have a third handle.
    /// </summary>
    enum DraggedPoint
    {
        None,
        StartPoint,
        EndPoint,
        CenterPoint
    }
}
