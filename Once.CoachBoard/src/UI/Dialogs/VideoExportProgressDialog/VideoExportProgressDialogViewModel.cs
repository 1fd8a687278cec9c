/*
 * Bindable state for a video export progress dialog. Progress is clamped to 0–100, ProgressText
 * becomes a localized label once ExportFinished is set, and ShowExportResult turns true when a
 * file path is set. Complete sets all three, in that order.
 */
using Once.CoachBoard.UI.Common;
using Once.VideoAnalyser.Localization;
using System;

namespace Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;

public class VideoExportProgressDialogViewModel : ViewModelBase
{
    private double _progress;
    private bool exportFinished;
    private string exportedFilePath;

    public VideoExportProgressDialogViewModel(string title = null)
    {
        Title = title ?? string.Empty;
    }

    public string Title { get; }

    public double Progress
    {
        get => _progress;
        set
        {
            // Example: 130 becomes 100 and -5 becomes 0. ProgressText is also notified because it
            // is derived from this value.
            _progress = Math.Max(0, Math.Min(100, value));
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(ProgressText));
        }
    }

    /// <summary>
    /// Math.Round rounds halves to even, so 42.5 shows as "42 %".
    /// </summary>
    public string ProgressText => ExportFinished
        ? Labels.GetLabel("VideoExportProgressDialog_ProgressFinished")
        : $"{Math.Round(_progress):0} %";

    public bool ExportFinished
    {
        get => exportFinished;
        set
        {
            // Setting the same value again raises no change notifications.
            if (value == exportFinished)
                return;

            exportFinished = value;
            OnPropertyChanged(nameof(ExportFinished));
            OnPropertyChanged(nameof(ProgressText));
        }
    }

    public string ExportedFilePath
    {
        get => exportedFilePath;
        set
        {
            exportedFilePath = value;
            OnPropertyChanged(nameof(ExportedFilePath));
            OnPropertyChanged(nameof(ShowExportResult));
        }
    }

    /// <summary>
    /// An empty string counts as no result, just as null does.
    /// </summary>
    public bool ShowExportResult => !string.IsNullOrEmpty(exportedFilePath);

    public void Complete(string filePath)
    {
        Progress = 100;
        ExportedFilePath = filePath;
        ExportFinished = true;
    }
}
