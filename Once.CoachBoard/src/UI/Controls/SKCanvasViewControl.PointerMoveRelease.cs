/*
 * Renders animation frames for the board and handles pointer moves and releases for drawing and
 * editing. DrawAnimationStep keeps a cached stack of layers in _layers: a baked backdrop, baked
 * bitmaps for runs of still symbols, and live slots for animated symbols. It rebuilds the stack
 * when the symbol list or an animation flag changes, and otherwise re-records only the animated
 * symbols each frame and composites everything into tmpCanvas. Field markings come from a catalog
 * definition chosen by the training's sport and line variant, except for custom fields. Pointer
 * moves and releases pass the same gates (video playing, drag pointer, edit mode), then go to
 * resize, rotation, the current drawing tool and the edit elements; a release also commits the
 * drag transaction and copies the selection to the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Skia;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Drawings.Renderers;
using Once.CoachBoard.Fields;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Views.CoachBoard;
using PdfSharp.Fonts;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Timers;
using Once.CoachBoard.UI.DrawingSymbols;
using Svg.Skia;
using SkiaSharp;

namespace Once.CoachBoard.UI.Controls
{
    public partial class SKCanvasViewControl : UserControl, IDrawingTarget
    {
        // Per frame only the animated symbols are re-recorded and composited into tmpCanvas.
        // Returns false when this frame's layer captures would exceed the memory cap.
        private bool DrawAnimationStep(SKBitmap field, int w, int h)
        {
            // repainted marks a full rebuild on this call. It turns off the per-box erase clip
            // below, so the whole canvas is cleared and recomposited.
            bool repainted = false;
            long t0 = PaintLog.On ? Stopwatch.GetTimestamp() : 0;
            int frame = AnimationFrame;
            // The cache is dropped when Symbols differs from the snapshot it was built from. It is
            // also dropped when the snapshot's currently animating symbols no longer match the
            // live layers, which catches an Animates flag that flipped while the list stayed the
            // same.
            if (_layers is not null &&
                (!_layeredSymbols!.SequenceEqual(Symbols) ||
                 !_layeredSymbols!.Where(symbol => symbol.Animates).SequenceEqual(
                     _layers.Where(layer => layer.symbol is not null).Select(layer => layer.symbol!))))
                DropLayers();
            if (_layers is null)
            {
                // A copy of the list, kept for the staleness check on later calls.
                var snapshot = Symbols.ToList();
                // The backdrop plus a layer per non-animated symbol, each one the baking guard's
                // width*height*4 model.
                if ((long)(1 + snapshot.Where(symbol => !symbol.Animates).Count()) * w * h * 4 > LayerBytes)
                    return false;
                var layers = new List<(SKBitmap? bitmap, DrawingSymbol? symbol)>();
                // Every layer bitmap covers the full w x h frame, so compositing draws each one at
                // 0,0.
                var info = new SKImageInfo(w, h, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                // Still pictures are baked into bitmap layers of their own.
                void Bake(Action<SKCanvas> draw)
                {
                    var still = new SKBitmap(info);
                    using (var stillCanvas = new SKCanvas(still))
                        draw(stillCanvas);
                    // A baked layer carries a null symbol, which is how compositing tells a bitmap
                    // slot from a live one.
                    layers.Add((still, null));
                }
                // The backdrop (field, markings, movement traces) is the first baked layer.
                Bake(stillCanvas =>
                {
                    stillCanvas.DrawBitmap(field, fieldDestRect);
                    DrawFieldMarkings(stillCanvas, fieldDestRect, FieldRenderer.PickLineColor(field));
                    DrawMovementTraces(stillCanvas);
                });
                // Consecutive still symbols are gathered into one run and baked into one bitmap,
                // keeping draw order. For [S1, A, S2, S3] with only A animated, the layers are
                // backdrop, bake(S1), A, bake(S2,S3).
                var run = new List<IDrawingSymbol>();
                // The trailing null is a sentinel that flushes the last run and then ends the
                // loop.
                foreach (var symbol in snapshot.Append<DrawingSymbol?>(null))
                {
                    if (symbol is not null && !symbol.Animates)
                    {
                        run.Add(symbol);
                        continue;
                    }
                    if (run.Count > 0)
                    {
                        Bake(stillCanvas => Renderer.RenderToCanvas(stillCanvas, null, run, frame, currentDrawingTool));
                        run = new List<IDrawingSymbol>();
                    }
                    if (symbol is null) break;
                    
                    // An animated symbol gets a slot with no bitmap; its picture is recorded again
                    // on every frame.
                    layers.Add((null, symbol));
                }
                DrawDragGhost(tmpCanvas!);
                // The transform is reset to identity after the drag ghost, before the tool draws
                // its overlay.
                tmpCanvas!.SetMatrix(SKMatrix.Identity);
                currentDrawingTool?.OnDraw(tmpCanvas!);
                foreach (var layer in layers)
                    layer.bitmap?.SetImmutable();
                _layers = layers;
                _layeredSymbols = snapshot;
                repainted = true;
            }
            var cull = SKRect.Create(w, h);
            // There is one picture entry per layer; entries for baked layers stay null.
            var pictures = new SKPicture[_layers.Count];
            var animated = new List<SKRect>();
            for (int index = 0; index < _layers.Count; index++)
            {
                var symbol = _layers[index].symbol;
                if (symbol is null) continue;
                using var recorder = new SKPictureRecorder();
                var c = recorder.BeginRecording(cull, true);
                Renderer.RenderToCanvas(c, null, new List<IDrawingSymbol> { symbol }, frame, currentDrawingTool);
                pictures[index] = recorder.EndRecording();
                // Emptiness is about the geometry, not the pixels.
                var box = pictures[index].CullRect;
                if (box.IsEmpty) continue;
                // The box is widened by 2 on each side, so the erased area reaches a little beyond
                // the recorded bounds.
                box.Inflate(2f, 2f);
                animated.Add(box);
            }
            // These are the previous frame's boxes, or none on the first call.
            var prior = _animatedBoxes ?? Array.Empty<SKRect>();
            _animatedBoxes = animated.ToArray();
            tmpCanvas!.Save();
            // Only the boxes themselves are re-erased: previous frame (gone boxes move under
            // it) and current.
            if (!repainted)
            {
                // On an incremental frame the clip is the union of this frame's and last frame's
                // boxes. Clear and the recomposite then touch only those pixels, wiping the old
                // position and drawing the new one, while the rest of tmpCanvas keeps its content.
                using var erase = new SKRegion();
                foreach (var box in animated.Concat(prior))
                    erase.Op(SKRectI.Ceiling(box), SKRegionOperation.Union);
                tmpCanvas!.ClipRegion(erase, SKClipOperation.Intersect);
            }
            if (PaintLog.On)
                PaintLog.Board =
                    $"drawings={_layeredSymbols.Count} animated={animated.Count} " +
                    $"layers={_layers.Count}";
            // Clear honours the clip. On a rebuild frame there is no clip, so the whole canvas is
            // cleared.
            tmpCanvas!.Clear(SKColors.Transparent);
            // Layers are drawn in list order, so baked runs and animated symbols interleave
            // exactly as in the symbol list.
            for (int index = 0; index < _layers.Count; index++)
            {
                var baked = _layers[index].bitmap;
                if (baked is not null)
                    tmpCanvas!.DrawBitmap(baked, 0.0f, 0.0f);
                else
                    tmpCanvas!.DrawPicture(pictures[index]);
                // Each picture is disposed right after it is drawn; the null entries of baked
                // layers are skipped.
                pictures[index]?.Dispose();
            }
            // Restore removes the erase clip that was set after Save.
            tmpCanvas!.Restore();
            if (PaintLog.On) PaintLog.Add("step", t0);
            CleanupBitmaps();
            return true;
        }

        /// <summary>
        /// True only when the training's FieldLines is exactly "custom". A missing view model,
        /// common view model or training yields false.
        /// </summary>
        private bool IsCustomField => BoardViewModel?.CommonViewModel?.Training?.FieldLines == "custom";

        // The resolver for the current Training: the explicit line selection and the sport pick
        // the field definition; custom fields provide their own markings.
        private bool TryGetCurrentFieldDefinition(out FieldDefinition? definition)
        {
            // definition is null on every path that returns false.
            definition = null;
            if (IsCustomField) return false;
            var training = BoardViewModel?.CommonViewModel?.Training;
            // A null FieldLines is passed on as an empty variant, and the sport index may be null.
            var variant = training?.FieldLines ?? string.Empty;
            return FieldCatalog.TryGet(training?.SportIndex, variant, out definition);
        }

        // Draws the board markings over the field image under the symbols, into `canvas`.
        // Skipped for custom fields: their backgrounds carry their own markings.
        public void DrawFieldMarkings(
            SKCanvas canvas,
            SKRect destinationRect,
            SKColor lineColor)
        {
            if (IsCustomField)
                return;
            if (!TryGetCurrentFieldDefinition(out var definition))
                return;
            // The returned rectangle is relative to the destination's own size and scaled by
            // BoardFillFraction. It is moved into canvas space below.
            var inner = FieldLayout.DestRect(
                definition!, destinationRect.Width, destinationRect.Height, BoardFillFraction);
            // Sizes of one unit or less draw nothing.
            if (inner.Width <= 1f || inner.Height <= 1f)
                return;
            // The rectangle is shifted by the destination's origin. With left 100 and top 50, an
            // inner rect (10,20,310,220) becomes (110,70,410,270).
            inner = new SKRect(
                inner.Left + destinationRect.Left, inner.Top + destinationRect.Top,
                inner.Right + destinationRect.Left, inner.Bottom + destinationRect.Top);
            FieldRenderer.Draw(canvas, definition!, inner, lineColor);
        }




        /// <summary>
        ///     Evaluator method that checks if the video is playing. When so, the user should not be able to
        ///     draw or change drawings.
        /// </summary>
        private bool IsAnimationPlaying =>  BoardViewModel?.VideoPlayerState ==  VideoPlayerState.PLAYING;
       
        public void OnPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            // While the video plays, a release only clears the pressed state and consumes the
            // event, so a press made earlier does not stay latched.
            if (IsAnimationPlaying)
            {
                IsPointerPressed = false;
                e.Handled = true;
                return;
            }
            // The active drag transaction decides whether this release closes it.
            if (_dragTransaction is not null &&
                !ReleaseClosesActiveDrag(
                    _dragTransaction.PointerId, e.Pointer.Id, e.InitialPressMouseButton,
                    e.Pointer.Type, e.GetCurrentPoint(null).Properties.IsLeftButtonPressed))
            {
                // A release that ReleaseClosesActiveDrag rejects returns here and leaves all state
                // untouched, IsPointerPressed included. The check looks at the transaction's
                // pointer id, this pointer's id, the button that started the press, the pointer
                // type and whether left is still down.
                return;
            }
            // Outside edit mode, or with no recorded press, the drag is committed here because the
            // later commit is never reached.
            if (!IsInEditMode || !IsPointerPressed)
                EndDragTransaction(commit: true, pointerId: e.Pointer.Id);
            if (!IsInEditMode) return;

          if(!IsPointerPressed)
              return;

            // Ending a resize commits the mutation and pushes it to later frames using the values
            // captured when the resize started, which are then cleared.
            if (_isResizing)
            {
                _isResizing = false;
                IsPointerPressed = false;
                NotifyCommittedMutation();
                BoardViewModel?.PushChangeToLaterFrames(_resizeStartValues);
                _resizeStartValues = null;
                Cursor = new Avalonia.Input.Cursor(StandardCursorType.Arrow);
                e.Handled = true;
                return;
            }

            // Ending a rotation commits the mutation but, unlike resize, pushes nothing to later
            // frames.
            if (_isRotating)
            {
                _isRotating = false;
                IsPointerPressed = false;
                _rotationAnchorSymbol = null;
                NotifyCommittedMutation();
                Cursor = new Avalonia.Input.Cursor(StandardCursorType.Arrow);
                e.Handled = true;
                return;
            }

            IsPointerPressed = false;

            if (GetDataContext() is CoachBoardViewModel { ModalContainer.Children.Count: > 0 })
                (GetDataContext() as CoachBoardViewModel)?.CloseAnyModalDialogIfOpened();
            if (_canvas is not null)
                _canvas.IsVisible = true;
            // The clamped point is divided by the control's bounds to give fractions for the tool:
            // (400,300) in an 800x600 control gives (0.5,0.5). The edit elements below receive the
            // unscaled clamped point.
            Avalonia.Point p = ClampToBoard(e.GetPosition(_canvas));
            ClickArgs x = new ClickArgs();
            x.ClickPoint = new Avalonia.Point(p.X / this.Bounds.Width, p.Y / this.Bounds.Height);

            if (CurrentDrawingTool != null && CurrentDrawingTool.DrawingSymbol == null &&
                _canvas?.IsVisible == true)
            {
                // The drawing canvas is hidden when the tool has no symbol in progress.
                _canvas!.IsVisible = false;
            }

            CurrentDrawingTool?.OnPointerReleased(x);

            // Keep committed symbols on the board.
            KeepNewSymbolsOnBoard();

            // Drawing ends only after the tool has handled the release and new symbols are kept.
            BoardViewModel?.EndDrawing();

            // forward end event to active edit elements
            if (this.EditElements != null && EditElementsList.Count == 1)
            {
               
                // With exactly one edit-element list, only the first element of EditElements gets
                // the release and the event is marked handled. Otherwise every element of every
                // list gets it and Handled stays unset.
                foreach (DrawingSymbolEditElement ele in this.EditElements)
                {
                    {
                        // A symbol with zero canvas width or height is sized to the control's
                        // bounds before it handles coordinates.
                        if (ele.DrawingSymbol.CanvasSize.X == 0 || ele.DrawingSymbol.CanvasSize.Y == 0)
                        {
                            ele.DrawingSymbol.SetCanvasSize(new SkiaSharp.SKPoint((float)this.Bounds.Width,
                                (float)this.Bounds.Height));
                        }
                        ele.OnPointerReleased(p.X, p.Y);
                        e.Handled = true;
                        break;
                    }
                }
            }
            else
            {

                foreach (var editElements in this.EditElementsList)
                {
                    foreach (var ele in editElements)
                    {
                        {
                            if (ele.DrawingSymbol.CanvasSize.X == 0 || ele.DrawingSymbol.CanvasSize.Y == 0)
                            {
                                ele.DrawingSymbol.SetCanvasSize(new SkiaSharp.SKPoint((float)this.Bounds.Width,
                                    (float)this.Bounds.Height));
                            }
                            ele.OnPointerReleased(p.X, p.Y);

                        }


                    }
                }
            }

            if (_multiDragOwner is not null)
            {
                // After a multi-symbol drag, each list's overlay is rebuilt from its model with
                // outlines, which moves skip, and then the drag owner is cleared.
                foreach (var editElements in EditElementsList)
                    editElements.FirstOrDefault()?.SyncOverlayFromModel(rebuildOutlines: true);
                _multiDragOwner = null;
            }

            // Releases that reach this point commit here instead of at the earlier call.
            EndDragTransaction(commit: true, pointerId: e.Pointer.Id);

            // The selection is copied into a new list, so the view model does not hold the
            // control's own collection.
            var ns = new List<DrawingSymbol>();
            foreach (var item in this.SelectedDrawingSymbols)
            {
                ns.Add(item);
            }
            var vm = this.BoardViewModel;
            if (vm is null) return;
            vm.SelectedDrawingSymbols = ns;
        }

        // Skip PointerMoved entirely while the animation plays.
        public void OnPointerMoved(object sender, PointerEventArgs e)
		{
            if (IsAnimationPlaying)
                return;
            // During a drag, moves from any other pointer are ignored.
            if (_dragTransaction is not null && _dragTransaction.PointerId != e.Pointer.Id)
                return;

            if (!IsInEditMode)
            {
                return;
            }

            var r = e.GetPosition(_canvas);
            Avalonia.Point p = r;

            // --- RESIZE ---
            if (_isResizing)
            {
                // Resize uses the raw pointer position, not the board-clamped one the tool and
                // edit elements get.
                PerformResize(r.ToSKPoint());
                e.Handled = true;
                return;
            }

            // --- ROTATION ---
            if (_isRotating)
            {
                var cp = r.ToSKPoint();
                float angle = GetAngle(_rotationAnchorCenter, cp);
                float delta = NormalizeAngleDelta(angle - _lastPointerAngle);
                // The angle change since the last move is added to every symbol in the selection
                // snapshot. `%` keeps the sign, so 350+20 gives 10, while -10 stays -10.
                foreach (var cel in _selectionSnapshot)
                {
                    cel.ViewModel.Rotation = (cel.ViewModel.Rotation + delta) % 360;
                }

                // Stored so that the next move adds only its own increment.
                _lastPointerAngle = angle;
                RequestRedraw();
                e.Handled = true;
                return;
            }

            if (_isContextMenuOpened)
            {
                // An open context menu clears the pressed state and cancels the drag without
                // committing it.
                IsPointerPressed = false;
                EndDragTransaction(commit: false, pointerId: e.Pointer.Id);
                return;
            }

            p = ClampToBoard(p);


            MouseMoveArgs x = new MouseMoveArgs();
            x.PointerPosition = new Avalonia.Point(p.X / this.Bounds.Width, p.Y / this.Bounds.Height);

            CurrentDrawingTool?.OnPointerMoved(x);
            // This stores the normalized fractions, not control coordinates.
            LastPointerCanvasPosition = new SKPoint((float)x.PointerPosition.X, (float)x.PointerPosition.Y);

            properties = e.GetCurrentPoint(_canvas).Properties;

            // With the right button down, the edit elements, drag sampling and Handled are all
            // skipped once the tool has seen the move.
            if (properties.IsRightButtonPressed)
                return;


            if (this.EditElements != null && EditElementsList.Count == 1)
            {
                // Only the first element gets the move, in the same way the single-list release
                // works.
                foreach (DrawingSymbolEditElement element in this.EditElements)
                {
                    if (element.DrawingSymbol.CanvasSize.X == 0 || element.DrawingSymbol.CanvasSize.Y == 0)
                    {
                        element.DrawingSymbol.SetCanvasSize(new SkiaSharp.SKPoint((float)this.Bounds.Width,
                            (float)this.Bounds.Height));
                    }
                    element.OnPointerMoved(p.X, p.Y);
                    e.Handled = true;
                    break;
                }
            }
            else if (_multiDragOwner is not null)
            {
                if (_multiDragOwner.DrawingSymbol.CanvasSize.X == 0 || _multiDragOwner.DrawingSymbol.CanvasSize.Y == 0)
                {
                    _multiDragOwner.DrawingSymbol.SetCanvasSize(
                        new SkiaSharp.SKPoint((float)Bounds.Width, (float)Bounds.Height));
                }

                // In a multi-drag only the owner gets the move, after the selected symbols' canvas
                // sizes are normalized. Overlays are then refreshed without rebuilding outlines;
                // the release does that.
                NormalizeSelectedSymbolCanvasSizes();
                _multiDragOwner.OnPointerMoved(p.X, p.Y);
                foreach (var editElements in EditElementsList)
                    editElements.FirstOrDefault()?.SyncOverlayFromModel(rebuildOutlines: false);
            }
            else
            {
                foreach (var editElements in EditElementsList)
                {
                    foreach (var element in editElements)
                    {
                        if (element.DrawingSymbol.CanvasSize.X == 0 || element.DrawingSymbol.CanvasSize.Y == 0)
                        {
                            element.DrawingSymbol.SetCanvasSize(new SkiaSharp.SKPoint((float)this.Bounds.Width,
                                (float)this.Bounds.Height));
                        }
                        element.OnPointerMoved(p.X, p.Y);
                    }
                }
            }

            // The drag is sampled and its ghost updated only for the pointer that owns the
            // transaction.
            if (_dragTransaction is not null && _dragTransaction.PointerId == e.Pointer.Id)
            {
                _dragTransaction.Sample();
                UpdateDragGhost();
            }

            e.Handled = true;

        }
	}
}
