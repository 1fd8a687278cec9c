/*
 * Implements ITrainingDialogHost so the training notes dialog can run inside a single panel with
 * no surrounding navigation. View, back and settings members are no-ops or return null, and
 * CloseDialog clears the panel. ShowNotes builds view models from the shared CommonViewModel's
 * current training and puts a TrainingNotesDialog into the panel, replacing whatever was there.
 * ShowOpenImageDialog returns a picked image's local path, or a temp copy when there is none. That
 * copy is deleted on the next picker call or ShowNotes call.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Metadata;
using Avalonia.Platform.Storage;
using Once.CoachBoard.DAL.Repositories;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.ViewModels;
using Once.VideoAnalyser.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Once.CoachBoard.UI.Dialogs.NewTrainingDialog;

/// <summary>
/// Hosts TrainingNotesDialog on its own. Blocks all navigation actions.
/// </summary>
public sealed class StandaloneTrainingDialogHost : ITrainingDialogHost
{
    private readonly CommonViewModel common;
    private readonly Panel modalContainer;
    private string tempImagePath;

    public StandaloneTrainingDialogHost(CommonViewModel common, Panel modalContainer)
    {
        this.common = common;
        this.modalContainer = modalContainer;
        ShowNewTrainingDialogCommand = new RelayCommand(ShowNotes, null);
    }

    public TrainingRepository Repository => common.Repository;

    public IEnumerable<string> EnabledFeatures => CommonViewModel.EnabledFeatures;
    public bool IsCoachBoardRunFromDrawView => true;
    public Panel ModalContainer => modalContainer;

    // Blocked in standalone mode
    public Window ViewHolder => null;
    public Panel DialogContainer => null;
    /// <summary>
    /// Ignores its argument and removes everything in the panel, not just the dialog.
    /// </summary>
    public Action<object> CloseDialog => _ => modalContainer.Children.Clear();
    public Action<object> GoBack => _ => { };
    public Action<string, object> ShowView => (_, _) => { };

    public Command ShowNewTrainingDialogCommand { get; }
    public Control PreloadedNewTrainingDialog { get; set; }
    public CoachBoardProjectViewModel SelectedTraining => null;

    /// <summary>
    /// Every key yields null, so callers fall back to their own defaults.
    /// </summary>
    public Func<string, string> AppSettingsGet => key => null;
    public Func<string, string> GetLabel => Labels.GetLabel;

    public Task RefreshTrainingList() => Task.CompletedTask;

    public async Task<string> ShowOpenImageDialog(string title, bool allowSvg = false)
    {
        // Removes the temp copy made by the previous pick before offering a new one.
        DeleteTempImage();

        var topLevel = TopLevel.GetTopLevel(modalContainer);
        // Without a top level there is no storage provider, so the call returns an empty string,
        // as a cancelled pick does.
        if (topLevel == null)
            return string.Empty;

        // SVG is offered only when the caller asks for it.
        var patterns = new List<string> { "*.jpeg", "*.jpg", "*.png" };
        if (allowSvg) patterns.Add("*.svg");

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            FileTypeFilter = new[] { new FilePickerFileType("Image files") { Patterns = patterns } }
        });

        if (files == null || files.Count <= 0)
            return string.Empty;

        var sourceFile = files[0];
        var originalPath = sourceFile.TryGetLocalPath();

        // A file with a real local path is returned as it is and is never deleted here.
        if (!string.IsNullOrEmpty(originalPath) && File.Exists(originalPath))
            return originalPath;

        // A random base name keeps the picked file's extension, so a picked .png becomes a
        // uniquely named .png in the temp folder.
        var tempPath = Path.Combine(
            Path.GetTempPath(),
            Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + Path.GetExtension(sourceFile.Name));

        await using var source = await sourceFile.OpenReadAsync();
        await using var target = File.Create(tempPath);
        await source.CopyToAsync(target);

        // Remembered so DeleteTempImage can remove it later.
        tempImagePath = tempPath;
        return tempPath;
    }

    private void DeleteTempImage()
    {
        if (tempImagePath == null)
            return;
        // Deletion errors are swallowed, and the path is forgotten either way, so a file that
        // fails to delete is left behind.
        try { if (File.Exists(tempImagePath)) File.Delete(tempImagePath); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        tempImagePath = null;
    }

    public void ShowNotes()
    {
        // Does nothing unless the shared view model currently holds a DBTraining.
        if (common.Training is not DBTraining training)
            return;

        DeleteTempImage();

        if (modalContainer.Children.Count > 0)
            modalContainer.Children.Clear();

        var trainingViewModel = new CoachBoardProjectViewModel(training)
        {
            OnSaved = () => common.OnTrainingEdited?.Invoke(),
            Board = common
        };

        var dialogViewModel = new NewProjectDialogViewModel(this, trainingViewModel);

        // Opened in edit mode on the existing training, and stored so it can be read back through
        // PreloadedNewTrainingDialog.
        PreloadedNewTrainingDialog = new TrainingNotesDialog(isEdit: true)
        {
            DataContext = dialogViewModel,
        };

        modalContainer.Children.Add(PreloadedNewTrainingDialog);
    }
}
