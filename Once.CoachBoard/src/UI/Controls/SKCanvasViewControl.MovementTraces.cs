/*
 * Draws two overlays on the board canvas and handles the selection-driven UI around them.
 * DrawMovementTraces links each symbol in the selected frame to its position in the frame before
 * it. It uses SelectedElementIds and HitTests to decide which traces to highlight. DrawDragGhost
 * paints the polylines stored in _dragGhost during a drag. Both draw with an identity matrix
 * inside a Save/RestoreToCount pair and reuse lazily created paints and paths kept in fields. The
 * rest maps a symbol's kind to a sidebar context or to an edit element, and handles the confirm,
 * delete and cursor-change events.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Views.CoachBoard;
using Avalonia.Media;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Events;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.DrawingSymbols.EditElements;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;
using Avalonia.Interactivity;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Once.CoachBoard.UI.Controls;

public partial class SKCanvasViewControl : UserControl, IDrawingTarget
{
    /// <summary>
    /// Paints the recent-motion trace of each supported symbol from its position in the frame
    /// before the selected one, in canvas coordinates. In All mode every such symbol is traced;
    /// otherwise only selected symbols and a just-saved move are. None draws nothing.
    /// </summary>
    private void DrawMovementTraces(SKCanvas canvas)
    {
        var vm = BoardViewModel;
        // Reading the view model once into a local keeps every check and the loop below on the
        // same instance.
        if (vm is null || vm.MovementPathDisplay == MovementPathDisplay.Off) return;

        var width = (float)Bounds.Width;
        var height = (float)Bounds.Height;
        // Zero bounds, for example before the first layout, leave nothing to scale into; the width
        // and height are later handed to the overlay to turn trace points into pixels.
        if (width <= 0 || height <= 0) return;
        var boards = vm.TacticalBoards;
        var frameIndex = boards is null ? -1 : boards.IndexOf(vm.SelectedFrame);
        // frameIndex <= 0 covers both a selected frame that is not in the list (-1) and the first
        // frame (0), which has no predecessor, so boards[frameIndex - 1] below is always in range.
        if (boards is null || frameIndex <= 0) return;
        // A just-saved move's trace stays only while it is fresh and belongs to the selected frame.
        var freshTrace = _freshTrace;
        // The expired or mismatched trace is ignored only for this paint; the _freshTrace field
        // itself is left as it is.
        if (freshTrace is not null && (freshTrace.IsExpired || !freshTrace.Matches(boards[frameIndex])))
            freshTrace = null;

        var showAll = vm.MovementPathDisplay == MovementPathDisplay.All;
        // If collecting the ids fails partway, the method still returns the ids gathered so far,
        // so fewer traces are shown rather than the paint aborting.
        var selectedIds = SelectedElementIds();
        // Outside All mode there is nothing to trace without a selection or a just-saved move.
        if (!showAll && freshTrace is null && selectedIds.Count == 0) return;

        // Previous positions come from the frame before the selected one.
        var previousPositions =
            MovementPathTrace.PreviousPositions(boards[frameIndex - 1]?.DrawingElements);
        // With no earlier positions no trace can be built for any symbol, so the method returns
        // before touching the canvas state.
        if (previousPositions.Count == 0) return;
        // Holds the selected frame's element objects themselves, not their ids, and matches them
        // with the element type's own equality; a null frame or element list leaves the set empty,
        // so every symbol is skipped.
        var transitionIds = new HashSet<DBDrawingElement>();
        foreach (var element in boards[frameIndex]?.DrawingElements ?? Enumerable.Empty<DBDrawingElement>())
        {
            if (element is not null) transitionIds.Add(element);
        }
        var aspect = GetBoardAspect();
        // Outside All mode the pointer position stays null, so the hit test below never runs and
        // hovering highlights nothing.
        var positioningPoint = showAll ? LastPointerCanvasPosition : null;

        // Traces are drawn in untransformed canvas coordinates.
        var saveCount = canvas.Save();
        // Dropping the current transform (zoom or pan) lets normalized trace points be scaled by
        // the raw control size; RestoreToCount at the end brings it back, and no return sits
        // between the two.
        canvas.SetMatrix(SKMatrix.Identity);

        _tracePaint ??= MovementPathOverlay.CreatePaint(highlighted: false);
        _traceHighlightPaint ??= MovementPathOverlay.CreatePaint(highlighted: true);
        // The two paints and the path are created on first use and then reused on every paint
        // instead of being allocated each frame.
        _tracePath ??= new SKPath();

        // The array copy keeps the loop stable if the Symbols collection is changed while drawing.
        var symbols = Symbols.ToArray();
        foreach (var symbol in symbols)
        {
            // Only symbol kinds that the drag target accepts for entry paths get a trace.
            if (!SymbolDragTarget.SupportsEntryPathFor(symbol)) continue;
            var element = symbol.Element;
            if (element is null || !transitionIds.Contains(element)) continue; // not in the selected frame
            // The == true comparison also treats a null _dragTransaction as not tracking.
            if (_dragTransaction?.Tracks(element) == true) continue; // the gesture's own preview
            var id = element.Id;
            // A null id can never count as selected; SelectedElementIds never stores null or empty
            // ids either.
            var isSelected = id is not null && selectedIds.Contains(id);
            // With no fresh trace the conditional access yields null, which compares false.
            var isJustSaved = freshTrace?.Contains(id) == true;
            // Outside All mode only selected symbols and a just-saved move are traced.
            if (!showAll && !isSelected && !isJustSaved) continue;

            var trace = MovementPathTrace.TryBuild(element, previousPositions, aspect);
            // A trace needs at least two points to form one segment, so a null trace or one with a
            // single point is skipped.
            if (trace is null || trace.Count < 2) continue;

            // Highlighted when selected, just saved, or under the pointer (All mode).
            var highlighted = isSelected
                || isJustSaved
                || positioningPoint.HasValue && HitTests(symbol, positioningPoint.Value);
            MovementPathOverlay.Draw(canvas, trace, width, height, highlighted ? _traceHighlightPaint : _tracePaint, _tracePath);
        }

        // Restores the matrix and any other state saved before the SetMatrix call.
        canvas.RestoreToCount(saveCount);
    }

    /// <summary>
    /// Ids of the symbols currently selected (the selected drawing symbols and the on-canvas
    /// edit elements).
    /// </summary>
    private HashSet<string> SelectedElementIds()
    {
        var ids = new HashSet<string>();
        try
        {
            // Iterates a copy of the selected symbols; the HashSet removes duplicates when a
            // symbol is both selected and owns an edit element.
            foreach (var symbol in SelectedDrawingSymbols.ToArray()) AddElementId(ids, symbol);
            var editElements = EditElements;
            // Array copy: the list may change while this runs.
            if (editElements != null)
                foreach (var editElement in editElements.ToArray())
                    AddElementId(ids, editElement?.DrawingSymbol);
        }
        catch (Exception e)
        {
            // Exceptions are only written to the console; the partial set is still returned.
            Console.WriteLine(e.Message);
        }
        return ids;
    }

    private static void AddElementId(HashSet<string> ids, DrawingSymbol? symbol)
    {
        // A null symbol, a null element or an empty id adds nothing, so the set holds only
        // non-empty ids.
        var id = symbol?.Element?.Id;
        if (!string.IsNullOrEmpty(id)) ids.Add(id);
    }

    /// <summary>
    /// Whether the symbol is the one under the pointer at the given normalized canvas position.
    /// </summary>
    private static bool HitTests(DrawingSymbol symbol, SKPoint normalizedPoint)
    {
        // Any exception from the symbol's own containment test counts as a miss, so a faulty
        // symbol cannot stop the trace paint.
        try
        {
            return symbol.ContainsPoint(normalizedPoint, false);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Paints the in-flight drag/resize ghost — the dragged symbol's geometry as normalized
    /// polylines scaled to the canvas.
    /// </summary>
    private void DrawDragGhost(SKCanvas canvas)
    {
        // Read the field once; it may be replaced while drawing.
        var ghost = _dragGhost;
        // A null or empty ghost means no drag is in progress, so nothing is drawn and the canvas
        // state is not touched.
        if (ghost == null || ghost.Length == 0) return;

        var width = (float)Bounds.Width;
        var height = (float)Bounds.Height;
        if (width <= 0 || height <= 0) return;

        // The ghost is drawn in untransformed canvas coordinates.
        var saveCount = canvas.Save();
        // Ghost points are normalized to 0..1, so the transform is cleared and they are scaled by
        // the control size directly.
        canvas.SetMatrix(SKMatrix.Identity);

        // Created once: a 3-pixel round-capped white stroke at alpha 190 of 255.
        _ghostPaint ??= new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 3f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            Color = new SKColor(255, 255, 255, 190)
        };
        _ghostPath ??= new SKPath();

        // The shared path is cleared so the previous frame's ghost lines do not pile up.
        _ghostPath.Reset();
        foreach (var points in ghost)
        {
            // Polylines with fewer than two points have no segment and are skipped, as are null
            // ones.
            if (points == null || points.Length < 2) continue;
            // Each polyline starts a new subpath; for example (0.5, 0.25) on an 800 x 600 control
            // becomes (400, 150).
            _ghostPath.MoveTo(points[0].X * width, points[0].Y * height);
            for (var i = 1; i < points.Length; i++)
            {
                _ghostPath.LineTo(points[i].X * width, points[i].Y * height);
            }
        }

        // The path stays empty when every polyline was skipped, and then no draw call is made.
        if (!_ghostPath.IsEmpty)
        {
            canvas.DrawPath(_ghostPath, _ghostPaint);
        }

        canvas.RestoreToCount(saveCount);
    }

    private void BtnConfirm_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Marking the event handled keeps the press from reaching the controls beneath the button.
        e.Handled = true;
        
        // The toolbar, the selected symbol and the view model's tool are all switched to Selection
        // before the current tool is finished.
        SetToolbarTool("Selection");
        SetSelectedDrawingSymbol(null);
        BoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
        CurrentDrawingTool.Finish();
    }

    private void BtnDelete_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
        
        (this.DataContext as CoachBoardViewModel)?.DeleteSymbolCommand.Execute(null);
        // The current tool, if there is one, is finished after the delete.
        CurrentDrawingTool?.Finish();
    }

    private static bool IsSidebarEditableSymbol(DrawingSymbol symbol)
    {
        // Covers the same kinds that UpdateSidebarFromSelection maps to a specific sidebar
        // context; any kind not listed here, such as ImageSymbol, returns false.
        return symbol is EquipmentSymbol or LineSymbol
            or DashedLineSymbol
            or LineArrowSymbol
            or DashedLineArrowSymbol
            or PickAndRollSymbol
            or DashedPickAndRollSymbol
            or CurvedLineArrowSymbol
            or DoubleLineArrowSymbol
            or DoubleDashedLineArrowSymbol
            or SemicircleLineSymbol
            or RoundedLineArrowSymbol
            or DashedRoundedLineArrowSymbol
            or DashedRoundedLineSymbol
            or PlayerCrossSymbol
            or DashedPlayerCrossSymbol
            or PolylineSymbol
            or PolygonSymbol
            or CircleSymbol
            or DashedCircleSymbol
            or EllipseSymbol
            or DashedEllipseSymbol
            or RectangleSymbol
            or DashedRectangleSymbol
            or TextSymbol
            or PlayerFormationSymbol
            or PlayerAreaSymbol
            or PlayerSymbol
            or FreehandSymbol
            or PlayerWithNumberAndTextSymbol
            or PlayerWithNumberAndTextWithoutTextBackgroundSymbol
            or PlayerWithOnlyNumberSymbol
            or PlayerWithOnlyTextSymbol
            or PlayerWithOnlyNumberAndCircleShineSymbol
            or PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol
            or PlayerWithJerseySymbol
            or PlayerWithJerseyAndTextSymbol
            or PlayerWithOnlyNumberAndArrowSymbol
            or PlayerCircleAnimationSymbol
            or PlayerWithSleevesSymbol
            or PlayerWithOnlyNumberWithinSquareSymbol
            or PlayerWithOnlyNumberWithinTriangleSymbol;
    }

    private void UpdateSidebarFromSelection(DrawingSymbol? symbol)
    {
        // With no view model or no symbol the method returns early and leaves the sidebar as it
        // was.
        if (BoardViewModel == null)
            return;

        var view = BoardViewModel.CoachBoardView;
        if (symbol == null)
        {
            return;
        }

        switch (symbol)
        {
            // Switch cases are tested in order, so a symbol whose type derives from a type named
            // in an earlier case takes that earlier case.
            case LineSymbol or DashedLineSymbol or 
                LineArrowSymbol or DashedLineArrowSymbol or 
                PickAndRollSymbol or DashedPickAndRollSymbol or 
                Once.CoachBoard.Drawings.DrawingSymbols.CurvedLineArrowSymbol or 
                DoubleLineArrowSymbol or DoubleDashedLineArrowSymbol or 
                SemicircleLineSymbol or RoundedLineArrowSymbol or 
                DashedRoundedLineArrowSymbol or DashedRoundedLineSymbol or 
                PlayerCrossSymbol or DashedPlayerCrossSymbol or PolylineSymbol:
                
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.LineEditing);
                // Each matched case passes a one-element collection holding only the given symbol.
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case PolygonSymbol or CircleSymbol or DashedCircleSymbol or 
                EllipseSymbol or DashedEllipseSymbol or 
                RectangleSymbol or DashedRectangleSymbol:
                
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.AreaEditing);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case TextSymbol:
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Text);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case PlayerFormationSymbol or PlayerAreaSymbol:
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.FormationEditing);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case PlayerSymbol:
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.PlayerEditing);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case EquipmentSymbol:
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Equipment);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case FreehandSymbol:
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Freehand);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            case Once.CoachBoard.Drawings.DrawingSymbols.PlayerWithNumberAndTextSymbol or 
                PlayerWithNumberAndTextWithoutTextBackgroundSymbol or 
                PlayerWithOnlyNumberSymbol or 
                Once.CoachBoard.Drawings.DrawingSymbols.PlayerWithOnlyTextSymbol or 
                PlayerWithOnlyNumberAndCircleShineSymbol or 
                PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol or 
                PlayerWithJerseySymbol or PlayerWithJerseyAndTextSymbol or 
                PlayerWithOnlyNumberAndArrowSymbol or PlayerCircleAnimationSymbol or 
                PlayerWithSleevesSymbol or PlayerWithOnlyNumberWithinSquareSymbol or 
                PlayerWithOnlyNumberWithinTriangleSymbol:
                
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.PlayerDesign);
                view.BuildSidebarProperties(new ObservableCollection<DrawingSymbol> { symbol });
                break;

            default:
                // Any kind not listed above falls back to the Selection context, and no sidebar
                // properties are built.
                view.SetSidebarContext(CoachBoardViewModel.SidebarContextType.Selection, false);
                break;
        }
    }

    /// <summary>
    /// Returns a list with zero or one element, built from the symbol's kind.
    /// </summary>
    public List<DrawingSymbolEditElement> CreateEditElement(DrawingSymbol? drawingSymbol)
    {
        // Normal editing target
        var editElements = new List<DrawingSymbolEditElement>();
                        
        if (drawingSymbol == null)
        {
            // A null symbol yields an empty list rather than null.
            return editElements;
        }

        // Multi-point symbols get a bounding-box edit element; the others get one by kind.
        if (drawingSymbol is not (LineSymbol or DashedLineSymbol
            or LineArrowSymbol or DashedLineArrowSymbol
            or PickAndRollSymbol or DashedPickAndRollSymbol
            or CurvedLineArrowSymbol or FreehandSymbol
            or DoubleLineArrowSymbol or DoubleDashedLineArrowSymbol
            or SemicircleLineSymbol or RoundedLineArrowSymbol
            or DashedRoundedLineArrowSymbol or DashedRoundedLineSymbol or PolygonSymbol
            or PlayerAreaSymbol or PlayerFormationSymbol or PolylineSymbol))
        {
            switch (drawingSymbol)
            {
                // Player and equipment symbols.
                case PlayerSymbol or EquipmentSymbol or PlayerCrossSymbol or DashedPlayerCrossSymbol:
                    // Here the cross symbols share the player and equipment edit element, even
                    // though the sidebar treats them as lines.
                    editElements.Add(new PlayerAndEquipmentEditElement(drawingSymbol, BoardViewModel));
                    break;
                // Area and image symbols can be translated and scaled.
                case CircleSymbol or DashedCircleSymbol or EllipseSymbol or DashedEllipseSymbol
                    or RectangleSymbol or DashedRectangleSymbol or ImageSymbol:
                    editElements.Add(new TranslateAndScaleEditElement(drawingSymbol, BoardViewModel));
                    break;
                case PlayerWithNumberAndTextSymbol
                    or PlayerWithNumberAndTextWithoutTextBackgroundSymbol
                    or PlayerWithOnlyTextSymbol
                    or PlayerWithOnlyNumberSymbol
                    or PlayerWithOnlyNumberWithinSquareSymbol
                    or PlayerWithOnlyNumberWithinTriangleSymbol
                    or PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol or
                    PlayerWithOnlyNumberAndCircleShineSymbol or PlayerWithJerseySymbol or
                    PlayerWithJerseyAndTextSymbol or
                    PlayerCircleAnimationSymbol or PlayerWithOnlyNumberAndArrowSymbol or
                    PlayerWithSleevesSymbol:
                    editElements.Add(new TextEditElement(drawingSymbol, BoardViewModel));
                    break;
                case TextSymbol:
                    editElements.Add(new Text2DEditElement(drawingSymbol, BoardViewModel));
                    break;
            }

            // A kind that matches none of these cases returns the empty list.
            return editElements;
        }
        
        // Every multi-point kind in the exclusion list above gets a single bounding-box edit
        // element.
        editElements.Add(new BoundingBoxEditElement(drawingSymbol, BoardViewModel));
        return editElements;
    }

    private void St_ChangeCursorEventHandler(object? sender, EventArgs e)
    {
        if (e is ChangeCursorEventArgs args)
        {
            // A CursorId of 0 selects the arrow cursor and any other value selects the move
            // cursor; events of other argument types are ignored.
            Cursor = args.CursorId == 0 ? new Cursor(StandardCursorType.Arrow) : new Cursor(StandardCursorType.SizeAll);
        }
    }

    /// <summary>
    /// Returns null when the DataContext is missing or is not a ViewModelBase.
    /// </summary>
    public ViewModelBase? GetDataContext() => this.DataContext as ViewModelBase;
}
