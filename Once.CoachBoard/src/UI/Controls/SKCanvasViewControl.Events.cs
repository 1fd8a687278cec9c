using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.DrawingSymbols.Tools.Events;
using Once.CoachBoard.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Input;
using Avalonia.Platform;
using Avalonia.VisualTree;
using SkiaSharp;
using Once.CoachBoard.UI.Views.CoachBoard;
using Avalonia.Skia;

namespace Once.CoachBoard.UI.Controls
{
    public partial class SKCanvasViewControl
    {
        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // While an animation plays every press is swallowed, so no tool, menu or drag can
            // change the board mid-playback.
            if (IsAnimationPlaying)
            {
                e.Handled = true;
                return;
            }

            // Reset on every press so a menu flag left over from an earlier gesture cannot
            // suppress drag start or sidebar opening for this one.
            _isContextMenuOpened = false;

            // Both facts are computed before the gate is told, because the gate must see the drag
            // as it stood when the contact began, before EndDragTransaction clears it.
            var contactStartedDuringActiveDrag = _dragTransaction != null;
            var abortsActiveDrag = contactStartedDuringActiveDrag
                && PressAbortsActiveDrag(_dragTransaction!.PointerId, e.Pointer.Id);
            _contextGate.OnPress(contactStartedDuringActiveDrag, abortsActiveDrag);

            // A contact that starts while a symbol is carried cancels that drag and consumes the contact,
            // without deselecting, opening a menu or resizing.
            if (contactStartedDuringActiveDrag)
            {
                // A second press from the same pointer leaves the drag running; only a different
                // pointer id cancels it, and the press is consumed either way.
                if (abortsActiveDrag)
                {
                    EndDragTransaction(false, _dragTransaction!.PointerId);
                }
                e.Handled = true;
                return;
            }
            if (!IsInEditMode)
            {
                return;
            }
            // Guards against a second press arriving before the first was released, which would
            // otherwise restart tool handling in the middle of a gesture.
            if (IsPointerPressed)
            {
                return;
            }

            ///Si pressé sur un contextmenu on repasse à false
            if (e.Source is Visual visual && visual.GetVisualAncestors().OfType<MenuItem>().Any())
            {
                _isContextMenuOpened = true;
                IsPointerPressed = false;
            }

            var control = _canvas;
            var relativePosition = e.GetPosition(control);
            KeyModifiers = e.KeyModifiers;

            // Runs before the resize and rotation hit tests so their handle geometry is computed
            // against a valid canvas size.
            NormalizeSelectedSymbolCanvasSizes();

            // Resize and rotation handles win over everything else and are tested on the unclamped
            // point, since handles may sit at or past the board edge.
            if (TryBeginResize(relativePosition.ToSKPoint()))
            {
                e.Handled = true;
                return;
            }

            if (TryBeginRotation(relativePosition.ToSKPoint()))
            {
                e.Handled = true;
                return;
            }

            // Clamping happens only after the handle checks; from here on every position used by
            // tools and overlays lies inside the board.
            relativePosition = ClampToBoard(relativePosition);
            if (GetDataContext() is CoachBoardViewModel bvm &&
                bvm.ModalContainer?.Children.Count > 0)
            {
                /// On coupe les champs de description vidéo, etc...
                bvm.CloseAnyModalDialogIfOpened();
            }

            IsPointerPressed = true;
            clickNo = e.ClickCount;
            // ClickPoint is normalised to the control size, so 300,150 on a 600×300 board becomes
            // 0.5,0.5.
            var args = new ClickArgs
            {
                ClickPoint = new Avalonia.Point(relativePosition.X / this.Bounds.Width,
                                                relativePosition.Y / this.Bounds.Height)
            };

            properties = e.GetCurrentPoint(control).Properties;
            // Called once before tool handling so menus opened by this press reflect the current
            // selection, and again after the tool may have changed it.
            PrepareSymbolContextActions();
            // Ctrl with the right button ends here with the pointer marked pressed and the event
            // left unhandled.
            if (KeyModifiers == KeyModifiers.Control
                 && properties.IsRightButtonPressed == true) {
                return;
            }
            if (properties.IsRightButtonPressed == true)
            {
                if (e.Source is DrawingSymbolEditElement)
                {
                    /// Si on a utilisé le bouton droit pour appeller le contextmenu
                    (e.Source as DrawingSymbolEditElement)?.OnPointerPressed(relativePosition.X, relativePosition.Y);
                    e.Handled = true;
                    // With several symbols selected the overlay's own right-click handling is the
                    // whole response; tool and overlay pressing below are skipped.
                    if (SelectedDrawingSymbols?.Count > 1)
                    {
                        return;
                    }
                }
                // The paste popup only opens over empty board; a right press on a symbol falls
                // through so that symbol can be duplicated.
                if (CopyOperationIsPressed == true &&
                    e.Source is not DrawingSymbolEditElement)
                {
                    // Si on n'a pas pressé sur le background mais sur un symbole 
                    // on autorise la duplication du symbole sur lequel on a cliqué.
                    bool isOnSymbol = false;
                    foreach (DrawingSymbol f in Symbols)
                    {
                        var p = f.ConvertToRelativePoint(relativePosition.ToSKPoint());
                        if (f.ContainsPoint(p, false))
                        {
                            isOnSymbol = true;
                            break;
                        }
                    }

                    if (!isOnSymbol)
                    {
                        ShowContextPopup(e);
                        e.Handled = true;
                        return;
                    }
                }
            }

            if (_isContextMenuOpened == false && properties.IsLeftButtonPressed == true
                && CurrentDrawingTool is not null and not SelectionTool)
            {
                BoardViewModel?.CoachBoardView?.AutoOpenSidebar(false);
            }

            // True only for the duration of the tool call below; the finally block clears it even
            // if the tool throws.
            _isLeftSelectionPressInProgress = _isContextMenuOpened == false
                                              && properties.IsLeftButtonPressed == true
                                              && CurrentDrawingTool is SelectionTool;
            // Snapshot of existing symbols taken before a drawing tool runs, so symbols created by
            // this gesture can be told apart; null for the selection tool.
            _symbolsBeforeGesture = CurrentDrawingTool is not null and not SelectionTool
                ? Symbols.ToHashSet()
                : null;

            if (CurrentDrawingTool is not null and not SelectionTool)
            {
                BoardViewModel?.BeginDrawing(CurrentDrawingTool.CurrentDrawingSymbol);
            }
            else
            {
                BoardViewModel?.EndDrawing();
            }

            try
            {
                // Elapsed time since the previous press, compared together with distance so a
                // double click needs both a short interval and a nearby second press.
                ulong currentMillis = e.Timestamp - LastTimestamp;
                double doubleClickTolerance = DoubleClickTolerance(e.Pointer.Type, this.GetPlatformSettings());
                if (IsDoubleClick(currentMillis, DoubleClickTimeMS, _lastPressPoint, relativePosition, doubleClickTolerance))
                {
                    CurrentDrawingTool?.OnDblClick(args);
                }
                else
                {
                    CurrentDrawingTool?.OnPointerPressed(args);
                }
            }
            finally
            {
                _isLeftSelectionPressInProgress = false;
            }

            // Stored after the tool call so the next press measures its interval and distance from
            // this one.
            LastTimestamp = e.Timestamp;
            _lastPressPoint = relativePosition;

            UpdateSelectionSnapshot();
            PrepareSymbolContextActions();

            // Cleared each press; in the multi-group branch it becomes the first overlay that
            // claims a left-button drag.
            _multiDragOwner = null;
            // A single overlay collection receives only its first element and stops there.
            if (EditElements != null && EditElementsList!.Count == 1)
            {
                foreach (var ee in EditElements)
                {
                    // An overlay whose symbol has a zero canvas dimension is given the current
                    // control size before hit testing, otherwise its relative coordinates would
                    // divide by zero.
                    if (ee.DrawingSymbol.CanvasSize.X == 0 ||
                       ee.DrawingSymbol.CanvasSize.Y == 0)
                    {
                        ee.DrawingSymbol.SetCanvasSize(new SKPoint((float)this.Bounds.Width, (float)this.Bounds.Height));
                    }
                    ee.OnPointerPressed(relativePosition.X, relativePosition.Y);
                    e.Handled = true;
                    break;
                }
            }
            else
            {
                foreach (var ll in EditElementsList)
                {
                    foreach (var ee in ll)
                    {
                        if (ee.DrawingSymbol.CanvasSize.X == 0 ||
                           ee.DrawingSymbol.CanvasSize.Y == 0)
                        {
                            ee.DrawingSymbol.SetCanvasSize(new SKPoint((float)this.Bounds.Width, (float)this.Bounds.Height));
                        }
                        ee.OnPointerPressed(relativePosition.X, relativePosition.Y);
                        if (_multiDragOwner == null &&
                            properties.IsLeftButtonPressed &&
                            ee.IsPointerDragActive)
                        {
                            _multiDragOwner = ee;
                        }
                    }
                }
            }

            // Runs after the overlays have been pressed, because a drag only begins if one of them
            // claimed the pointer.
            TryBeginDragTransaction(e);

            // Selection is cleared only when both overlay collections are empty, meaning the press
            // landed on nothing editable.
            if ((EditElements == null || (EditElements?.Count == 0)))
            {
                if ((EditElementsList?.Count == 0))
                {
                    SelectedDrawingSymbols?.Clear();
                }
            }

            /// A symbol tool creation gesture must not switch the right coach board sidebar
            /// to the symbol editor. Symbol editor publishing is reserved for an explicit
            /// SelectionTool click, typically through the coach board selection command.
            if (CurrentDrawingTool is SelectionTool)
            {
                if (SelectedDrawingSymbols.Count == 0)
                {
                    BoardViewModel?.CoachBoardView?.ResetSidebarToSelectionDefault();
                }
            }
            else
            {
                BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
            }

            e.Handled = true;
        }
        public void AddEditElement(DrawingSymbolEditElement editElement)
        {
            /// Add all elements for a symbol to the canvas
            if (_grid is not null)
            {
                // Player symbols are inserted at the bottom of the grid so other symbols' overlays
                // stay on top of them.
                if (editElement.DrawingSymbol.IsPlayerSymbol == true)
                {
                    _grid?.Children.Insert(0, editElement);
                }
                else
                {
                    _grid?.Children.Add(editElement);
                }
            }   
        }
        public void NotifyCommittedMutation()
        {
            // Any committed change invalidates the fading trace left by the last drop.
            _freshTrace = null;
            RequestRedraw();
        }

        /// <summary>
        /// Stops presenting the carried movement-path trace, without restoring a model that was not changed.
        /// </summary>
        public void ClearFreshMovementTrace()
        {
            _freshTrace = null;
            RequestRedraw();
        }

        public void NotifyFrameStructureChanged()
        {
            _freshTrace = null;
            RequestRedraw();
        }

        /// <summary>
        /// Offers the shared straighten behaviour from the symbol context menu.
        /// </summary>
        public bool StraightenMovementPath(DrawingSymbol symbol)
        {
            // Symbols without an entry path never offer straightening, so the action returns false
            // before touching the element.
            if (symbol == null || !SymbolDragTarget.SupportsEntryPathFor(symbol))
            {
                return false;
            }
            if (!MovementPathActions.Straighten(symbol.Element))
            {
                return false;
            }
            // Saved only when Straighten reported a change, so an already straight path causes no
            // write.
            BoardViewModel?.SaveChanges();
            RequestRedraw();
            return true;
        }

        /// <summary>
        /// Same eligibility the straighten row applies.
        /// </summary>
        public bool CanStraightenMovementPath(DrawingSymbol symbol)
        {
            return symbol != null
                   && SymbolDragTarget.SupportsEntryPathFor(symbol)
                   && MovementPathActions.CanStraighten(symbol.Element);
        }

        /// <summary>
        /// Whether the current frame holds a position the symbol can be reset to. Read-only.
        /// </summary>
        public bool CanResetSymbolPosition(DrawingSymbol symbol)
        {
            return TryResolveResetFrame(symbol, out var frames, out var frameIndex)
                   && DragTransaction.CanResetToPreviousFrame(symbol.Element, frames, frameIndex);
        }

        /// <summary>
        /// Rewinds a symbol to the nearest sibling frame that holds a position for it. The symbol
        /// that was selected is rewound alone, not the whole selection.
        /// </summary>
        /// <returns>True when a frame was rewound; false when no sibling frame holds a position.</returns>
        public bool ResetSymbolPosition(DrawingSymbol symbol)
        {
            if (!TryResolveResetFrame(symbol, out var frames, out var frameIndex))
            {
                return false;
            }
            var rewound = DragTransaction.ResetToPreviousFrame(
                new SymbolDragTarget(symbol), frames, frameIndex);
            if (rewound == null)
            {
                return false;
            }
            // The rewound positions no longer match the fading drop trace, so it is discarded.
            _freshTrace = null;

            // The mutator restored the model properties; repaint both rendering paths from them,
            // then commit through the same save a drag uses. Overlays containing several selected
            // symbols are resynchronised by their shared overlay owner.
            foreach (var element in rewound)
            {
                SyncSymbolFromElement(element);
            }
            if (EditElements != null)
            {
                foreach (var overlay in EditElements)
                {
                    overlay?.SyncOverlayFromModel(true);
                }
            }
            // Only the first overlay of each group is resynchronised; it owns the shared overlay
            // for that group's symbols.
            foreach (var group in EditElementsList)
            {
                group.FirstOrDefault()?.SyncOverlayFromModel(true);
            }
            BoardViewModel?.SaveChanges();
            return true;
        }

        /// <summary>
        /// The current frame and board list for a symbol's reset action, or false when the
        /// symbol belongs to no frame of the current board. The membership check is what keeps a ghost or
        /// comparison symbol — which is a data model but not an element of the current frame — from
        /// offering the action.
        /// </summary>
        private bool TryResolveResetFrame(DrawingSymbol symbol, out List<DBCoachBoard> frames, out int frameIndex)
        {
            frames = BoardViewModel?.TacticalBoards;
            // IndexOf matches the selected frame by its identity in the board list; -1 when it is
            // absent or the list is null.
            frameIndex = frames == null ? -1 : frames.IndexOf(BoardViewModel.SelectedFrame);
            var element = symbol?.Element;
            if (element == null || frames == null || frameIndex < 0)
            {
                return false;
            }
            var elements = frames[frameIndex]?.DrawingElements;
            if (elements == null)
            {
                return false;
            }
            foreach (var e in elements)
            {
                // Reference equality is required: an equal-valued copy from another frame or a
                // ghost must not count as membership.
                if (ReferenceEquals(e, element))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the element's properties into the first symbol built over it, so both the retained
        /// render path and the per-symbol overlays show the rewound state immediately.
        /// </summary>
        private void SyncSymbolFromElement(DBDrawingElement element)
        {
            if (element == null)
            {
                return;
            }
            // Iterates a copy so syncing a symbol cannot invalidate the enumeration of Symbols.
            foreach (var other in Symbols.ToArray())
            {
                if (other?.Element == element)
                {
                    var target = new SymbolDragTarget(other);
                    /// Position only has a property key when the frame holds one.
                    if (element.Properties?.ContainsKey("Position") == true)
                    {
                        target.Position = element.GetPointOrDefault("Position");
                    }
                    target.SyncFromElement();
                    // Only the first symbol built over the element is synced; any further ones are
                    // left unchanged.
                    break;
                }
            }
        }

        /// <summary>
        /// Opens the symbol context menu on a secondary tap or click released over a symbol.
        /// </summary>
        private void OnContextRequested(object? sender, ContextRequestedEventArgs e)
        {
            var positioned = e.TryGetPosition(_canvas, out var position);

            // The gate can swallow the request that follows a drag or a cancelling press, so
            // releasing a carried symbol does not also open its menu.
            if (_contextGate.ConsumeContextRequest(_dragTransaction != null, positioned))
            {
                e.Handled = true;
                return;
            }

            PrepareSymbolContextActions();
            if (!positioned)
            {
                /// Keyboard invocation: nothing was hit, so there is nothing to act on.
                return;
            }

            var editElement = FindSymbolContextOverlay(position);
            var menu = editElement?.SymbolContextMenu;
            // An already visible menu is not reopened, which would reposition it under the
            // pointer.
            if (menu == null || menu.IsVisible)
            {
                return;
            }

            editElement.OpenSymbolContextMenu(position.X, position.Y);
            _isContextMenuOpened = true;
            e.Handled = true;
        }

        /// <summary>
        /// The edit element of the top symbol under a canvas-local position, or null when
        /// the position is not over a symbol that has a context menu.
        /// </summary>
        private DrawingSymbolEditElement FindSymbolContextOverlay(Point position)
        {
            // Guards the division below; a zero-sized control has no relative position to hit.
            if (Bounds.Width <= 0 || Bounds.Height <= 0)
            {
                return null;
            }
            // Hit testing uses the same 0..1 board coordinates as the symbols themselves.
            var point = new SKPoint((float)(position.X / Bounds.Width), (float)(position.Y / Bounds.Height));

            var symbols = Symbols.ToArray();
            // Walks from last to first so the topmost drawn symbol wins when symbols overlap.
            for (int i = symbols.Length - 1; i >= 0; i--)
            {
                var symbol = symbols[i];
                if (symbol == null || !HitTests(symbol, point))
                {
                    continue;
                }
                var overlay = FindOverlayFor(symbol);
                if (overlay != null)
                {
                    return overlay;
                }
            }
            return null;
        }

        private DrawingSymbolEditElement FindOverlayFor(DrawingSymbol symbol)
        {
            if (EditElements != null)
            {
                foreach (var candidate in EditElements)
                {
                    if (candidate?.SymbolContextMenu != null && ReferenceEquals(candidate.DrawingSymbol, symbol))
                    {
                        return candidate;
                    }
                }
            }
            foreach (var group in EditElementsList)
            {
                foreach (var candidate in group)
                {
                    if (candidate?.SymbolContextMenu != null && ReferenceEquals(candidate.DrawingSymbol, symbol))
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Refreshes every context menu's actions from the current selection. Recomputed on
        /// each gesture rather than baked into the menus.
        /// </summary>
        public void PrepareSymbolContextActions()
        {
            if (EditElements != null)
            {
                foreach (var element in EditElements)
                {
                    MovementPathContextActions.Update(element, this);
                }
            }
            foreach (var group in EditElementsList)
            {
                foreach (var element in group)
                {
                    MovementPathContextActions.Update(element, this);
                }
            }
        }

        private double GetBoardAspect()
        {
            // Falls back to 1 when the height is zero so the drag never receives a division by
            // zero or an infinite aspect.
            return Bounds.Height > 0 ? Bounds.Width / Bounds.Height : 1d;
        }

        private bool AnyEditElementClaimedPointer()
        {
            if (EditElements != null)
            {
                foreach (var element in EditElements)
                {
                    if (element != null && element.IsPointerDragActive)
                    {
                        return true;
                    }
                }
            }
            foreach (var group in EditElementsList)
            {
                foreach (var element in group)
                {
                    if (element != null && element.IsPointerDragActive)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a contact-start event cancels the active symbol drag: any contact from a
        /// pointer other than the one carrying the drag.
        /// </summary>
        public static bool PressAbortsActiveDrag(int activePointerId, int pressPointerId)
            => activePointerId != pressPointerId;

        /// <summary>
        /// Whether a contact-end event completes the active symbol drag: the same pointer, with the
        /// left button for a mouse, or once the primary contact is lifted otherwise.
        /// </summary>
        public static bool ReleaseClosesActiveDrag(int activePointerId, int releasePointerId,
            MouseButton initialPressButton, PointerType pointerType, bool primaryContactDown)
            => activePointerId == releasePointerId
               && (pointerType == PointerType.Mouse
                   ? initialPressButton == MouseButton.Left
                   : !primaryContactDown);

        private void TryBeginDragTransaction(PointerPressedEventArgs e)
        {
            if (_dragTransaction != null)
            {
                return;
            }
            // A press that landed in a menu item never starts a carry.
            if (_isContextMenuOpened)
            {
                return;
            }
            if (!e.GetCurrentPoint(_canvas).Properties.IsLeftButtonPressed)
            {
                return;
            }
            if (BoardViewModel == null ||
                BoardViewModel.VideoPlayerState == VideoPlayerState.PLAYING)
            {
                return;
            }
            if (!AnyEditElementClaimedPointer())
            {
                /// A press against the bare board has nothing to carry.
                return;
            }

            var frames = BoardViewModel.TacticalBoards;
            var frameIndex = frames == null ? -1 : frames.IndexOf(BoardViewModel.SelectedFrame);
            if (frameIndex < 0)
            {
                return;
            }

            var targets = new List<IDragTarget>();
            // Every selected symbol moves in one transaction; symbols without an element cannot be
            // stored and are left out.
            foreach (var symbol in SelectedDrawingSymbols)
            {
                if (symbol?.Element != null)
                {
                    targets.Add(new SymbolDragTarget(symbol));
                }
            }
            // With no usable selection, the first overlay's symbol is carried instead so a press
            // on an unselected symbol can still drag it.
            if (targets.Count == 0)
            {
                var editSymbol = EditElements?.FirstOrDefault()?.DrawingSymbol;
                if (editSymbol?.Element != null)
                {
                    targets.Add(new SymbolDragTarget(editSymbol));
                }
            }

            _dragTransaction = DragTransaction.Begin(
                e.Pointer.Id, targets, frames, frameIndex, GetBoardAspect());
            // Begin may refuse, in which case no ghost or capture is set up.
            if (_dragTransaction == null)
            {
                return;
            }

            UpdateDragGhost();

            _dragPointer = e.Pointer;
            // Capturing keeps move and release events flowing here even if the pointer leaves the
            // control; losing the capture cancels the carry.
            e.Pointer.Capture(this);
        }

        private void EndDragTransaction(bool commit, int pointerId)
        {
            var transaction = _dragTransaction;
            // A release or capture loss from another pointer must not end someone else's drag.
            if (transaction == null || transaction.PointerId != pointerId)
            {
                return;
            }
            // The transaction is detached before commit or cancel, so a reentrant capture-lost
            // event during the work finds no drag and returns.
            _contextGate.OnDragEnded(commit);
            _dragTransaction = null;
            var pointer = _dragPointer;
            _dragPointer = null;

            if (commit)
            {
                var changed = transaction.Commit();
                if (changed != null)
                {
                    /// Keep the carried trace on screen for a moment after the drop.
                    _freshTrace = new FreshTrace(changed, BoardViewModel?.SelectedFrame,
                        Environment.TickCount64 + FreshTraceLingerMs);
                    /// The hold only lapses if something next asks the control to paint.
                    Avalonia.Threading.DispatcherTimer.RunOnce(
                        RequestRedraw,
                        TimeSpan.FromMilliseconds(3050));
                    // The moved geometry (and its entry path) is saved like any other change.
                    BoardViewModel?.SaveChanges();
                }
            }
            else
            {
                transaction.Cancel();
                IsPointerPressed = false;
                _multiDragOwner = null;
                /// The overlays were moving in step with the carried symbol; stopping them and
                /// resynchronising them from their models puts them back where Cancel restored
                /// the symbol itself.
                CancelEditElementDrags();
                foreach (var group in EditElementsList)
                {
                    foreach (var element in group)
                    {
                        element?.SyncOverlayFromModel(true);
                    }
                }
            }
            // Called after the transaction is cleared, so the ghost is removed.
            UpdateDragGhost();

            // Released last so the capture-lost event it may raise finds no active drag.
            pointer?.Capture(null);
        }

        /// <summary>
        /// Ends the carry as a cancel, restoring the pre-drag positions.
        /// </summary>
        public void CancelActiveDragTransaction()
        {
            var transaction = _dragTransaction;
            if (transaction != null)
            {
                EndDragTransaction(false, transaction.PointerId);
            }
        }

        /// <summary>
        /// Ends every overlay element's own pointer drag without committing it.
        /// </summary>
        private void CancelEditElementDrags()
        {
            if (EditElements != null)
            {
                foreach (var element in EditElements)
                {
                    element?.CancelPointerDrag();
                }
            }
            foreach (var group in EditElementsList)
            {
                foreach (var element in group)
                {
                    element?.CancelPointerDrag();
                }
            }
        }

        private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
        {
            /// Losing the capture cancels the carry.
            if (_dragTransaction == null)
            {
                return;
            }
            // Falls back to the drag's own pointer id so a capture loss without a pointer still
            // matches and cancels.
            EndDragTransaction(false, e.Pointer?.Id ?? _dragTransaction.PointerId);
        }

        private void UpdateDragGhost()
        {
            /// Snapshot the ghost strokes of the active drag as point arrays for painting.
            var ghostStrokes = _dragTransaction?.GetGhostPaths();
            // The redraw is requested first so the ghost vanishes on screen even when there is
            // nothing left to draw.
            RequestRedraw();
            if (ghostStrokes == null || ghostStrokes.Count == 0)
            {
                _dragGhost = null;
                return;
            }

            var ghost = new SKPoint[ghostStrokes.Count][];
            for (int i = 0; i < ghostStrokes.Count; i++)
            {
                var points = ghostStrokes[i].BuildPoints();
                // Each stroke is copied into its own array so painting never reads points the
                // transaction may still change.
                var copy = new SKPoint[points.Count];
                for (int j = 0; j < copy.Length; j++)
                {
                    copy[j] = points[j];
                }
                ghost[i] = copy;
            }
            _dragGhost = ghost;
        }
    }
}
