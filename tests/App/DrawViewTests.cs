/*
 * Runs the desktop program headlessly over a new user's data directory. StartedProgram performs
 * the App's set-up and StartApplication and returns the newest main window. One test creates a
 * training in the draw view, places a player on its board and goes back; a second start over the
 * same directory must reopen the training with that player, then rename it through the notes
 * dialog. The other test stores an encrypted storage descriptor and expects a second analysis
 * repository. Until pumps the UI dispatcher for conditions that become true only later.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Once.UserBase;
using Once.VideoAnalyser;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.VideoAnalyser.UI.Views.Draw;
using Once.VideoAnalyser.UI.Windows.Main;
using Xunit;

namespace Once.Tests.App;

// Once.Tests.App hides Once.CoachBoard.App and Once.VideoAnalyser.App here.
using CoachBoardView = Once.CoachBoard.UI.Views.CoachBoard.CoachBoardView;
using CoachBoardViewModel = Once.CoachBoard.UI.Views.CoachBoard.CoachBoardViewModel;
using NewProjectDialogViewModel = Once.CoachBoard.NewProjectDialogViewModel;
using PendingBoardSaves = Once.CoachBoard.DAL.Repositories.PendingBoardSaves;
using TrainingNotesDialog = Once.CoachBoard.UI.Dialogs.NewTrainingDialog.TrainingNotesDialog;
using PlayerSymbol = Once.CoachBoard.Drawings.DrawingSymbols.PlayerSymbol;
using ProgramApp = Once.VideoAnalyser.App;

[Collection("DataDirectory")]
public class DrawViewTests
{
    [AvaloniaFact]
    public void New_training_is_drawn_on_listed_after_Back_and_reopened_with_its_drawing_and_notes_on_the_next_start()
    {
        using var program = new StartedProgram();
        var main = program.Start();
        // After start the main window's view host shows a DrawView whose DataContext is the draw
        // view model.
        var draw = Assert.IsType<DrawViewModel>(Assert.IsType<DrawView>(main.ViewHost.Content).DataContext);

        draw.ShowNewTrainingDialogCommand.Execute(null);
        // The command adds exactly one dialog to the main window's DialogContainer; Single fails
        // if there is none or more than one.
        var dialog = (NewProjectDialogViewModel)main.DialogContainer.Children.Single().DataContext!;
        dialog.Title = "Passing drill";
        dialog.CreateTrainingCommand.Execute(null);
        // Waits until creating the training has swapped the board into the view host.
        Until(() => main.ViewHost.Content is CoachBoardView);
        Assert.False(main.DialogContainer.IsVisible);

        var board = (CoachBoardViewModel)((CoachBoardView)main.ViewHost.Content!).DataContext!;
        Assert.Equal("Passing drill", board.CommonViewModel.Training.Title);
        Assert.Empty(board.DrawingSymbols);
        // The tool is chosen by its string key; the next click on the canvas places one player.
        board.ToggleDrawingToolCommand.Execute("PlayerSymbol-5T1");
        var canvas = board.CanvasViewControl;
        // A spot 42 % across and 30 % down the canvas, translated into main-window coordinates,
        // where the headless mouse events are given.
        var spot = canvas.TranslatePoint(new Point(canvas.Bounds.Width * 0.42, canvas.Bounds.Height * 0.30), main)!.Value;
        main.MouseDown(spot, MouseButton.Left);
        main.MouseUp(spot, MouseButton.Left);
        // Runs the queued UI jobs so the click has been handled before symbols are counted.
        Dispatcher.UIThread.RunJobs();
        Assert.IsType<PlayerSymbol>(Assert.Single(board.DrawingSymbols));

        board.GoBackCommand.Execute(null);
        // Besides the draw view and the listed training, waits for PendingBoardSaves to empty, so
        // the drawing is stored before the second start reads it.
        Until(() => main.ViewHost.Content is DrawView && draw.Trainings.Any(t => t.Name == "Passing drill") && PendingBoardSaves.IsEmpty);

        // A second Start builds a new App and main window over the same data directory, as the
        // next run of the program would.
        var next = program.Start();
        var drawNext = (DrawViewModel)((DrawView)next.ViewHost.Content!).DataContext!;
        // The second draw view has its own repository, so the trainings it lists come from what
        // was stored.
        Assert.NotSame(draw.Repository, drawNext.Repository);
        Until(() => drawNext.Trainings.Any(t => t.Name == "Passing drill"));
        drawNext.SelectedTraining = drawNext.Trainings.Single(t => t.Name == "Passing drill");
        drawNext.OpenTrainingCommand.Execute(null);
        var reopened = (CoachBoardViewModel)Assert.IsType<CoachBoardView>(next.ViewHost.Content).DataContext!;
        // The reopened board's symbols arrive after opening, so this waits for them.
        Until(() => reopened.DrawingSymbols.Count > 0);
        Assert.IsType<PlayerSymbol>(Assert.Single(reopened.DrawingSymbols));

        // The board's training notes are edited in the draw view's dialog, over the board.
        reopened.CommonViewModel.EditTraining();
        // The notes dialog uses the same dialog model type as a new training and shows the stored
        // title.
        var notes = (NewProjectDialogViewModel)Assert.IsType<TrainingNotesDialog>(next.DialogContainer.Children.Single()).DataContext!;
        Assert.Equal("Passing drill", notes.Title);
        notes.Title = "Renamed drill";
        notes.CreateTrainingCommand.Execute(null);
        // IsDirty turning false is the sign that the rename was saved.
        Until(() => !notes.IsDirty);
        Assert.False(next.DialogContainer.IsVisible);
        // The board stays in the view host with the same view model after the dialog closes.
        Assert.Same(reopened, ((Control)next.ViewHost.Content!).DataContext);
        // Matched by training id, since the list's name is the one that changed.
        Assert.Equal("Renamed drill", drawNext.Trainings.Single(t => t.Training.Id == reopened.CommonViewModel.Training.Id).Name);
    }

    [AvaloniaFact]
    public void A_stored_storage_gives_one_more_analysis_repository()
    {
        using var program = new StartedProgram();
        var key = RandomNumberGenerator.GetBytes(32);
        var iv = RandomNumberGenerator.GetBytes(16);
        var folder = Directory.CreateDirectory(Path.Combine(program.Env.Root, "team")).FullName;
        // Name, kind and folder joined by <::sep::>, encrypted with the key and stored as base64
        // of IV plus ciphertext, the form AppSettings.GetEncrypted decrypts.
        AppSettings.Set("StorageInterface_2", Convert.ToBase64String([.. iv, .. Crypto.Encrypt($"Team<::sep::>local<::sep::>{folder}", key, iv)]));
        // With settings.key in the data directory the start can decrypt the descriptor.
        File.WriteAllText(Path.Combine(program.Env.DataDirectory, "settings.key"), Convert.ToBase64String(key));

        program.Start();

        // The built-in Local repository comes first, then the one named by the stored descriptor.
        Assert.Equal(["Local", "Team"], VideoAnalyserApplication.AnalysisRepos.Select(r => r.GetName()));
    }

    private static void Until(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        // Polls for up to 20 s, running dispatcher jobs and sleeping 10 ms between checks.
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(20))
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        // The condition is checked once more, so a timeout fails the test instead of passing
        // silently.
        Assert.True(condition());
    }

    /// <summary>
    /// The program behind the licence check, as a new user's: each Start does the App's set-up and
    /// then StartApplication, as CheckLicence does for a valid licence. The App's theme and the
    /// board's styles are lent to the test application; the main windows are hidden afterwards
    /// (closing one would end the program's main loop for good) and the program's state is put back.
    /// </summary>
    private sealed class StartedProgram : IDisposable
    {
        public AppStartEnvironment Env { get; } = new();
        /// <summary>
        /// Lent for the whole test; disposed in Dispose before the saved statics are restored.
        /// </summary>
        private readonly LentAppStyles lent = new(new ProgramApp());
        /// <summary>
        /// These fields capture the statics that App set-up and StartApplication replace, before
        /// any Start runs.
        /// </summary>
        private readonly Once.VideoAnalyser.Infrastructure.UI.IDialogService oldDialogs = VideoAnalyserApplication.DialogService;
        private readonly Func<string, Once.VideoAnalyser.Infrastructure.Repositories.IAnalysisRepository>? oldLoader = VideoAnalyserApplication.LoadRemoteRepoFromString;
        private readonly List<Once.VideoAnalyser.Infrastructure.Repositories.IAnalysisRepository> oldRepos = VideoAnalyserApplication.AnalysisRepos.ToList();
        private readonly Action<Once.VideoAnalyser.Database.db.DBVideoAnalysis>? oldSaveRecent = VideoAnalyserApplication.SaveRecentElementsGlobal;
        private readonly Func<IEnumerable<Once.VideoAnalyser.Database.db.DBRecentElement>>? oldLoadRecent = VideoAnalyserApplication.LoadRecentElementsGlobal;
        private readonly Action<string>? oldLog = Once.VideoAnalyser.DAL.DatabaseContext.Log;
        private readonly List<string> oldFeatures = Once.CoachBoard.UI.ViewModels.CommonViewModel.EnabledFeatures;

        public WndMain Start()
        {
            // Cleared so that only the repositories this start adds are listed.
            VideoAnalyserApplication.AnalysisRepos.Clear();
            new ProgramApp().OnFrameworkInitializationCompleted();
            AppStartEnvironment.CallProgram("StartApplication");
            Dispatcher.UIThread.RunJobs();
            // Opened keeps the windows of earlier starts too, so Last picks the one this start
            // opened.
            return Env.Opened.OfType<WndMain>().Last();
        }

        public void Dispose()
        {
            // Main windows are hidden first, before the statics they use are swapped back.
            foreach (var w in Env.Opened.OfType<WndMain>()) w.Hide();
            lent.Dispose();
            VideoAnalyserApplication.DialogService = oldDialogs;
            VideoAnalyserApplication.LoadRemoteRepoFromString = oldLoader;
            // Clear then AddRange restores the saved repositories into the same list object.
            VideoAnalyserApplication.AnalysisRepos.Clear();
            VideoAnalyserApplication.AnalysisRepos.AddRange(oldRepos);
            VideoAnalyserApplication.SaveRecentElementsGlobal = oldSaveRecent;
            VideoAnalyserApplication.LoadRecentElementsGlobal = oldLoadRecent;
            Once.VideoAnalyser.DAL.DatabaseContext.Log = oldLog;
            Once.CoachBoard.UI.ViewModels.CommonViewModel.EnabledFeatures = oldFeatures;
            // Env goes last: it restores the environment variable and settings and deletes the
            // folder.
            Env.Dispose();
        }
    }
}
