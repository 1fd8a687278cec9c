/*
 * Defines what drawing tools call on the surface they draw on: adding symbols, setting the
 * selected one, placing the confirm button, switching the toolbar tool by object or name, and
 * fetching the view model.
 */
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

public interface IDrawingTarget
{
    DrawingSymbol AddDrawingSymbol(DrawingSymbol drawingSymbol, CoachBoardViewModel coachBoardViewModel = null);

    public void SetSelectedDrawingSymbol(DrawingSymbol drawingSymbol);
    void SetConfirmButtonPosition(SKPoint position);
    void SetToolbarTool(DrawingTool drawingTool);
    void SetToolbarTool(string drawingToolName);
    ViewModelBase GetDataContext();
}
