using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Dialogs.Internal;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Core;
using Once.CoachBoard.UI.ViewModels;
using Once.CoachBoard.UI.Views.CoachBoard;
using Once.VideoAnalyser.Localization;
using SkiaSharp;
using Xunit;

namespace Once.Tests.CoachBoard;

/// <summary>
/// A desktop board as the host opens it (NewProjectDialogViewModel): a training with two frames
/// and several symbols, a DialogService on the window and its dialog container, and the feature
/// list given to the CommonViewModel. Disposal closes the window and restores the static feature
/// list.
/// </summary>
internal sealed class ExportBoard : IDisposable
{
    private readonly List<string> previousFeatures = CommonViewModel.EnabledFeatures;
    private readonly LentAppStyles lent;

    public string Folder { get; } = Directory.CreateTempSubdirectory("board-export-").FullName;
    public DBTraining Training { get; }
    public Window Window { get; }
    public CoachBoardView View { get; }
    public CoachBoardViewModel Vm { get; }
    /// <summary>The panel the DialogService shows the board's dialogs in.</summary>
    public Panel DialogContainer { get; } = new Panel { IsVisible = false };

    public ExportBoard(params string[] features) : this(false, features) { }

    /// <summary>A web board, like the App's, has no DialogService.</summary>
    public ExportBoard(bool web, params string[] features)
    {
        // The board's theme, styles and resources come from the App; they are lent to the
        // running test application until disposal.
        lent = new LentAppStyles(new global::Once.CoachBoard.App());


        Training = DBTraining.CreateNew();
        Training.Title = "Pressing drill";
        Training.Sport = "Football";
        Training.SportIndex = "0";
        Training.FieldLines = "00";
        Training.SetBackground("design", "default");
        Training.TrainingObjectives = "Win the ball high";
        Training.Players = "10 players";
        Training.Space = "Half pitch";
        Training.Duration = "20 min";
        Training.Intensity = "High";
        Training.Description = "Two teams press in turn";
        Training.TacticalBoards.Add(DBTraining.CreateTacticalBoard(Training));
        Training.TacticalBoards[0].TransitionDuration = 1.0;
        Training.TacticalBoards[1].TransitionDuration = 1.5;
        for (int frame = 0; frame < 2; frame++)
        {
            foreach (var type in new[] { "PlayerSymbol", "LineArrowSymbol", "CircleSymbol" })
            {
                var element = BoardElements.Create(type);
                element.Id = type;
                // The second frame moves everything a fifth of the width to the right.
                foreach (var point in new[] { "Position", "StartPoint", "EndPoint" })
                    element.SetPoint(point, element.GetPointOrDefault(point) + new SKPoint(0.2f * frame, 0));
                Training.TacticalBoards[frame].DrawingElements.Add(element);
            }
        }
        var repository = new TrainingRepository();
        repository.AddOrUpdate(Training).GetAwaiter().GetResult();

        var host = new Grid();
        Window = new Window { Width = 1280, Height = 800, Content = host };
        var dialogService = new DialogService();
        dialogService.SetViewHolder(Window);
        dialogService.SetDialogContainer(DialogContainer);
        var common = new CommonViewModel(Training, web, repository, () => { }, web ? null : dialogService, features);
        View = new CoachBoardView(common);
        Vm = (CoachBoardViewModel)View.DataContext!;
        host.Children.Add(View);
        host.Children.Add(DialogContainer);
        Window.Show();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Opens the toolbar's export options and presses the sidebar entry with this label.</summary>
    public void PressExportOption(string labelKey)
    {
        if (ExportOption(labelKey) == null)
        {
            OpenExportOptions();
        }
        Click(ExportOption(labelKey) ?? throw new InvalidOperationException(labelKey + " not offered"));
    }

    /// <summary>Presses the toolbar's export button, which opens the export sidebar.</summary>
    public void OpenExportOptions() =>
        Click(Window.GetVisualDescendants().OfType<Border>().Single(b => Equals(b.Tag, "Export")));

    private void Click(Control control)
    {
        var centre = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), Window)!.Value;
        Window.MouseDown(centre, MouseButton.Left);
        Window.MouseUp(centre, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    public Border? ExportOption(string labelKey) => Window.GetVisualDescendants().OfType<Border>()
        .FirstOrDefault(b => b.IsEffectivelyVisible && Equals(ToolTip.GetTip(b), Labels.GetLabel(labelKey)));

    /// <summary>Runs the UI until the condition holds (or fails after the timeout).</summary>
    public static void RunUntil(Func<bool> condition, int seconds = 60)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(seconds), "timed out");
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
    }

    public void Dispose()
    {
        Window.Close();
        lent.Dispose();
        CommonViewModel.EnabledFeatures = previousFeatures;
        Directory.Delete(Folder, true);
    }

    /// <summary>
    /// Answers the save picker the export opened: Avalonia's managed file chooser (the test
    /// application's pickers, see HeadlessApp), shown as a dialog of the board's window, is given
    /// the folder and file name and confirmed.
    /// </summary>
    public void AnswerSavePicker(string path)
    {
        ManagedFileChooserViewModel? chooser = null;
        RunUntil(() => (chooser = Window.OwnedWindows.Select(w => w.DataContext).OfType<ManagedFileChooserViewModel>().FirstOrDefault()) != null);
        chooser!.Navigate(System.IO.Path.GetDirectoryName(path)!, null);
        chooser.FileName = System.IO.Path.GetFileName(path);
        chooser.Ok();
        Dispatcher.UIThread.RunJobs();
    }
}
