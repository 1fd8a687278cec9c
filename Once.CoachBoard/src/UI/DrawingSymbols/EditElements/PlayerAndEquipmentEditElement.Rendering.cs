/*
 * Draws the selection overlay for player and equipment symbols on a Skia canvas and drives their
 * context menu. OpenSymbolContextMenu shows and positions the menu, then picks which items appear
 * from the selection count and the kind and design of the last selected symbol. Each edit-element
 * list holds a body element at index 0 and four corner handles at indexes 1 to 4.
 * SyncOverlayFromModel moves those elements to the symbol's current position, and ContainsPoint
 * hit-tests them through their outline paths. Render hands RenderToCanvas to a CustomDrawOp, which
 * draws the rotation handle, the body fill and the corner handles, and keeps the button panel
 * placed at the symbol's center.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Colors = Avalonia.Media.Colors;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
{
    /// <summary>
    /// The menu is made visible and focused before SetContextMenuPosition computes where it goes,
    /// and the returned point becomes its Canvas left and top.
    /// </summary>
    public override void OpenSymbolContextMenu(double x, double y)
    {
        contextMenu.IsVisible = true;
        contextMenu.Focus();

        SKPoint menuPos = (DrawingTarget as SKCanvasViewControl).SetContextMenuPosition(contextMenu, (float)x, (float)y, 1.5, 12);

        // Position the canvas at the calculated coordinates
        Canvas.SetLeft(contextMenu, menuPos.X);
        Canvas.SetTop(contextMenu, menuPos.Y);

        // With more than one symbol selected, the actions that work on a single symbol (rotate,
        // pulsate, edit) are hidden, while copy, delete, grouping and layer ordering stay.
        if (SelectedDrawingSymbols.Count > 1)
        {
            copyMI.IsVisible = true;
            deleteMI.IsVisible = true;
            rotateMI.IsVisible = false;
            pulsateMI.IsVisible = false;
            editMI.IsVisible = false;

            moveToFrontMI.IsVisible = true;
            moveBehindMI.IsVisible = true;
            moveForwardMI.IsVisible = true;
            moveBackwardMI.IsVisible = true;
            currentLayerMI.IsVisible = true;
        }
        else
        {
            // The single-selection checks all look at the last selected symbol. When nothing is
            // selected, LastOrDefault is null, so rotate, pulsate and edit are hidden but copy,
            // delete and the layer items still show.
            if (SelectedDrawingSymbols.LastOrDefault() != null && SelectedDrawingSymbols.LastOrDefault().IsEquipmentSymbol)
            {
                rotateMI.IsVisible = true;
            }
            else
            {
                rotateMI.IsVisible = false;
            }

            // Pulsate is offered for player symbols only when PlayerDesign matches one of the
            // listed design names. Any other design hides it, unless the cross-symbol branch below
            // matches.
            if (SelectedDrawingSymbols.LastOrDefault() != null && SelectedDrawingSymbols.LastOrDefault().IsPlayerSymbol &&
                (
                PlayerDesign == "" ||
                PlayerDesign == "PlayerWithOnlyNumber" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinTriangle" ||
                PlayerDesign == "PlayerWithOnlyNumberWithinSquare" ||
                PlayerDesign == "PlayerWithNumberAndText" ||
                PlayerDesign == "PlayerWithJersey" ||
                PlayerDesign == "PlayerWithJerseyAndText" ||
                PlayerDesign == "PlayerWithNumberAndTextWithoutTextBackground" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShine" ||
                PlayerDesign == "PlayerWithOnlyNumberAndCircleShineTransparentBackground" ||
                PlayerDesign == "PlayerCircleAnimation" ||
                PlayerDesign == "PlayerWithOnlyNumberAndArrow" ||
                PlayerDesign == "PlayerWithSleeves" ||
                PlayerDesign == "PlayerWithOnlyText"
                ))
            {
                // The header shows the current pulsate state: a null or empty Pulsate gives the
                // start label, and any other value gives the stop label.
                if (string.IsNullOrEmpty(Pulsate))
                {
                    pulsateMI.Header = _coachBoardViewModel.CoachBoard_MenuItem_StartPulsate;
                }
                else
                {
                    pulsateMI.Header = _coachBoardViewModel.CoachBoard_MenuItem_StopPulsate;
                }
                pulsateMI.IsVisible = true;
            }
            else if (SelectedDrawingSymbols.LastOrDefault() is PlayerCrossSymbol || SelectedDrawingSymbols.LastOrDefault() is DashedPlayerCrossSymbol)
            {
                if (string.IsNullOrEmpty(Pulsate))
                {
                    pulsateMI.Header = _coachBoardViewModel.CoachBoard_MenuItem_StartPulsate;
                }
                else
                {
                    pulsateMI.Header = _coachBoardViewModel.CoachBoard_MenuItem_StopPulsate;
                }
                pulsateMI.IsVisible = true;
            }
            else
            {
                pulsateMI.IsVisible = false;
            }

            if (SelectedDrawingSymbols.LastOrDefault() != null && SelectedDrawingSymbols.LastOrDefault().IsPlayerSymbol)
            {
                editMI.IsVisible = true;
            }
            else
            {
                editMI.IsVisible = false;
            }

            copyMI.IsVisible = true;
            moveToFrontMI.IsVisible = true;
            moveBehindMI.IsVisible = true;
            moveForwardMI.IsVisible = true;
            moveBackwardMI.IsVisible = true;
            currentLayerMI.IsVisible = true;
            deleteMI.IsVisible = true;
        }

        // Group and ungroup are never shown together; which one appears depends on whether the
        // canvas control has a group active.
        if (_coachBoardViewModel.CanvasViewControl.IsGroupActive == false)
        {
            groupMI.IsVisible = true;
            ungroupMI.IsVisible = false;
        }
        else
        {
            ungroupMI.IsVisible = true;
            groupMI.IsVisible = false;
        }
    }

    /// <summary>
    /// Clearing initialSymbolPositions makes sure the next drag records fresh starting positions
    /// instead of reusing those from the cancelled one.
    /// </summary>
    public override void CancelPointerDrag()
    {
        isDragging = false;
        SelectedEditElement = null;
        initialSymbolPositions.Clear();
    }

    public override void SyncOverlayFromModel(bool rebuildOutlines)
    {
        // Only refresh edit-element (corner handle) positions here — the
        // symbol's own position / size / scale are already updated by its
        // drawing symbol object.
        foreach (var list in EditElementsList)
        {
            // Lists with fewer than five elements are skipped because UpdateEditElementsPositions
            // writes indexes 0 to 4.
            if (list.Count < 5) continue;
            var editElement = list[0];
            if (editElement.DrawingSymbol == null) continue;

            // When rebuildOutlines is false, only the positions change, and the outline paths that
            // ContainsPoint hit-tests keep their previous shape.
            UpdateEditElementsPositions(list, editElement.DrawingSymbol.AbsolutePosition);
            if (rebuildOutlines)
            {
                SetBoundingBoxOutlinePath(ref editElement, list);
            }
        }
        InvalidateVisual();
    }

    /// <summary>
    /// Callers must pass a list of at least five elements; only null and empty lists are guarded.
    /// Example: center (100,50) and a body of 40×20 give corner 1 at (80,40), 2 at (120,40), 3 at
    /// (80,60) and 4 at (120,60).
    /// </summary>
    private void UpdateEditElementsPositions(System.Collections.Generic.List<DrawingSymbolEditElement> editElements, SKPoint center)
    {
        if (editElements == null || editElements.Count == 0) return;

        var visualElement = editElements[0];
        float width = visualElement.Width;
        float height = visualElement.Height;

        editElements[0].Position = new SKPoint(center.X, center.Y);
        editElements[1].Position = new SKPoint(center.X - width / 2, center.Y - height / 2);
        editElements[2].Position = new SKPoint(center.X + width / 2, center.Y - height / 2);
        editElements[3].Position = new SKPoint(center.X - width / 2, center.Y + height / 2);
        editElements[4].Position = new SKPoint(center.X + width / 2, center.Y + height / 2);
    }

    /// <summary>
    /// An element with no outline path never counts as hit.
    /// </summary>
    private bool ContainsPoint(SKPoint p, DrawingSymbolEditElement editElement)
    {
        bool contains = false;
        if (editElement.OutlinePath != null)
            contains = editElement.OutlinePath.Contains(p.X, p.Y);
        return contains;
    }

    /// <summary>
    /// Only the EditElements list is hit-tested, not EditElementsList, and the search stops at the
    /// first element whose outline contains the point.
    /// </summary>
    public override bool ContainsPoint(SKPoint point)
    {
        bool result = false;

        if (EditElements.Any())
        {
            foreach (var element in EditElements.ToList()) // Copy to avoid modifying the collection while iterating
            {
                if (ContainsPoint(point, element))
                {
                    result = true;
                    break;
                }
            }
        }
        return result;
    }

    private void RenderToCanvas(SKCanvas canvas)
    {
        if (DrawingSymbol == null)
            return;

        var fillPaint = new SKPaint
        {
            IsAntialias = true,
            Color = new SKColor(255, 255, 255).WithAlpha(220),
            Style = SKPaintStyle.Fill,
            StrokeWidth = 0
        };

        // The rotation handle is drawn only when edit mode is off. The canvas is rotated about the
        // symbol's center by the view model's Rotation so the handle turns with the symbol, and
        // Save/Restore keep that rotation from reaching the later drawing.
        if (!isEditModeIsOn)
        {
            // Draw the rotation handle (ball connected by a line)
            SKPoint center = DrawingSymbol.AbsolutePosition;

            float ballRadius = (DrawingTarget as SKCanvasViewControl).GetRotateHandleRadius(DrawingSymbol);

            float radius = (float)DrawingSymbol.ViewModel.Rotation;

            // Save canvas state and apply rotation
            canvas.Save();
            canvas.RotateDegrees(radius, center.X, center.Y);

            (DrawingTarget as SKCanvasViewControl).DrawRotateHandle(canvas, center, ballRadius, rotationStartAngle, isHovered);

            // Restore canvas state
            canvas.Restore();
        }

        // EditElementsList is used when it has entries; otherwise EditElements is wrapped as the
        // single list, and when both are missing nothing is drawn.
        List<List<DrawingSymbolEditElement>> listOfEditElements = EditElementsList != null && EditElementsList.Count > 0
            ? EditElementsList
            : (EditElements != null ? new List<List<DrawingSymbolEditElement>> { EditElements } : new List<List<DrawingSymbolEditElement>>());

        foreach (var list in listOfEditElements)
        {
            foreach (var editElement in list.ToList())
            {
                var position = editElement.Position;

                // Save canvas state and apply rotation
                if (editElement.DrawingSymbol.ViewModel.Rotation > 0)
                {
                    // Rotation is applied only for values above zero, and the same test guards the
                    // Restore below so every Save is matched. Zero and negative rotations draw
                    // unrotated.
                    canvas.Save();
                    canvas.RotateDegrees((float)editElement.DrawingSymbol.ViewModel.Rotation, editElement.DrawingSymbol.AbsolutePosition.X, editElement.DrawingSymbol.AbsolutePosition.Y);
                }

                // The inverse transform's scale converts AbsoluteSize back out of the symbol's
                // scaling. Example: an AbsoluteSize of 80 with a transform ScaleX of 2 gives an
                // inverse ScaleX of 0.5, so the drawn width is 40.
                SKMatrix invertedTransform = editElement.DrawingSymbol.TransformationMatrix.Invert();

                SKPoint size = new SKPoint(editElement.DrawingSymbol.AbsoluteSize.X * invertedTransform.ScaleX, editElement.DrawingSymbol.AbsoluteSize.Y * invertedTransform.ScaleY);

                // w and h halve the size to find the top-left corner, and scale factors of 1 leave
                // the size unchanged. Example: center (100,100) and size (40,20) give left 80, top
                // 90, right 120 and bottom 110.
                float w = 2;
                float h = 2;

                float scaleX = 1;
                float scaleY = 1;

                // The body element fills the symbol's bounds with translucent white. Handle
                // elements are drawn at corners recomputed here from the symbol, not from their
                // stored Position.
                if (editElement.EditIndex == 0)
                {
                    // Fill the rectangle
                    if (editElement.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        canvas.DrawRect(editElement.DrawingSymbol.AbsolutePosition.X - size.X / 2, editElement.DrawingSymbol.AbsolutePosition.Y - size.Y / 2, size.X * 1, size.Y * 1, fillPaint);
                    }
                }
                else
                {
                    var fillPaint2 = new SKPaint
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255, 50),
                        Style = SKPaintStyle.StrokeAndFill,
                        StrokeWidth = 2
                    };

                    var strokePaint = new SKPaint
                    {
                        IsAntialias = true,
                        Color = new SKColor(255, 255, 255),
                        Style = SKPaintStyle.Fill,
                        StrokeWidth = 0
                    };

                    SKPoint symbolPosition = editElement.DrawingSymbol.AbsolutePosition;
                    float left = symbolPosition.X - size.X / w;
                    float top = symbolPosition.Y - size.Y / h;
                    float displayW = size.X * scaleX;
                    float displayH = size.Y * scaleY;
                    float right = left + displayW;
                    float bottom = top + displayH;

                    SKPoint newP;
                    // The index-to-corner mapping matches UpdateEditElementsPositions, and any
                    // unknown index falls back to the top-left corner.
                    switch (editElement.EditIndex)
                    {
                        case 1:
                            newP = new SKPoint(left, top);
                            break;
                        case 2:
                            newP = new SKPoint(right, top);
                            break;
                        case 3:
                            newP = new SKPoint(left, bottom);
                            break;
                        case 4:
                            newP = new SKPoint(right, bottom);
                            break;
                        default:
                            newP = new SKPoint(left, top);
                            break;
                    }

                    SKPoint p = newP;

                    // With handleSize at 1, each handle rectangle takes the edit element's own
                    // Width and Height, centered on its corner.
                    float handleSize = 1;
                    var adjustedWidth = editElement.Width * handleSize;
                    var adjustedHeight = editElement.Height * handleSize;

                    // Calculate the rectangle bounds
                    SKRect rect = new SKRect(
                        p.X - adjustedWidth / 2,
                        p.Y - adjustedHeight / 2,
                        p.X + adjustedWidth / 2,
                        p.Y + adjustedHeight / 2);

                    if (editElement.DrawingSymbol != null && !CoachBoardViewModel.TelevisionMode)
                    {
                        // Two passes are drawn: a faint stroke-and-fill with a 2-pixel stroke that
                        // reaches past the rectangle's edge, then an opaque white fill over the
                        // same rectangle.
                        canvas.DrawRect(rect, fillPaint2);
                        canvas.DrawRect(rect, strokePaint);
                    }
                }

                if (!(CoachBoardViewModel.TelevisionMode))
                {
                    // The panel is shown through a posted callback after a 1 ms delay, not during
                    // the render pass. One post is queued for each edit element on every render
                    // outside television mode.
                    Dispatcher.UIThread.Post(async () =>
                   {
                       await Task.Delay(1);
                       spGrids.IsVisible = true;
                   });
                }

                // Restore canvas state
                if (editElement.DrawingSymbol.ViewModel.Rotation > 0)
                {
                    canvas.Restore();
                }
            }
        }

        if (!(CoachBoardViewModel.TelevisionMode))
        {
            // The buttons are moved to follow the symbol's center on every render, except in
            // television mode.
            UpdateButtonsPosition(DrawingSymbol.AbsolutePosition);
        }
    }

    public override void Render(DrawingContext context)
    {
        // Drawing is deferred to a Skia custom draw operation over the element's Bounds, which
        // calls RenderToCanvas with the Skia canvas.
        context.Custom(new CustomDrawOp(Bounds, RenderToCanvas));
    }

    /// <summary>
    /// This async void helper makes spGrids visible after a 1 ms delay, the same way as the
    /// callback posted during rendering.
    /// </summary>
    private async void spGrids_Loaded()
    {
        await Task.Delay(1);
        spGrids.IsVisible = true;
    }
}
