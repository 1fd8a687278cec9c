/*
 * Builds multi-point symbols one click at a time. The first click on the canvas creates a new
 * symbol of the same type as the template `DrawingSymbol`, copies the template's properties into
 * it, registers it with the target and stores it in `CurrentDrawingSymbol`. Each later click adds
 * a vertex, and player symbols also get a number, a name and a size for that vertex. A click
 * inside the symbol being built is ignored. `OnDblClick` and `Finish` clear `CurrentDrawingSymbol`
 * and reset the `CurrentStep` that the base `OnPointerPressed` increments after each `OnClick`, so
 * the next click starts a fresh symbol.
 */
using Avalonia;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.EditElements;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System.Threading.Tasks;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Area tool for drawing Polygon and PlayerArea symbols on the canvas.
/// </summary>
public class AreaDrawingTool : DrawingTool
{
    #region DrawingTool Implementation

    /// <summary>
    /// Handle click events for area drawing.
    /// </summary>
    public override void OnClick(ClickArgs args)
    {
        // When a symbol is already in progress and the click lands on it, the method returns at
        // once. It adds no point and skips the deselection below, so clicking the shape never
        // grows it.
        if (CurrentDrawingSymbol != null)
        {
            var point = new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y);
            if (CurrentDrawingSymbol.ContainsPoint(point, false))
            {
                return;
            }
        }

        // Deselection is posted to the UI thread rather than run inline. It therefore runs after
        // this method has already created or extended the symbol.
        Dispatcher.UIThread.Post(() =>
        {
            GetTarget().SetSelectedDrawingSymbol(null);
        });

        // A null `CurrentDrawingSymbol` means nothing is in progress: either the tool has just
        // been activated or `Finish` has run.
        if (CurrentDrawingSymbol == null)
        {
            if (DrawingSymbol is PolygonSymbol)
            {
                var polygon = new PolygonSymbol(null);
                polygon.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                // Missing `IsDashed` and `Layer` properties fall back to 0 and 1. `Color` and
                // `FillColor` are cast with no fallback, so a polygon template must expose both.
                polygon.IsDashed = DrawingSymbol.GetProperty("IsDashed") != null ? (double)DrawingSymbol.GetProperty("IsDashed").Value : 0;
                polygon.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : (double)1;
                polygon.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                // The symbol returned by `AddDrawingSymbol` becomes the one in progress, and the
                // click point is then added as the first vertex.
                CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(polygon, null);
                polygon.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
            }
            if (DrawingSymbol is PlayerAreaSymbol)
            {
                var playerArea = new PlayerAreaSymbol(null);
                playerArea.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                // A missing `Layer` falls back to the template's own `Layer`. Missing background
                // and fill colours fall back to the copied `Color`, a missing rotation becomes 0,
                // and the font size is fixed at 18.
                playerArea.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                playerArea.BackgroundColor =  DrawingSymbol.GetProperty("BackgroundColor") != null ? (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value : playerArea.Color;
                playerArea.FillColor =  DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : playerArea.Color;
                playerArea.PlayerDesign = (string?)DrawingSymbol.GetProperty("PlayerDesign")?.Value;
                playerArea.Pulsate = (string?)DrawingSymbol.GetProperty("Pulsate")?.Value;
                playerArea.FontSize = 18;
                playerArea.Rotation = DrawingSymbol.GetProperty("Rotation")== null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;
                // Every collection and string is made non-null before the symbol is registered.
                // Design and pulsate fall back to empty strings when the template has no value.
                if (playerArea.PlayerNumbers == null)
                {
                    playerArea.PlayerNumbers = new System.Collections.ObjectModel.ObservableCollection<string>();
                }
                if (playerArea.PlayerNames == null)
                {
                    playerArea.PlayerNames = new System.Collections.ObjectModel.ObservableCollection<string>();
                }
                if (playerArea.PlayerDesign == null)
                {
                    playerArea.PlayerDesign = string.Empty;
                }
                if (playerArea.Pulsate == null)
                {
                    playerArea.Pulsate = string.Empty;
                }
                // The view model comes from the target's `DataContext`, which requires the target
                // to be an Avalonia `StyledElement`. It is passed to `AddDrawingSymbol` here,
                // whereas polygons and polylines pass null.
                CoachBoardViewModel? viewModel = ((StyledElement)GetTarget()).DataContext as CoachBoardViewModel;
                CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(playerArea, viewModel);
                DrawingSymbol? symbol = CurrentDrawingSymbol as DrawingSymbol;
                // The first player's number "1", name "Player" and size are added only when the
                // registered symbol is a `DrawingSymbol`.
                if (symbol != null)
                {
                    if (playerArea.PlayerNames == null)
                    {
                        playerArea.PlayerNames = new System.Collections.ObjectModel.ObservableCollection<string>();
                    }
                    if (playerArea.PlayerNumbers == null)
                    {
                        playerArea.PlayerNumbers = new System.Collections.ObjectModel.ObservableCollection<string>();
                    }
                    if (playerArea.CenterSizes == null)
                    {
                        playerArea.CenterSizes = new System.Collections.ObjectModel.ObservableCollection<SKPoint>();
                    }
                    // The size is stored as a width of 0.035 and a height of 0.035 times the
                    // aspect ratio. The ratio comes from the symbol, or from the control's width
                    // divided by its height when the symbol reports 0. For example, an 800×400
                    // control with a reported ratio of 0 gives 2, so the height is 0.07.
                    playerArea.CenterSizes.Add(new SKPoint(0.035f, 0.035f * (float)(symbol.GetCanvasAspectRatio() == 0 ? ((SKCanvasViewControl)GetTarget()).Bounds.Width / ((SKCanvasViewControl)GetTarget()).Bounds.Height : symbol.GetCanvasAspectRatio())));
                    playerArea.PlayerNumbers.Add("1");
                    playerArea.PlayerNames.Add("Player");
                }
                // The first center is added after the player entry. Once the cast above succeeds,
                // `Centers`, `PlayerNumbers`, `PlayerNames` and `CenterSizes` each hold one entry,
                // matched by index.
                if (playerArea.Centers == null)
                {
                    playerArea.Centers = new System.Collections.ObjectModel.ObservableCollection<SKPoint>();
                }
                playerArea.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
            }
            // Formations follow the same setup and defaults as the player area above.
            if (DrawingSymbol is PlayerFormationSymbol)
            {
                var playerFormation = new PlayerFormationSymbol(null);
                playerFormation.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                playerFormation.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                playerFormation.BackgroundColor =  DrawingSymbol.GetProperty("BackgroundColor") != null ? (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value : playerFormation.Color;
                playerFormation.FillColor =  DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : playerFormation.Color;
                playerFormation.PlayerDesign = (string?)DrawingSymbol.GetProperty("PlayerDesign")?.Value;
                playerFormation.Pulsate = (string?)DrawingSymbol.GetProperty("Pulsate")?.Value;
                playerFormation.FontSize = 18;
                playerFormation.Rotation = DrawingSymbol.GetProperty("Rotation")== null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;
                if (playerFormation.PlayerNumbers == null)
                {
                    playerFormation.PlayerNumbers = new System.Collections.ObjectModel.ObservableCollection<string>();
                }
                if (playerFormation.PlayerNames == null)
                {
                    playerFormation.PlayerNames = new System.Collections.ObjectModel.ObservableCollection<string>();
                }
                if (playerFormation.PlayerDesign == null)
                {
                    playerFormation.PlayerDesign = string.Empty;
                }
                if (playerFormation.Pulsate == null)
                {
                    playerFormation.Pulsate = string.Empty;
                }
                CoachBoardViewModel? viewModel = ((StyledElement)GetTarget()).DataContext as CoachBoardViewModel;
                CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(playerFormation, viewModel);
                DrawingSymbol? symbol = CurrentDrawingSymbol as DrawingSymbol;
                if (symbol != null)
                {
                    if (playerFormation.PlayerNames == null)
                    {
                        playerFormation.PlayerNames = new System.Collections.ObjectModel.ObservableCollection<string>();
                    }
                    if (playerFormation.PlayerNumbers == null)
                    {
                        playerFormation.PlayerNumbers = new System.Collections.ObjectModel.ObservableCollection<string>();
                    }
                    if (playerFormation.CenterSizes == null)
                    {
                        playerFormation.CenterSizes = new System.Collections.ObjectModel.ObservableCollection<SKPoint>();
                    }
                    playerFormation.CenterSizes.Add(new SKPoint(0.035f, 0.035f * (float)(symbol.GetCanvasAspectRatio() == 0 ? ((SKCanvasViewControl)GetTarget()).Bounds.Width / ((SKCanvasViewControl)GetTarget()).Bounds.Height : symbol.GetCanvasAspectRatio())));
                    playerFormation.PlayerNumbers.Add("1");
                    playerFormation.PlayerNames.Add("Player");
                }
                if (playerFormation.Centers == null)
                {
                    playerFormation.Centers = new System.Collections.ObjectModel.ObservableCollection<SKPoint>();
                }
                playerFormation.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
            }
            // `Layer` falls back to 1, and `PolylineType` falls back to the template's own value
            // read through a `PolylineSymbol` cast.
            if (DrawingSymbol is PolylineSymbol)
            {
                var polyline = new PolylineSymbol(null);
                polyline.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                polyline.Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : (double)1;
                polyline.PolylineType = DrawingSymbol.GetProperty("PolylineType") != null ? (double)DrawingSymbol.GetProperty("PolylineType")?.Value : ((PolylineSymbol)DrawingSymbol).PolylineType;
                CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(polyline, null);
                polyline.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
            }
        }
        else
        {
            // A symbol is in progress, so this click adds a point to it.
            if (DrawingSymbol is PolygonSymbol)
            {
                // If the symbol in progress is not of the template's type, the `as` cast yields
                // null and the click adds nothing.
                PolygonSymbol? polygon = CurrentDrawingSymbol as PolygonSymbol;
                if (polygon != null)
                {
                    polygon.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
                }
            }
            if (DrawingSymbol is PolylineSymbol)
            {
                PolylineSymbol? polyline = CurrentDrawingSymbol as PolylineSymbol;
                if (polyline != null)
                {
                    polyline.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
                }
            }
            if (DrawingSymbol is PlayerAreaSymbol)
            {
                PlayerAreaSymbol? playerArea = CurrentDrawingSymbol as PlayerAreaSymbol;
                if (playerArea != null && CurrentDrawingSymbol != null)
                {
                    DrawingSymbol? symbol = CurrentDrawingSymbol as DrawingSymbol;
                    if (symbol != null)
                    {
                        // The center is added first, so `Centers.Count` already includes it when
                        // the label is built. On the second click, for example, the count is 2,
                        // giving number "2" and name "Player2". The first player keeps "1" and
                        // "Player".
                        playerArea.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
                        playerArea.PlayerNumbers.Add(playerArea.Centers.Count.ToString());
                        playerArea.PlayerNames.Add("Player" + playerArea.Centers.Count.ToString());
                        playerArea.CenterSizes.Add(new SKPoint(0.035f, 0.035f * (float)(symbol.GetCanvasAspectRatio() == 0 ? ((SKCanvasViewControl)GetTarget()).Bounds.Width / ((SKCanvasViewControl)GetTarget()).Bounds.Height : symbol.GetCanvasAspectRatio())));
                    }
                }
            }
            // Formations extend exactly like player areas, keeping their four lists index-aligned.
            if (DrawingSymbol is PlayerFormationSymbol)
            {
                PlayerFormationSymbol? playerFormation = CurrentDrawingSymbol as PlayerFormationSymbol;
                if (playerFormation != null && CurrentDrawingSymbol != null)
                {
                    DrawingSymbol? symbol = CurrentDrawingSymbol as DrawingSymbol;
                    if (symbol != null)
                    {
                        playerFormation.Centers.Add(new SKPoint((float)args.ClickPoint.X, (float)args.ClickPoint.Y));
                        playerFormation.PlayerNumbers.Add(playerFormation.Centers.Count.ToString());
                        playerFormation.PlayerNames.Add("Player" + playerFormation.Centers.Count.ToString());
                        playerFormation.CenterSizes.Add(new SKPoint(0.035f, 0.035f * (float)(symbol.GetCanvasAspectRatio() == 0 ? ((SKCanvasViewControl)GetTarget()).Bounds.Width / ((SKCanvasViewControl)GetTarget()).Bounds.Height : symbol.GetCanvasAspectRatio())));
                    }
                }
            }
        }
        // After 100 ms this runs behind the deselection posted earlier. It clears the selection,
        // selects the symbol in progress, then shows the resize tool, so each click passes through
        // a null selection before the symbol is selected again.
        Dispatcher.UIThread.Post(async() =>
        {
            await Task.Delay(100);
            GetTarget().SetSelectedDrawingSymbol(null);
            GetTarget().SetSelectedDrawingSymbol(CurrentDrawingSymbol as DrawingSymbol);
            ShowResizeTool();
            
        });
    }

    /// <summary>
    /// Handle double-click events for area drawing (finish tool).
    /// </summary>
    public override void OnDblClick(ClickArgs args)
    {
        // A double-click only ends the current symbol and does not raise `OnToolStatusChange`.
        Finish();
    }

    /// <summary>
    /// Finish the area drawing operation.
    /// </summary>
    public override void Finish()
    {
        // The finished symbol stays on the target. Clearing the reference makes the next click
        // create a new one, and `CurrentStep` goes back to 0 because the base class increments it
        // on every press.
        CurrentDrawingSymbol = null;
        CurrentStep = 0;
    }

    #endregion
}
