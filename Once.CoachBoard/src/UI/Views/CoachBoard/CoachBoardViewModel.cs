/*
 * Holds the coach board screen's editing state (edit mode, tools, colors, frames, symbols, toggle
 * buttons) and binds the toolbar and context-menu commands to handlers. InitCommands builds relay
 * commands whose CanExecute checks gate them on edit mode, on the player not being in the PLAYING
 * state, or on there being a selection. The handlers shown run on the UI thread: going back
 * settles and saves before leaving, deleting either removes the selected symbols or asks before
 * clearing the frame, and stepping backward loads the previous frame's drawing elements into the
 * canvas. While stepping, the current colors are saved first and restored on every exit path.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.Drawings.DrawingSymbols;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Controls;
using Once.CoachBoard.UI.Dialogs.MessageBox;
using Once.CoachBoard.UI.Dialogs.MessageDialog;
using Once.CoachBoard.UI.Dialogs.NewTrainingDialog;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.UI.DrawingSymbols;
using Once.CoachBoard.UI.DrawingSymbols.EditElements;
using Once.CoachBoard.UI.DrawingSymbols.Tools;
using Once.CoachBoard.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Colors = SkiaSharp.SKColors;
using Once.VideoAnalyser.Localization;
using Once.CoachBoard.UI.Dialogs;
using SkiaSharp;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace Once.CoachBoard.UI.Views.CoachBoard
{
    public partial class CoachBoardViewModel : ViewModelBase
    {
        #region Private fields

        private CommonViewModel    commonViewModel;
        private CoachBoardView     _coachBoardView;
        

		private SKCanvasViewControl canvasViewControl;

        private ToolbarToggleButton toggleEquipmentButton;
        private ToolbarToggleButton toggleEditTrainingButton;
        private ToolbarToggleButton toggleExportOptionsButton;
        private ToolbarToggleButton toggleColorsButton;
        private ToolbarToggleButton togglePlayerDesignButton;
        private Panel modalContainer;
        private TextBox durationBox;
        private ScrollViewer frameScrollViewer;
        private float pulseRadius;
        private double rotation;

        public PresentationWindow PresentationWindow;

		public VideoExportProgressDialogViewModel ProgressDialogViewModel;
		private Slider slider;
        private DBCoachBoard selectedFrame;
        private List<DBCoachBoard> tacticalBoards;
        private VideoPlayerState videoPlayerState;
        private DBCameraInfo OldCameraInfo;
        private DBCameraInfo cameraInfo;
        private string trainingTitle;
        /// <summary>
        /// The sidebar starts in selection context, matching the "Selection" tool that frame
        /// navigation switches back to.
        /// </summary>
        private SidebarContextType sidebarContext = SidebarContextType.Selection;
        private string selectedSidebarSymbol;
        private List<DrawingToolCategory> drawingToolCategories;
        private bool isResizeToolActive;
        private bool isInEditMode;
        private bool isEquipmentSymbolSelected;
        private bool isPlayerDesignSymbolSelected;
        private bool isToggleEditTrainingButtonSelected;
        private bool isToggleColorButtonSelected;
        private bool isToggleExportOptionsButtonSelected;
        private string mainColor;
        private string fillColor;
        private DrawingToolCategory selectedDrawingToolCategory;
        public double OffsetTime = 0;

        private ObservableCollection<DrawingSymbol> visibleDrawingSymbols;
        private DrawingSymbol selectedDrawingSymbol;
        /// <summary>
        /// Initialized up front so code reading the multi-selection never has to handle a null list
        /// before the first selection.
        /// </summary>
        private List<DrawingSymbol> selectedDrawingSymbols = new();
        private string selectedEquipmentSymbol;
        private DrawingTool currentToolbarTool;
        private ObservableCollection<DrawingSymbol> drawingSymbols;

        #endregion


        private OpenDrawing _openDrawing;
        private bool _isViewAttached = false;

        private const float DetailTextSize = 12f;
        private const float DetailWrapWidth = 1474f;

        private StandaloneTrainingDialogHost standaloneTrainingDialogHost;

        #region Commands Init

        /// <summary>
        /// Every command is rebuilt here, so this must run before the view binds to the command
        /// properties. Most predicates combine IsInEditMode with VideoPlayerState != PLAYING, so
        /// editing and frame changes are blocked during playback, while play, pause, going back,
        /// fullscreen and the presentation window stay available.
        /// </summary>
        private void InitCommands()
        {
            GoBackCommand = new RelayCommand(ExecuteGoBack, () => true);
            DeleteSymbolCommand = new RelayCommand(ExecuteDeleteSymbol, () => IsInEditMode);
            MakeScreenshotCommand = new RelayCommand(ExecuteMakeScreenshot, () => IsInEditMode);
            RotateEquipmentSymbolCommand = new RelayCommand(ExecuteRotateEquipmentSymbol, () => IsInEditMode && SelectedDrawingSymbol != null);                  
            CloseContextMenu = new RelayCommand(ExecuteCloseContextMenu, () => IsInEditMode && SelectedDrawingSymbol != null);
            ToggleFullScren = new RelayCommand(ExecuteToggleFullScren, () => true);
            PresentationWindowCommand = new RelayCommand(ExecutePresentationWindow, () => true);
            ResizeElementsCommand = new RelayCommand(ExecuteResizeElements, () => IsInEditMode);
            // Frame removal also needs at least one tactical board in the training, so an empty
            // training leaves the button disabled.
            RemoveCurrentFrameCommand = new RelayCommand(ExecuteRemoveCurrentFrame, () => IsInEditMode &&
                CommonViewModel.Training.TacticalBoards.Count > 0 && VideoPlayerState != VideoPlayerState.PLAYING);
            StepBackwardCommand = new RelayCommand(ExecuteStepBackward, () => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            StepForwardCommand = new RelayCommand(ExecuteStepForward, () => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            PlayAnimationCommand = new RelayCommand(ExecutePlayAnimation, () => true);
            IncreaseTransitionDurationCommand = new RelayCommand(ExecuteIncreaseTransitionDuration, () => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            DecreaseTransitionDurationCommand = new RelayCommand(ExecuteDecreaseTransitionDuration, () => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            ImportImageCommand = new RelayCommand<object>(ExecuteImportImage, _ => IsInEditMode);
            GroupSelectedElementsCommand = new RelayCommand(ExecuteGroupSelectedElements, () => IsInEditMode
                && VideoPlayerState != VideoPlayerState.PLAYING);
            UngroupSelectedElementsCommand = new RelayCommand(ExecuteUngroupSelectedElements, () => IsInEditMode
                && VideoPlayerState != VideoPlayerState.PLAYING && CanvasViewControl is not null);
            // The null-conditional chain turns a missing canvas or selection list into a false
            // comparison, so copying is simply disabled instead of throwing.
            CopySelectedSymbolsCommand = new RelayCommand(ExecuteCopySelectedSymbols, () => IsInEditMode &&
                VideoPlayerState != VideoPlayerState.PLAYING && CanvasViewControl?.SelectedDrawingSymbols?.Count > 0);
            // Pasting is enabled only while ClipboardSymbols holds at least one symbol, whatever
            // is currently selected.
            PasteSelectedSymbolsCommand = new RelayCommand(ExecutePasteSelectedSymbols, () => IsInEditMode &&
                VideoPlayerState != VideoPlayerState.PLAYING && ClipboardSymbols.Any());

            // Enabled only when CommonViewModel exists and has an EditTraining instance; no
            // edit-mode check applies here.
            ShowEditTrainingCommand = new RelayCommand(
                ExecuteShowEditTraining,
                () => CommonViewModel?.EditTraining != null
            );
            // These three commands do nothing and always report CanExecute false, so any control
            // bound to them stays disabled.
            ShowColorsDialogCommand = new RelayCommand(() => { }, () => false);
            ShowEquipmentDialogCommand = new RelayCommand(() => { }, () => false);
            ShowDesignPlayerDialogCommand = new RelayCommand(() => { }, () => false);
            ToggleDrawingToolCommand = new RelayCommand<string>(ExecuteToggleDrawingTool, _ => true);
            SetDesignPlayerCommand = new RelayCommand<string>(ExecuteSetDesignPlayer, _ => IsInEditMode);

            PulsatePlayerCommand = new RelayCommand<string>(ExecutePulsatePlayer, _ => IsInEditMode && SelectedDrawingSymbol != null);

            AddNewFrameCommand = new RelayCommand<object>(ExecuteAddNewFrame, _ => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            InsertAfterNewFrameCommand = new RelayCommand<object>(ExecuteInsertAfterNewFrame, _ => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            InsertBeforeNewFrameCommand = new RelayCommand<object>(ExecuteInsertBeforeNewFrame, _ => IsInEditMode && VideoPlayerState != VideoPlayerState.PLAYING);
            RightClickDeleteFrameCommand = new RelayCommand<object>(ExecuteRightClickDeleteFrame, _ => IsInEditMode && CommonViewModel.Training.TacticalBoards.Count > 0
            && VideoPlayerState != VideoPlayerState.PLAYING);

            SelectFrameCommand = new RelayCommand<object>(ExecuteSelectFrame, _ => IsInEditMode);

            // Pause has no condition, so it stays available while the animation is playing, when
            // most other commands are disabled.
            PauseAnimationCommand = new RelayCommand<object>(ExecutePauseAnimation, _ => true);
        }

        /// <summary>
        /// The order matters: pending edits are settled and modal dialogs closed before the awaited
        /// save, and only after the save completes is the dialog closed or the view left. As an
        /// async void handler, any exception from SaveChanges is not returned to the caller.
        /// </summary>
        private async void ExecuteGoBack()
        {
            SettleBeforeSave();
            CloseAnyModalDialogIfOpened();
            await SaveChanges();

            if (CommonViewModel.DialogService.IsPreviousDialogSelected())
            {
                CommonViewModel.DialogService.CloseDialog();
            }

            // When the board was opened from the draw view it sits in its own top-level window,
            // which is closed; otherwise the GoBack callback is used, and nothing happens if it is
            // unset.
            if (CommonViewModel.IsCoachBoardRunFromDrawView)
            {
                (TopLevel.GetTopLevel(CoachBoardView) as Window)?.Close();
            }
            else
            {
                CommonViewModel.GoBack?.Invoke();
            }
        }

        /// <summary>
        /// Three outcomes: with a selection, only the selected symbols are removed; in the web
        /// application a confirmation panel is shown in the modal container; otherwise the user is
        /// asked whether to clear every symbol in the frame.
        /// </summary>
        private void ExecuteDeleteSymbol()
        {
            if (CommonViewModel.DialogService != null && CommonViewModel.DialogService.IsPreviousDialogSelected())
            {
                CommonViewModel.DialogService.CloseDialog();
            }

            // Indexing TacticalBoards[0] requires the training to have at least one board whenever
            // a selection exists.
            if (CanvasViewControl.SelectedDrawingSymbols.Any() && CommonViewModel.Training.TacticalBoards[0].DrawingElements != null)
            {
                if (CanvasViewControl.SelectedDrawingSymbols.Any())
                {
                    // Iterating a ToList copy allows removal from both the view-model collection
                    // and the canvas symbol list without changing the sequence being enumerated.
                    foreach (DrawingSymbol ds in CanvasViewControl.SelectedDrawingSymbols.ToList())
                    {
                        DrawingSymbols.Remove(ds);
                        CanvasViewControl.GetSymbols.Remove(ds);
                        SelectedDrawingSymbol = null;
                    }

                    // The clean-up is posted and delayed by 10 ms, so edit handles and the
                    // selection list are cleared after this handler has returned and the removals
                    // have been processed, followed by a redraw.
                    Dispatcher.UIThread.Post(async () =>
                    {
                        await Task.Delay(10);
                        CanvasViewControl.ClearEditElements();
                        CanvasViewControl.SelectedDrawingSymbols?.Clear();
                        CanvasViewControl.RequestRedraw();
                    });
                }
                else if (CanvasViewControl.CurrentDrawingTool is AreaDrawingTool)
                {
                    DrawingSymbols.Remove(DrawingSymbols.FirstOrDefault());
                }
                else
                {
                    CommonViewModel.Training.TacticalBoards[0].DrawingElements.Remove(CommonViewModel.Training.TacticalBoards[0].DrawingElements.LastOrDefault());
                    DrawingSymbols.Remove(DrawingSymbols.LastOrDefault());
                }

                CloseAnyModalDialogIfOpened();
                return;
            }

            // On the web the method returns right after adding the dialog, so nothing is deleted
            // on this path; the OK button is hidden on that dialog.
            if (CommonViewModel.ApplicationTypeIsWeb)
            {
                var confirm = new MessageDialog()
                {
                    DataContext = new MessageDialogViewModel(this)
                    {
                        HeaderText = Labels.GetLabel("DeleteSymbolCommand_ConfirmDelete"),
                        BodyText = "Do you want to delete all drawing elements in this frame?",
                    }
                };

                confirm.btnConfirmOK.IsVisible = false;
                ModalContainer?.Children.Add(confirm);
                return;
            }

            CloseAnyModalDialogIfOpened();

            // Asks for confirmation only when the frame actually holds symbols; an empty frame is
            // left alone.
            if (DrawingSymbols != null && DrawingSymbols.Count > 0)
            {
               DeleteDrawingElements();
            }
        }                      
        /// <summary>
        /// Does nothing without a DialogService. The message box is shown from a posted async
        /// callback, so the caller returns before the user answers.
        /// </summary>
        private void DeleteDrawingElements()
        {
            if(CommonViewModel.DialogService != null)
            {
                Dispatcher.UIThread.Post(async () =>
                {
                    var result = await CommonViewModel.DialogService.ShowYesNoMessageBox(Labels.GetLabel("DeleteSymbolCommand_ConfirmDelete"), Labels.GetLabel("DeleteSymbolCommand_DeleteMessage"), this.CoachBoardView);

                    // A null result means the box was dismissed without an answer, which is
                    // treated like No.
                    if (result == null)
                    {
                        return;
                    }

                    // On Yes both the view-model list and the canvas list are emptied, then the
                    // canvas is redrawn; each loop removes from a copy for the same reason as the
                    // selected-symbol deletion.
                    if ((MessageBoxDialog.MessageBoxResult)result == MessageBoxDialog.MessageBoxResult.Yes)
                    {
                        // Remove all drawing symbols
                        foreach (DrawingSymbol ds in DrawingSymbols.ToList())
                        {
                            DrawingSymbols.Remove(ds);
                        }

                        // Remove all symbols in control view
                        foreach (DrawingSymbol ds in CanvasViewControl.GetSymbols.ToList())
                        {
                            CanvasViewControl.GetSymbols.Remove(ds);
                        }

                        CanvasViewControl.RequestRedraw();
                    }
                });
            }
        }

        /// <summary>
        /// Any open previous dialog is closed before the capture is taken.
        /// </summary>
        private void ExecuteMakeScreenshot()
        {
            if (CommonViewModel.DialogService.IsPreviousDialogSelected())
            {
                CommonViewModel.DialogService.CloseDialog();
            }

            MakeScreenshot();
        }
                
        /// <summary>
        /// Works through reflection, so only symbol types that expose a Rotation property are
        /// affected, and the cast requires that property to be a double. Each call adds 45, e.g. 90
        /// becomes 135 and 315 becomes 360, with no wrap back to zero in this code; the change is
        /// then reported through NotifyCommittedMutation.
        /// </summary>
        private void ExecuteRotateEquipmentSymbol()
        {
            if (DrawingSymbol.GetType().GetProperty("Rotation") != null)
            {
                double currentRotation = (double)DrawingSymbol.GetType().GetProperty("Rotation").GetValue(DrawingSymbol);
                DrawingSymbol.GetType().GetProperty("Rotation").SetValue(DrawingSymbol, currentRotation + 45);
                NotifyCommittedMutation();
            }
        }

        /// <summary>
        /// Only the first edit element on the canvas is inspected; each of the four edit-element
        /// types has its own contextMenu to hide, and an empty list or any other type leaves
        /// everything unchanged.
        /// </summary>
        private void ExecuteCloseContextMenu()
        {
            if(CanvasViewControl.GetEditElements.FirstOrDefault() is BoundingBoxEditElement)
            {
                var bb = CanvasViewControl.GetEditElements.FirstOrDefault() as BoundingBoxEditElement;

                if(bb == null)
                {
                    return;
                }

                bb.contextMenu.IsVisible = false;
            }
            else if (CanvasViewControl.GetEditElements.FirstOrDefault() is TranslateAndScaleEditElement)
            {
                var el = CanvasViewControl.GetEditElements.FirstOrDefault() as TranslateAndScaleEditElement;

                if (el == null)
                {
                    return;
                }

                el.contextMenu.IsVisible = false;
            }
            else if(CanvasViewControl.GetEditElements.FirstOrDefault() is TextEditElement)
            {
                var el = CanvasViewControl.GetEditElements.FirstOrDefault() as TextEditElement;

                if (el == null)
                {
                    return;
                }

                el.contextMenu.IsVisible = false;
            }
            else if(CanvasViewControl.GetEditElements.FirstOrDefault() is PlayerAndEquipmentEditElement)
            {
                var el = CanvasViewControl.GetEditElements.FirstOrDefault() as PlayerAndEquipmentEditElement;

                if (el == null)
                {
                    return;
                }

                el.contextMenu.IsVisible = false;
            }
        }

        /// <summary>
        /// The owning window is found by walking up the visual parents: two levels when hosted in
        /// the presentation window, four levels otherwise. If no Window is found there, the call
        /// has no effect.
        /// </summary>
        private void ExecuteToggleFullScren()
        {
            var boardView = this.CoachBoardView;
            if (boardView == null)
            {
                return;
            }
                 
            var parentWindow = boardView?.Parent?.Parent is WndPresentationWindow ?
            (boardView?.Parent?.Parent as Window) : (boardView?.Parent?.Parent?.Parent?.Parent as Window);

            var isFromPresentation = boardView?.Parent?.Parent is global::Once.CoachBoard.WndPresentationWindow;

            if (parentWindow != null)
            {
                if (parentWindow.WindowState != WindowState.FullScreen)
                {
                    parentWindow.WindowState = WindowState.FullScreen;
                }
                else
                {
                    // Leaving fullscreen restores the presentation window to Normal but the main
                    // window to Maximized.
                    parentWindow.WindowState = isFromPresentation ? WindowState.Normal : WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// Only one presentation window is kept: an existing one is just brought to the front, and
        /// a new one is not created while the animation is playing.
        /// </summary>
        private void ExecutePresentationWindow()
        {
            CloseAnyModalDialogIfOpened();

            if (WndPresentationWindow != null)
            {
                WndPresentationWindow.Activate();
                return;
            }

            if (VideoPlayerState == VideoPlayerState.PLAYING)
            {
                return;
            }

            WndPresentationWindow = new WndPresentationWindow(this);
            // Content is pushed before Show so the window opens with the current frame.
            UpdateWindowPresentationContent();
            WndPresentationWindow?.Show();
        }
        
        /// <summary>
        /// Each call flips the resize tool on or off; the command is only enabled in edit mode.
        /// </summary>
        private void ExecuteResizeElements()
        {
            IsResizeToolActive = !IsResizeToolActive;
        }

        /// <summary>
        /// Moves to the frame before the selected one, in the order that RefreshFramesOrder
        /// establishes. Any drag or drawing in progress is ended first so a half-finished edit is
        /// not carried into another frame.
        /// </summary>
        private void ExecuteStepBackward()
        {
            if (VideoPlayerState == VideoPlayerState.PLAYING)
            {
                return;
            }           

            CancelActiveDrag();
            EndDrawing();

            if (ModalContainer?.Children.Count > 0)
            {
                CloseAnyModalDialogIfOpened();
            }

            // Save current colors
            var oldColor = SelectedColor;
            var oldFillColor = SelectedFillColor;

            // Set transparent colors
            if (SelectedColor != Colors.Transparent)
            {
                SelectedColor = Colors.Transparent;
            }

            // While the frame is switched, the stroke color is set to Transparent and the fill to
            // Turquoise; the saved values are written back on every exit path below.
            if (SelectedFillColor != Colors.Turquoise)
            {
                SelectedFillColor = Colors.Turquoise;
            }

            // Temp stop
            if (VideoPlayerState != VideoPlayerState.STOPPED)
            {
                // A paused or playing animation is paused and reset to position 0 before the frame
                // changes.
                PauseAnimation();
                ResetAnimation(0);
            }

            RefreshFramesOrder();

            // The frame is matched by its Order value rather than by reference, so the first board
            // with the same Order is taken as the current one.
            int selectedFrameOrder = TacticalBoards.IndexOf(TacticalBoards.FirstOrDefault(x => x.Order == SelectedFrame.Order));
            if (selectedFrameOrder == -1)
            {
                SelectedColor = oldColor;
                SelectedFillColor = oldFillColor;
                return;
            }

            // Index 0 is already the first frame, so only the colors are restored and nothing else
            // changes.
            if (selectedFrameOrder == 0)
            {
                SelectedColor = oldColor;
                SelectedFillColor = oldFillColor;
                return;
            }

            // Stop the animation as we moved to the previous frame
            VideoPlayerState = VideoPlayerState.STOPPED;

            // Update UI
            SelectedPlayerDesign = string.Empty;
            IsEquipmentSymbolSelected = false;
            IsPlayerDesignSymbolSelected = false;
            CurrentToolbarTool.Finish();
            CanvasViewControl.CurrentDrawingTool?.Finish();
            CanvasViewControl.SetSelectedDrawingSymbol(null);
            ToggleDrawingToolCommand.Execute("Selection");

            // Update selected frame
            SelectedFrame = TacticalBoards[selectedFrameOrder - 1];

            // Redraw frame
            DrawingSymbols = new ObservableCollection<DrawingSymbol>(SelectedFrame.DrawingElements.Select(DrawingSymbol.DBDrawingElement2DrawingSymbol).ToList());
            CanvasViewControl.GetSymbols.Clear();

            // Draw frame drawing elements
            foreach (var drawingSymbol in CanvasViewControl.DrawingSymbols)
            {
                // Each symbol takes the index of the new frame, selectedFrameOrder - 1.
                drawingSymbol.Index = selectedFrameOrder - 1;
                // E.g. stepping back from index 3 gives every symbol Index 2 and the Duration of
                // the frame at index 2.
                drawingSymbol.Duration = SelectedFrame.TransitionDuration;
                CanvasViewControl.AddElement(drawingSymbol, true, false);
            }

            ScrollToCurrentFrame(selectedFrameOrder);
            // SaveChanges is not awaited here, so colors are restored and the presentation updated
            // without waiting for the save to finish.
            SaveChanges();

            // Reset to previous colors if any
            SelectedColor = oldColor;
            SelectedFillColor = oldFillColor;

            // Keeps an open presentation window showing the newly selected frame.
            UpdateWindowPresentationContent();
        }

        #endregion
    }
}
