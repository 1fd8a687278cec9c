/*
 * Places a copy of the selected template symbol (a player, a player cross, a dashed player cross
 * or a piece of equipment) at each click on the board. A click is ignored when it falls on the
 * symbol placed by the previous click. Each new symbol takes its settings from the template's
 * named properties. It is then added to the board's target control, selected, given a default size
 * by kind and saved through the board's view model. The click position is kept in a field so that
 * the bounds check can test it.
 */
using Avalonia.Input;
using Avalonia.Skia;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools;

/// <summary>
/// Click tool that places symbols, cloned from the template in DrawingSymbol, on the board;
/// CurrentDrawingSymbol holds the last symbol it placed.
/// </summary>
public class PlayerCircleDrawingTool : DrawingTool
{
    /// <summary>
    /// Point of the latest click, set at the start of OnClick and read by
    /// IsMouseInsideSymbolBounds, which takes no arguments.
    /// </summary>
    private SKPoint currentPosition;

    /// <summary>
    /// Chooses a branch by the template's type, builds a new symbol at the click point, then adds,
    /// selects, shows the resize tool for, sizes and saves it, in that order. With no template
    /// nothing happens.
    /// </summary>
    public override void OnClick(ClickArgs args)
    {
        currentPosition = args.ClickPoint.ToSKPoint();
        if (DrawingSymbol != null)
        {
            // Starts as null so that the check after the type branches can tell whether any branch
            // built a symbol.
            var symbol = default(Once.CoachBoard.Drawings.DrawingSymbols.DrawingSymbol);
            if (DrawingSymbol is PlayerSymbol)
            {
                // A click inside the symbol placed last returns before anything changes, so that
                // symbol is not stacked over by a new copy.
                if (IsMouseInsideSymbolBounds()) return;

                // Cleared before the new symbol exists; it is set again from the result of
                // AddDrawingSymbol further down.
                CurrentDrawingSymbol = null;
                // Each value comes from the template's named property when it exists, otherwise
                // from the template's own field. Color has no such check, so the template must
                // carry a Color property. The unboxing casts need exact boxed types, such as
                // double for Layer and float for Rotation, or they throw InvalidCastException.
                // FillColor falls back to Color, Rotation to 0, and FontSize is always 18.
                symbol = new PlayerSymbol(null) 
                {
                Position = args.ClickPoint.ToSKPoint(),
                Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer,
                Color = (SKColor)DrawingSymbol.GetProperty("Color").Value,
                Number = DrawingSymbol.GetProperty("Number") != null ? (double)(DrawingSymbol.GetProperty("Number")?.Value) : (DrawingSymbol as PlayerSymbol).Number,
                PlayerNumber = DrawingSymbol.GetProperty("PlayerNumber") != null ?
                (string)DrawingSymbol.GetProperty("PlayerNumber")?.Value : (DrawingSymbol as PlayerSymbol).PlayerNumber,
                FillColor = DrawingSymbol.GetProperty("FillColor") != null ? (SKColor)DrawingSymbol.GetProperty("FillColor").Value : (SKColor)DrawingSymbol.GetProperty("Color").Value,
                Text = DrawingSymbol.GetProperty("Text") != null ? (string)DrawingSymbol.GetProperty("Text")?.Value : (DrawingSymbol as PlayerSymbol).Text,
                PlayerDesign = (string)DrawingSymbol.GetProperty("PlayerDesign")?.Value,
                Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value,
                FontSize = 18,
                Rotation = DrawingSymbol.GetProperty("Rotation") == null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value
            
            };
                // PlayerDesign and Pulsate have no fallback, and Text may be null, so all three
                // are turned into empty strings; OnChangedProperties later compares PlayerDesign
                // to a design name.
                if (((PlayerSymbol)symbol).Text == null) ((PlayerSymbol)symbol).Text = string.Empty;
                if (((PlayerSymbol)symbol).PlayerDesign == null) ((PlayerSymbol)symbol).PlayerDesign = string.Empty;
                if (((PlayerSymbol)symbol).Pulsate == null) ((PlayerSymbol)symbol).Pulsate = string.Empty;
            }

            // Equipment copies only position, layer, rotation and name; its size comes later from
            // the name groups in OnChangedProperties.
            if (DrawingSymbol is EquipmentSymbol)
            {
                // Same rule as for players: a click on the last placed symbol places nothing.
                if (IsMouseInsideSymbolBounds())
                {

                    return;
                }

                CurrentDrawingSymbol = null;
                symbol = new EquipmentSymbol(null)
                {
                    Position = args.ClickPoint.ToSKPoint(),
                    Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer,
                    Rotation = DrawingSymbol.GetProperty("Rotation") == null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value,
                    EquipmentName = DrawingSymbol.GetProperty("EquipmentName") != null ?
                    (string)DrawingSymbol.GetProperty("EquipmentName")?.Value : (DrawingSymbol as EquipmentSymbol).EquipmentName
                };
            }

            if (DrawingSymbol is PlayerCrossSymbol)
            {
                if (IsMouseInsideSymbolBounds()) return;

                CurrentDrawingSymbol = null;
                // Cross symbols copy Color without a check and fix FontSize at 18, like players,
                // but have no number, text or fill.
                symbol = new PlayerCrossSymbol(null)
                {
                    Position = args.ClickPoint.ToSKPoint(),
                    Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer,
                    Color = (SKColor)DrawingSymbol.GetProperty("Color").Value,

                    FontSize = 18,
                    Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value,
                    Rotation = DrawingSymbol.GetProperty("Rotation") == null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value
                };
                // Pulsate may be read as null, so it is normalized to an empty string.
                if (((PlayerCrossSymbol)symbol).Pulsate == null) ((PlayerCrossSymbol)symbol).Pulsate = string.Empty;
            }

            if (DrawingSymbol is DashedPlayerCrossSymbol)
            {
                if (IsMouseInsideSymbolBounds()) return;

                CurrentDrawingSymbol = null;
                symbol = new DashedPlayerCrossSymbol(null)
                {
                    Position = args.ClickPoint.ToSKPoint(),
                    Layer = DrawingSymbol.GetProperty("Layer") != null ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer,
                    Color = (SKColor)DrawingSymbol.GetProperty("Color").Value,

                    FontSize = 18,
                    Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value,
                    Rotation = DrawingSymbol.GetProperty("Rotation") == null ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value
                };
                if (((DashedPlayerCrossSymbol)symbol).Pulsate == null) ((DashedPlayerCrossSymbol)symbol).Pulsate = string.Empty;
            }

            // A template of any other type reaches here with symbol still null, so nothing is
            // placed; CurrentDrawingSymbol then keeps its earlier value.
            if (symbol == null) return;

            // The data context is passed through an 'as' cast, so it arrives as null when it is
            // not a CoachBoardViewModel.
            CurrentDrawingSymbol = GetTarget().AddDrawingSymbol(symbol,
                (GetTarget().GetDataContext() as CoachBoardViewModel));
            
            var drawingSymbol = CurrentDrawingSymbol as Once.CoachBoard.Drawings.DrawingSymbols.DrawingSymbol;
            GetTarget().SetSelectedDrawingSymbol(drawingSymbol);
            // Sizing and saving in OnChangedProperties come after the symbol has been added and
            // selected.
            ShowResizeTool();
            OnChangedProperties(drawingSymbol);
        }
    }

    /// <summary>
    /// Tests the latest click against the rectangle centred on the last placed symbol's Position,
    /// with half its Size on each side plus a small padding.
    /// </summary>
    private bool IsMouseInsideSymbolBounds()
    {
        // Nothing has been placed yet, so no click can hit.
        if (CurrentDrawingSymbol == null) return false;

        var symbol = CurrentDrawingSymbol as DrawingSymbol;
        if (symbol == null) return false;

        // Example: Position (0.5, 0.5), Size (0.035, 0.07) and this padding give a rectangle from
        // 0.474 to 0.526 in X and 0.4565 to 0.5435 in Y.
        var padding = 0.0085f;

        var symbolBounds = new SKRect(
            symbol.Position.X - symbol.Size.X / 2 - padding,
            symbol.Position.Y - symbol.Size.Y / 2 - padding,
            symbol.Position.X + symbol.Size.X / 2 + padding,
            symbol.Position.Y + symbol.Size.Y / 2 + padding);

        return symbolBounds.Contains(currentPosition);
    }

    /// <summary>
    /// Sets the default Size by symbol kind and, for equipment, by name, then saves the board. The
    /// height is the width times the canvas aspect ratio; when the symbol reports 0, the ratio
    /// comes from the target control's bounds.
    /// </summary>
    private void OnChangedProperties(DrawingSymbol drawingSymbol)
    {
        if (drawingSymbol is PlayerSymbol)
        {
            float height;
            float width;
            // The text-only player design is wider and lower than the default square design.
            if ((drawingSymbol as PlayerSymbol).PlayerDesign == "PlayerWithOnlyText")
            {
                width = 0.07f;
                height = 0.025f;
            }
            else
            {
                width = 0.035f;
                height = 0.035f;
            }
            // Example: with a 1600 × 900 canvas the ratio is about 1.778, so the size is (0.035,
            // 0.0622); 0.035 × 1600 and 0.0622 × 900 both come to 56.
            drawingSymbol.Size = new(width, height * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
        }

        // The solid and dashed crosses share one size of 0.044.
        if ((drawingSymbol is PlayerCrossSymbol) || (drawingSymbol is DashedPlayerCrossSymbol))
        {
            drawingSymbol.Size = new(0.044f, 0.044f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
        }

        // The name groups below are separate ifs, not else-ifs, so a name found in more than one
        // group takes the size of the last matching group. A name in no group keeps the Size it
        // already had.
        if (drawingSymbol is EquipmentSymbol)
        {
            // Flags, sticks and small obstacles get 0.036.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "yellow-obstacle"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "redFlag"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellow-flag"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellow-stick"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "red-stick"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-stick"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-flag"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-obstacle"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "redObstacleComplete")
            {
                drawingSymbol.Size = new(0.036f, 0.036f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }
            // Cones, small obstacles and ellipses get 0.032. The name "redGoal" is here too, but
            // the 0.044 group below also matches it, so it ends at 0.044.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "cone"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "blueObstacle"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "redObstacle"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellowObstacle"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "blueEllipse"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "redEllipse"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellowEllipse"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "redGoal"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "cIconBlack"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "cIconBrown"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "cIconYellow"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "football-cone-blue"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "football-cone-red"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "football-cone-yellow"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-obstacle-small"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-circle"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-goal-smaller"
)
            {
                drawingSymbol.Size = new(0.032f, 0.032f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));

            }
            // Balls get 0.025.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "soccerBall-black"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "soccerBall-blue"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "soccerBall-red"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "tennisBall"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "volleyballBall"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "basketball_ball"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "handball_ball"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "handball_ball2"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "american_fotball_ball"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "rugby-ball"
                )
            {
                drawingSymbol.Size = new(0.025f, 0.025f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));

            }
            // These two names get the smallest size, 0.0184.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "hockey-pack2"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "hockeyBall")
            {
                drawingSymbol.Size = new(0.0184f, 0.0184f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));

            }
            // Goals, ladders, mats and other large items get 0.044; this group runs after the
            // 0.032 group, so "redGoal" gets this size.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "redGoal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellowMan"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "whiteGoalTopView"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "stairs-vertical"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "stairs-horizontal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "mat"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "yellowGoal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "obstacleHorizontal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "obstacleVertical"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "trampolin"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "blackGrid"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "brownObstacle"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "playerOnTheBoard"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "ljestve-crno-crvene"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "ljestve-crno-zute"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "ljestve-crvene"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "ljestve-zute"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "white-goal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "whiteGoalVerticalView"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "black-goal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "BlackGoalVerticalView"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "hockeyGoal"
)
            {
                drawingSymbol.Size = new(0.044f, 0.044f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }
            // These three names get 0.04.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "brownObstacleHorizontal"
              || (drawingSymbol as EquipmentSymbol).EquipmentName == "brownObstacleVertical"
              || (drawingSymbol as EquipmentSymbol).EquipmentName == "weight"
)
            {
                drawingSymbol.Size = new(0.04f, 0.04f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }

            // Side goals get the largest size, 0.072.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "leftGoal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "rightGoal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "blackleftGoal"
               || (drawingSymbol as EquipmentSymbol).EquipmentName == "blackRightGoal"
)
            {
                drawingSymbol.Size = new(0.072f, 0.072f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }

            // Goals drawn from either side get 0.056.
            if ((drawingSymbol as EquipmentSymbol).EquipmentName == "whiteGoalLeftToRightView"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "whiteGoalRightToLeftView"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "blackGoalLeftToRightView"
                || (drawingSymbol as EquipmentSymbol).EquipmentName == "blackGoalRightToLeftView"
               )
            {
                drawingSymbol.Size = new(0.056f, 0.056f * (drawingSymbol.GetCanvasAspectRatio() == 0 ? (float)(GetTarget() as SKCanvasViewControl).Bounds.Width / (float)(GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }
        }

        // Saving runs only when the data context is a CoachBoardViewModel, after every size rule
        // has been applied.
        var viewModel = GetTarget().GetDataContext();
        if (viewModel is CoachBoardViewModel)
            (viewModel as CoachBoardViewModel).SaveChanges();
    }

    /// <summary>
    /// Ends the tool's use by moving the confirm button and resetting the step counter.
    /// </summary>
    public override void Finish()
    {
        // The new point, (-200, -200), lies left of and above the canvas origin.
        GetTarget().SetConfirmButtonPosition(new SKPoint(-200, -200));
        // Puts the tool back at its first step for the next time it is used.
        CurrentStep = 0;
    }
}
