/*
 * Implements rubber-band and click selection on a Skia canvas. A drag records start and end points
 * in normalized 0..1 canvas coordinates, and OnDraw paints them as a dashed, tinted rectangle.
 * OnEndDragging selects the multi-selectable symbols whose normalized bounds intersect that
 * rectangle, widens the set to whole frame groups, and attaches edit elements to the target. While
 * the target's edit-element list is non-empty, every drag and draw handler returns early, so an
 * existing adorner set blocks a new rubber band. OnClick and OnMouseMove hit-test against the list
 * given to SetSymbols, to select a symbol or to raise cursor-change events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Skia;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.Events;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using Panel = Avalonia.Controls.Panel;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

public class SelectionTool : DrawingTool
{
    /// <summary>
    /// When non-null, OnMouseMove moves this element to the pointer instead of updating the cursor.
    /// OnPointerReleased and OnClick reset it to null.
    /// </summary>
    public DrawingSymbolEditElement CurrentSymbol { get; set; }

    /// <summary>
    /// Supplied through SetSymbols and used only for click and hover hit-testing; it is separate
    /// from the Symbols property read from the target.
    /// </summary>
    private List<DrawingSymbol> DrawingSymbols;
    /// <summary>
    /// Holds the edit elements created for a selection of zero or one symbol in OnEndDragging;
    /// OnClick clears it.
    /// </summary>
    private List<DrawingSymbolEditElement> EditElements;

    /// <summary>
    /// Raised with ChangeCursorEventArgs whose CursorId is an AppCursors value cast to int.
    /// </summary>
    public event EventHandler ChangeCursorEventHandler;

    /// <summary>
    /// Rebuilt from the target's Symbols at each drag end; group expansion looks up member ids
    /// here.
    /// </summary>
    private List<DrawingSymbol> VisibleDrawingSymbols = new List<DrawingSymbol>();

    // Start point corresponds to mouse dragging
    private SKPoint startPoint;
    public SKPoint StartPoint
    {
        get => startPoint;
        set => startPoint = value;
    }

    // End point corresponds to mouse up
    private SKPoint endPoint;
    public SKPoint EndPoint
    {
        get => endPoint;
        set => endPoint = value;
    }

    // Get Selected DrawingSymbols from DrawingTarget
    public ObservableCollection<DrawingSymbol> SelectedDrawingSymbols => (GetTarget() as SKCanvasViewControl)?.SelectedDrawingSymbols;

    // Get EditElementsList from DrawingTarget
    public List<List<DrawingSymbolEditElement>> EditElementsList => (GetTarget() as SKCanvasViewControl)?.GetEditElementsList;

    // Get Symbols from DrawingTarget
    public List<DrawingSymbol> Symbols => (GetTarget() as SKCanvasViewControl)?.GetSymbols;

    public override void OnStartDragging(DragArgs args)
    {
        // Both points start at the origin, so a press without movement gives a zero-size rectangle
        // that OnDraw skips and OnEndDragging rejects.
        if (EditElementsList.Any()) return;

        StartPoint = args.DragOrigin.ToSKPoint();
        EndPoint = args.DragOrigin.ToSKPoint();
    }

    public override void OnDragging(DragArgs args)
    {
        if (EditElementsList.Any()) return;
        EndPoint = args.CurrentPoint.ToSKPoint();
    }

    public override void OnEndDragging(DragArgs args)
    {
        if (EditElementsList.Any()) return;
        if (Symbols == null || Symbols.Count == 0) return;

        VisibleDrawingSymbols.Clear();
        // Copies into a snapshot so later changes to the target's list do not affect this pass.
        foreach (var sym in Symbols.ToList())
        {
            VisibleDrawingSymbols.Add(sym);
        }

        // Get Selection Rect in Normalized Coordinates
        var s = StartPoint;
        var e = EndPoint;

        // Min/max makes the rectangle independent of drag direction: start (0.6, 0.2) and end
        // (0.3, 0.5) give (0.3, 0.2)-(0.6, 0.5).
        var minX = Math.Min(s.X, e.X);
        var minY = Math.Min(s.Y, e.Y);
        var maxX = Math.Max(s.X, e.X);
        var maxY = Math.Max(s.Y, e.Y);
        
        // Ensure valid rect
        if (Math.Abs(maxX - minX) < 0.002f || Math.Abs(maxY - minY) < 0.002f)
        {
            // Reached when the drag spans less than 0.002 of the canvas on either axis, for
            // example a purely horizontal drag; resetting the points also hides the band.
            EndPoint = new SKPoint();
            StartPoint = new SKPoint();
            return;
        }

        var selectionRect = new SKRect(minX, minY, maxX, maxY);

        // Select symbols that intersect with selection rect
        var target = GetTarget() as SKCanvasViewControl;
        if (target == null)
        {
             EndPoint = new SKPoint();
             StartPoint = new SKPoint();
             return;
        }

        // A rubber band replaces the previous selection; it never adds to it.
        target.SelectedDrawingSymbols?.Clear();
        target.ClearEditElements();
        target.GetEditElementsList?.Clear();

        var initialSelected = new List<DrawingSymbol>();
        foreach (var symbol in VisibleDrawingSymbols.ToList())
        {
            if (!SKCanvasViewControl.IsMultiSelectable(symbol))
                continue; 

            // Calculate symbol bounds in normalized coordinates
            var center = symbol.CanvasSize;
            // Despite its name, center holds the canvas size; a zero or negative size would make
            // the division below meaningless, so such symbols are skipped.
            if (center.X <= 0 || center.Y <= 0)
                continue;

            float symbolX = symbol.AbsolutePosition.X, symbolY = symbol.AbsolutePosition.Y;
            float halfW = symbol.AbsoluteSize.X / 2, halfH = symbol.AbsoluteSize.Y / 2;
            // Example: position (400, 300), size (100, 50), canvas (800, 600) gives a normalized
            // rect of (0.4375, 0.4583)-(0.5625, 0.5417).
            float normX = symbolX / center.X, normY = symbolY / center.Y;
            float normW = halfW / center.X, normH = halfH / center.Y;

            var symbolRect = new SKRect(
                normX - normW, normY - normH,
                normX + normW, normY + normH
            );

            // IntersectsWith means a partial overlap is enough to select a symbol.
            if (selectionRect.IntersectsWith(symbolRect))
            {
                initialSelected.Add(symbol);
            }
        }

        // Semantic Groups: When a symbol is in a group, include ALL members of that group
        // that are multi-selectable, even if they don't intersect the selection rectangle.
        // VisibleDrawingSymbols always contains every symbol regardless of frame visibility.
        var selected = new HashSet<DrawingSymbol>(initialSelected);

        // Each group is a set of symbol ids. Because selected is a HashSet, symbols already picked
        // or shared by several groups are added only once.
        var frame = target.GetBoardViewModel?.SelectedFrame;
        if (frame?.Groups != null && frame.Groups.Any())
        {
            // Add all members of every group which contains at least one initially-selected symbol
            foreach (var group in frame.Groups)
            {
                if (group.Any(id => initialSelected.Any(s => s.Id == id)))
                {
                    foreach (var id in group)
                    {
                        var member = VisibleDrawingSymbols.FirstOrDefault(x => x.Id == id);
                        if (member != null && SKCanvasViewControl.IsMultiSelectable(member))
                            selected.Add(member);
                    }
                }
            }
        }

        // Add all final selected symbols to target
        foreach (var symbol in selected)
        {
            target.SelectedDrawingSymbols.Add(symbol);
        }

        // Normalize the canvas sizes of the selected symbols.
        target.NormalizeSelectedSymbolCanvasSizes();

        // Snapshot after adding and normalizing.
        target.UpdateSelectionSnapshot();

        // Ensure the sidebar reflects the rubber-band selection set.
        target.ReconcileSidebarAfterRubberBand();

        // Create adorners for selected elements
        if (target.SelectedDrawingSymbols.Count > 1)
        {
            // With several symbols, every edit element of every symbol is attached, and each
            // symbol's list is appended to EditElementsList. This blocks further drags until the
            // list is cleared.
            var items = target.SelectedDrawingSymbols.ToList();
            foreach (var symbol in items)
            {
                var aEditElements = target.CreateEditElement(symbol);
                foreach (var editEl in aEditElements)
                {
                    editEl.DrawingTarget = target;
                    target.AddEditElement(editEl);
                }
                EditElementsList.Add(aEditElements);
            }
        }
        else
        {
            // With zero or one selected symbol, only the first edit element returned is attached
            // and recorded.
            EditElements = target.CreateEditElement(target.SelectedDrawingSymbols.FirstOrDefault());
            if (EditElements.Count > 0)
            {
                EditElements[0].DrawingTarget = target;
                target.AddEditElement(EditElements[0]);
                EditElementsList.Add(EditElements);
            }
        }

        // Reset points
        EndPoint = new SKPoint();
        // Resetting to equal points stops OnDraw from painting a stale rectangle.
        StartPoint = new SKPoint();
    }

    /// <summary>
    /// Alters drawings shown on screen.
    /// </summary>
    /// <param name="canvas"></param>
    public override void OnDraw(SKCanvas canvas)
    {
        // Once adorners exist, no rubber band is drawn.
        if (EditElementsList.Any()) return;

        // Don't draw selection for tiny movements OR if mouse is inside the symbol
        if (StartPoint == EndPoint || IsMouseInsideSymbolBounds()) return;

        // StartPoint and EndPoint are normalized, so they are mapped to canvas drawing space
        // before painting.
        var absStartPoint = ConvertToAbsolutePoint(canvas, StartPoint);
        var absEndPoint = ConvertToAbsolutePoint(canvas, EndPoint);

        var paint = new SKPaint
        {
            IsAntialias = true,
            Color = new SKColor(255, 255, 255, 255),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 2,
            StrokeMiter = 5,
            StrokeCap = SKStrokeCap.Round,
            PathEffect = SKPathEffect.CreateDash(new float[] { 4, 8 }, 0)
        };
        
        var bgPaint = new SKPaint
        {
            IsAntialias = true,
            Color = new SKColor(0, 176, 240, 80),
            Style = SKPaintStyle.Fill
        };

        // Builds the same rectangle as a min/max rect, from the midpoint and the absolute extents,
        // so it works in any drag direction.
        var dims = new SKSize(Math.Abs(absEndPoint.X - absStartPoint.X), Math.Abs(absEndPoint.Y - absStartPoint.Y));
        var rect = new SKRect((absStartPoint.X + absEndPoint.X) / 2 - dims.Width / 2,
            (absStartPoint.Y + absEndPoint.Y) / 2 - dims.Height / 2,
            (absStartPoint.X + absEndPoint.X) / 2 + dims.Width / 2,
            (absStartPoint.Y + absEndPoint.Y) / 2 + dims.Height / 2);

        canvas.DrawRect(rect, bgPaint);
        canvas.DrawRect(rect, paint);
    }

    private SKPoint ConvertToAbsolutePoint(SKCanvas canvas, SKPoint relativePoint)
    {
        // Scales normalized values to device pixels: 0.25 on a 1200-pixel-wide clip gives x = 300.
        var absStartPoint = new SKPoint(relativePoint.X * canvas.DeviceClipBounds.Width, relativePoint.Y * canvas.DeviceClipBounds.Height);

        // Do not use Invert on empty matrices.
        if (!canvas.TotalMatrix.IsIdentity)
        {
            // Inverting the total matrix maps device pixels back into the canvas's transformed
            // drawing space, so the band stays under the pointer when the canvas is scaled or
            // translated.
            var invertedCanvasMatrix = canvas.TotalMatrix;
            invertedCanvasMatrix = invertedCanvasMatrix.Invert();

            return invertedCanvasMatrix.MapPoint(absStartPoint);
        }

        return absStartPoint;
    }

    private bool IsMouseInsideSymbolBounds()
    {
        if (CurrentDrawingSymbol == null) return false;
        
        // Add a small buffer (padding) around the symbol.
        float buffer = 0.1f; 
        
        var symbolRect = new SKRect(
            DrawingSymbol.Position.X - DrawingSymbol.Size.X / 2 - buffer,
            DrawingSymbol.Position.Y - DrawingSymbol.Size.Y / 2 - buffer,
            DrawingSymbol.Position.X + DrawingSymbol.Size.X / 2 + buffer,
            DrawingSymbol.Position.Y + DrawingSymbol.Size.Y / 2 + buffer
        );
        return symbolRect.Contains(EndPoint);
    }

    public void SetSymbols(List<DrawingSymbol> symbols)
    {
        this.DrawingSymbols = symbols;
    }

    public override void OnPointerReleased()
    {
        CurrentSymbol = null;
        // Equal points make OnDraw skip the rectangle until a new drag starts.
        StartPoint = EndPoint;
    }

    public override void OnClick(ClickArgs args)
    {
        if (args == null) return;

        var p = new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y);

        // Skip if the click is inside the currently active (or last-displayed) edit adorner.
        if (CoachBoardViewModel.DSEditElement != null && CoachBoardViewModel.DSEditElement.ContainsPoint(p) && CurrentSymbol != null)
        {
            // A click inside the active edit element while a symbol is held keeps the current
            // selection and adorners.
            return;
        }

        CurrentSymbol = null;
        CoachBoardViewModel.DSEditElement = null;

        // Clear the adorner grid of the target control.
        if (GetTarget() is UserControl canvasControl
            && canvasControl.FindControl<Grid>("grid") is Panel adornerGrid)
        {
            // Removes every adorner control from the target's grid before selection is recomputed.
            adornerGrid.Children.Clear();
        }

        if (CurrentSymbol != null) return;

        // Clears the target's selection first, so a click on empty space leaves nothing selected.
        GetTarget().SetSelectedDrawingSymbol(null);
        EditElements?.Clear();
        EditElementsList?.Clear();

        // Each symbol containing the point is passed to SetSelectedDrawingSymbol in list order, so
        // with overlapping symbols the last one in the list is the final call.
        foreach (var symbol in this.DrawingSymbols.ToArray())
        {
            try
            {
                if (symbol.ContainsPoint(p, false))
                {
                    GetTarget().SetSelectedDrawingSymbol(symbol);
                }
            }
            catch (Exception e)
            {
                // A failing hit test is logged and the loop goes on to the remaining symbols.
                Console.WriteLine(e.Message);
                Trace.WriteLine("Error: " + e.Message);
            }
        }
    }

    /// <summary>
    /// This function handles the cursor change from arrow to hand when
    /// hovering a position on the screen with a drawing symbol.
    /// </summary>
    /// <param name="args"></param>
    public override void OnMouseMove(MouseMoveArgs args)
    {
        var mousePos = new SKPoint((float)args.PointerPosition.X, (float)args.PointerPosition.Y);

        if (CurrentSymbol != null)
        {
            // Moving a held symbol takes priority; no cursor event is raised.
            CurrentSymbol.SetPosition(mousePos);
            return;
        }

        var cursorEventArgs = new ChangeCursorEventArgs();
        // Arrow is raised first, then hand for each symbol under the pointer, so the last event is
        // hand whenever any symbol is hit.
        cursorEventArgs.CursorId = (int)AppCursors.ARROW;

        if (ChangeCursorEventHandler != null)
            ChangeCursorEventHandler(this, cursorEventArgs);

        if (DrawingSymbols == null) return;

        if (DrawingSymbols.Count > 0)
        {
            foreach (var symbol in DrawingSymbols.ToArray())
            {
                try
                {
                    // The cast is redundant because the list is already typed as DrawingSymbol;
                    // the second argument here is true, whereas OnClick passes false.
                    if ((symbol as DrawingSymbol).ContainsPoint(mousePos, true))
                    {
                        cursorEventArgs.CursorId = (int)AppCursors.HAND;
                        if (ChangeCursorEventHandler != null)
                            ChangeCursorEventHandler(this, cursorEventArgs);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Trace.WriteLine("Error: " + e.Message);
                }
            }
        }
    }
}
