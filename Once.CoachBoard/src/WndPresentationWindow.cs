/*
 * Shows a stripped-down coach board in a separate window. When the board's video is not playing,
 * the constructor builds a new CoachBoardView from the shared CommonViewModel. It hides the
 * player, sidebar, drawings, toggle buttons and calibration overlay, switches to the selection
 * tool and hosts the view in its own grid. SetPresentationMode collapses the sidebar and middle
 * field column and asks the canvas to redo its field layout, and it runs again whenever the window
 * is maximized. Closing unhooks that listener, clears the board's window reference, reinstalls
 * dialog handlers and shows the hidden parts again.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Localization;
using Once.CoachBoard.Infrastructure.Enums;

namespace Once.CoachBoard
{
  public class WndPresentationWindow : Window
  {
    public Avalonia.Controls.Grid PresentationGrid { get; set; }

    private readonly CoachBoardView? _coachBoardView;
    private readonly CoachBoardViewModel? _coachBoardViewModel;
    /// <summary>
    /// The new view's DataContext cast to CoachBoardViewModel; it stays null if the cast fails, and
    /// is used only to invalidate the field layout.
    /// </summary>
    private readonly CoachBoardViewModel? _presentationViewModel;

    public WndPresentationWindow(CoachBoardViewModel boardViewModel)
    {
      Title = Labels.GetLabel("PresentationWindowTitle");
      PresentationGrid = new Avalonia.Controls.Grid();
      Content = PresentationGrid;

      _coachBoardViewModel = boardViewModel;

      // While the video is PLAYING none of this setup runs, so the window shows an empty grid and
      // the view fields stay null. SetPresentationMode and the restore steps on close then do
      // nothing, but closing still clears the reference and reinstalls handlers.
      if (boardViewModel.VideoPlayerState != VideoPlayerState.PLAYING)
      {
        this.DataContext = boardViewModel;
        // Set on the shared CommonViewModel that the new view is built from; the close handler
        // sets it back to false through the view's DataContext.
        boardViewModel.CommonViewModel.TelevisionMode = true;
        ClientSize = new Avalonia.Size(1000, 660);

        _coachBoardView = new CoachBoardView(boardViewModel.CommonViewModel);

        if (_coachBoardView != null)
        {
          _coachBoardView.SuppressSidebarAuto = true;
        }

        if (_coachBoardView != null)
        {
          _presentationViewModel = _coachBoardView.DataContext as CoachBoardViewModel;

          _coachBoardView.playerGrid.IsVisible = false;

          _coachBoardView.sidebar.IsVisible = false;         // Completely removes visibility
          _coachBoardView.drawings.IsVisible = false;
          _coachBoardView.sidebarToggleButton.IsVisible = false;  // Hides toggle button
          _coachBoardView.sidebarCollapsedButton.IsVisible = false; // Border with ▶ hidden

          // Runs after the sidebar is hidden, also zeroing its width and the middle column.
          SetPresentationMode(true);

          _coachBoardView.functionalityButtons.IsVisible = false;   // Hide Reset/GoTo buttons in presentation
          _coachBoardView.fieldMappingControl.IsVisible = false;    // Hide calibration overlay in presentation

          _coachBoardView.fieldGrid.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
          _coachBoardView.fieldGrid.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch;
          _coachBoardView.drawings.Margin = new Thickness(-20); // cancels out the drawings placeholder .Margin="0, 10, 0, 0"

          (_coachBoardView.DataContext as CoachBoardViewModel)
            ?.CanvasViewControl.CurrentDrawingTool.GetTarget().SetToolbarTool("Selection");
          (_coachBoardView.DataContext as CoachBoardViewModel)
            ?.CanvasViewControl.CurrentDrawingTool.GetTarget().SetSelectedDrawingSymbol(null);

          (_coachBoardView.DataContext as CoachBoardViewModel)?.ToggleDrawingToolCommand.Execute("Selection");

          (_coachBoardView.DataContext as CoachBoardViewModel)?.IsResizeToolActive = false;

          // Clearing first leaves the grid holding only this one view.
          if (PresentationGrid.Children.Count > 0)
            PresentationGrid.Children.Clear();
          PresentationGrid.Children.Add(_coachBoardView);

          if (boardViewModel.CoachBoardView != null)
          {
            // Training edits reported through the common view model then refresh the field of the
            // board's own view.
            boardViewModel.CommonViewModel.OnTrainingEdited = boardViewModel.CoachBoardView.RefreshField;
          }
        }
      }


      // Subscribe to window close to restore main CoachBoardView
      this.Closed += WndPresentationWindow_Closed;

      // Listen for maximize/restore events
      this.PropertyChanged += OnWindowPropertyChanged;
    }


    private void OnWindowPropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
      if (e.Property == Window.WindowStateProperty)
      {
        // Only maximizing reapplies the mode; restoring or minimizing changes nothing here.
        if (WindowState == Avalonia.Controls.WindowState.Maximized)
        {
          if (_coachBoardView != null)
          {
            SetPresentationMode(true);
          }
        }
      }
    }


    public void SetPresentationMode(bool enabled)
    {
      if (_coachBoardView == null) return;

      _coachBoardView.sidebar.IsVisible = !enabled;

      if (enabled)
      {
        _coachBoardView.sidebar.Width = 0;    // Ensure width is zero
        _coachBoardView.fieldGrid.Margin = new Thickness(0); // removes padding when in presentation mode
        // Assumes fieldGrid has at least two column definitions. With enabled false, only sidebar
        // visibility changes; the width, margin and column set here are left as they are.
        _coachBoardView.fieldGrid.ColumnDefinitions[1].Width = new GridLength(0); // Collapses middle column

        _presentationViewModel?.CanvasViewControl?.InvalidateFieldLayout();
      }
    }


    private void WndPresentationWindow_Closed(object? sender, EventArgs e)
    {
      // Removed first so that no maximize event reaches a closed window.
      this.PropertyChanged -= OnWindowPropertyChanged;

      if (_coachBoardViewModel != null)
        _coachBoardViewModel.WndPresentationWindow = null;

      _coachBoardViewModel?.ReinstallDialogHandlers();

      if (_coachBoardView != null)
      {
        _coachBoardView.playerGrid.IsVisible = true;
        _coachBoardView.sidebar.IsVisible = true;
        _coachBoardView.drawings.IsVisible = true;
        _coachBoardView.sidebarToggleButton.IsVisible = true;   // Shows toggle button (☰)
        _coachBoardView.sidebarCollapsedButton.IsVisible = true;// Shows ▶ border

        SetPresentationMode(false);

        _coachBoardView.functionalityButtons.IsVisible = true;     // Restore Reset/GoTo buttons
        _coachBoardView.fieldMappingControl.IsVisible = true;      // Restore calibration overlay
        // Replaces the -20 margin set for presentation.
        _coachBoardView.drawings.Margin = new Thickness(0, 10, 0, 0); // restore empty space above the drawings canvas

        (_coachBoardView.DataContext as CoachBoardViewModel)?.CommonViewModel.TelevisionMode = false;
        (_coachBoardView.DataContext as CoachBoardViewModel)?.IsResizeToolActive = true;
      }
    }

  }
}
