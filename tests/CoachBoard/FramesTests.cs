/*
 * Checks the board's frame list, stepping, playback, presentation window, training notes and
 * dialog stacking through the view model's commands, with a nested Board that hosts the started
 * App's view in a 1280×800 window. Changes are confirmed by WaitForSave, which runs the UI main
 * loop and rereads the training's XML file under the local application data folder until a
 * condition holds, so saves that happen later are still seen. RunUntil drives that loop with a 10
 * ms background timer that cancels it once the condition holds or the time limit passes. Pixel
 * checks read the rendered headless frame to tell field lines and grass from drawn symbols.
 */
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.Infrastructure.Enums;
using Once.CoachBoard.Drawings.Paths;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.CoachBoard.UI.Dialogs.NewTrainingDialog;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.UI.Core;
using Avalonia.VisualTree;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// The board's frame, animation, presentation and training-notes jobs, run through its own commands
/// on the App's board in a window; each change is checked in the training's saved XML file.
/// </summary>
[Collection("DataDirectory")]
public class FramesTests
{
    /// <summary>
    /// From one frame: Add appends and selects a second; inserting before the first and after the
    /// second gives four frames with first and second at indices 1 and 2, and the selection stays
    /// on second.
    /// </summary>
    [AvaloniaFact]
    public void Frames_are_added_inserted_and_removed_and_each_change_is_saved()
    {
        using var board = new Board();
        var vm = board.Vm;
        var boards = vm.CommonViewModel.Training.TacticalBoards;
        var first = boards[0];

        vm.AddNewFrameCommand.Execute(null);
        var second = boards[1];
        Assert.Same(second, vm.SelectedFrame);

        vm.InsertBeforeNewFrameCommand.Execute(first);
        vm.InsertAfterNewFrameCommand.Execute(second);
        Assert.Equal(4, boards.Count);
        Assert.Same(first, boards[1]);
        Assert.Same(second, boards[2]);
        Assert.Same(second, vm.SelectedFrame);
        // The four-frame save is awaited first because a file written just after the first Add
        // also holds two frames and could satisfy the final check too early.
        board.WaitForSave(t => t.TacticalBoards.Count == 4);

        // Deleting index 0 removes the frame inserted before first; RemoveCurrentFrame then drops
        // the selected second, leaving first and the frame inserted after second.
        vm.RightClickDeleteFrameCommand.Execute(boards[0]);
        Assert.Equal(new[] { first, second }, boards.Take(2));
        Assert.Same(second, vm.SelectedFrame);
        vm.RemoveCurrentFrameCommand.Execute(null);
        Assert.Equal(2, boards.Count);
        Assert.Same(first, boards[0]);

        var saved = board.WaitForSave(t => t.TacticalBoards.Count == 2);
        // The saved file must list the frame ids in the same order as the live list.
        Assert.Equal(boards.Select(b => b.Id), saved.TacticalBoards.Select(b => b.Id));
    }

    [AvaloniaFact]
    public void A_player_moved_on_a_new_frame_keeps_its_place_on_each_frame_when_stepping()
    {
        using var board = new Board();
        var vm = board.Vm;
        var boards = vm.CommonViewModel.Training.TacticalBoards;
        // The returned element's Id identifies the same player on every frame.
        var player = board.PlacePlayer(0.42, 0.30);

        // The new frame holds the player at the same place, so the drag from there moves only
        // frame 2's element while frame 1 keeps x 0.42.
        vm.AddNewFrameCommand.Execute(null);
        board.Drag(0.42, 0.30, 0.60, 0.50);
        var moved = board.Position(1, player.Id);
        Assert.Equal(0.60, moved.X, 0.02);
        Assert.Equal(0.50, moved.Y, 0.02);
        Assert.Equal(0.42, board.Position(0, player.Id).X, 0.02);
        // The wait asks for the moved x in the file, not just two frames, so the save after the
        // drag is the one read.
        board.WaitForSave(t => t.TacticalBoards.Count == 2
            && Math.Abs(t.TacticalBoards[1].DrawingElements[0].GetPointOrDefault("Position").X - 0.60) < 0.02);

        // Stepping back must show only frame 1's symbol, at its own x 0.42.
        vm.StepBackwardCommand.Execute(null);
        Assert.Same(boards[0], vm.SelectedFrame);
        var shown = Assert.Single(vm.CanvasViewControl.DrawingSymbols);
        Assert.Equal(0.42, shown.Position.X, 0.02);
        // The shown symbols carry the index of the frame they belong to.
        Assert.Equal(0, shown.Index);

        vm.StepForwardCommand.Execute(null);
        Assert.Same(boards[1], vm.SelectedFrame);
        Assert.Equal(0.60, Assert.Single(vm.CanvasViewControl.DrawingSymbols).Position.X, 0.02);

        vm.SelectFrameCommand.Execute(boards[0]);
        Assert.Same(boards[0], vm.SelectedFrame);
        Assert.Equal(0.42, Assert.Single(vm.CanvasViewControl.DrawingSymbols).Position.X, 0.02);

        var saved = board.WaitForSave(t => t.TacticalBoards.Count == 2 && t.TacticalBoards[1].DrawingElements.Count == 1);
        Assert.Equal(player.Id, saved.TacticalBoards[1].DrawingElements[0].Id);
    }

    [AvaloniaFact]
    public void Play_runs_through_the_frames_at_their_durations_and_pause_holds_the_frame()
    {
        using var board = new Board();
        var vm = board.Vm;
        var boards = vm.CommonViewModel.Training.TacticalBoards;
        board.PlacePlayer(0.30, 0.30);
        vm.AddNewFrameCommand.Execute(null);
        board.Drag(0.30, 0.30, 0.70, 0.70);
        vm.SelectFrameCommand.Execute(boards[0]);
        // Five decreases on the selected first frame bring its transition to 0.5 s, as
        // DurationText shows.
        for (int i = 0; i < 5; i++)
            vm.DecreaseTransitionDurationCommand.Execute(null);
        Assert.Equal("0.5", vm.DurationText);

        // The stopwatch times the move to frame 2; with a 0.5 s transition it must fall between
        // 0.4 and 1.0 s.
        var clock = Stopwatch.StartNew();
        vm.PlayAnimationCommand.Execute(null);
        Assert.Equal(VideoPlayerState.PLAYING, vm.VideoPlayerState);
        // The failure message carries the player state, video time, frame index and timer state.
        Assert.True(Board.RunUntil(() => vm.SelectedFrame == boards[1]), $"{vm.VideoPlayerState} {vm.CurrentVideoTime} {boards.IndexOf(vm.SelectedFrame!)} {vm.DispatcherTimer.IsEnabled}");
        Assert.InRange(clock.Elapsed.TotalSeconds, 0.4, 1.0);

        // While playing, the board still shows the field and the player of the frame reached.
        Dispatcher.UIThread.RunJobs();
        using (var frame = board.Window.CaptureRenderedFrame()!)
        {
            // IsFieldLine searches a few pixels either side of x 0.5 for the halfway line; the
            // pixel at (0.70, 0.70) must not be grass, since frame 2's player is drawn there.
            Assert.True(board.IsFieldLine(frame, 0.5, 0.45), "the halfway line is drawn while playing");
            Assert.False(board.IsGrass(frame, 0.70, 0.70), "the player is drawn where frame 2 has it");
        }

        vm.PauseAnimationCommand.Execute(null);
        Assert.Equal(VideoPlayerState.PAUSED, vm.VideoPlayerState);
        // With a condition that never holds, RunUntil just runs the main loop for 1.2 s, longer
        // than the transition, to show that paused playback does not advance.
        Board.RunUntil(() => false, 1.2);
        Assert.Equal(VideoPlayerState.PAUSED, vm.VideoPlayerState);
        Assert.Same(boards[1], vm.SelectedFrame);

        // The durations are saved with the next frame change.
        vm.StepBackwardCommand.Execute(null);
        // Frame 1 must be saved with 0.5 s while frame 2 keeps 1.0 s.
        var saved = board.WaitForSave(t => t.TacticalBoards.Count == 2 && Math.Abs(t.TacticalBoards[0].TransitionDuration - 0.5) < 1e-6);
        Assert.Equal(1.0, saved.TacticalBoards[1].TransitionDuration);
    }

    [AvaloniaFact]
    public void The_presentation_window_shows_the_selected_frame_and_toggles_full_screen()
    {
        using var board = new Board();
        var vm = board.Vm;
        var boards = vm.CommonViewModel.Training.TacticalBoards;
        var player = board.PlacePlayer(0.30, 0.30);
        vm.AddNewFrameCommand.Execute(null);
        board.Drag(0.30, 0.30, 0.70, 0.70);

        vm.PresentationWindowCommand.Execute(null);
        var window = Assert.IsType<Once.CoachBoard.WndPresentationWindow>(vm.WndPresentationWindow);
        Dispatcher.UIThread.RunJobs();
        Assert.True(window.IsVisible);
        // The presentation window hosts a second CoachBoardView with its own view model, which
        // follows the main board's selected frame.
        var shown = Assert.IsType<CoachBoardView>(Assert.Single(window.PresentationGrid.Children));
        var presentation = Assert.IsType<CoachBoardViewModel>(shown.DataContext);
        Assert.NotSame(vm, presentation);
        Assert.Same(boards[1], presentation.SelectedFrame);

        // Stepping the main board back moves the presentation to frame 1, where the player is at x
        // 0.30.
        vm.StepBackwardCommand.Execute(null);
        Assert.Same(boards[0], presentation.SelectedFrame);
        Assert.Equal(0.30, Assert.Single(presentation.CanvasViewControl.DrawingSymbols).Position.X, 0.02);

        // Full screen from the presentation board toggles its own window, and back to Normal.
        presentation.ToggleFullScren.Execute(null);
        Assert.Equal(WindowState.FullScreen, window.WindowState);
        presentation.ToggleFullScren.Execute(null);
        Assert.Equal(WindowState.Normal, window.WindowState);

        // Leaving the board closes its presentation window and saves.
        vm.OnNavigatedFrom();
        // The close runs on the dispatcher, so jobs are run before the window's visibility is
        // checked.
        Dispatcher.UIThread.RunJobs();
        Assert.False(window.IsVisible);
        Assert.Null(vm.WndPresentationWindow);
        // The file is read only after PendingBoardSaves has emptied.
        Assert.True(Board.RunUntil(() => PendingBoardSaves.IsEmpty));
        Assert.Equal(player.Id, board.WaitForSave(t => t.TacticalBoards.Count == 2).TacticalBoards[0].DrawingElements.Single().Id);
    }

    [AvaloniaFact]
    public void Training_notes_edited_in_the_notes_dialog_are_saved_and_the_dialog_closes()
    {
        using var board = new Board();
        var vm = board.Vm;

        vm.ShowEditTrainingCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // The notes dialog must be the only child of the modal container, bound to a
        // NewProjectDialogViewModel that starts with the training's title.
        var dialog = Assert.IsType<TrainingNotesDialog>(Assert.Single(vm.ModalContainer!.Children));
        var notes = Assert.IsType<Once.CoachBoard.NewProjectDialogViewModel>(dialog.DataContext);
        Assert.Equal("Northwind training", notes.Title);

        // Every expander is opened so the boxes inside are in the visual tree when looked up.
        foreach (var expander in dialog.GetVisualDescendants().OfType<Expander>())
            expander.IsExpanded = true;
        Dispatcher.UIThread.RunJobs();
        var boxes = dialog.GetVisualDescendants().OfType<TextBox>().ToList();
        // A notes box is the one in the row labelled with the key's label.
        TextBox Box(string labelKey) => boxes.Single(t => t.Parent?.Parent is Grid row
            && row.Children.OfType<Grid>().SelectMany(g => g.Children.OfType<TextBlock>()).Any(l => l.Text == Labels.GetLabel(labelKey)));
        boxes.Single(t => t.Text == "Northwind training").Text = "Pressing after loss";
        Box("NewTrainingDialog_Description").Text = "Win the ball back within five seconds.";
        Box("NewTrainingDialog_MainPart").Text = "6v6 on half a pitch";
        // The save button is the one bound to CreateTrainingCommand; its command is run with its
        // own parameter rather than by pointer.
        var save = dialog.GetVisualDescendants().OfType<Button>().Single(b => b.Command == notes.CreateTrainingCommand);
        save.Command!.Execute(save.CommandParameter);

        // The dialog must close and the training take all three values; the file is then awaited
        // by its new title.
        Assert.True(Board.RunUntil(() => vm.ModalContainer.Children.Count == 0), "the notes dialog closes");
        var training = vm.CommonViewModel.Training;
        Assert.Equal(("Pressing after loss", "Win the ball back within five seconds.", "6v6 on half a pitch"),
            (training.Title, training.Description, training.MainPart));
        var saved = board.WaitForSave(t => t.Title == "Pressing after loss");
        Assert.Equal((training.Description, training.MainPart), (saved.Description, saved.MainPart));
    }

    [AvaloniaFact]
    public async Task A_training_saved_by_the_board_opens_again_with_its_frames_symbols_path_and_notes()
    {
        // The curved movement flag is static, so its value is kept and restored in finally for the
        // tests that follow.
        bool curved = MovementPathFeature.CurvedMovementEnabled;
        try
        {
            using var board = new Board();
            var vm = board.Vm;
            var training = vm.CommonViewModel.Training;
            var player = board.PlacePlayer(0.30, 0.30);
            vm.CurvedMovementEnabled = true;
            vm.AddNewFrameCommand.Execute(null);
            // A drag through the middle point (0.50, 0.40) on the new frame must record an
            // EntryPath on the moved element.
            board.Drag(0.30, 0.30, 0.50, 0.40, 0.70, 0.30);
            Assert.True(training.TacticalBoards[1].DrawingElements[0].Properties.ContainsKey("EntryPath"));
            vm.ShowEditTrainingCommand.Execute(null);
            var notes = (Once.CoachBoard.NewProjectDialogViewModel)vm.ModalContainer!.Children[0].DataContext!;
            notes.Introduction = "Rondo 4v2";
            // The dialog's save command, run with its own view model as parameter, stores the
            // introduction.
            notes.CreateTrainingCommand.Execute(notes);
            board.WaitForSave(t => t.Introduction == "Rondo 4v2" && t.TacticalBoards.Count == 2);

            // A fresh repository enumerates the stored trainings, and the one with this id is
            // kept.
            var repository = new TrainingRepository(_ => { });
            DBTraining? reloaded = null;
            await foreach (var t in repository.GetAll(TestContext.Current.CancellationToken))
                if (t.Id == training.Id)
                    reloaded = t;
            Assert.NotNull(reloaded);
            Assert.Equal("Rondo 4v2", reloaded!.Introduction);
            // Frame ids and durations must come back in the same order.
            Assert.Equal(training.TacticalBoards.Select(b => (b.Id, b.TransitionDuration)), reloaded.TacticalBoards.Select(b => (b.Id, b.TransitionDuration)));
            for (int f = 0; f < 2; f++)
            {
                var element = Assert.Single(reloaded.TacticalBoards[f].DrawingElements);
                Assert.Equal((player.Id, player.Type), (element.Id, element.Type));
                // Each reloaded frame holds just the player, with the type and position stored on
                // the live board.
                Assert.Equal(board.Position(f, player.Id), element.GetPointOrDefault("Position"));
            }
            // Paths are compared as text to four decimals.
            Assert.Equal(EntryPath(training.TacticalBoards[1].DrawingElements[0]), EntryPath(reloaded.TacticalBoards[1].DrawingElements[0]));

            // The reloaded training opens on a board that shows the moved player on its second frame.
            var reopened = (CoachBoardViewModel)new CoachBoardView(new Once.CoachBoard.UI.ViewModels.CommonViewModel(reloaded, true, repository)).DataContext!;
            Assert.Equal(2, reopened.TacticalBoards!.Count);
            reopened.SelectFrameCommand.Execute(reopened.TacticalBoards[1]);
            Assert.Equal(board.Position(1, player.Id), Assert.Single(reopened.CanvasViewControl.DrawingSymbols).Position);
        }
        finally
        {
            MovementPathFeature.CurvedMovementEnabled = curved;
        }
    }

    [AvaloniaFact]
    public void A_dialog_left_open_on_the_desktop_board_is_closed_by_the_next_board_command()
    {
        using var lent = new CoachBoardAppTests.StartedApp();
        // The desktop board gets its own DialogService wired to a panel laid over the view in a
        // Grid, so dialogs show up in that panel.
        var dialogs = new DialogService();
        var common = new Once.CoachBoard.UI.ViewModels.CommonViewModel(DBTraining.CreateNew(), false, new TrainingRepository(_ => { }), null, dialogs);
        var view = new CoachBoardView(common);
        var container = new Panel();
        var window = new Window { Width = 1280, Height = 800, Content = new Grid { Children = { view, container } } };
        dialogs.SetViewHolder(window);
        dialogs.SetDialogContainer(container);
        window.Show();
        Dispatcher.UIThread.RunJobs();

        // An export progress dialog is shown and counts as selected; a board command, here Delete,
        // is expected to close it and clear the container.
        dialogs.ShowVideoExportProgressDialog(new VideoExportProgressDialogViewModel("Export"));
        Assert.True(dialogs.IsPreviousDialogSelected());
        ((CoachBoardViewModel)view.DataContext!).DeleteSymbolCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(container.Children);
        Assert.False(dialogs.IsPreviousDialogSelected());
        window.Close();
    }

    [AvaloniaFact]
    public void Closing_the_top_one_of_two_stacked_dialogs_leaves_the_lower_one_open()
    {
        var dialogs = new DialogService();
        var container = new Panel();
        var window = new Window { Content = container };
        dialogs.SetViewHolder(window);
        dialogs.SetDialogContainer(container);
        window.Show();
        var lower = new VideoExportProgressDialogViewModel("PDF");
        var top = new VideoExportProgressDialogViewModel("Video");
        dialogs.ShowVideoExportProgressDialog(lower);
        dialogs.ShowVideoExportProgressDialog(top);

        // CloseDialogIf closes only the given dialog: closing the top one leaves the lower one as
        // the container's only child, still visible and selected; closing that one too empties the
        // container.
        dialogs.CloseDialogIf(top);
        Assert.Same(lower, Assert.Single(container.Children).DataContext);
        Assert.True(container.IsVisible && dialogs.IsPreviousDialogSelected());
        dialogs.CloseDialogIf(lower);
        Assert.Empty(container.Children);
        window.Close();
    }

    /// <summary>
    /// Writes the EntryPath points to four decimals, one space between a point's values and ';'
    /// between points, so saved and reloaded paths compare as strings without float noise.
    /// </summary>
    private static string EntryPath(DBDrawingElement element) =>
        string.Join(";", ((List<double[]>)element.Properties["EntryPath"]).Select(p => string.Join(" ", p.Select(v => v.ToString("F4")))));

    /// <summary>
    /// A plain Fact, since no UI is needed: an XML file with an analysis root must load as null,
    /// and the temp file is deleted even if the assertion fails.
    /// </summary>
    [Fact]
    public void A_file_whose_root_is_not_a_training_is_not_read_as_one()
    {
        var path = Path.Combine(Path.GetTempPath(), $"analysis-{Guid.NewGuid():N}.xml");
        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?><analysis dbVersion=\"3\" id=\"a1\" title=\"Match\"></analysis>");
        try
        {
            Assert.Null(new TrainingRepository(_ => { }).LoadTrainingFromPath(path));
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// The App's board in a 1280×800 window, with the training file it saves to.
    /// </summary>
    internal sealed class Board : IDisposable
    {
        /// <summary>
        /// The App is started in the field initializer, so it runs before the constructor reads its
        /// view.
        /// </summary>
        private readonly CoachBoardAppTests.StartedApp started = new();
        public Window Window { get; }
        public CoachBoardViewModel Vm { get; }

        public Board()
        {
            Vm = (CoachBoardViewModel)started.View.DataContext!;
            Window = new Window { Width = 1280, Height = 800, Content = started.View };
            Window.Show();
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// The training's saved file: the trainings folder under the local application data folder,
        /// named by training id.
        /// </summary>
        public string SavedFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Once", "Database", "trainings", Vm.CommonViewModel.Training.Id + ".xml");

        /// <summary>A point of the canvas given as fractions of its size, in window coordinates.</summary>
        public Point At(double fx, double fy)
        {
            var canvas = Vm.CanvasViewControl;
            return canvas.TranslatePoint(new Point(canvas.Bounds.Width * fx, canvas.Bounds.Height * fy), Window)!.Value;
        }

        /// <summary>
        /// A click; the double-click time (250 ms) passes before it returns, so the next press on
        /// the same spot, as a drag's, stays a single press however fast the machine.
        /// </summary>
        public void Click(double fx, double fy)
        {
            var p = At(fx, fy);
            Window.MouseDown(p, MouseButton.Left);
            Window.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(300);
        }

        /// <summary>Places a team-1 player with the player tool; returns its element on the selected frame.</summary>
        public DBDrawingElement PlacePlayer(double fx, double fy)
        {
            // The count before placing lets the method assert that exactly one element was added
            // and return the last.
            int before = Vm.SelectedFrame!.DrawingElements.Count;
            Vm.ToggleDrawingToolCommand.Execute("PlayerSymbol-5T1");
            Click(fx, fy);
            // Switching back to selection lets later drags move the player rather than place
            // another.
            Vm.ToggleDrawingToolCommand.Execute("Selection");
            Assert.Equal(before + 1, Vm.SelectedFrame.DrawingElements.Count);
            return Vm.SelectedFrame.DrawingElements[^1];
        }

        /// <summary>The stored position of an element on a frame of the training.</summary>
        public SKPoint Position(int frame, string id) =>
            Vm.CommonViewModel.Training.TacticalBoards[frame].DrawingElements.Single(e => e.Id == id).GetPointOrDefault("Position");

        /// <summary>The rendered pixel at a canvas point given as fractions of its size.</summary>
        public (byte R, byte G, byte B) Pixel(Avalonia.Media.Imaging.WriteableBitmap frame, double fx, double fy)
        {
            var p = At(fx, fy);
            using var buffer = frame.Lock();
            unsafe
            {
                // The pixel's address is the row y times the stride plus x times four bytes;
                // Rgba8888 is read as R, G, B, and any other format as B, G, R.
                byte* px = (byte*)buffer.Address + (int)p.Y * buffer.RowBytes + (int)p.X * 4;
                return buffer.Format == Avalonia.Platform.PixelFormat.Rgba8888 ? (px[0], px[1], px[2]) : (px[2], px[1], px[0]);
            }
        }

        public bool IsGrass(Avalonia.Media.Imaging.WriteableBitmap frame, double fx, double fy)
        {
            var c = Pixel(frame, fx, fy);
            // Green must exceed both red and blue by more than 30: (40, 120, 50) counts as grass,
            // a white (220, 220, 220) does not.
            return c.G > c.R + 30 && c.G > c.B + 30;
        }

        /// <summary>A white field line passes within a few pixels left or right of the point.</summary>
        public bool IsFieldLine(Avalonia.Media.Imaging.WriteableBitmap frame, double fx, double fy)
        {
            var canvas = Vm.CanvasViewControl;
            // Seven pixels from −3 to +3, each step one pixel as a fraction of the canvas width;
            // any pixel with all channels above 170 counts as white.
            for (int dx = -3; dx <= 3; dx++)
            {
                var c = Pixel(frame, fx + dx / canvas.Bounds.Width, fy);
                if (c.R > 170 && c.G > 170 && c.B > 170)
                    return true;
            }
            return false;
        }

        /// <summary>Drags with the left button through the given canvas points (x, y fractions).</summary>
        public void Drag(params double[] points)
        {
            // Points come in x, y pairs; each leg between consecutive points is covered in eight
            // moves, so (0.30, 0.30, 0.50, 0.40, 0.70, 0.30) is a two-leg drag with a bend.
            var from = At(points[0], points[1]);
            Window.MouseDown(from, MouseButton.Left);
            for (int k = 2; k < points.Length; k += 2)
            {
                var to = At(points[k], points[k + 1]);
                for (int i = 1; i <= 8; i++)
                {
                    Window.MouseMove(from + (to - from) * (i / 8.0));
                    Dispatcher.UIThread.RunJobs();
                }
                from = to;
            }
            Window.MouseUp(from, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
        }

        /// <summary>
        /// Runs the UI's main loop (its timers tick only there) until the condition holds or the
        /// time is up.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            // The token source cancels itself after the time limit, which ends the main loop even
            // if the condition never holds.
            using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            // Every 10 ms at background priority the condition is checked, and the loop is
            // cancelled as soon as it holds.
            var check = new DispatcherTimer(TimeSpan.FromMilliseconds(10), DispatcherPriority.Background, (_, _) =>
            {
                if (condition())
                    stop.Cancel();
            });
            check.Start();
            // The loop is skipped altogether when the condition already holds.
            if (!condition())
                Dispatcher.UIThread.MainLoop(stop.Token);
            check.Stop();
            // A final check gives the result, so a timeout returns false.
            return condition();
        }

        /// <summary>Reads the training's file until it holds what the condition asks for.</summary>
        public DBTraining WaitForSave(Func<DBTraining, bool> condition)
        {
            DBTraining? saved = null;
            var repository = new TrainingRepository(_ => { });
            // Each check rereads the file; a missing file, one that does not load as a training,
            // or one not yet meeting the condition keeps the loop going.
            RunUntil(() => File.Exists(SavedFile) && (saved = repository.LoadTrainingFromPath(SavedFile)) != null && condition(saved));
            Assert.NotNull(saved);
            Assert.True(condition(saved!), "the saved file does not show the change");
            return saved!;
        }

        public void Dispose()
        {
            // The window is closed before the started App is disposed.
            Window.Close();
            started.Dispose();
        }
    }
}
