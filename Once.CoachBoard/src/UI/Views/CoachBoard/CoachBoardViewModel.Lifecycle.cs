/*
 * Keeps the coach board's lifecycle in order: it mirrors the edited frame into the presentation
 * window's board, formats the transition-duration text box, builds per-frame symbol lists and
 * saves the training through the repository. Attach and detach come in pairs. OnViewAttached
 * subscribes to the training's board collection and installs dialog handlers that switch hotkeys
 * off and on. OnViewDetached pauses playback, unhooks the animation tick, closes the presentation
 * window and removes those subscriptions. OnNavigatedFrom first runs SettleBeforeSave, then hands
 * the save task to PendingBoardSaves. The dialog service is shared, so only handlers still
 * belonging to this instance are cleared.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.Infrastructure;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    // Mirrors the edited frame's content into the board shown in the
    // presentation window.
    public void UpdateWindowPresentationContent()
    {
        // Mirroring is skipped while the animation is playing and when the presentation grid is
        // missing or empty; the grid's first child must carry a CoachBoardViewModel as its
        // DataContext.
        if (WndPresentationWindow?.PresentationGrid is not null
            && VideoPlayerState != VideoPlayerState.PLAYING
            && WndPresentationWindow.PresentationGrid.Children?.Count > 0)
        {
            var presentationViewModel = WndPresentationWindow.PresentationGrid.Children[0].DataContext as CoachBoardViewModel;

            if (presentationViewModel is not null)
            {
                // Each property is assigned only when its reference differs, so setters on the
                // presentation side run only on a real change.
                if (presentationViewModel.SelectedFrame != SelectedFrame)
                {
                    presentationViewModel.SelectedFrame = SelectedFrame;
                }

                if (presentationViewModel.DrawingSymbols != DrawingSymbols)
                {
                    presentationViewModel.DrawingSymbols = DrawingSymbols;
                }

                if (presentationViewModel.Symbols != Symbols)
                {
                    presentationViewModel.Symbols = Symbols;
                }

                if (presentationViewModel.CanvasViewControl.DrawingSymbols != CanvasViewControl.DrawingSymbols)
                {
                    presentationViewModel.CanvasViewControl.DrawingSymbols = CanvasViewControl.DrawingSymbols;
                }

                if (presentationViewModel.CanvasViewControl.VisibleDrawingSymbols != CanvasViewControl.VisibleDrawingSymbols)
                {
                    presentationViewModel.CanvasViewControl.VisibleDrawingSymbols = CanvasViewControl.VisibleDrawingSymbols;
                }

                // GetSymbols is emptied so the loop below re-adds every mirrored symbol onto an
                // empty list.
                presentationViewModel.CanvasViewControl.GetSymbols.Clear();
            }

            // Position of SelectedFrame within TacticalBoards, or -1 when the selected frame is
            // not in the list.
            var index = TacticalBoards.IndexOf(TacticalBoards.FirstOrDefault(x => x == SelectedFrame));

            // When the presentation view model is null the empty fallback collection makes this
            // loop a no-op, so the dereferences inside run only when it exists; each symbol gets
            // the frame index and the presentation frame's transition duration before it is added.
            foreach (var symbol in presentationViewModel?.CanvasViewControl.DrawingSymbols ?? new ObservableCollection<DrawingSymbol>())
            {
                symbol.Index = index;
                symbol.Duration = presentationViewModel.SelectedFrame.TransitionDuration;
                presentationViewModel.CanvasViewControl.AddElement(symbol, true, false);
            }
        }
    }
    
    
    private void DurationBox_TextChanged(object? sender, EventArgs e) {
        // Format the input as `x,x`

        var formattedText = "";
        if (sender is TextBox textBox) {
            // The caret position is captured before Text is replaced, so it can be restored in the
            // posted callback.
            var caretIndex = textBox.CaretIndex;
            formattedText = this.FormatInput(textBox.Text);
            textBox.Text = formattedText;

            // Posted to the UI thread so the caret adjustment runs after the text assignment has
            // been processed.
            Dispatcher.UIThread.Post(() => {
                Task.Delay(20);
                if (formattedText.Length.Equals(1)) {
                    textBox.SelectionStart = textBox.SelectionStart + 2;
                    textBox.CaretIndex = formattedText.Length - 1;
                } else {
                    textBox.CaretIndex = caretIndex;
                }
            });
        }
    }

    /// <summary>
    /// Strips every comma and inserts one after the first character: "25" becomes "2,5", "2,55"
    /// becomes "2,55" again, "7" becomes "7," and an empty string stays empty.
    /// </summary>
    private string FormatInput(string input) {
        input = input.Replace(",", string.Empty);

        if (input.Length > 0) {
            input = input.Insert(1, ",");
        }

        // The result is also written straight into durationBox, and when it holds a comma a posted
        // callback moves the caret to the end.
        this.durationBox.Text = input;


    
        Dispatcher.UIThread.Post(() => {
            Task.Delay(20);
            if (input.Contains(',')) {
                durationBox.SelectionStart++;
                durationBox.CaretIndex = input.Length;
            }
        });

        return input;
    }

    // Persists the active training through the repository.
    public async Task<BoardSaveOutcome> SaveChanges()
    {
        // The redraw is requested before the playing check, so the canvas refreshes even when the
        // save is refused.
        CanvasViewControl?.RequestRedraw();

        // A running animation is not saved.
        if (VideoPlayerState == VideoPlayerState.PLAYING)
        {
            return BoardSaveOutcome.Failed;
        }

        // A missing repository or training is reported as NotCurrent, the same outcome as a
        // training the repository does not treat as current.
        TrainingRepository repository = CommonViewModel?.Repository;
        DBTraining training = CommonViewModel?.Training;
        if (repository == null || training == null)
        {
            return BoardSaveOutcome.NotCurrent;
        }

        // The feature flag decides whether every animated frame is saved and is passed through
        // unchanged to SaveTrainingAsync.
        var saveAllAnimatedFrames = CommonViewModel.IsFeatureEnabled(
            "CoachBoardPRO_SaveAllAnimatedFrames");

        // Only the current training can be marked dirty and saved.
        if (!repository.MarkDirtyIfCurrent(training))
        {
            return BoardSaveOutcome.NotCurrent;
        }

        return await repository.SaveTrainingAsync(
            training,
            saveAllAnimatedFrames);
    }

    /// <summary>
    /// These three methods forward to the canvas and do nothing while CanvasViewControl is null.
    /// </summary>
    public void CancelActiveDrag()
    {
        CanvasViewControl?.CancelActiveDragTransaction();
    }

    public void NotifyCommittedMutation()
    {
        CanvasViewControl?.NotifyCommittedMutation();
    }

    public void ClearFreshMovementTrace()
    {
        CanvasViewControl?.ClearFreshMovementTrace();
    }

    public void RefreshFramesOrder()
    {
        // Order is renumbered from one in collection order, so three boards get 1, 2 and 3.
        for (int i = 0; i < CommonViewModel.Training.TacticalBoards.Count; i++)
        {
            CommonViewModel.Training.TacticalBoards[i].Order = i + 1;
        }

        // TacticalBoards becomes a fresh list copy, and the step commands recheck CanExecute
        // because the frame count may have changed.
        this.TacticalBoards = CommonViewModel.Training.TacticalBoards.ToList();
        this.StepBackwardCommand.RaiseCanExecuteChanged();
        this.StepForwardCommand.RaiseCanExecuteChanged();

        // More than 15 frames narrows the player grid from 1920 to 1725.
        this.CoachBoardView.PlayerGrid.MaxWidth = TacticalBoards.Count > 15 ? 1725d : 1920d;
    }

    /// <summary>
    /// Returns one entry per frame in TacticalBoards order, pairing that frame's converted symbols
    /// with its transition duration.
    /// </summary>
    public List<(List<DrawingSymbol>, double)> GetDrawingSymbols() {
        List<(List<DrawingSymbol>, double)> drawingSymbols = [];

        for (int i = 0; i < TacticalBoards.Count; i++) {
            DBCoachBoard row = TacticalBoards[i];

            List<DrawingSymbol> symbols = [];
            foreach (var item in row.DrawingElements) {
                var symbol = DrawingSymbol.DBDrawingElement2DrawingSymbol(item);

                // Elements that fail conversion are left out.
                if (symbol is null) continue;

                // Formation and area symbols have their compound properties refreshed by the
                // canvas before use.
                if (symbol is PlayerFormationSymbol or PlayerAreaSymbol) {
                    CanvasViewControl.UpdateComplexElementsProps(symbol);
                }
                symbol.Id = item.Id;
                symbol.Index = i;
                symbol.Duration = row.TransitionDuration;
                symbol.PulseRadius = PulseRadius;
                symbol.AnimationFrame = CanvasViewControl.AnimationFrame;

                // Inserting at the front reverses element order: elements A, B, C yield C, B, A.
                symbols.Insert(0, symbol);
            }

            drawingSymbols.Add((symbols, row.TransitionDuration));
        }

        return drawingSymbols;
    }

    /// <summary>
    /// Each flag is true when the matching training text is neither null nor empty.
    /// </summary>
    public bool IsEquipmentHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Equipment);
    public bool IsFinishingHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Finishing);
    public bool IsMainPartHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.MainPart);
    public bool IsIntroductionHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Introduction);
    public bool IsDescriptionHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Description);
    public bool IsIntensityHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Intensity);
    public bool IsDurationHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Duration);
    public bool IsSpaceHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Space);
    public bool IsPlayersHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.Players);
    public bool IsTrainingObjectivesHasValue => !string.IsNullOrEmpty(CommonViewModel.Training.TrainingObjectives);

    // Hotkeys are suspended while a dialog is open.
    private void OnDialogOpened(object sender, EventArgs e)
    {
        DisableHotkeysEvent.Invoke(this, EventArgs.Empty);
    }

    private void OnDialogClosed(object sender, EventArgs e)
    {
        EnableHotkeysEvent.Invoke(this, EventArgs.Empty);
    }

    public void CloseAnyModalDialogIfOpened()
    {
        // With no drawing tool category selected, the modal container is emptied and the toolbar
        // is reset to the selection tool with resizing on and every toggle off.
        if (SelectedDrawingToolCategory is null)
        {
            ModalContainer?.Children.Clear();
            ToggleDrawingToolCommand.Execute("Selection");
            IsEquipmentSymbolSelected = false;
            IsPlayerDesignSymbolSelected = false;
            IsResizeToolActive = true;
            IsToggleExportOptionsButtonSelected = false;
            IsToggleEditTrainingButtonSelected = false;
            IsToggleColorButtonSelected = false;
            return;
        }

        if (DrawingSymbol is not null && DrawingSymbol.IsEquipmentSymbol) {
            IsEquipmentSymbolSelected = true;
        }

        // Otherwise only the toggle flags and the equipment flag are cleared and the modal
        // container emptied, and the active tool is left as it is.
        IsToggleExportOptionsButtonSelected = false;
        IsToggleEditTrainingButtonSelected = false;
        IsToggleColorButtonSelected = false;
        IsEquipmentSymbolSelected = false;
        ModalContainer?.Children.Clear();
    }

    public override void OnNavigatedTo(object? parameters = null)
    {
        // Navigating to the board turns hotkeys back on.
        EnableHotkeysEvent?.Invoke(this, EventArgs.Empty);
    }

    public override void OnNavigatedFrom()
    {
        // The presentation window is bound to this content; close it
        // because the content is leaving.
        this.WndPresentationWindow?.Close();

        // Commit in-flight edits and settle the player before saving.
        SettleBeforeSave();

        // The save is started and handed to PendingBoardSaves rather than awaited, since this
        // override is synchronous.
        PendingBoardSaves.Register(SaveChanges());
    }

    private void SettleBeforeSave()
    {
        // Drags are cancelled, drawing is ended and editors are committed before playback is
        // paused; the pause matters because SaveChanges returns Failed while playing.
        CancelActiveDrag();
        EndDrawing();
        CanvasViewControl?.CommitOpenEditors();
        if (VideoPlayerState == VideoPlayerState.PLAYING)
        {
            VideoPlayerState = VideoPlayerState.PAUSED;
            PauseAnimation();
        }
    }

    /// <summary>
    /// Called when the training view attaches. Subscribes to the
    /// training's board collection and reinstalls this view model's
    /// dialog handlers.
    /// </summary>
    public void OnViewAttached()
    {
        _isViewAttached = true;
        // Removing before adding keeps a single subscription when the view attaches more than
        // once, because removing a handler that was never added does nothing.
        CommonViewModel.Training.TacticalBoards.CollectionChanged -= TacticalBoards_CollectionChanged;
        CommonViewModel.Training.TacticalBoards.CollectionChanged += TacticalBoards_CollectionChanged;

        ReinstallDialogHandlers();
    }

    /// <summary>
    /// Called when the training view detaches. Pauses playback, stops
    /// listening to the animation timer, closes the presentation window,
    /// unsubscribes from the board collection and releases this
    /// instance's dialog handlers if the dialog service still holds them.
    /// </summary>
    public void OnViewDetached()
    {
        _isViewAttached = false;
        PauseAnimation();

        dispatcherTimer.Tick -= OnAnimationTick;

        if (WndPresentationWindow is { } presentationWindow)
        {
            // The field is cleared before Close, so UpdateWindowPresentationContent finds no
            // window from then on.
            WndPresentationWindow = null;
            presentationWindow.Close();
        }

        CommonViewModel.Training.TacticalBoards.CollectionChanged -= TacticalBoards_CollectionChanged;
        if (CommonViewModel.DialogService is not null)
        {
            // Delegate equality compares target and method, so a handler is cleared only while it
            // still belongs to this instance, and handlers installed by another instance stay.
            if (CommonViewModel.DialogService.OnDialogOpened == (EventHandler)OnDialogOpened)
            {
                CommonViewModel.DialogService.OnDialogOpened = null;
            }

            if (CommonViewModel.DialogService.OnDialogClosed == (EventHandler)OnDialogClosed)
            {
                CommonViewModel.DialogService.OnDialogClosed = null;
            }
        }
    }

    /// <summary>
    /// Installs this instance's open/close handlers into the
    /// CommonViewModel dialog service while the view is attached.
    /// </summary>
    public void ReinstallDialogHandlers()
    {
        // A detached instance never installs its handlers into the shared dialog service.
        if (!_isViewAttached)
        {
            return;
        }

        CommonViewModel.DialogService?.SetOnDialogOpenedEventHandler(OnDialogOpened);
        CommonViewModel.DialogService?.SetOnDialogClosedEventHandler(OnDialogClosed);
    }
}
