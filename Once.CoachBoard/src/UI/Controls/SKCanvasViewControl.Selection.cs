/*
 * Handles selection on the drawing canvas. A double tap on empty canvas toggles the hosting
 * window's fullscreen state. A change of the selected symbol rebuilds the selection set through
 * group, Ctrl-toggle or plain-click rules, attaches edit handles, pushes a copy of the set to the
 * view model and updates the sidebar. Groups are sets of symbol IDs kept on the selected frame.
 * Open field editors must be committed before the edit elements are torn down. Bitmap access
 * lazily loads the field bitmap, and only does so on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Views;
using Once.CoachBoard.UI.Views.CoachBoard;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Once.CoachBoard.UI.Controls;

public partial class SKCanvasViewControl : UserControl, IDrawingTarget
{
    #region Member variables & properties

    /// <summary>
    /// Falls back to the control's own animationFrame field when no view model or board view is
    /// attached, and otherwise follows the board view's frame.
    /// </summary>
    public int AnimationFrame
    {
        get
        {
            if (BoardViewModel == null || BoardViewModel.CoachBoardView == null) return animationFrame;
            else return BoardViewModel.CoachBoardView.AnimationFrame;
        }
    }

    /// <summary>Rotation anchor user override state.</summary>
    public DrawingSymbol RotationAnchorSymbol
    {
        get => _rotationAnchorSymbol;
        set => _rotationAnchorSymbol = value;
    }


    /// <summary>
    /// Picks up the view model from the sender's DataContext if none is set yet, and does nothing
    /// while an animation plays. Fullscreen toggles only when the board is not run from the draw
    /// view and either the main view is focused with no selection, or the presentation window is
    /// focused and the canvas of its first child has no selection.
    /// </summary>
    private void SKCanvasViewControl_DoubleTapped(object sender, Avalonia.Input.TappedEventArgs e)
    {
        if (BoardViewModel == null)
            BoardViewModel = (sender as global::Avalonia.StyledElement)?.DataContext as CoachBoardViewModel;
        if (IsAnimationPlaying)
            return;

        if (
            BoardViewModel != null
            && BoardViewModel.CommonViewModel.IsCoachBoardRunFromDrawView == false
            && (
                (SelectedDrawingSymbol == null && BoardViewModel.CoachBoardView.IsFocused == true) || (
                    BoardViewModel.WndPresentationWindow != null &&
                    (BoardViewModel.WndPresentationWindow.PresentationGrid?.Children[0].DataContext as CoachBoardViewModel)?.CanvasViewControl.SelectedDrawingSymbol == null &&
                    BoardViewModel.WndPresentationWindow.IsFocused == true
                )
            )
        )
        {
            // Toggle window fullscreen when double-clicking on empty canvas
            var window = (((global::Avalonia.StyledElement?) BoardViewModel.CoachBoardView?.Parent)?.Parent is WndPresentationWindow) ? ((global::Avalonia.StyledElement?) BoardViewModel.CoachBoardView?.Parent)?.Parent as Window : ((global::Avalonia.StyledElement?) BoardViewModel.CoachBoardView?.Parent)?.Parent?.Parent?.Parent as Window;
            // The presentation window sits two parents above the board view; otherwise the window
            // is looked up four parents above it, and a null result skips the toggle.
            var isPresentationWindow = (((global::Avalonia.StyledElement?) BoardViewModel.CoachBoardView?.Parent)?.Parent is WndPresentationWindow);
            if (window != null)
            {
                if (window.WindowState != WindowState.FullScreen)
                {
                    window.WindowState = WindowState.FullScreen;
                }
                else
                {
                    // Leaving fullscreen restores Normal for the presentation window but Maximized
                    // for the main window.
                    window.WindowState = isPresentationWindow ? WindowState.Normal : WindowState.Maximized;
                }
            }
        }
    }
    #endregion

    #region Selection snapshot
    /// <summary>
    /// Rebuilds <see cref="_selectionSnapshot"/> from <see cref="SelectedDrawingSymbols"/> and
    /// takes the selection rotation from the last selected symbol.
    ///
    /// UI-thread only: SelectedDrawingSymbols is bound to UI controls, so it is not read
    /// from a background thread.
    /// </summary>
    public void UpdateSelectionSnapshot()
    {
        // Off the UI thread the call returns without a redraw, and the previous snapshot and
        // rotation stay in place.
        if (!Dispatcher.UIThread.CheckAccess()) return;
        // A copied list, so later edits of the live selection don't change the snapshot; a null
        // selection gives an empty list.
        _selectionSnapshot = SelectedDrawingSymbols?.ToList() ?? new List<DrawingSymbol>();
        // An empty snapshot or a symbol without a view model gives a rotation of 0.
        _selectionRotation = (float)(_selectionSnapshot.LastOrDefault()?.ViewModel?.Rotation ?? 0d);

        RequestRedraw();
    }
    #endregion


    /// <summary>
    /// Fills in only zero canvas sizes with the control's current bounds. For example, with bounds
    /// of 800×600 a symbol whose CanvasSize is (0, 600) gets (800, 600), and a symbol at (400, 300)
    /// is left as it is.
    /// </summary>
    internal void NormalizeSelectedSymbolCanvasSizes()
    {
        var currentCanvasWidth = (float)Bounds.Width;
        var currentCanvasHeight = (float)Bounds.Height;

        // Before layout the bounds can be NaN or zero, and storing them would give symbols an
        // unusable canvas size.
        if (!float.IsFinite(currentCanvasWidth)
            || !float.IsFinite(currentCanvasHeight)
            || currentCanvasWidth <= 0f
            || currentCanvasHeight <= 0f)
        {
            return;
        }

        if (SelectedDrawingSymbols == null) return;
        // Iterates over a copy, so SetCanvasSize can't disturb the enumeration of the live
        // collection.
        foreach (var symbol in SelectedDrawingSymbols.ToList())
        {
            if (symbol == null) continue;
            if (symbol.CanvasSize.X == 0f || symbol.CanvasSize.Y == 0f)
                symbol.SetCanvasSize(new SKPoint(currentCanvasWidth, currentCanvasHeight));

            // A parent symbol gets the same treatment, because a selected child may be placed
            // relative to its parent.
            if (symbol.ParentSymbol != null)
            {
                if (symbol.ParentSymbol.CanvasSize.X == 0f || symbol.ParentSymbol.CanvasSize.Y == 0f)
                    symbol.ParentSymbol.SetCanvasSize(new SKPoint(currentCanvasWidth, currentCanvasHeight));
            }
        }
    }

    #region Symbol property changed (model → edit handles & scene)

    /// <summary>
    /// Selected symbol changed: rebuild (or clear) edit handles for the current selection.
    /// </summary>
    private void OnSelectedDrawingSymbolPropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Reacts only to changes raised by this control while a frame is selected.
        if (!ReferenceEquals(e.Sender, this) || BoardViewModel?.SelectedFrame == null)
            return;

        // Commits first, because ClearEditElements disposes the editors that hold the typed
        // values.
        CommitOpenEditors();
        ClearEditElements();

        // A null selection clears the handles and the sidebar target but leaves
        // SelectedDrawingSymbols untouched.
        if (e.NewValue is not DrawingSymbol newSymbol)
        {
            BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
            return;
        }

        // The symbol must be present in Symbols by reference; a stale instance counts as not
        // found.
        var symbol = Symbols.FirstOrDefault(s => ReferenceEquals(s, newSymbol));
        if (symbol == null || BoardViewModel == null)
        {
            BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
            return;
        }

        // The selected frame must be one of the tactical boards by reference before its groups are
        // consulted.
        var board = BoardViewModel.TacticalBoards.FirstOrDefault(x => ReferenceEquals(x, BoardViewModel.SelectedFrame));
        if (board == null)
        {
            BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
            return;
        }

        // Only the first group that contains the symbol's ID is used.
        var symbolGroup = board.Groups.FirstOrDefault(g => g.Contains(symbol.Id));
        // Grouping only applies to multi-selectable symbols; clicking any other grouped symbol selects it alone.
        if (symbolGroup != null && !IsMultiSelectable(symbol))
            symbolGroup = null;

        if (symbolGroup != null)
        {
            // Grouped symbol: select the entire group.
            SelectedDrawingSymbols.Clear();
            // Replaces the selection with every multi-selectable symbol in Symbols whose ID is in
            // the group; IDs with no matching symbol are skipped.
            foreach (var groupedSymbol in Symbols.OfType<DrawingSymbol>())
                if (symbolGroup.Contains(groupedSymbol.Id) && IsMultiSelectable(groupedSymbol))
                    SelectedDrawingSymbols.Add(groupedSymbol);
        }
        else if (KeyModifiers == KeyModifiers.Control)
        {
            // The modifier test is exact equality, so Ctrl+Shift falls through to the plain-click
            // branches.
            if (!IsMultiSelectable(symbol))
            {
                // Non multi-selectable symbols are always selected alone
                SelectedDrawingSymbols.Clear();
                SelectedDrawingSymbols.Add(symbol);
            }
            else
            {
                // Ctrl click toggles the symbol in the selection; a single non multi-selectable selection is replaced
                if (SelectedDrawingSymbols.Count == 1 && !IsMultiSelectable(SelectedDrawingSymbols.FirstOrDefault()))
                    SelectedDrawingSymbols.Clear();

                // A toggle. With selection {A, B}, Ctrl-clicking B leaves {A}, and Ctrl-clicking C
                // gives {A, B, C}.
                if (SelectedDrawingSymbols.Contains(symbol))
                    SelectedDrawingSymbols.Remove(symbol);
                else
                    SelectedDrawingSymbols.Add(symbol);
            }
        }
        else if (SelectedDrawingSymbols.Count == 0)
        {
            // Plain click with empty selection.
            SelectedDrawingSymbols.Clear();
            SelectedDrawingSymbols.Add(symbol);
        }
        else if (SelectedDrawingSymbols.Count != 1 || !ReferenceEquals(SelectedDrawingSymbols[0], symbol))
        {
            // Plain click on a symbol outside the current selection selects only that symbol;
            // clicking a member of a multi-selection keeps the selection.
            if (!SelectedDrawingSymbols.Contains(symbol))
            {
                // With selection {A, B}, a plain click on A keeps {A, B}, and a plain click on C
                // gives {C}. Clicking the only selected symbol changes nothing.
                SelectedDrawingSymbols.Clear();
                SelectedDrawingSymbols.Add(symbol);
            }
        }

        // Make sure selected symbols (and their parents) have a canvas size.
        NormalizeSelectedSymbolCanvasSizes();

        // In a multi-selection every edit element of every symbol is attached to the canvas. In a
        // single selection only the first element is attached, although the whole list is still
        // stored. An empty selection gets no handles.
        if (SelectedDrawingSymbols.Count > 1)
        {
            foreach (var s in SelectedDrawingSymbols)
            {
                var elements = CreateEditElement(s);
                foreach (var element in elements)
                {
                    element.DrawingTarget = this;
                    AddEditElement(element);
                }

                // EditElementsList keeps one list per symbol; OpenEditors and the edit-mode
                // refresh walk these lists.
                EditElementsList.Add(elements);
            }
        }
        else if (SelectedDrawingSymbols.Count == 1)
        {
            EditElements = CreateEditElement(SelectedDrawingSymbols[0]);
            if (EditElements.Count > 0)
            {
                EditElements[0].DrawingTarget = this;
                AddEditElement(EditElements[0]);
                // The single-symbol list is also added to EditElementsList, so the code that walks
                // that list covers single selections too.
                EditElementsList.Add(EditElements);
            }
        }

        // Push the selected set back into the ViewModel.
        if (BoardViewModel != null)
        {
            // Gives the view model its own list rather than the live collection, so later
            // selection edits reach it only through this assignment.
            var syncList = new List<DrawingSymbol>(); // Create new list even when empty
            foreach (var s in SelectedDrawingSymbols)
                syncList.Add(s);
            BoardViewModel.SelectedDrawingSymbols = syncList;
        }

        // Notify sidebar of the last selected symbol.
        // Explicit selection only: do NOT re-open a sidebar the user just closed (no mouse press).
        var lastSelected = SelectedDrawingSymbols.LastOrDefault();
        if (lastSelected != null)
        {
            // The sidebar opens or closes automatically only during a left mouse press. A single
            // editable symbol opens it and several symbols close it. In every case the sidebar is
            // pointed at the last selected symbol.
            if (_isLeftSelectionPressInProgress
                && SelectedDrawingSymbols.Count == 1
                && IsSidebarEditableSymbol(lastSelected))
            {
                BoardViewModel?.CoachBoardView?.AutoOpenSidebar(true);
            }
            else if (_isLeftSelectionPressInProgress && SelectedDrawingSymbols.Count > 1)
            {
                // Multi-selection: close the sidebar
                BoardViewModel?.CoachBoardView?.AutoCloseSidebar();
            }
            UpdateSidebarFromSelection(lastSelected);
        }
        else
        {
            BoardViewModel?.CoachBoardView?.ClearSidebarEditTarget();
        }
    }
    #endregion

    #region Grouping functionality
    /// <summary>
    /// Needs at least two multi-selectable symbols. A group equal to an existing one as a set, such
    /// as {B, A} against {A, B}, isn't added again and raises no mutation notice, but the frame is
    /// still flagged as containing groups.
    /// </summary>
    public void GroupSelectedSymbols()
    {
        // Only multi-selectable symbols participate in grouping.
        var playerSymbols = SelectedDrawingSymbols.Where(IsMultiSelectable).ToList();

        if (playerSymbols.Count > 1)
        {
            var board = BoardViewModel.SelectedFrame;
            var groups = board.Groups;

            var newGroup = new HashSet<string>(playerSymbols.Select(s => s.Id));

            // Only add if not already a group
            if (!groups.Any(g => g.SetEquals(newGroup)))
            {
                groups.Add(newGroup);
                NotifyCommittedMutation();
            }
            BoardViewModel.SelectedFrame.ContainsGroupedElements = true;
        }
    }

    /// <summary>
    /// True when some group contains all the selected IDs; the group may hold more. For example,
    /// selection {A, B} with group {A, B, C} gives true, and an empty selection gives false.
    /// </summary>
    public bool SelectedSymbolsAreFullyInGroup()
    {
        if (SelectedDrawingSymbols.Count == 0) return false;

        // The null check covers only BoardViewModel; a null SelectedFrame is not guarded.
        var groups = BoardViewModel?.SelectedFrame.Groups;
            var selectedIds = SelectedDrawingSymbols.Select(s => s.Id).ToHashSet();
        if (groups == null) return false;

        return groups.Any(g => selectedIds.All(id => g.Contains(id)));
    }

    /// <summary>
    /// Removes the first group that contains every selected ID. The selection is cleared even when
    /// no group matched, and the frame's grouped flag is reset once no groups remain.
    /// </summary>
    public void UngroupSymbols()
    {
        if (SelectedDrawingSymbols.Count == 0) return;

        var board = BoardViewModel.TacticalBoards
            .FirstOrDefault(x => ReferenceEquals(x, BoardViewModel.SelectedFrame));

        if (board != null)
        {
            var groups = board.Groups;
            var selectedIds = SelectedDrawingSymbols.Select(s => s.Id).ToHashSet();

            // Find first group that contains all of the selected IDs
            var group = groups.FirstOrDefault(g => selectedIds.All(id => g.Contains(id)));
            if (group != null)
            {
                groups.Remove(group);
                NotifyCommittedMutation();
            }

            if (groups.Count == 0) BoardViewModel.SelectedFrame.ContainsGroupedElements = false;
            SelectedDrawingSymbols.Clear();
        }
    }

    /// <summary>
    /// Returns true for line-like, area, formation and text symbols. These symbols are
    /// excluded from multi-selection.
    /// </summary>
    public static bool IsBoundingBoxSelectedElement(DrawingSymbol symbol)
    {
        // Pattern matching on exact listed types; any other symbol type returns false.
        return symbol is LineSymbol or DashedLineSymbol or LineArrowSymbol or DashedLineArrowSymbol
                   or PickAndRollSymbol or DashedPickAndRollSymbol or CurvedLineArrowSymbol or FreehandSymbol
                   or DoubleLineArrowSymbol or DoubleDashedLineArrowSymbol or SemicircleLineSymbol or RoundedLineArrowSymbol
                   or DashedRoundedLineArrowSymbol or DashedRoundedLineSymbol or PolygonSymbol or PlayerAreaSymbol or PlayerFormationSymbol or TextSymbol or PolylineSymbol;
    }

    /// <summary>
    /// Returns true when a symbol participates in multi-selection.
    /// Only player, equipment and ball symbols are selectable in a multi group — all other
    /// symbol types are always selected individually regardless of group membership.
    /// </summary>
    public static bool IsMultiSelectable(DrawingSymbol symbol)
    {
        // Null returns false. The listed bounding-box types are excluded even when they are
        // flagged as player, equipment or ball symbols.
        return symbol != null
               && !IsBoundingBoxSelectedElement(symbol)
               && (symbol.IsPlayerSymbol || symbol.IsEquipmentSymbol || symbol.IsBallSymbol);
    }

    #endregion

    #region Getters / Setters

    /// <summary>
    /// Off the UI thread this returns whatever bitmap is active, with no load and no promotion. On
    /// the UI thread it first loads the field bitmap if none exists yet, then promotes any pending
    /// bitmap to active.
    /// </summary>
    public SKBitmap GetDrawingBitmap()
    {
        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            if (_activeBitmap == null && _pendingBitmap == null)
            {
                BoardViewModel ??= DataContext as CoachBoardViewModel;
                if (BoardViewModel != null)
                    LoadFieldBitmap();
            }

            PromotePendingBitmap();
        }

        return _activeBitmap;
    }

    public SKBitmap GetDrawingBitmapCopy()
    {
        // Copies under _renderSync, so the caller gets an independent bitmap and not one being
        // drawn into; it returns null when there is none.
        lock (_renderSync)
        {
            return GetDrawingBitmap()?.Copy();
        }
    }

    private void OnDrawingToolCategoryChanged(AvaloniaPropertyChangedEventArgs e)
    {
        // Loads the field bitmap only when none is active or pending and a training is set on the
        // data context's view model.
        if (_activeBitmap == null && _pendingBitmap == null)
        {
            if ((DataContext as CoachBoardViewModel)?.CommonViewModel?.Training != null)
                LoadFieldBitmap();
        }

        if (ReferenceEquals(e.Sender, this))
        {
            // The symbol palette follows the newly chosen category.
            if (e.NewValue is DrawingToolCategory category)
                AvailableSymbols = category.AvailableSymbols;
        }
    }

    /// <summary>
    /// A null value is ignored. Otherwise the tool's symbol is replaced and Properties is rebuilt
    /// from new DrawingSymbolProperty instances holding each name and value, so editing Properties
    /// doesn't touch the tool symbol's own property objects.
    /// </summary>
    private void OnSelectedSymbolChanged(DrawingSymbol newValue)
    {
        if (newValue != null)
        {
            if (DrawingToolCategory?.DrawingTool != null)
            {
                DrawingToolCategory.DrawingTool.DrawingSymbol = newValue;
                Properties = new();
                foreach (var property in DrawingToolCategory.DrawingTool.DrawingSymbol?.Properties ?? new())
                {
                    var copiedProperty = new DrawingSymbolProperty(property.Name, property.Value);
                    Properties.Add(copiedProperty);
                }
            }
        }
    }

    private void OnIsInEditModePropertyChanged(AvaloniaPropertyChangedEventArgs e)
    {
        if (ReferenceEquals(e.Sender, this))
        {
            // Leaving edit mode moves the confirm button to (-200, 0) and finishes the current
            // drawing tool.
            if ((bool)e.NewValue == false)
            {
                SetConfirmButtonPosition(new SKPoint(-200, 0));
                CurrentDrawingTool?.Finish();
            }
            else
            {
                // Entering edit mode with no visible symbols drops stale handles; otherwise the
                // first element of each handle list is refreshed.
                if (VisibleDrawingSymbols != null && !VisibleDrawingSymbols.Any())
                    ClearEditElements();
                if (EditElements != null && EditElements.Any())
                {
                    EditElements.First().Update();
                }
                if (EditElementsList != null && EditElementsList.Any())
                {
                    foreach (var editElements in EditElementsList)
                    {
                        editElements.First().Update();
                    }
                }
            }

            // Both the canvas and the handle grid are shown only while in edit mode.
            _canvas.IsVisible = (bool)e.NewValue;
            _grid.IsVisible = (bool)e.NewValue;
        }
    }
    #endregion

    #region Edit element reconstruction


    /// <summary>
    /// Tears down every edit element, clearing the fresh movement trace when field editors
    /// are open. Called from <see cref="OnSelectedDrawingSymbolPropertyChanged"/> on every
    /// selection change, so it must be safe when nothing is being edited.
    /// </summary>
    public void ClearEditElements()
    {
        // The trace is cleared only while editors are still open, so the check must come before
        // the lists are emptied.
        if (OpenEditors().Any())
            ClearFreshMovementTrace();

        _multiDragOwner = null;
        _grid.Children.Clear();
        // The grid and the multi-drag owner are reset even when EditElements is null; in that case
        // nothing is disposed.
        if (EditElements == null)
            return;

        // Each element that implements IDisposable is disposed before the lists are emptied.
        foreach (var list in EditElementsList)
        foreach (var element in list)
            if (element is IDisposable d) d.Dispose();

        EditElements?.Clear();
        EditElementsList?.Clear();
    }

    /// <summary>Open (uncommitted) field editors across single and multi edit elements.</summary>
    private IEnumerable<DrawingSymbolEditElement> OpenEditors()
    {
        // Lazily yields the open editors from the per-symbol lists first, then from the
        // single-selection list.
        foreach (var list in EditElementsList)
        foreach (var element in list)
            if (element.IsEditorOpen) yield return element;
        if (EditElements != null)
            foreach (var element in EditElements)
                if (element.IsEditorOpen) yield return element;
    }

    /// <summary>
    /// Persists any open field editors. Call <b>before</b> replacing or clearing edit elements
    /// so typed values are not discarded.
    /// </summary>
    internal void CommitOpenEditors()
    {
        // Each open editor writes its pending value back through CommitOpenEditor.
        foreach (var editor in OpenEditors())
            editor.CommitOpenEditor();
    }

    #endregion
}
