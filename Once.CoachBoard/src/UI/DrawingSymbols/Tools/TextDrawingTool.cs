/*
 * Places text and player symbols on the board canvas by cloning the template held in DrawingSymbol
 * at each click, then tracks pointer hover over the placed text. OnClick records the click point,
 * builds a new symbol of the template's concrete type from its copied properties plus fixed
 * defaults, adds it through GetTarget().AddDrawingSymbol, and makes the result
 * CurrentDrawingSymbol. OnChangedProperties then sizes that symbol from the canvas aspect ratio,
 * saves the view model, and selects the symbol on the UI thread after a short delay. OnMouseMove
 * and ContainsPoint share CurrentDrawingSymbol and test the pointer against a text symbol's
 * outline path to switch the cursor; a click inside that outline places nothing. Finish resets the
 * step counter and moves the confirm button to a negative position.
 */
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System.Threading.Tasks;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.Skia;

namespace Once.CoachBoard.UI.DrawingSymbols.Tools
{
    /// <summary>
    /// One tool instance is reused across clicks: DrawingSymbol is the template read on each click,
    /// and CurrentDrawingSymbol is the last symbol this tool placed.
    /// </summary>
    public class TextDrawingTool : DrawingTool
    {
        
        /// <summary>
        /// Last click point as an SKPoint. It is set at the start of every OnClick and read by
        /// IsMouseInsideSymbolBounds, so it must be assigned before that check runs.
        /// </summary>
        private SKPoint currentPosition;
        
        /// <summary>
        /// Each click places at most one symbol, at the click point. Nothing is placed when
        /// DrawingSymbol is null, when no type block matches, or when a text template's click lands
        /// inside the current text outline.
        /// </summary>
        public override void OnClick(ClickArgs args)
        {
            // Stored before any early return so the text hit test below sees this click and not
            // the previous one.
            currentPosition = args.ClickPoint.ToSKPoint();
            
            if (DrawingSymbol != null)
            {
                // Stays null unless a type block below matches. The blocks are independent ifs, so
                // if the template matched more than one type, the last matching block's symbol is
                // the one added.
                DrawingSymbol? newDrawingSymbol = null;

                if (DrawingSymbol is TextSymbol)
                {
                    // A click on the current text symbol's outline leaves that symbol alone
                    // instead of stacking a new one on top of it. Only text templates make this
                    // check.
                    if (IsMouseInsideSymbolBounds())
                    {
                        return;
                    }

                    // Dropped before the replacement is built; it is set again from
                    // AddDrawingSymbol's return value once the new symbol is added.
                    CurrentDrawingSymbol = null;

                    TextSymbol textSymbol = new TextSymbol();
                    textSymbol.Position = args.ClickPoint.ToSKPoint();
                    // The casts on GetProperty(...).Value unbox, so each stored value must have
                    // the exact type it is cast to: double for Layer, float for Rotation, SKColor
                    // for colors, string for text. Any other type throws InvalidCastException.
                    // Layer falls back to the template's own Layer when the property is absent.
                    textSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    // Font size, opacity, line spacing, bold, italic, alignment and font family
                    // are fixed defaults here and are not copied from the template.
                    textSymbol.FontSize = 22;
                    textSymbol.Opacity = 75;
                    // Color and BackgroundColor are read without a null check, so the template
                    // must expose both properties.
                    textSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    textSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    // A missing ShineColor defaults to white, and a missing Rotation defaults to
                    // 0.
                    textSymbol.ShineColor = (DrawingSymbol.GetProperty("ShineColor") != null) ? (SKColor)DrawingSymbol.GetProperty("ShineColor").Value : SKColors.White;
                    textSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    textSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;
                    textSymbol.LineSpacing = 1;
                    textSymbol.IsBold = false;
                    textSymbol.IsItalic = false;
                    textSymbol.TextAlignment = "Left";
                    textSymbol.FontFamilyName = "Inter";
                    // A missing Text property yields null from the ?. read; coalescing leaves the
                    // new symbol with an empty string instead.
                    textSymbol.Text ??= string.Empty;

                    newDrawingSymbol = textSymbol;
                }

                // The player variants share one pattern: font size 18, Layer, colors and strings
                // copied from the template, and null strings replaced by empty ones.
                if (DrawingSymbol is PlayerWithNumberAndTextSymbol)
                {
                    PlayerWithNumberAndTextSymbol playerSymbol = new PlayerWithNumberAndTextSymbol();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    // FillColor is also read without a null check, so templates of this type must
                    // carry it.
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.PlayerNumber = (string)DrawingSymbol.GetProperty("PlayerNumber")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.PlayerNumber ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerWithNumberAndTextWithoutTextBackgroundSymbol)
                {
                    PlayerWithNumberAndTextWithoutTextBackgroundSymbol playerSymbol = new PlayerWithNumberAndTextWithoutTextBackgroundSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.PlayerNumber = (string)DrawingSymbol.GetProperty("PlayerNumber")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.PlayerNumber ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // Copies Text and Pulsate but not PlayerNumber or FillColor. OnChangedProperties
                // later gives this type a 0.07 by 0.025 size instead of the 0.035 square.
                if (DrawingSymbol is PlayerWithOnlyTextSymbol)
                {
                    PlayerWithOnlyTextSymbol playerSymbol = new PlayerWithOnlyTextSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // Number-only players take their label from the Text property; no PlayerNumber is
                // copied.
                if (DrawingSymbol is PlayerWithOnlyNumberSymbol)
                {
                    PlayerWithOnlyNumberSymbol playerSymbol = new PlayerWithOnlyNumberSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // The square and triangle variants copy neither Layer nor FillColor, so both keep
                // whatever value a new instance starts with.
                if (DrawingSymbol is PlayerWithOnlyNumberWithinSquareSymbol)
                {
                    PlayerWithOnlyNumberWithinSquareSymbol playerSymbol = new PlayerWithOnlyNumberWithinSquareSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerWithOnlyNumberWithinTriangleSymbol)
                {
                    PlayerWithOnlyNumberWithinTriangleSymbol playerSymbol = new PlayerWithOnlyNumberWithinTriangleSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // The arrow variant copies FillColor in addition to the usual colors.
                if (DrawingSymbol is PlayerWithOnlyNumberAndArrowSymbol)
                {
                    PlayerWithOnlyNumberAndArrowSymbol playerSymbol = new PlayerWithOnlyNumberAndArrowSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerWithSleevesSymbol)
                {
                    PlayerWithSleevesSymbol playerSymbol = new PlayerWithSleevesSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerCircleAnimationSymbol)
                {
                    PlayerCircleAnimationSymbol playerSymbol = new PlayerCircleAnimationSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // The shine variants copy no FillColor; the transparent-background variant still
                // copies BackgroundColor from the template.
                if (DrawingSymbol is PlayerWithOnlyNumberAndCircleShineSymbol)
                {
                    PlayerWithOnlyNumberAndCircleShineSymbol playerSymbol = new PlayerWithOnlyNumberAndCircleShineSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol)
                {
                    PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol playerSymbol = new PlayerWithOnlyNumberAndCircleShineTransparentBackgroundSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                // The plain jersey variant copies only Color and BackgroundColor. The
                // jersey-with-text variant below also copies FillColor and PlayerNumber.
                if (DrawingSymbol is PlayerWithJerseySymbol)
                {
                    PlayerWithJerseySymbol playerSymbol = new PlayerWithJerseySymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }

                if (DrawingSymbol is PlayerWithJerseyAndTextSymbol)
                {
                    PlayerWithJerseyAndTextSymbol playerSymbol = new PlayerWithJerseyAndTextSymbol();
                    playerSymbol.Position = args.ClickPoint.ToSKPoint();
                    playerSymbol.Layer = (DrawingSymbol.GetProperty("Layer") != null) ? (double)DrawingSymbol.GetProperty("Layer")?.Value : DrawingSymbol.Layer;
                    playerSymbol.FontSize = 18;
                    playerSymbol.Color = (SKColor)DrawingSymbol.GetProperty("Color").Value;
                    playerSymbol.BackgroundColor = (SKColor)DrawingSymbol.GetProperty("BackgroundColor").Value;
                    playerSymbol.FillColor = (SKColor)DrawingSymbol.GetProperty("FillColor").Value;
                    playerSymbol.Text = (string)DrawingSymbol.GetProperty("Text")?.Value;
                    playerSymbol.PlayerNumber = (string)DrawingSymbol.GetProperty("PlayerNumber")?.Value;
                    playerSymbol.Pulsate = (string)DrawingSymbol.GetProperty("Pulsate")?.Value;
                    playerSymbol.Rotation = (DrawingSymbol.GetProperty("Rotation") == null) ? 0 : (float)DrawingSymbol.GetProperty("Rotation").Value;

                    playerSymbol.Text ??= string.Empty;
                    playerSymbol.PlayerNumber ??= string.Empty;
                    playerSymbol.Pulsate ??= string.Empty;

                    newDrawingSymbol = playerSymbol;
                }


                // A template type not handled above ends the click without changing the canvas or
                // CurrentDrawingSymbol.
                if (newDrawingSymbol == null)
                {
                    return;
                }

                // The value returned by AddDrawingSymbol becomes current, not newDrawingSymbol, so
                // later hit tests and sizing act on the instance the target returns.
                IDrawingSymbol? drawingSymbol = GetTarget().AddDrawingSymbol(newDrawingSymbol);
                CurrentDrawingSymbol = drawingSymbol;

                // OnChangedProperties works on the concrete DrawingSymbol type, hence the as-cast
                // from IDrawingSymbol.
                DrawingSymbol? drawingSymbolDerived = drawingSymbol as DrawingSymbol;
                OnChangedProperties(drawingSymbolDerived);
            }
        }

        /// <summary>
        /// Only updates the cursor and never moves the symbol. It does nothing without a current
        /// symbol or when the target is not an SKCanvasViewControl.
        /// </summary>
        public override void OnMouseMove(MouseMoveArgs args)
        {
            if (CurrentDrawingSymbol == null)
            {
                return;
            }

            // Converted to an SKPoint for the same hit test that OnClick uses.
            SKPoint newPosition = args.PointerPosition.ToSKPoint();

            if (GetTarget() != null)
            {
                SKCanvasViewControl? skCanvasViewControl = GetTarget() as SKCanvasViewControl;
                if (skCanvasViewControl != null)
                {
                    // The four-way move cursor shows over the text outline and the arrow
                    // everywhere else, including over player symbols, because ContainsPoint only
                    // hits text.
                    if (ContainsPoint(newPosition, false))
                    {
                        skCanvasViewControl.Cursor = new Cursor(StandardCursorType.SizeAll);
                    }
                    else
                    {
                        skCanvasViewControl.Cursor = new Cursor(StandardCursorType.Arrow);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the canvas point into the symbol's own space, first through ConvertToAbsolutePoint
        /// and then through TransformationMatrix, and tests the result against the text
        /// OutlinePath. Only a TextSymbol with an outline can return true; every other symbol type
        /// returns false.
        /// </summary>
        public bool ContainsPoint(SKPoint point, bool useBoundingBoxOnly = false)
        {
            // CurrentDrawingSymbol must be non-null and a DrawingSymbol here. Both callers in this
            // class check it for null first.
            SKPoint transformedPoint = (CurrentDrawingSymbol as DrawingSymbol).TransformationMatrix.MapPoint((CurrentDrawingSymbol as DrawingSymbol)
                .ConvertToAbsolutePoint(point));

            bool result = false;

            // OutlinePath is checked for null first, so a text symbol without an outline counts as
            // a miss instead of throwing.
            if (CurrentDrawingSymbol is TextSymbol && (CurrentDrawingSymbol as TextSymbol).OutlinePath != null
                && (CurrentDrawingSymbol as TextSymbol).OutlinePath.Contains(transformedPoint.X, transformedPoint.Y))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Returns false when nothing has been placed yet, so the first text click always creates a
        /// symbol.
        /// </summary>
        private bool IsMouseInsideSymbolBounds()
        {
            if (CurrentDrawingSymbol == null)
            {
                return false;
            }

            return ContainsPoint(currentPosition, false);
        }

        /// <summary>
        /// Sets the new symbol's size, saves, then selects it. Width stays fixed while height is
        /// multiplied by the canvas width/height ratio; for example, 0.035 on a 1600×900 canvas
        /// gives a height of 0.035 × 1.778 ≈ 0.062.
        /// </summary>
        private void OnChangedProperties(DrawingSymbol? drawingSymbol)
        {
            // The default is 0.035 by 0.035 before the aspect correction; PlayerWithOnlyTextSymbol
            // gets 0.07 by 0.025 instead.
            float width = 0.035f;
            float height = 0.035f;

            if (drawingSymbol.IsPlayerSymbol)
            {
                if (drawingSymbol is PlayerWithOnlyTextSymbol)
                {
                    width = 0.07f;
                    height = 0.025f;
                }

                // When GetCanvasAspectRatio returns 0, the ratio falls back to the control's
                // Bounds.Width / Bounds.Height. That fallback needs the target to be an
                // SKCanvasViewControl with a non-zero height.
                drawingSymbol.Size = new SKPoint(
                    width,
                    height
                    * (float)(drawingSymbol.GetCanvasAspectRatio() == 0 ? (GetTarget() as SKCanvasViewControl).Bounds.Width / (GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }
            else
            {
                // Non-player symbols always use the 0.035 defaults, because the wider size is only
                // applied inside the player branch.
                drawingSymbol.Size = new SKPoint(
                width,
                height
                * (float)(drawingSymbol.GetCanvasAspectRatio() == 0 ? (GetTarget() as SKCanvasViewControl).Bounds.Width / (GetTarget() as SKCanvasViewControl).Bounds.Height : drawingSymbol.GetCanvasAspectRatio()));
            }

            // Saving is skipped when the target's data context is not a CoachBoardViewModel.
            CoachBoardViewModel viewControl = GetTarget().GetDataContext() as CoachBoardViewModel;

            if (viewControl != null)
            {
                viewControl.SaveChanges();
            }

            // Selection is posted to the UI thread and waits 50 ms first, so it runs after this
            // click handler and the save have finished rather than inside them.
            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(50);
                GetTarget().SetSelectedDrawingSymbol(drawingSymbol);
            });
        }

        /// <summary>
        /// Resets the tool: CurrentStep returns to 0, and the confirm button moves to (-200, -200),
        /// left of and above the canvas origin.
        /// </summary>
        public override void Finish()
        {
            GetTarget().SetConfirmButtonPosition(new SKPoint(-200, -200));
            CurrentStep = 0;
        }
    }
}
