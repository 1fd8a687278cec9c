/*
 * Dialogs are controls stacked in the main window's dialog container, and each one opened through
 * ShowDialogTask has a TaskCompletionSource on a stack. CloseDialog removes the last child and
 * pops the top source, so opening and closing pair up last-in, first-out. Init must run first: it
 * gives the window whose TopLevel supplies focus and storage, and the container. Without a
 * container, dialogs go nowhere and message boxes open a window of their own. The picker helpers
 * turn picked items into local paths; an empty string or array means cancelled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Once.CoachBoard;
using Once.CoachBoard.UI.Dialogs.NewTrainingDialog;
using Once.VideoAnalyser.Infrastructure.UI;
using Once.VideoAnalyser.UI.Windows.Main;

namespace Once.VideoAnalyser.UI.Core;

/// <summary>
/// Shows dialogs inside the main window's dialog container (one at a time on top of the view),
/// message boxes, and the platform's file pickers. Dialogs that do not exist in this program throw
/// NotSupportedException naming the dialog.
/// </summary>
public class DialogService : IDialogService
{
    /// <summary>
    /// Set by Init; its TopLevel gives the focus manager and the storage provider, so the pickers
    /// need Init to have bound a window.
    /// </summary>
    private Window? viewHolder;
    /// <summary>
    /// Null when the holder given to Init is not a WndMain; ShowMessageBox then uses a separate
    /// window.
    /// </summary>
    private Panel? dialogContainer;
    /// <summary>
    /// The fallback message window currently open; its Closed handler clears this only if no newer
    /// box has replaced it.
    /// </summary>
    private Window? extendedMessageBoxWindow;

    /// <summary>
    /// One handler each, passed the dialog's DataContext; a later Set call replaces the earlier
    /// handler.
    /// </summary>
    private Action<object>? onDialogOpened;
    private Action<object>? onDialogClosed;

    /// <summary>
    /// The result source of the dialog on top, completed by CloseDialog.
    /// </summary>
    private readonly Stack<TaskCompletionSource<object>> results = new();
    /// <summary>
    /// A single slot, not a stack: each ShowDialogTask overwrites it, so CloseDialog refocuses
    /// whatever was focused before the latest opening.
    /// </summary>
    private IInputElement? prevFocus;

    /// <summary>
    /// Glob patterns for the picker filters; ShowOpenVideoDialog can join both lists into one
    /// filter.
    /// </summary>
    private static readonly List<string> VideoPatterns = ["*.mp4", "*.mov", "*.m4v", "*.avi", "*.mkv", "*.mts", "*.wmv", "*.webm"];
    private static readonly List<string> ImagePatterns = ["*.jpeg", "*.jpg", "*.png"];

    /// <summary>
    /// Both casts are soft: a non-window leaves viewHolder null, and a window that is not WndMain
    /// leaves the container null.
    /// </summary>
    public void Init(object viewHolder)
    {
        this.viewHolder = viewHolder as Window;
        this.dialogContainer = (viewHolder as WndMain)?.DialogContainer;
    }

    public Panel GetDialogContainer() => dialogContainer;

    public Window GetViewHolder() => viewHolder;

    public Window GetExtendedMessageBoxWindow() => extendedMessageBoxWindow;

    public void SetOnDialogOpenedEventHandler(Action<object> handler) => onDialogOpened = handler;

    public void SetOnDialogClosedEventHandler(Action<object> handler) => onDialogClosed = handler;

    /// <summary>
    /// Fire-and-forget: the task is dropped, and CloseDialog still pops this dialog's source.
    /// </summary>
    public void ShowDialog(Control dialog, bool focus = false)
    {
        ShowDialogTask(dialog, focus);
    }

    public Task<object> ShowDialogTask(Control dialog, bool focus = false)
    {
        var tcs = new TaskCompletionSource<object>();
        // Pushed before the control is added, so the source on top always belongs to the last
        // child CloseDialog will remove.
        results.Push(tcs);
        // Read before the dialog can take focus, so CloseDialog returns focus to the element the
        // user had.
        prevFocus = TopLevel.GetTopLevel(viewHolder)?.FocusManager?.GetFocusedElement();
        dialogContainer?.Children.Add(dialog);
        // Made visible here because CloseDialog hides the container once its last child leaves.
        if (dialogContainer != null) dialogContainer.IsVisible = true;
        if (focus) dialog.Focus();
        onDialogOpened?.Invoke(dialog.DataContext);
        return tcs.Task;
    }

    /// <summary>
    /// Closes the dialog on top and completes its task with parameters.
    /// </summary>
    public void CloseDialog(object parameters = null)
    {
        // Children and focus are UI state; off the UI thread the close is posted, and this call
        // returns before it has run.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => CloseDialog(parameters));
            return;
        }
        if (dialogContainer != null && dialogContainer.Children.Count > 0)
        {
            // The last child is the topmost dialog; earlier ones stay open beneath it.
            var top = dialogContainer.Children[^1];
            dialogContainer.Children.Remove(top);
            dialogContainer.IsVisible = dialogContainer.Children.Count > 0;
            onDialogClosed?.Invoke(top.DataContext);
        }
        prevFocus?.Focus();
        // TrySetResult leaves an already completed source unchanged, and a caller awaiting a plain
        // CloseDialog() receives null.
        if (results.Count > 0) results.Pop().TrySetResult(parameters);
    }

    public Task<object> ShowOkMessageBox(string title, string message, string backgroundColor = null)
    {
        return ShowMessageBox(title, message, null, null, backgroundColor, ("OK", null));
    }

    public Task<object> ShowActivationMessageBox(string title, string message)
    {
        return ShowMessageBox(title, message, null, null, null, ("OK", null));
    }

    public Task<object> ShowOkMessageboxWithLink(string title, string message, string link)
    {
        return ShowMessageBox(title, message, link, null, null, ("OK", null));
    }

    public Task<object> ShowOkMessageboxWithLinkAndButton(string title, string message, string link, string buttonText)
    {
        return ShowMessageBox(title, message, link, buttonText, null, ("OK", null));
    }

    /// <summary>
    /// Only the Yes button yields true; No gives false, and closing the fallback window gives null,
    /// which also becomes false.
    /// </summary>
    public async Task<bool> ShowYesNoDialog(string description)
    {
        var r = await ShowMessageBox("", description, null, null, null, ("Yes", true), ("No", false));
        return r is true;
    }

    /// <summary>
    /// A message card in the main window's dialog container; before the main window exists, a
    /// small window of its own (GetExtendedMessageBoxWindow). Each button closes it with its value.
    /// A link button opens the link in the browser.
    /// </summary>
    private Task<object> ShowMessageBox(string title, string message, string? link, string? linkButtonText, string? backgroundColor, params (string Text, object? Value)[] buttons)
    {
        // Rebuilt on the UI thread; the awaited InvokeAsync task completes with the box's own
        // result.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            return Dispatcher.UIThread.InvokeAsync(() => ShowMessageBox(title, message, link, linkButtonText, backgroundColor, buttons));
        }

        var panel = new StackPanel { Spacing = 12 };
        // Left out when empty, as in the yes/no box, which passes "".
        if (!string.IsNullOrEmpty(title)) panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeight.Bold, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
        if (!string.IsNullOrEmpty(link))
        {
            // With no caption given, the button shows the link itself.
            var linkButton = new Button { Content = string.IsNullOrEmpty(linkButtonText) ? link : linkButtonText };
            // Opens the link through the button's TopLevel; without one, a completed false task
            // stands in so the await still has something to wait on.
            linkButton.Click += async (_, _) => await (TopLevel.GetTopLevel(linkButton)?.Launcher.LaunchUriAsync(new Uri(link)) ?? Task.FromResult(false));
            panel.Children.Add(linkButton);
        }
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
        panel.Children.Add(row);

        // backgroundColor is any string Brush.Parse accepts; null keeps the card white.
        var card = new Border
        {
            Background = backgroundColor != null ? Brush.Parse(backgroundColor) : Brushes.White,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(20),
            MaxWidth = 480,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = panel,
        };

        if (dialogContainer != null)
        {
            // In the container each button closes the top dialog through CloseDialog, which
            // completes the task ShowDialogTask returns with that button's value.
            foreach (var (text, value) in buttons)
            {
                var b = new Button { Content = text, MinWidth = 80 };
                b.Click += (_, _) => CloseDialog(value);
                row.Children.Add(b);
            }
            return ShowDialogTask(card, true);
        }

        // No container yet: the same card goes into a small centred window whose task this source
        // completes.
        var tcs = new TaskCompletionSource<object>();
        var w = new Window
        {
            Title = title,
            Width = 480,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = card,
        };
        foreach (var (text, value) in buttons)
        {
            var b = new Button { Content = text, MinWidth = 80 };
            // The value is set before Close, so the Closed handler's TrySetResult(null) does
            // nothing; closing by the title bar alone gives null.
            b.Click += (_, _) => { tcs.TrySetResult(value); w.Close(); };
            row.Children.Add(b);
        }
        w.Closed += (_, _) =>
        {
            tcs.TrySetResult(null);
            // Compared first because a newer message box may already have replaced the field.
            if (extendedMessageBoxWindow == w) extendedMessageBoxWindow = null;
        };
        extendedMessageBoxWindow = w;
        w.Show();
        return tcs.Task;
    }

    private IStorageProvider StorageProvider => TopLevel.GetTopLevel(viewHolder)!.StorageProvider;

    /// <summary>
    /// The local paths of the picked files; empty when the picker is cancelled.
    /// </summary>
    private async Task<string[]> OpenFiles(string title, string typeName, List<string> patterns, bool multiple)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = multiple,
            FileTypeFilter = [new FilePickerFileType(typeName) { Patterns = patterns }],
        });
        // Picked items without a local path are dropped, so the array can be shorter than the
        // selection.
        return files.Select(f => f.TryGetLocalPath()).Where(p => p != null).ToArray()!;
    }

    /// <summary>
    /// The local path chosen; an empty string when the picker is cancelled.
    /// </summary>
    private async Task<string> SaveFile(string title, string suggestedFileName, string typeName, string extension)
    {
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(typeName) { Patterns = [$"*.{extension}"] }],
        });
        var path = file?.TryGetLocalPath() ?? string.Empty;
        // The extension is appended when missing, compared case-insensitively: "clip" becomes
        // "clip.mp4", while "clip.MP4" stays as it is.
        if (path.Length > 0 && !path.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase)) path += "." + extension;
        return path;
    }

    public Task<string[]> ShowOpenVideoDialog(string title, bool listimg = false)
    {
        // With listimg the one filter joins video and image patterns, eleven in all.
        return OpenFiles(title, listimg ? "Video and image files" : "Video files", listimg ? [.. VideoPatterns, .. ImagePatterns] : VideoPatterns, true);
    }

    public async Task<string> ShowOpenImageDialog(string title)
    {
        // Single selection; the first path, or an empty string when cancelled.
        return (await OpenFiles(title, "Image files", ImagePatterns, false)).FirstOrDefault() ?? string.Empty;
    }

    /// <summary>
    /// The tactics board's training dialog for a NewProjectDialogViewModel: a new training, or the
    /// notes of the training it edits.
    /// </summary>
    public Task<object> ShowNewTrainingDialog(object viewModel)
    {
        // The cast throws InvalidCastException for any other view model; a set TrainingViewModel
        // opens the dialog in edit mode.
        var vm = (NewProjectDialogViewModel)viewModel;
        return ShowDialogTask(new TrainingNotesDialog(isEdit: vm.TrainingViewModel != null) { DataContext = vm });
    }

    public Task<string> ShowSaveVideostreamDialog(string title) => SaveFile(title, "", "Video files", "mp4");

    public async Task<string> ShowFolderBrowserDialog(string title)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
        // The first folder picked, or an empty string when cancelled or when it has no local path.
        return folders.Count > 0 ? folders[0].TryGetLocalPath() ?? string.Empty : string.Empty;
    }

    public Task<string> ShowSaveImageDialog(string title, string analysesName) => SaveFile(title, analysesName, "Image file", "png");

    public Task<string> ShowSaveToXmlDialog(string title, string titleName) => SaveFile(title, titleName, "XML file", "xml");

    /// <summary>
    /// The title is passed empty; only the suggested name and the xlsx filter are set.
    /// </summary>
    public Task<string> ShowExportAnalysisStatisticsDialog(string fileName) => SaveFile("", fileName, "Excel workbook", "xlsx");

    public Task<string> ShowExportAnalysisToXmlDialog(string dialogTitle, string fileName) => SaveFile(dialogTitle, fileName, "Analysis", "xml");

    public Task<string[]> ShowImportAnalysisXmlDialog(string title) => OpenFiles(title, "Analysis files", ["*.xml"], true);

    public Task<string[]> ShowImportTrainingXmlDialog(string title) => OpenFiles(title, "Training files", ["*.xml"], true);

    public Task<string> ShowVideoFilepathSelectionDialog(string title, string fileName) => SaveFile(title, fileName, "Video files", "mp4");

    public Task<string> ShowExportConfigurationToXmlDialog(string title) => SaveFile(title, "", "Action configuration", "xml");

    public Task<string[]> ShowImportConfigurationDialog(string title) => OpenFiles(title, "Action configurations", ["*.xml"], true);

    // Dialogs that exist nowhere in this program; nothing calls them.

    public Task<object> ShowNewAnalysisProjectDialog(object viewModel) => throw NotSupported("NewAnalysisProjectDialog");

    public Task<object> ShowLicenceUpgradeMessage() => throw NotSupported("LicenceUpgradeMessage");

    public void ShowMessageBoxWithGeneratedLinkAndCopyButtonDialog(object viewModel) => throw NotSupported("MessageBoxWithGeneratedLinkAndCopyButtonDialog");

    public void ShowVideoExportProgressWindow(object viewModel = null) => throw NotSupported("VideoExportProgressWindow");

    public void CloseVideoExportProgressWindow() => throw NotSupported("VideoExportProgressWindow");

    public void ShowTrackingProgressDialog(object viewModel = null) => throw NotSupported("TrackingProgressDialog");

    public Task<object> ShowTagActionDialog(object viewModel = null, Action<object> onDialogClose = null) => throw NotSupported("TagActionDialog");

    public Task<object> ShowHelpDialog(object viewModel) => throw NotSupported("HelpDialog");

    public Task<object> ShowTrackingHelpDialog(object viewModel) => throw NotSupported("TrackingHelpDialog");

    public Task<object> ShowFieldMappingGuideDialog(object viewModel) => throw NotSupported("FieldMappingGuideDialog");

    public Task<object> ShowEditPlaylistNameDialog(object viewModel) => throw NotSupported("EditPlaylistNameDialog");

    public Task<object> ShowNewActionPlaylistDialog(object viewModel) => throw NotSupported("NewActionPlaylistDialog");

    public Task<object> ShowAddActionToPlaylistDialog(object viewModel) => throw NotSupported("AddActionToPlaylistDialog");

    public Task<object> ShowEditActionNameDialog(object viewModel) => throw NotSupported("EditActionNameDialog");

    public Task<object> ShowEditActionTimeDialog(string videopath, (Func<double> Getter, Action<double> Setter) StartTimeWrapper, (Func<double> Getter, Action<double> Setter) EndTimeWrapper, Action onDone, Action<string> log) => throw NotSupported("EditActionTimeDialog");

    public Task<object> ShowEditNoteDialog(object viewModel) => throw NotSupported("EditNoteDialog");

    public Task<object> ShowSearchActionDialog(object viewModel) => throw NotSupported("SearchActionDialog");

    public Task<object> ShowReplaceActionConfigurationDialog(object viewModel) => throw NotSupported("ReplaceActionConfigurationDialog");

    /// <summary>
    /// Builds the exception; each caller throws it, so the message carries the dialog's name.
    /// </summary>
    private static NotSupportedException NotSupported(string dialog) => new($"{dialog} does not exist in this program.");
}
