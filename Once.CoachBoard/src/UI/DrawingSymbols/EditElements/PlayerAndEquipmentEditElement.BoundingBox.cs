/*
 * Builds a five-element edit set for a drawing symbol, or one set for each symbol of a
 * multi-selection, and turns drags on that set into a new size and position for the symbol. Each
 * set holds a frame at index 0 and four corner handles at indexes 1 to 4. Update fills
 * EditElements through CreateBoundingBox, and CreateBoundingBoxesForSelection fills
 * EditElementsList; both use SetBoundingBoxOutlinePath and SubtractCorner to give the frame an
 * outline with the corner squares cut away. UpdatePosition moves the corners of the matching set,
 * either by translating them or by AspectRatioLockedMove around the opposite corner, then writes
 * the center and size back to the symbol. SetButtonPosition and UpdateButtonsPosition place the
 * spGrids button panel below the symbol's box, or beside or above it when the box crosses a canvas
 * edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using SkiaSharp;
using Once.CoachBoard.Drawings.DrawingSymbols;
using MigraDocCore.DocumentObjectModel.Fields;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.Views.CoachBoard;
using Avalonia.Threading;
using Avalonia.Input;
using Once.CoachBoard.UI.Controls;

namespace Once.CoachBoard.UI.DrawingSymbols.EditElements;

public partial class PlayerAndEquipmentEditElement : DrawingSymbolEditElement
{
    /// <summary>
    /// A pointer drag counts as active for as long as any edit element is selected, whichever
    /// handle it is.
    /// </summary>
    public override bool IsPointerDragActive => SelectedEditElement is not null;
    public override ContextMenu? SymbolContextMenu => contextMenu;

    /// <summary>
    /// Places the spGrids panel relative to the last selected symbol, or to DrawingSymbol when
    /// nothing is selected, and runs on the calling thread, unlike UpdateButtonsPosition, which
    /// repeats the same layout through the dispatcher.
    /// </summary>
    private void SetButtonPosition()
    {
        // In television mode, with editing off, the board view unfocused, the edit area hidden and
        // a click count not above one (or a target that is not an SKCanvasViewControl), the panel
        // is parked off-canvas at (-200, -200) rather than hidden, and nothing else changes.
        if (CoachBoardViewModel?.TelevisionMode is true
     && !isEditModeIsOn
     && CoachBoardViewModel.CoachBoardView?.IsFocused is not true
     && !EditArea.IsVisible
     && (DrawingTarget as SKCanvasViewControl)?.clickNo is not > 1)
        {
            Canvas.SetLeft(spGrids, -200);
            Canvas.SetTop(spGrids, -200);
            return;
        }

        // The three grids are forced visible, then the outer panel is hidden again until its new
        // position is applied; it is shown again below only for a symbol without a parent, and
        // stays hidden when no symbol is found.
        if (!spGrids.IsVisible) { spGrids.IsVisible = true; }
        if (!buttonGrid.IsVisible) { buttonGrid.IsVisible = true; }
        if (!deleteButtonGrid.IsVisible) { deleteButtonGrid.IsVisible = true; }

        spGrids.IsVisible = false;
        // Determine which symbol to use for positioning
        var symbolToPosition = (SelectedDrawingSymbols is null || SelectedDrawingSymbols.Count == 0)
           ? DrawingSymbol
           : SelectedDrawingSymbols.LastOrDefault();

        if (symbolToPosition != null)
        {
            // Scaling the absolute size by the inverse transform's scale undoes the view scale, so
            // an absolute width of 100 under a matrix with ScaleX 2 gives an inverse ScaleX of 0.5
            // and a box width of 50.
            var invertedMatrix = symbolToPosition.TransformationMatrix.Invert();
            var scaledSize = new SKPoint(
                symbolToPosition.AbsoluteSize.X * invertedMatrix.ScaleX,
                symbolToPosition.AbsoluteSize.Y * invertedMatrix.ScaleY);

            SKRect boundingBox = new SKRect
            {
                Left = symbolToPosition.AbsolutePosition.X - scaledSize.X / 2,
                Top = symbolToPosition.AbsolutePosition.Y - scaledSize.Y / 2,
                Right = symbolToPosition.AbsolutePosition.X + scaledSize.X / 2,
                Bottom = symbolToPosition.AbsolutePosition.Y + scaledSize.Y / 2
            };
            // By default the panel's left edge lines up with the box's left edge and its top sits
            // 25 units below the box bottom; a box from (80, 40) to (120, 60) puts the panel at
            // (80, 85).
            float desiredLeft = symbolToPosition.AbsolutePosition.X - scaledSize.X / 2;
            float desiredTop = symbolToPosition.AbsolutePosition.Y + (scaledSize.Y / 2) + 25;

            // The fallbacks are checked in order, so a box crossing both side edges gets the
            // right-edge rule and one crossing top and bottom gets the bottom rule; clamping
            // happens only inside this branch, so a box that fits keeps the default position
            // unclamped.
            if ((boundingBox.Top < 0) ||
                (boundingBox.Right > symbolToPosition.CanvasSize.X) ||
                (boundingBox.Left < 0) ||
                (boundingBox.Bottom + buttonGrid.Bounds.Height > symbolToPosition.CanvasSize.Y))
            {
                // Move buttons below the symbol if out of bounds at the top
                float buttonHeightOffset = 20;
                if (boundingBox.Top < 0)
                {
                    // A box with Top -10 and Bottom 40 puts the panel top at 60, 20 below the box
                    // instead of the default 25.
                    desiredTop = boundingBox.Bottom + buttonHeightOffset;
                }

                // Move buttons to the right of the symbol if out of bounds at the left
                if (boundingBox.Left < 0)
                {
                    desiredLeft = boundingBox.Right + buttonHeightOffset;
                }

                // Move buttons to the left of the symbol if out of bounds at the right
                if (boundingBox.Right > symbolToPosition.CanvasSize.X)
                {
                    // With a box Left of 300, a 120-wide button grid and the 20 offset, the panel
                    // starts at 160, fully left of the box.
                    desiredLeft = boundingBox.Left - (float)buttonGrid.Bounds.Width - buttonHeightOffset;
                }

                // Move buttons above the symbol if out of bounds at the bottom
                if (boundingBox.Bottom + buttonGrid.Bounds.Height > symbolToPosition.CanvasSize.Y)
                {
                    // The placement test and offset use buttonGrid's height, while the clamp below
                    // uses the size of spGrids itself.
                    desiredTop = boundingBox.Top - (float)buttonGrid.Bounds.Height - buttonHeightOffset;
                }

                // Clamp the buttons' position within the canvas bounds
                desiredLeft = Math.Clamp(desiredLeft, 0, Math.Max(0, symbolToPosition.CanvasSize.X - (float)spGrids.Bounds.Width));
                // Math.Max keeps the upper bound at least 0, since Math.Clamp throws when its
                // minimum exceeds its maximum; a panel wider or taller than the canvas is then
                // pinned to 0.
                desiredTop = Math.Clamp(desiredTop, 0, Math.Max(0, symbolToPosition.CanvasSize.Y - (float)spGrids.Bounds.Height));
            }

            Canvas.SetLeft(spGrids, desiredLeft);
            Canvas.SetTop(spGrids, desiredTop);
            // A child symbol, one with a ParentSymbol, keeps the panel hidden.
            spGrids.IsVisible = symbolToPosition.ParentSymbol is not null ? false : true;
        }
    }
    /// <summary>
    /// Discards the current edit set and rebuilds it; because the list is emptied first,
    /// CreateBoundingBox always passes its rebuild check here.
    /// </summary>
    public override void Update()
    {
        EditElements.Clear();
        CreateBoundingBox();
    }

    /// <summary>
    /// Rebuilds EditElements for DrawingSymbol only when the list is empty or the frame (index 0)
    /// is the selected element, so a corner drag keeps its handles. The list is replaced, not
    /// mutated, and its order must match EditIndex 0 to 4, because SetBoundingBoxOutlinePath and
    /// UpdatePosition read the handles by list position.
    /// </summary>
    private void CreateBoundingBox(SKPoint currentPosition = default)
    {
        // The stored width and height are passed through ConvertToAbsolutePoint as a point,
        // turning the relative size into canvas units.
        var widthToHeight = DrawingSymbol.ConvertToAbsolutePoint(new SKPoint(DrawingSymbol.Width, DrawingSymbol.Height));
        var width = widthToHeight.X;
        var height = widthToHeight.Y;
        var boundingBoxSize = new SKPoint((float)width, (float)height);
        // Handle size in relative units; only its converted X is used, for both width and height,
        // so the handles stay square on a canvas that is not square.
        var defaultEditElementSize = new SKPoint(0.009f, 0.009f);
        // SKPoint's default is (0, 0), so an explicit (0, 0) argument also falls back to the
        // symbol's own position.
        SKPoint? centerPosition = currentPosition == default ? DrawingSymbol.Position : currentPosition;
        var position = DrawingSymbol.ConvertToAbsolutePoint(centerPosition.Value);
        if (!EditElements.Any() || SelectedEditElement?.EditIndex.Equals(0) == true)
        {
            // Create bounding box edit element
            var editElement0 = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 0,
                Position = position,
                Width = (float)width,
                Height = (float)height,
            };

            // Each corner handle sits on a frame corner: with center (100, 50), width 40 and
            // height 20, handles 1 to 4 land at (80, 40), (120, 40), (80, 60) and (120, 60).
            var editElement1 = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 1,
                Position = new SKPoint((float)(position.X - (editElement0.Width / 2)), (float)(position.Y - editElement0.Height / 2)),
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement2 = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 2,
                Position = new SKPoint(position.X + (editElement0.Width / 2), (float)(position.Y - editElement0.Height / 2)),
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement3 = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 3,
                Position = new SKPoint(position.X - (editElement0.Width / 2), position.Y + editElement0.Height / 2),
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement4 = new DrawingSymbolEditElement
            {
                DrawingSymbol = DrawingSymbol,
                EditIndex = 4,
                Position = new SKPoint(position.X + (editElement0.Width / 2), position.Y + editElement0.Height / 2),
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            EditElements = new List<DrawingSymbolEditElement>()
          {
              editElement0,
              editElement1,
              editElement2,
              editElement3,
              editElement4
          };

            // The outline is built only once the list holds all five elements, because the outline
            // routine does nothing with fewer.
            SetBoundingBoxOutlinePath(ref editElement0, EditElements);
        }
    }

    /// <summary>
    /// Builds one five-element edit set per selected symbol into EditElementsList, with the same
    /// index layout as CreateBoundingBox, so UpdatePosition can find a symbol's set through its
    /// frame. SelectedDrawingSymbols must not be null here; an empty selection leaves the list
    /// empty.
    /// </summary>
    private void CreateBoundingBoxesForSelection()
    {
        EditElementsList.Clear();

        foreach (var symbol in SelectedDrawingSymbols!)
        {
            var widthToHeight = symbol.ConvertToAbsolutePoint(new SKPoint(symbol.Width, symbol.Height));
            // A size above 1 is taken as absolute pixels, a smaller one is converted.
            var width = symbol.Width > 1 ? symbol.Width : widthToHeight.X;
            var height = symbol.Height > 1 ? symbol.Height : widthToHeight.Y;
            var boundingBoxSize = new SKPoint((float)width, (float)height);
            var defaultEditElementSize = new SKPoint(0.009f, 0.009f);
            // The center comes straight from AbsolutePosition, so unlike CreateBoundingBox no
            // conversion of Position is done.
            SKPoint? centerPosition = symbol.AbsolutePosition;

            var editElement0 = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 0,
                Position = centerPosition.Value,
                Width = (float)width,
                Height = (float)height,
            };

            var editElement1 = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 1,
                Position = new SKPoint((float)(centerPosition.Value.X - (editElement0.Width / 2)), (float)(centerPosition.Value.Y - editElement0.Height / 2)),
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement2 = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 2,
                Position = new SKPoint(centerPosition.Value.X + (editElement0.Width / 2), (float)(centerPosition.Value.Y - editElement0.Height / 2)),
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement3 = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 3,
                Position = new SKPoint(centerPosition.Value.X - (editElement0.Width / 2), centerPosition.Value.Y + editElement0.Height / 2),
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            var editElement4 = new DrawingSymbolEditElement
            {
                DrawingSymbol = symbol,
                EditIndex = 4,
                Position = new SKPoint(centerPosition.Value.X + (editElement0.Width / 2), centerPosition.Value.Y + editElement0.Height / 2),
                Height = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
                Width = DrawingSymbol.ConvertToAbsolutePoint(defaultEditElementSize).X,
            };

            // This local shadows the EditElements property, so the single-symbol set is left
            // untouched and each selection set lives only in EditElementsList.
            List<DrawingSymbolEditElement> EditElements = new List<DrawingSymbolEditElement>()
            {
                editElement0,
                editElement1,
                editElement2,
                editElement3,
                editElement4
            };

            EditElementsList.Add(EditElements);
            SetBoundingBoxOutlinePath(ref editElement0, EditElements);
        }
    }

    /// <summary>
    /// Gives the frame its full rectangle with a square cut around each corner handle, and on the
    /// way gives each handle its own outline. A null list or one with fewer than five elements
    /// leaves every outline as it was.
    /// </summary>
    private void SetBoundingBoxOutlinePath(ref DrawingSymbolEditElement boundingBox, List<DrawingSymbolEditElement> editElements)
    {
        if (editElements == null || editElements.Count < 5) return;
        boundingBox.OutlinePath = new SKPath();
        boundingBox.OutlinePath.AddRect(new SKRect(
             boundingBox.Position.X - (boundingBox.Width / 2),
             boundingBox.Position.Y - (boundingBox.Height / 2),
             boundingBox.Position.X + (boundingBox.Width / 2),
             boundingBox.Position.Y + (boundingBox.Height / 2)));

        // Use named elements for clarity
        var topLeft = editElements[1];
        var topRight = editElements[2];
        var bottomLeft = editElements[3];
        var bottomRight = editElements[4];

        // Subtract each corner element from the bounding path
        SubtractCorner(boundingBox.OutlinePath, topLeft, CornerType.TopLeft);
        SubtractCorner(boundingBox.OutlinePath, topRight, CornerType.TopRight);
        SubtractCorner(boundingBox.OutlinePath, bottomLeft, CornerType.BottomLeft);
        SubtractCorner(boundingBox.OutlinePath, bottomRight, CornerType.BottomRight);

        boundingBox.OutlinePath.Close();
    }

    /// <summary>
    /// Every CornerType takes the same branch: the square is centered on the handle and reaches one
    /// full handle width and height each way, so a handle at (80, 40) with width and height 5 cuts
    /// (75, 35) to (85, 45). That square also becomes the handle's OutlinePath, and the temporary
    /// path is disposed when the method returns.
    /// </summary>
    private void SubtractCorner(SKPath boundingPath, DrawingSymbolEditElement cornerElement, CornerType type)
    {
        using var cornerRectPath = new SKPath();
        SKRect cornerRect = default;
        switch (type)
        {
            default:
                const float adjustmentFactor = 1;
                var position = cornerElement.Position;
                var width = cornerElement.Width;
                var height = cornerElement.Height;
                cornerRect = new SKRect(
                  position.X - width * adjustmentFactor,
                  position.Y - height * adjustmentFactor,
                  position.X + width * adjustmentFactor,
                  position.Y + height * adjustmentFactor);
                break;
        }

        cornerElement.OutlinePath = new SKPath();
        cornerElement.OutlinePath.AddRect(cornerRect);
        cornerElement.OutlinePath.Close();

        cornerRectPath.AddRect(cornerRect);
        // The difference is written into boundingPath itself, so the frame outline loses the
        // corner squares.
        boundingPath.Op(cornerRectPath, SKPathOp.Difference, boundingPath);
    }
    /// <summary>
    /// Resizes the box from a dragged corner so that width over height equals aspectRatio, with the
    /// diagonally opposite corner held still. One candidate keeps the dragged horizontal offset and
    /// derives the vertical one, the other does the reverse, and the candidate with the larger area
    /// wins. With the static corner at (0, 0), the drag at (40, 10) and ratio 2, the candidates are
    /// (40, 20) with area 800 and (20, 10) with area 200, so the corner moves to (40, 20), the
    /// neighbour sharing the static X to (0, 20) and the one sharing the static Y to (40, 0).
    /// </summary>
    private void AspectRatioLockedMove(DrawingSymbolEditElement selectedPoint, DrawingSymbolEditElement neighbourUpDown, DrawingSymbolEditElement neighbourLeftRight, DrawingSymbolEditElement staticPoint, float aspectRatio)
    {
        float horizontalDifference = selectedPoint.Position.X - staticPoint.Position.X;
        float verticalDifference1 = Math.Abs(horizontalDifference / aspectRatio);

        float verticalDifference = selectedPoint.Position.Y - staticPoint.Position.Y;
        float horizontalDifference1 = Math.Abs(verticalDifference * aspectRatio);

        // Each derived offset takes the sign of the drag on its own axis, so the box can flip past
        // the static corner; a zero offset counts as negative.
        verticalDifference1 = verticalDifference > 0 ? verticalDifference1 : -verticalDifference1;
        horizontalDifference1 = horizontalDifference > 0 ? horizontalDifference1 : -horizontalDifference1;

        float horizontalDifference2;
        float verticalDifference2;

        if (Math.Abs(horizontalDifference * verticalDifference1) > Math.Abs(verticalDifference * horizontalDifference1))
        {
            horizontalDifference2 = horizontalDifference;
            verticalDifference2 = verticalDifference1;
        }
        else
        {
            horizontalDifference2 = horizontalDifference1;
            verticalDifference2 = verticalDifference;
        }
        selectedPoint.Position = new SKPoint(staticPoint.Position.X + horizontalDifference2,
                staticPoint.Position.Y + verticalDifference2);
        neighbourUpDown.Position = new SKPoint(staticPoint.Position.X, staticPoint.Position.Y + verticalDifference2);
        neighbourLeftRight.Position = new SKPoint(staticPoint.Position.X + horizontalDifference2, staticPoint.Position.Y);
    }

    /// <summary>
    /// Applies the drag of one edit element to its edit set and writes the result back to that
    /// element's symbol. Corners 1 to 4 move through AspectRatioLockedMove with the opposite corner
    /// fixed, while the frame (0) shifts all four corners by the step since
    /// previousEditElementPosition. Center and size are then read back from the corners, so after
    /// any drag the corner positions define the symbol.
    /// </summary>
    public virtual void UpdatePosition(DrawingSymbolEditElement editelement)
    {
        var aspectRatio = editelement.DrawingSymbol.AspectRatio;
        var aspectRatioLocked = DrawingSymbol is ImageSymbol imageSymbol
           ? imageSymbol.LockedAspectRatio == (double)LockedAspectRatio.UnLocked
           : DrawingSymbol.AspectRatioLocked;
        // group or a single symbol editing
        var boundingList = EditElementsList.FirstOrDefault(list => list[0].DrawingSymbol == editelement.DrawingSymbol)
            ?? EditElements;
        // The set is the selection entry whose frame belongs to the edited symbol, or the
        // single-symbol set when none matches; either way indexes 1 to 4 must hold the top-left,
        // top-right, bottom-left and bottom-right handles.
        var topLeft = boundingList[1];
        var topRight = boundingList[2];
        var bottomLeft = boundingList[3];
        var bottomRight = boundingList[4];

        var dragDirection = new SKPoint(editelement.Position.X - previousEditElementPosition.X, editelement.Position.Y - previousEditElementPosition.Y);

        switch (editelement.EditIndex)
        {
            case 1:
                // The top-left corner moves around the fixed bottom-right; top-right takes the
                // fixed X and bottom-left the fixed Y, and the other cases follow the same pattern
                // with their own opposite corner.
                AspectRatioLockedMove(topLeft, topRight, bottomLeft, bottomRight, aspectRatio);
                break;
            case 2:
                AspectRatioLockedMove(topRight, topLeft, bottomRight, bottomLeft, aspectRatio);
                break;
            case 3:
                AspectRatioLockedMove(bottomLeft, bottomRight, topLeft, topRight, aspectRatio);
                break;
            case 4:
                AspectRatioLockedMove(bottomRight, bottomLeft, topRight, topLeft, aspectRatio);
                break;
            case 0:
                // Frame moves apply only while DrawingSymbol has a positive width and height.
                if (DrawingSymbol.Width > 0 && DrawingSymbol.Height > 0)
                {
                    var move = new SKPoint(editelement.Position.X - previousEditElementPosition.X, editelement.Position.Y - previousEditElementPosition.Y);
                    topLeft.Position = new SKPoint(topLeft.Position.X + move.X, topLeft.Position.Y + move.Y);
                    topRight.Position = new SKPoint(topRight.Position.X + move.X, topRight.Position.Y + move.Y);
                    bottomLeft.Position = new SKPoint(bottomLeft.Position.X + move.X, bottomLeft.Position.Y + move.Y);
                    bottomRight.Position = new SKPoint(bottomRight.Position.X + move.X, bottomRight.Position.Y + move.Y);
                    // Storing the new position makes the next call move by the step since this
                    // one, not since the drag began; a frame at (100, 50) after a previous (90,
                    // 50) shifts every corner 10 to the right.
                    previousEditElementPosition = editelement.Position;
                }
                break;
        }

        // The center X is the midpoint of the top corners and the center Y the midpoint of the
        // left corners; corners (80, 40), (120, 40) and (80, 60) give center (100, 50) and size
        // (40, 20).
        var position = new SKPoint(
                    (topLeft.Position.X + topRight.Position.X) / 2,
                    (topLeft.Position.Y + bottomLeft.Position.Y) / 2);
        var size = new SKPoint(
                    Math.Abs(topRight.Position.X - topLeft.Position.X),
                    Math.Abs(bottomLeft.Position.Y - topLeft.Position.Y));


        // Size is stored before position, and each converts to relative units only when its values
        // exceed 1.
        UpdateDrawingSymbolSize(editelement.DrawingSymbol, size);
        UpdateDrawingSymbolPosition(editelement.DrawingSymbol, position);

        editelement.DrawingSymbol.Refresh();

        var boundingBox = boundingList[0];
        if (boundingBox != null) { SetBoundingBoxOutlinePath(ref boundingBox, boundingList); }
        // A parent symbol, if there is one, is told about the changed child after the refresh and
        // outline rebuild.
        editelement.DrawingSymbol.ParentSymbol?.OnChildUpdated(editelement.DrawingSymbol);

        // The frame element then takes the new center, and takes the new size only while
        // DrawingSymbol's width and height are positive.
        boundingList[0].Position = position;
        if (DrawingSymbol.Width > 0 && DrawingSymbol.Height > 0)
        {
            boundingList[0].Width = size.X;
            boundingList[0].Height = size.Y;
        }
    }

    /// <summary>
    /// Asynchronously updates the position of the grid that holds the symbol's buttons.
    /// </summary>
    /// <param name="point">Not currently used.</param>
    private void UpdateButtonsPosition(SKPoint point)
    {
        // The layout runs later on the UI thread; unlike SetButtonPosition, it has no
        // television-mode parking and does not force the inner grids visible.
        Dispatcher.UIThread.Post(() =>
        {
            // Temporarily set visibility to false
            spGrids.IsVisible = false;

            // Determine which symbol to use for positioning
            var symbolToPosition = (SelectedDrawingSymbols is null || SelectedDrawingSymbols.Count == 0)
                ? DrawingSymbol
                : SelectedDrawingSymbols.LastOrDefault();

            if (symbolToPosition != null)
            {
                var invertedMatrix = symbolToPosition.TransformationMatrix.Invert();
                var scaledSize = new SKPoint(
                    symbolToPosition.AbsoluteSize.X * invertedMatrix.ScaleX,
                    symbolToPosition.AbsoluteSize.Y * invertedMatrix.ScaleY);

                SKRect boundingBox = new SKRect
                {
                    Left = symbolToPosition.AbsolutePosition.X - scaledSize.X / 2,
                    Top = symbolToPosition.AbsolutePosition.Y - scaledSize.Y / 2,
                    Right = symbolToPosition.AbsolutePosition.X + scaledSize.X / 2,
                    Bottom = symbolToPosition.AbsolutePosition.Y + scaledSize.Y / 2
                };

                // Initialize desired position based on default offset below the bounding box
                float desiredLeft = symbolToPosition.AbsolutePosition.X - scaledSize.X / 2;
                // Same defaults and edge rules as SetButtonPosition: 25 below the box by default,
                // 20 away when an edge is crossed, with later rules overriding earlier ones.
                float desiredTop = symbolToPosition.AbsolutePosition.Y + scaledSize.Y / 2 + 25;

                // Adjust position if the default position is out of bounds
                if (boundingBox.Top < 0 ||
                      boundingBox.Right > symbolToPosition.CanvasSize.X ||
                      boundingBox.Left < 0 ||
                      boundingBox.Bottom + buttonGrid.Bounds.Height > symbolToPosition.CanvasSize.Y)
                {
                    // Move buttons below the symbol if out of bounds at the top
                    float buttonHeightOffset = 20;
                    if (boundingBox.Top < 0)
                    {
                        desiredTop = boundingBox.Bottom + buttonHeightOffset;
                    }

                    // Move buttons to the right of the symbol if out of bounds at the left
                    if (boundingBox.Left < 0)
                    {
                        desiredLeft = boundingBox.Right + buttonHeightOffset;
                    }

                    // Move buttons to the left of the symbol if out of bounds at the right
                    if (boundingBox.Right > symbolToPosition.CanvasSize.X)
                    {
                        desiredLeft = boundingBox.Left - (float)buttonGrid.Bounds.Width - buttonHeightOffset;
                    }

                    // Move buttons above the symbol if out of bounds at the bottom
                    if (boundingBox.Bottom + buttonGrid.Bounds.Height > symbolToPosition.CanvasSize.Y)
                    {
                        desiredTop = boundingBox.Top - (float)buttonGrid.Bounds.Height - buttonHeightOffset;
                    }

                    // Clamp the buttons' position within the canvas bounds
                    desiredLeft = Math.Clamp(desiredLeft, 0, Math.Max(0, symbolToPosition.CanvasSize.X - (float)spGrids.Bounds.Width));
                    desiredTop = Math.Clamp(desiredTop, 0, Math.Max(0, symbolToPosition.CanvasSize.Y - (float)spGrids.Bounds.Height));
                }

                // Apply position and visibility
                Canvas.SetLeft(spGrids, desiredLeft);
                Canvas.SetTop(spGrids, desiredTop);
                // The panel stays hidden for a symbol that has a ParentSymbol.
                spGrids.IsVisible = symbolToPosition.ParentSymbol is null;
            }
        });
    }

    /// <summary>
    /// A position of (300, 0.5) is converted because one axis exceeds 1, while (0.4, 0.6) is stored
    /// unchanged.
    /// </summary>
    private void UpdateDrawingSymbolPosition(DrawingSymbol drawingSymbol, SKPoint absolutePosition)
    {
        // Values above 1 on either axis are treated as absolute canvas units and converted to
        // relative ones. Anything else is stored as it is, on the assumption that it is already
        // relative.
        drawingSymbol.Position = absolutePosition.X > 1 || absolutePosition.Y > 1 ? drawingSymbol.ConvertToRelativePoint(absolutePosition) : new SKPoint(absolutePosition.X, absolutePosition.Y);
    }
    /// <summary>
    /// Unlike the position rule, both axes must exceed 1 for conversion: (40, 20) is converted,
    /// while (40, 0.5) is stored unchanged.
    /// </summary>
    private void UpdateDrawingSymbolSize(DrawingSymbol drawingSymbol, SKPoint absoluteSize)
    {
        drawingSymbol.Size = absoluteSize.X > 1 && absoluteSize.Y > 1 ? drawingSymbol.ConvertToRelativePoint(new SKPoint(absoluteSize.X, absoluteSize.Y)) : new SKPoint(absoluteSize.X, absoluteSize.Y);
    }
}
