/*
 * Handles keyboard and pointer input for the edit overlay drawn over a selected symbol on the
 * SkiaSharp canvas. The overlay lets the user edit a player's number and text, delete the symbol,
 * and open a context menu. Typed values reach the symbol through reflection on its PlayerNumber,
 * Text and FontSize properties, with a snapshot handed to PushEditedValues. OnPointerPressed
 * commits any open editor, records the grab offset and the start positions of the selected
 * symbols, and builds bounding boxes when none exist. OnPointerMoved reads that offset and sets
 * cursor hints for rotate, resize and move. OnPointerReleased opens the editor on a repeated click
 * and resets the drag state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Skia;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using SkiaSharp;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static Once.CoachBoard.UI.DrawingSymbols.Tools.DrawingTool;
using static SkiaSharp.SKPaint;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements
{
    public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
    {
        /// <summary>
        /// Runs on every key release, not only special keys, so the text box limits and the edit
        /// area width are re-applied as the user types.
        /// </summary>
        private void PlayerAndEquipmentEditElement_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape only closes the context menu and stops here, leaving the editor state
            // untouched.
            if (e.Key == Key.Escape)
            {
                CoachBoardViewModel.CloseContextMenu.Execute(null);
                e.Handled = true;
                return;
            }

            // Player editing is skipped while the context menu is showing, so keys used in the
            // menu do not reach the edit boxes.
            if (DrawingSymbol.IsPlayerSymbol && !contextMenu.IsVisible)
            {

                if (!string.IsNullOrEmpty(PlayerDesign))
                {
                    // Designs that show free text allow up to 25 characters. The number-only
                    // designs in the next branch allow 3.
                    if (PlayerDesign == "PlayerWithNumberAndText" || PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" || PlayerDesign == "PlayerWithOnlyText" || PlayerDesign == "PlayerWithJerseyAndText")
                    {
                        EditArea.FindControl<TextBox>("txtEditText").AcceptsReturn = true;
                        EditArea.FindControl<TextBox>("txtEditText").MaxLength = 25;
                        // An empty box is seeded from the symbol's current Text through
                        // reflection, so editing starts from the stored value rather than from
                        // blank.
                        if (EditArea.FindControl<TextBox>("txtEditText").Text.Count() < 1)
                        {
                            EditArea.FindControl<TextBox>("txtEditText").Text = DrawingSymbol!.GetType().GetProperty("Text")!.GetValue(DrawingSymbol)?.ToString();
                        }
                        e.Handled = true;
                    }
                    else if (PlayerDesign == "PlayerWithOnlyNumber" || PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" || PlayerDesign == "PlayerWithOnlyNumberWithinSquare" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" || PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" || PlayerDesign == "PlayerWithJersey" || PlayerDesign == "PlayerCircleAnimation" || PlayerDesign == "PlayerWithOnlyNumberAndArrow" || PlayerDesign == "PlayerWithSleeves")
                    {
                        // Number-only designs cap the box at 3 characters and, unlike the text
                        // designs, do not seed it from the symbol.
                        EditArea.FindControl<TextBox>("txtEditText").AcceptsReturn = true;
                        EditArea.FindControl<TextBox>("txtEditText").MaxLength = 3;
                        e.Handled = true;
                    }
                }
                // With the text box focused, Tab keeps focus there and reselects its content.
                // Otherwise focus goes to the number box.
                if (e.Key == Key.Tab && EditArea != null)
                {
                    if (EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                    {
                        EditArea.FindControl<TextBox>("txtEditText").Focus();
                        EditArea.FindControl<TextBox>("txtEditText").SelectAll();
                    }
                    else
                    {
                        EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                        EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
                    }
                }
                // A key press on a player whose edit area is hidden opens the editor through
                // EnterEditModeNoSelect.
                if (EditArea != null && !EditArea.IsVisible)
                {
                    EnterEditModeNoSelect();
                }
                // The text-only design measures as if the symbol were 54 wide. Font size is half
                // the width times 1.4, replaced by 18 when it falls below 8 or above 80. For
                // example, width 60 gives 42, and width 200 gives 140, which becomes 18.
                float drawingSymbolSize = PlayerDesign == "PlayerWithOnlyText" ? 54 :  DrawingSymbol.AbsoluteSize.X;
                var formattedText = new FormattedText(
            EditArea.FindControl<TextBox>("txtEditText").Text,
            System.Globalization.CultureInfo.CurrentCulture,
            CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            new Typeface(EditArea.FindControl<TextBox>("txtEditText").FontFamily, EditArea.FindControl<TextBox>("txtEditText").FontStyle, EditArea.FindControl<TextBox>("txtEditText").FontWeight, FontStretch.Normal),
            (((float)(drawingSymbolSize / 2) * 1.4f) < 8 || ((float)(drawingSymbolSize / 2) * 1.4f) > 80) ? 18 : ((float)(drawingSymbolSize / 2) * 1.4f),
            null);
                // Measured text narrower than 110 gives a fixed width of 100. Wider text uses half
                // its width plus 30, so a measured width of 240 gives 150.
                if (formattedText.Width < 110)
                {
                    EditArea.Width = 100;
                }
                else
                {
                    EditArea.Width = (formattedText.Width / 2) + 30;
                }
            }
        }

        /// <summary>
        /// Confirms the edit from the button grid. The lines after the Post call run first and
        /// clear the selection and sidebar. The queued work then writes the edited values about 100
        /// ms later.
        /// </summary>
        private void ButtonGrid_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Posting to the UI thread with a delay lets the synchronous clean-up below finish
            // before the box values are read and the editor is hidden.
            Dispatcher.UIThread.Post(async () =>
            {
                await Task.Delay(100);
                if (EditArea != null && DrawingSymbol.IsPlayerSymbol && EditArea.IsVisible)
                {
                    var numberTextBox = EditArea.FindControl<TextBox>("txtEditNumber");
                    var textTextBox = EditArea.FindControl<TextBox>("txtEditText");

                    // The snapshot is taken before any SetValue call, so PushEditedValues receives
                    // the values as they were before this commit.
                    var beforeValues = SnapshotEditedValues();

                    if (HasSeparateNumberBox)
                    {
                        DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, numberTextBox.Text);
                    }
                    // When both flags are set, this second write wins, so PlayerNumber ends up
                    // with the text box content.
                    if (CarriesNumberInTextBox)
                    {
                        DrawingSymbol.GetType().GetProperty("PlayerNumber").SetValue(DrawingSymbol, textTextBox.Text);
                    }
                    DrawingSymbol.GetType().GetProperty("Text").SetValue(DrawingSymbol, textTextBox.Text);
                    // Unlike CommitOpenEditor, this path writes Text and FontSize unconditionally,
                    // even when nothing changed.
                    DrawingSymbol.GetType().GetProperty("FontSize").SetValue(DrawingSymbol, textTextBox.FontSize);
                    EditArea.IsVisible = false;

                    PushEditedValues(CoachBoardViewModel, beforeValues);
                }
                // Runs whether or not an editor was open: it switches the toolbar and view model
                // back to the Selection tool and clears the edit-mode flag.
                DrawingTarget.SetToolbarTool("Selection");
                DrawingTarget.SetSelectedDrawingSymbol(null);
                CoachBoardViewModel?.ToggleDrawingToolCommand.Execute("Selection");
                isEditModeIsOn = false;
            });

            // Runs immediately in the handler, before the posted work above.
            SelectedDrawingSymbols?.Clear();
            CoachBoardViewModel?.CoachBoardView?.SetSidebarContext(
                Views.CoachBoard.CoachBoardViewModel.SidebarContextType.Selection, false, false);
            CoachBoardViewModel?.CoachBoardView?.AutoCloseSidebar();
            buttonGrid.IsVisible = false;
            deleteButtonGrid.IsVisible = false;
            DrawingTarget.SetSelectedDrawingSymbol(null);
            CoachBoardViewModel.IsEquipmentSymbolSelected = false;
            e.Handled = true; ;
        }

        /// <summary>
        /// True only while the edit area is visible for a player symbol, so equipment symbols never
        /// count as having an open editor.
        /// </summary>
        public override bool IsEditorOpen => EditArea != null && EditArea.IsVisible
            && DrawingSymbol != null && DrawingSymbol.IsPlayerSymbol;

        /// <summary>
        /// Writes the edit boxes back to the symbol without closing the editor. OnPointerPressed
        /// calls it first, so typed values are saved before a new press changes the selection.
        /// </summary>
        public override void CommitOpenEditor()
        {
            if (!IsEditorOpen) return;
            var txtNumber = EditArea?.FindControl<TextBox>("txtEditNumber");
            var txtText = EditArea?.FindControl<TextBox>("txtEditText");
            if (txtNumber == null || txtText == null) return;

            var numProp = DrawingSymbol.GetType().GetProperty("PlayerNumber");
            var textProp = DrawingSymbol.GetType().GetProperty("Text");

            // A separate number box takes priority. Designs that carry the number in the text box
            // use that box, and any other design leaves PlayerNumber untouched (null source).
            string numberSource = HasSeparateNumberBox ? txtNumber.Text
                                : CarriesNumberInTextBox ? txtText.Text
                                : null;

            bool changed = false;
            // Each property is written only when its value differs, and PushEditedValues is called
            // only if at least one write happened.
            var beforeValues = SnapshotEditedValues();
            if (numberSource != null && numProp != null && (string)numProp.GetValue(DrawingSymbol) != numberSource)
            {
                numProp.SetValue(DrawingSymbol, numberSource);
                changed = true;
            }
            if (txtText.Text != null && textProp != null && (string)textProp.GetValue(DrawingSymbol) != txtText.Text)
            {
                textProp.SetValue(DrawingSymbol, txtText.Text);
                changed = true;
            }
            if (changed)
            {
                PushEditedValues(CoachBoardViewModel, beforeValues);
            }
        }

        /// <summary>
        /// Stores the focused box's text on the symbol, hides the edit area, then grows the symbol
        /// to fit the text. Width and height never go below 3 and 2.6 times the derived font size.
        /// </summary>
        private void ModifySizeToContent(double? rightPadding = null)
        {
            TextBox activeTextBox;
            if (EditArea.FindControl<TextBox>("txtEditNumber").IsFocused)
            {
                activeTextBox = EditArea.FindControl<TextBox>("txtEditNumber");
            }
            else
            {
                activeTextBox = EditArea.FindControl<TextBox>("txtEditText");
            }

            if (activeTextBox != null && activeTextBox.Text != null)
            {
                // The number box, and the text box of designs that carry the number in it, store
                // PlayerNumber; any other text box stores Text.
                string targetProperty = activeTextBox != EditArea.FindControl<TextBox>("txtEditNumber") && !CarriesNumberInTextBox ? "Text" : "PlayerNumber";
                // The property is set only when its string form differs from the box, which avoids
                // a redundant write.
                if (DrawingSymbol.GetType().GetProperty(targetProperty)?.GetValue(DrawingSymbol)?.ToString() != activeTextBox.Text)
                {
                    DrawingSymbol.GetType().GetProperty(targetProperty).SetValue(DrawingSymbol, activeTextBox.Text);
                }
            }


            // The edit area is hidden before resizing, so the symbol is redrawn with its new size
            // rather than under the editor.
            if (EditArea != null)
                EditArea.IsVisible = false;

            if (activeTextBox.Text != null)
            {
                // Measure text width for this font size (single line)
                float drawingSymbolSize = (float)(DrawingSymbol.AbsoluteSize.X / 2f) * 1.4f;
                // Here the symbol width is already turned into a font size (half the width times
                // 1.4), clamped to 18 outside 8 to 80 as in the key handler.
                var formattedText = new FormattedText(
                    activeTextBox.Text,
                    CultureInfo.CurrentCulture,
                    CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
                    new Typeface(activeTextBox.FontFamily, activeTextBox.FontStyle, activeTextBox.FontWeight, FontStretch.Normal),
                    drawingSymbolSize < 8 || drawingSymbolSize > 80 ? 18 : drawingSymbolSize,
                    null);

                // Lines are counted by splitting on Environment.NewLine, and an empty box counts
                // as one line.
                int lineCount = !string.IsNullOrEmpty(activeTextBox.Text)
                    ? activeTextBox.Text.Split(Environment.NewLine).Count()
                    : 1;
                float lineHeight = (float)(formattedText.LineHeight * 1.30f);
                // With no padding given, 3 times the font size is added. For example, width 40
                // gives font size 28, and text 50 wide gives 50 + 84 = 134. A given padding is
                // doubled for a single line.
                double newWidth = formattedText.Width
                    + (rightPadding.HasValue ? rightPadding.Value * (lineCount == 1 ? 2 : 1) : (drawingSymbolSize * 3));
                // Height leaves room for one extra line. A LineHeight of 20 gives 26 per line, so
                // one line asks for 52.
                float newHeight = (lineCount + 1) * lineHeight;
                // These are the minimums. At font size 28 they are 84 wide and 72.8 high, so the
                // 52 above becomes 72.8.
                double horiDiff = 3 * drawingSymbolSize;
                double veriDiff = 2.6f * drawingSymbolSize;
                double diffX = newWidth - horiDiff;
                double diffY = newHeight - veriDiff;

                // The resize is applied only while edit elements exist for the symbol. Without
                // them, the text is stored but the size is left as it was.
                if (this.EditElements != null && this.EditElements.Count > 0)
                {

                    var symbolSize = DrawingSymbol.AbsoluteSize;

                    // Each axis is written only when the computed value differs from the current
                    // one. The larger of the computed value and the minimum is used.
                    if (newWidth != DrawingSymbol.AbsoluteSize.X)
                    {
                        if (diffX > 0)
                        {
                            symbolSize.X = (float)newWidth;

                        }
                        else
                        {
                            symbolSize.X = (float)horiDiff;
                        }
                    }

                    if (newHeight != DrawingSymbol.AbsoluteSize.Y)
                    {
                        if (diffY > 0)
                        {
                            symbolSize.Y = (float)newHeight;
                        }
                        else
                        {
                            symbolSize.Y = (float)veriDiff;
                        }
                    }
                    DrawingSymbol.AbsoluteSize = symbolSize;
                }
            }

        }

        // Hides the overlay parts that InitializeComponent (PlayerAndEquipmentEditElement.ControlTree) builds;
        // the controls are shown as the selection needs them.
        private void HideOverlayParts()
        {
            // Nothing is hidden until both button grids exist, so an early call before the control
            // tree is built does nothing.
            if (buttonGrid != null && deleteButtonGrid != null)
            {
                spGrids.IsVisible = false;
                EditArea.IsVisible = false;
                buttonGrid.IsVisible = false;
                deleteButtonGrid.IsVisible = false;
                rotateButtonGrid.IsVisible = false;
                contextMenu.IsVisible = false;

                // Menu items are hidden by default
                deleteMI.IsVisible = false;
                editMI.IsVisible = false;
                rotateMI.IsVisible = false;
                pulsateMI.IsVisible = false;
                groupMI.IsVisible = false;
                ungroupMI.IsVisible = false;
                copyMI.IsVisible = false;
                moveBehindMI.IsVisible = false;
                moveToFrontMI.IsVisible = false;
                moveForwardMI.IsVisible = false;
                moveBackwardMI.IsVisible = false;
                currentLayerMI.IsVisible = false;
            }
        }

        /// <summary>
        /// Deletes through the view model, then finishes the canvas's active drawing tool so no
        /// half-finished tool action stays on the deleted symbol.
        /// </summary>
        private void DeleteButtonGrid_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            //handle the event, so the dummybutton doesn't get it too.
            e.Handled = true;

            // Route through the VM command
            CoachBoardViewModel.DeleteSymbolCommand.Execute(null);
            // When the drawing target is not an SKCanvasViewControl, the conditional access skips
            // the tool finish.
            var scvcDel = DrawingTarget as SKCanvasViewControl;
            scvcDel?.CurrentDrawingTool?.Finish();
            isEditModeIsOn = false;
            contextMenu.IsVisible = false;
        }

        /// <summary>
        /// Moves the pointer state during a press and picks a cursor. A rotate handle has priority,
        /// then a resize handle, then the body of the symbol.
        /// </summary>
        public override void OnPointerMoved(double x, double y)
        {
            // NaN or infinite coordinates are replaced with 0 so the SKPoint and the hit tests
            // below get finite values.
            if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
            if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;

            SKPoint position = new SKPoint((float)x, (float)y);
            if ((DrawingTarget as SKCanvasViewControl).IsPointerPressed)
            {
                // When not dragging, the grab offset recorded in OnPointerPressed is subtracted,
                // so the edit element keeps its position relative to the pointer.
                if (isDragging)
                    PointerPosition = position;
                else
                    PointerPosition = new SKPoint(position.X - pointPositionDifference.X, position.Y - pointPositionDifference.Y);
            }

            // Update HoverPointPosition on every move so the rotate handle highlight clears
            // when the pointer leaves the handle, even when there is an active edit element.
            HoverPointPosition = position;

            var scv = DrawingTarget as SKCanvasViewControl;
            DrawingSymbol rotateTarget = null;
            // A single selection is tested against its own rotate handle. A multi-selection asks
            // the canvas which symbol's handle is under the pointer.
            if (scv._selectionSnapshot?.Count == 1)
            {
                if (scv.IsOnRotateHandle(position))
                    rotateTarget = scv._selectionSnapshot[0];
            }
            else if (scv._selectionSnapshot?.Count > 1)
            {
                rotateTarget = scv.HitTestRotateHandle(position);
            }

            if (rotateTarget != null)
            {
                scv.RotationAnchorSymbol = rotateTarget;
                Cursor = new Cursor(StandardCursorType.Hand);
                isHovered = true;
                // The early return skips the resize and body tests, so the hand cursor stays while
                // over a rotate handle.
                return;
            }

            isHovered = false;

            // Cursor hint when over a resize handle
            var handleHit = scv.HitTestResizeHandle(position);
            if (handleHit.HasValue)
            {
                Cursor = new Cursor(StandardCursorType.SizeAll);
                return;
            }

            bool found = false;
            // Hit-testing uses the last selected symbol, or this element's own symbol when nothing
            // is selected, converted into that symbol's relative coordinates.
            var sym2 = SelectedDrawingSymbols == null || SelectedDrawingSymbols.Count == 0 ? DrawingSymbol : SelectedDrawingSymbols.LastOrDefault();
            if (sym2 is not null)
            {
                var relPos = sym2.ConvertToRelativePoint(position);

                if (sym2.ContainsPoint(relPos, false))
                {
                    found = true;
                }
            }

            (DrawingTarget as SKCanvasViewControl).symbolFound = found;

            if ((DrawingTarget as SKCanvasViewControl).symbolFound)
            {
                pointerEnteredPosition = position;
                Cursor = new Cursor(StandardCursorType.SizeAll);
            }
            else
            {
                (DrawingTarget as SKCanvasViewControl).symbolFound = false;
                Cursor = new Cursor(StandardCursorType.Arrow);
            }
        }

        /// <summary>
        /// Ends a press. A repeated left click on a single selected player opens the editor, and
        /// the drag and click state is reset.
        /// </summary>
        public override void OnPointerReleased(double x, double y)
        {

            if (double.IsNaN(x) || double.IsInfinity(x)) x = 0;
            if (double.IsNaN(y) || double.IsInfinity(y)) y = 0;

            // clickNo above 1 means the canvas counted more than one click for this press
            // sequence.
            if (EditArea != null && !EditArea.IsVisible && (DrawingTarget as SKCanvasViewControl).clickNo > 1 && DrawingSymbol.IsPlayerSymbol)
            {
                if ((DrawingTarget as SKCanvasViewControl)?.properties.IsLeftButtonPressed == true && (DrawingTarget as SKCanvasViewControl).SelectedDrawingSymbol != null)
                {
                    // With a null selection the lifted comparison is false, so the editor is not
                    // opened.
                    if (SelectedDrawingSymbols?.Count < 2)
                    {
                        EnterEditMode();
                    }
                }
            }

            // Whenever a player's edit area exists, focus goes back to the text box if it had it,
            // otherwise to the number box, with the content selected.
            if (EditArea != null && DrawingSymbol.IsPlayerSymbol)
            {
                if (EditArea.FindControl<TextBox>("txtEditText").IsFocused)
                {
                    EditArea.FindControl<TextBox>("txtEditText").Focus();
                    EditArea.FindControl<TextBox>("txtEditText").SelectAll();
                }
                else
                {
                    EditArea.FindControl<TextBox>("txtEditNumber").Focus();
                    EditArea.FindControl<TextBox>("txtEditNumber").SelectAll();
                }
            }

            (DrawingTarget as SKCanvasViewControl).IsPointerPressed = false;
            (DrawingTarget as SKCanvasViewControl).clickNo = 0;
            // Clearing these ends the drag that OnPointerPressed started, so the next move does
            // not reuse old start positions.
            isDragging = false;
            initialSymbolPositions.Clear();
            SelectedEditElement = null;
        }

        /// <summary>
        /// Records the entry point relative to this control. OnPointerMoved overwrites it while the
        /// pointer is over the symbol.
        /// </summary>
        private void OnPointerEntered(object? sender, PointerEventArgs e)
        {
            pointerEnteredPosition = e.GetPosition(this).ToSKPoint();
        }



        /// <summary>
        /// Starts a press: commits the editor, prepares drag state, finds the edit element under
        /// the pointer, and then either opens the context menu (right button) or positions the
        /// buttons.
        /// </summary>
        public override void OnPointerPressed(double x, double y)
        {
            SKPoint position = new SKPoint((float)x, (float)y);
            pointerPressedPosition = position;
            // Committing before the selection logic below means values typed into an open editor
            // are not lost when the press moves to another symbol.
            CommitOpenEditor();

            // Begin dragging operation
            isDragging = true;
            dragStartPoint = position;
            initialSymbolPositions.Clear();
            SelectedEditElement = null;

            // If no bounding boxes exist but at least one symbol is present, creates a new bounding box
            if (SelectedDrawingSymbols.Count > 0)
            {
                // Bounding boxes are built for the whole selection only when none exist yet, so
                // existing boxes keep their state across presses.
                if (!EditElementsList.Any())
                {
                    CreateBoundingBoxesForSelection();

                }
            }
            else if (this.EditElements == null || !this.EditElements.Any())
            {
                // With nothing selected, one bounding box is created for this element's own symbol
                // when it has no edit elements.
                CreateBoundingBox(default);
            }
            if (SelectedDrawingSymbols.Count > 0)
            {
                //Checks and assigns the clicked edit element
                foreach (var elementGroup in EditElementsList)
                {
                    // The break leaves only the inner loop, so a match in a later group replaces
                    // an earlier one. Within a group, the first match is kept.
                    foreach (var edit in elementGroup)
                    {
                        if (ContainsPoint(position, edit))
                        {
                            SelectedEditElement = edit;
                            // The offset between the press and the element's position is what
                            // OnPointerMoved subtracts to keep the grab point fixed.
                            pointPositionDifference = new SKPoint(position.X - edit.Position.X, position.Y - edit.Position.Y);
                            break;
                        }
                    }
                }
            }

            if (SelectedEditElement is not null)
            {
                isDragging = true;
                dragStartPoint = position;
                initialSymbolPositions.Clear();
                // Start positions are keyed by symbol, iterating over a copy of the selection.
                // They are recorded only when an edit element was hit.
                foreach (var sym in SelectedDrawingSymbols.ToList())
                {
                    initialSymbolPositions[sym] = sym.AbsolutePosition;
                }
            }

            // A right press opens the context menu and returns before the button grid is
            // repositioned.
            if ((DrawingTarget as SKCanvasViewControl)?.properties.IsRightButtonPressed == true)
            {
                OpenSymbolContextMenu(x, y);
                return;
            }

            // No button positioning in Television Mode
            if (!CoachBoardViewModel!.TelevisionMode)
                SetButtonPosition();
        }

        /// <summary>
        /// Rebuilds missing bounding boxes for a non-empty selection after layout, for example
        /// after boxes were cleared while symbols stayed selected.
        /// </summary>
        public void OnLayoutUpdated(object? sender, EventArgs? e)
        {
            // A zero width or height means layout has not produced a size yet, so nothing is
            // built. Nothing is rebuilt during a drag either.
            if (Bounds.Width == 0 || Bounds.Height == 0)
            {
                return; // Avoid updating size when the control hasn't been properly initialized
            }
            // Skip during active drag
            if (isDragging) return;

            if (SelectedDrawingSymbols != null && SelectedDrawingSymbols.Count > 0)
            {
                if (!EditElementsList.Any())
                {
                    CreateBoundingBoxesForSelection();
                }
            }
        }
    }
}
