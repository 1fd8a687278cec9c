using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.VideoManager;
using Once.VideoAnalyser.Localization;
using SkiaSharp;

namespace Once.CoachBoard.UI.Views.CoachBoard;

public partial class CoachBoardViewModel : ViewModelBase
{
    private SKColor selectedColor = SKColors.Transparent;
    private SKColor selectedFillColor = SKColors.Turquoise;

    /// <summary>Colour given to new symbols; Transparent keeps each symbol's own colour.</summary>
    public SKColor SelectedColor
    {
        get => selectedColor;
        set
        {
            selectedColor = value;
            OnPropertyChanged(nameof(SelectedColor));
        }
    }

    /// <summary>Fill given to new symbols; Turquoise keeps each symbol's own fill.</summary>
    public SKColor SelectedFillColor
    {
        get => selectedFillColor;
        set
        {
            selectedFillColor = value;
            OnPropertyChanged(nameof(SelectedFillColor));
        }
    }

    /// <summary>
    /// Exports every frame with its transitions to one MP4 file (desktop, feature
    /// CoachBoardPRO_ExportToVideo), showing the export progress dialog.
    /// </summary>
    public async Task ExportToVideoAsync()
    {
        if (!CanExportVideo)
        {
            return;
        }

        string filePath = await CommonViewModel.DialogService.ShowVideoFilepathSelectionDialog(
            Labels.GetLabel("VideoExportProgressDialog_ProgressTitle"), TrainingTitle);
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        ProgressDialogViewModel = new VideoExportProgressDialogViewModel(
            Labels.GetLabel("VideoExportProgressDialog_ProgressTitle"));
        var progressVm = ProgressDialogViewModel;
        CommonViewModel.DialogService.ShowVideoExportProgressDialog(progressVm);

        var exportManager = new VideoExportManager(Console.WriteLine);
        exportManager.ProgressChanged += (_, percent) => progressVm.Progress = percent;
        exportManager.ExportCompleted += (_, _) => progressVm.Complete(filePath);
        bool success = await exportManager.ExportToSingleFile(CanvasViewControl.GetDrawingBitmap(), GetDrawingSymbols(),
            30, "default", filePath, this, BackgroundTextureGeneratorForFrame);
        if (!success)
        {
            // A failed encode goes the way of any export error: RunExportSafelyAsync closes the
            // progress dialog and tells the user.
            throw new IOException("Video export to " + filePath + " failed");
        }
    }

    /// <summary>Web: saves the training as an XML project file the user picks.</summary>
    public async Task SaveAsXmlProjectForWebAsync()
    {
        var storageProvider = TopLevel.GetTopLevel(ModalContainer)?.StorageProvider;
        if (storageProvider == null)
        {
            return;
        }

        var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Save as XML",
            FileTypeChoices = GetXmlFileTypes(),
            SuggestedFileName = TrainingTitle,
            DefaultExtension = "xml",
            ShowOverwritePrompt = true
        });
        if (file == null)
        {
            return;
        }

        await CommonViewModel.SaveXmlProjectAsync(() => file.OpenWriteAsync());
    }
}
