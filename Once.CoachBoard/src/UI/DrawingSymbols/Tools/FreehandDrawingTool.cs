/*
 * Draws freehand strokes by dragging. On a press, `OnClick` decides through `readyToDraw` whether
 * the drag will draw: it will not when the press lands on the symbol held by
 * `CoachBoardViewModel.DSEditElement`. The start of a drag creates a `FreehandSymbol` with the
 * template's colour and layer, and each drag step adds a point. When the drag ends, the points
 * become offsets from their bounding-box center, the symbol gets that center as its position and
 * the box as its size, and it is selected after a 100 ms delay.
 */
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Freehand drawing for the screen.
/// </summary>
public class FreehandDrawingTool : DrawingTool
{
    /// <summary>
    /// Set on every press in `OnClick` and read by all three drag handlers.
    /// </summary>
    private bool readyToDraw = true;

    /// <summary>
    /// HandleDragging.
    /// </summary>
    public override void OnDragging(DragArgs args)
    {
        // Points are collected in absolute canvas coordinates and only converted to relative ones
        // in `OnEndDragging`.
        if (readyToDraw)
        {
            var fsym = CurrentDrawingSymbol as FreehandSymbol;
            if (fsym != null && fsym.Points != null)
            {
                fsym.Points.Add(args.CurrentPoint.ToSKPoint());
            }
        }
    }

    public override void OnClick(ClickArgs args)
    {
        var point = new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y);

        // A press on the symbol being edited leaves that edit in place, so this drag does not
        // draw.
        if ((CoachBoardViewModel.DSEditElement != null) && CoachBoardViewModel.DSEditElement.DrawingSymbol.ContainsPoint(point, false))
        {
            readyToDraw = false;
            return;
        }

        readyToDraw = true;
        CoachBoardViewModel.DSEditElement = null;
        GetTarget().SetSelectedDrawingSymbol(null);
    }

    /// <summary>
    /// BeginDrag.
    /// </summary>
    public override void OnStartDragging(DragArgs args)
    {
        if (!readyToDraw)
        {
            return;
        }

        if (DrawingSymbol != null)
        {
            var symFH = new FreehandSymbol(null);
            symFH.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
            symFH.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
            symFH.Points = new System.Collections.ObjectModel.ObservableCollection<SKPoint>() { args.CurrentPoint.ToSKPoint() };
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symFH, null);
        }
    }

    /// <summary>
    /// End drag.
    /// </summary>
    public override void OnEndDragging(DragArgs args)
    {
        if (!readyToDraw)
        {
            return;
        }
        var sym = CurrentDrawingSymbol as FreehandSymbol;
        if (sym == null || sym.Points == null || sym.Points.Count == 0)
        {
            return;
        }

        // The path only supplies bounds. The first point is visited twice, which does not change
        // the box.
        var path = new SKPath();
        path.MoveTo(sym.Points[0]);
        foreach (SKPoint point in sym.Points)
        {
            path.LineTo(point);
        }

        // For points (100,50) and (140,90), the center is (120,70). The inverse translation maps
        // them to (-20,-20) and (20,20), giving a position of (120,70) and a size of (40,40).
        var midPoint = new SKPoint(path.Bounds.MidX, path.Bounds.MidY);
        var matrix = SKMatrix.CreateTranslation(midPoint.X, midPoint.Y);
        matrix = matrix.Invert();

        var mappedPoints = new SKPoint[sym.Points.Count];
        matrix.MapPoints(mappedPoints, sym.Points.ToArray());

        sym.Points = new System.Collections.ObjectModel.ObservableCollection<SKPoint>(mappedPoints);
        sym.Position = midPoint;
        sym.Size = new SKPoint(path.Bounds.Width, path.Bounds.Height);
        // Selection is posted with a delay so that it runs after the pointer release has been
        // handled.
        Dispatcher.UIThread.Post(async () =>
        {
            await Task.Delay(100);
            GetTarget().SetSelectedDrawingSymbol(sym);
        });
    }

    /// <summary>
    /// Makes the next drag draw again and moves the confirm button to negative coordinates, outside
    /// the canvas area.
    /// </summary>
    public override void Finish()
    {
        readyToDraw = true;
        GetTarget().SetConfirmButtonPosition(new SKPoint(-200, -200));
        CurrentStep = 0;
    }
}
