using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Once.CoachBoard;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.ViewModels;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.VideoAnalyser.Localization;

namespace Once.VideoAnalyser.UI.Views.Draw;

/// <summary>
/// The draw view: the trainings of the tactics board's repository, a new training through the
/// board's new-training dialog, and the selected training opened on the board in the main window.
/// It is the desktop's ITrainingDialogHost: dialogs go through the program's dialog service,
/// views through its navigation service.
/// </summary>
public class DrawViewModel : ViewModelBase, ITrainingDialogHost
{
    private static readonly Infrastructure.Logging.DefaultLogger<DrawViewModel> Logger = new();

    public TrainingRepository Repository { get; } = new(m => Logger.LogInfo("TrainingRepository|" + m));

    /// <summary>
    /// The features of the loaded licence; none without one.
    /// </summary>
    public IEnumerable<string> EnabledFeatures => VideoAnalyserApplication.UserBaseManager?.ProductFeatureList ?? new List<string>();

    /// <summary>
    /// The board opened from here runs inside the main window, not in a window of its own, so
    /// dialogs are closed through the dialog service.
    /// </summary>
    public bool IsCoachBoardRunFromDrawView => false;

    public Panel ModalContainer => VideoAnalyserApplication.DialogService.GetDialogContainer();

    public Window ViewHolder => VideoAnalyserApplication.DialogService.GetViewHolder();

    public Panel DialogContainer => VideoAnalyserApplication.DialogService.GetDialogContainer();

    public Action<object> CloseDialog => p => VideoAnalyserApplication.DialogService.CloseDialog(p);

    public Action<object> GoBack => p => VideoAnalyserApplication.NavigationService.GoBack(p);

    public Action<string, object> ShowView => (name, p) => VideoAnalyserApplication.NavigationService.ShowView(name, p);

    /// <summary>
    /// The parameter is the training to edit; null asks for a new one.
    /// </summary>
    public Command ShowNewTrainingDialogCommand { get; }

    public Command OpenTrainingCommand { get; }

    public Control PreloadedNewTrainingDialog { get; set; }

    public ObservableCollection<CoachBoardProjectViewModel> Trainings { get; } = new();

    private CoachBoardProjectViewModel selectedTraining;
    public CoachBoardProjectViewModel SelectedTraining
    {
        get => selectedTraining;
        set
        {
            selectedTraining = value;
            OnPropertyChanged(nameof(SelectedTraining));
            OpenTrainingCommand.RaiseCanExecuteChanged();
        }
    }

    public Func<string, string> AppSettingsGet => AppSettings.Get;

    public Func<string, string> GetLabel => Labels.GetLabel;

    public DrawViewModel()
    {
        ShowNewTrainingDialogCommand = new RelayCommand<CoachBoardProjectViewModel>(training =>
            VideoAnalyserApplication.DialogService.ShowNewTrainingDialog(new NewProjectDialogViewModel(this, training)));
        OpenTrainingCommand = new RelayCommand(() => OpenTraining(SelectedTraining.Training), () => SelectedTraining != null);
    }

    public override void OnNavigatedTo(object? parameters = null)
    {
        _ = RefreshTrainingList();
    }

    /// <summary>
    /// Lists the repository's trainings by ModifiedDate, newest first (the date set when a training is
    /// created or saved in the training dialog; a board save leaves it); the selection is kept by Id.
    /// </summary>
    public async Task RefreshTrainingList()
    {
        var trainings = new List<DBTraining>();
        await foreach (var t in Repository.GetAll())
        {
            if (t != null) trainings.Add(t);
        }

        var selectedId = SelectedTraining?.Training.Id;
        Trainings.Clear();
        foreach (var t in trainings.OrderByDescending(t => t.ModifiedDate))
        {
            Trainings.Add(new CoachBoardProjectViewModel(t));
        }
        SelectedTraining = Trainings.FirstOrDefault(t => t.Training.Id == selectedId);
    }

    /// <summary>
    /// Opens the training on the board as a new training is opened (NewProjectDialogViewModel):
    /// the board's own dialog service on the main window, Back returning here.
    /// </summary>
    public void OpenTraining(DBTraining training)
    {
        var dialogService = new CoachBoard.UI.Core.DialogService();
        dialogService.SetViewHolder(ViewHolder);
        dialogService.SetDialogContainer(DialogContainer);
        var commonViewModel = new CommonViewModel(training, false, Repository, () => GoBack(null), dialogService, EnabledFeatures, false, SelectedTraining?.TelevisionMode ?? false);

        var editTrainingModel = new CoachBoardProjectViewModel(training)
        {
            OnSaved = () => commonViewModel.OnTrainingEdited?.Invoke(),
            Board = commonViewModel
        };
        commonViewModel.EditTraining = () => ShowNewTrainingDialogCommand.Execute(editTrainingModel);

        ShowView("CoachBoard", new List<object> { commonViewModel });
    }

    /// <summary>
    /// The local path of the picked picture (JPEG, PNG, and SVG when allowed); an empty string when
    /// the picker is cancelled.
    /// </summary>
    public async Task<string> ShowOpenImageDialog(string title, bool allowSvg = false)
    {
        var patterns = new List<string> { "*.jpeg", "*.jpg", "*.png" };
        if (allowSvg) patterns.Add("*.svg");
        var files = await ViewHolder.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            FileTypeFilter = new[] { new FilePickerFileType("Image files") { Patterns = patterns } }
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() ?? string.Empty : string.Empty;
    }
}
