/*
 * Hosts in-window overlay dialogs and the platform file pickers for the main window. SetViewHolder
 * and SetDialogContainer must be called first to register that window and panel. ShowDialog adds a
 * control to the panel, shows the panel, records the focused element and creates a pending result.
 * CloseDialog or CloseDialogIf complete that result, then clear the panel on the UI thread,
 * restore focus and raise the opened and closed handlers. File pickers go through the window's
 * storage provider and return local paths, and message boxes are shown as cards in an owner's
 * window with calls moved onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

using Once.CoachBoard.Infrastructure.Events;
using Once.CoachBoard.UI.Dialogs.VideoExportProgressDialog;
using Once.CoachBoard.UI.Dialogs.MessageBox;

namespace Once.CoachBoard.UI.Core
{
    public class DialogService
    {
        /// <summary>
        /// Public fields that the Set...EventHandler methods replace rather than add to; handlers
        /// receive OnDialogOpenedEventArgs holding the dialog's data context, or the close result
        /// when closing.
        /// </summary>
        public EventHandler? OnDialogOpened;
        public EventHandler? OnDialogClosed;

        /// <summary>
        /// One-shot callback that CloseDialog invokes with the result and then clears.
        /// </summary>
        private Action<object?>? onDialogClose;
        private Window? _viewHolder;
        private Panel? _dialogContainer;

        /// <summary>
        /// Pending result of the open overlay dialog; it is non-null from ShowDialog until a close
        /// completes it, and IsPreviousDialogSelected reports exactly this.
        /// </summary>
        private TaskCompletionSource<object?>? tcs = null;
        /// <summary>
        /// Focused element captured when a dialog opens, focused again by CloseDialogCore.
        /// </summary>
        private IInputElement? prevFocus = null;

        /// <summary>
        /// Extensions without a dot; ShowVideoFilepathSelectionDialog turns each into a picker
        /// pattern, so "mp4" becomes "*.mp4".
        /// </summary>
        public static List<string> VideoOutputSupportedFormatList = new List<string>() { "mp4" };

        public void SetViewHolder(Window window)
        {
            this._viewHolder = window;
        }
        public void SetDialogContainer(Panel dialogContainer)
        {
            this._dialogContainer = dialogContainer;
        }

        public bool IsPreviousDialogSelected()
        {
            return this.tcs != null;
        }

        public void SetOnDialogOpenedEventHandler(EventHandler handler)
        {
            this.OnDialogOpened = handler;
        }

        public void SetOnDialogClosedEventHandler(EventHandler handler)
        {
            this.OnDialogClosed = handler;
        }

        /// <summary>
        /// Panel teardown is posted to run later on the UI thread, but the result and callback are
        /// delivered right away on the calling thread, so awaiting code may resume before the panel
        /// is cleared.
        /// </summary>
        public void CloseDialog(object? o = null)
        {
            Dispatcher.UIThread.Post(() => this.CloseDialogCore(o));

            // SetResult throws if the result was already completed; that exception is swallowed,
            // and tcs is then left as it was.
            try
            {
                this.tcs?.SetResult(o);
                this.tcs = null;
            }
            catch
            {
            }

            onDialogClose?.Invoke(o);
            onDialogClose = null;
        }

        private void CloseDialogCore(object? o)
        {
            // Rechecked here because CloseDialogIf calls this directly as well as through a post.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => this.CloseDialogCore(o));
                return;
            }

            if (this._viewHolder is not null)
            {
                this._viewHolder.IsHitTestVisible = true;
            }

            // Removes every stacked dialog, not only the top one.
            this._dialogContainer?.Children.Clear();
            if (this._dialogContainer is not null)
            {
                this._dialogContainer.IsVisible = false;
            }

            this.prevFocus?.Focus();

            // The close event reuses the opened-args type, carrying the result in DialogViewModel.
            var args = new OnDialogOpenedEventArgs()
            {
                DialogViewModel = o,
            };

            this.OnDialogClosed?.Invoke(this, args);
        }

        /// <summary>
        /// Closes only when the topmost dialog's DataContext is the same object reference, since
        /// the comparison is on object; a null context or an empty container does nothing.
        /// </summary>
        public void CloseDialogIf(object? dataContext)
        {
            if (dataContext == null)
            {
                return;
            }

            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => this.CloseDialogIf(dataContext));
                return;
            }

            var children = this._dialogContainer?.Children;
            if (children == null || children.Count == 0)
            {
                return;
            }

            var topDialog = children[children.Count - 1];

            if (topDialog?.DataContext != dataContext)
            {
                return;
            }

            // Only the top dialog goes; a dialog stacked below it stays open, and so does the
            // dialog state.
            if (children.Count > 1)
            {
                children.Remove(topDialog);
                return;
            }

            // TrySetResult does not throw if the result was already completed.
            this.tcs?.TrySetResult(dataContext);
            this.tcs = null;
            this.CloseDialogCore(dataContext);
        }

        /// <summary>
        /// Returns the picked local path, or an empty string when the picker is cancelled or the
        /// file has no local path. With ensureSuffixes [".jpg", ".jpeg"], a typed "plan" becomes
        /// "plan.jpg", while "plan.JPEG" is kept because the match ignores case.
        /// </summary>
        private async Task<string> ShowSaveFileDialog(
            string title,
            string suggestedFileName,
            string fileTypeName,
            List<string> patterns,
            string defaultExtension,
            List<string>? ensureSuffixes = null)
        {
            var result = string.Empty;
            // If no window has been registered, there is no top level and the storage provider
            // call cannot run.
            var topLevel = TopLevel.GetTopLevel(this._viewHolder);
            var fileTypes = new List<FilePickerFileType>(1)
            {
                new(fileTypeName) { Patterns = patterns },
            };

            var options = new FilePickerSaveOptions
            {
                Title = title,
                FileTypeChoices = fileTypes,
                SuggestedFileName = suggestedFileName,
                DefaultExtension = defaultExtension,
            };

            var dialogResult = await topLevel.StorageProvider.SaveFilePickerAsync(options);
            if (dialogResult != null)
            {
                result = dialogResult.TryGetLocalPath() ?? string.Empty;
            }

            if (ensureSuffixes != null && dialogResult != null && !string.IsNullOrEmpty(result))
            {
                bool hasAnySuffix = false;
                foreach (var suf in ensureSuffixes)
                {
                    if (result.EndsWith(suf, StringComparison.OrdinalIgnoreCase))
                    {
                        hasAnySuffix = true;
                        break;
                    }
                }
                if (!hasAnySuffix)
                {
                    // Only the first listed suffix is ever appended.
                    result += ensureSuffixes[0];
                }
            }

            return result;
        }

        public Task<string> ShowSavePngImageDialog(string title, string titleName)
        {
            return this.ShowSaveFileDialog(title, titleName, "Image file", ["png"], "png", [".png"]);
        }

        public Task<string> ShowSaveJpegImageDialog(string title, string titleName)
        {
            return this.ShowSaveFileDialog(title, titleName, "Image file", ["jpeg"], "jpeg", [".jpg", ".jpeg"]);
        }

        public Task<string> ShowSaveToXmlDialog(string title, string titleName)
        {
            return this.ShowSaveFileDialog(title, titleName, "XML file", ["xml"], "xml", [".xml"]);
        }

        public Task<string> ShowSaveToPdfDialog(string title, string titleName)
        {
            return this.ShowSaveFileDialog(title, titleName, "PDF file", ["pdf"], "pdf", [".pdf"]);
        }

        /// <summary>
        /// Only the first picked file is used; the result stays empty when nothing is picked.
        /// </summary>
        public async Task<string> ShowOpenImageDialog(string title)
        {
            var result = string.Empty;
            var topLevel = TopLevel.GetTopLevel(this._viewHolder);
            var fileTypes = new List<FilePickerFileType>();
            var imageTypes = new List<string>()
            {
                "*.jpeg",
                "*.jpg",
                "*.png",
            };
            fileTypes.Add(new("Image files") { Patterns = imageTypes });
            var options = new FilePickerOpenOptions
            {
                Title = title,
                FileTypeFilter = fileTypes,
            };

            var dialogResult = await topLevel.StorageProvider.OpenFilePickerAsync(options);

            if ((dialogResult != null) && (dialogResult.Count > 0))
            {
                result = dialogResult[0].TryGetLocalPath();
            }

            return result;
        }

        /// <summary>
        /// Each call replaces tcs and prevFocus, so with stacked dialogs only the latest pending
        /// result and focus are kept.
        /// </summary>
        private void ShowDialog(Control dialog)
        {
            var topLevel = TopLevel.GetTopLevel(this._viewHolder);
            prevFocus = topLevel.FocusManager.GetFocusedElement();

            // The dialog stays the "previous dialog" until it is closed.
            this.tcs = new TaskCompletionSource<object?>();
            this._dialogContainer?.Children.Add(dialog);
            if (this._dialogContainer is not null)
            {
                this._dialogContainer.IsVisible = true;
            }

            var args = new OnDialogOpenedEventArgs()
            {
                DialogViewModel = dialog.DataContext,
            };

            this.OnDialogOpened?.Invoke(this, args);
        }

        public void ShowVideoExportProgressDialog(VideoExportProgressDialogViewModel? viewModel = null)
        {
            var dialog = new VideoExportProgressDialog(viewModel, this);
            this.ShowDialog(dialog);
        }

        /// <summary>
        /// No ensureSuffixes are passed, so the path is returned exactly as picked, with no ".xml"
        /// appended.
        /// </summary>
        public Task<string> ShowExportTrainingToXmlDialog(string title, string fileName)
        {
            return this.ShowSaveFileDialog(title, fileName, "Training", ["xml"], "xml");
        }

        public Task<string> ShowVideoFilepathSelectionDialog(string title, string fileName)
        {
            var patternsList = new List<string>();
            for (int i = 0; i < VideoOutputSupportedFormatList.Count; i++)
            {
                patternsList.Add(string.Format("*.{0}", VideoOutputSupportedFormatList[i]));
            }
            // The default extension and the appended suffix stay "mp4" whatever the format list
            // holds.
            return this.ShowSaveFileDialog(title, fileName, "Video files", patternsList, "mp4", [".mp4"]);
        }

        /// <summary>
        /// Returns every picked path, or an empty array when the picker is cancelled.
        /// </summary>
        public async Task<string[]> ShowImportTrainingXmlDialog(string title)
        {
            var result = new List<string>();
            var topLevel = TopLevel.GetTopLevel(this._viewHolder);
            var fileTypes = new List<FilePickerFileType>();
            fileTypes.Add(new("Training files") { Patterns = new List<string>() { "*.xml" } });
            var options = new FilePickerOpenOptions
            {
                Title = title,
                FileTypeFilter = fileTypes,
            };

            var dialogResult = await topLevel.StorageProvider.OpenFilePickerAsync(options);

            if ((dialogResult != null) && (dialogResult.Count > 0))
            {
                foreach (var file in dialogResult)
                {
                    result.Add(file.TryGetLocalPath()!);
                }
            }

            return result.ToArray();
        }

        public Task<object?> ShowYesNoMessageBox(string title, string message, Visual? owner = null)
        {
            return ShowMessageCard(title, message, MessageBoxDialog.MessageBoxButtons.YesNo, owner);
        }

        public Task<object?> ShowOkMessageBox(string title, string message, Visual? owner = null)
        {
            return ShowMessageCard(title, message, MessageBoxDialog.MessageBoxButtons.Ok, owner);
        }

        // dispatcher agnostic confirmation dialog so a background thread (e.g. export) can ask the user without needing to jump back to the UI thread
        // shows the card in the owner's window and blocks the main window while it is open
        private Task<object?> ShowMessageCard(
            string title,
            string message,
            MessageBoxDialog.MessageBoxButtons buttons,
            Visual? owner)
        {
            // Off the UI thread, the call re-enters itself through the dispatcher, and the
            // returned task resolves to the card's answer.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                return Dispatcher.UIThread.InvokeAsync(() => this.ShowMessageCard(title, message, buttons, owner));
            }

            var card = new MessageBoxCard(message, title, buttons);
            // Uses the owner's top level when there is one, otherwise the registered main window.
            var hostWindow = TopLevel.GetTopLevel(owner) ?? this._viewHolder;
            // With no window to show the card in, the caller gets the card's default result at
            // once rather than waiting forever.
            if (hostWindow == null || !card.ShowIn(hostWindow))
            {
                Console.WriteLine($"DialogService: no window to show \"{title}\" in, answered {card.Result}");
                return Task.FromResult<object?>(card.Result);
            }

            // The main window is blocked only when the card sits in another window; a card in the
            // main window itself leaves it enabled.
            Window? blockedHolder = ReferenceEquals(hostWindow, this._viewHolder) ? null : this._viewHolder;
            if (blockedHolder != null)
            {
                blockedHolder.IsHitTestVisible = false;
            }

            // This runs on the UI thread, so the continuation is scheduled back there to re-enable
            // the main window; t.Result rethrows if the card's task faulted.
            return card.Completion.ContinueWith<object?>(
                t =>
                {
                    if (blockedHolder != null)
                    {
                        blockedHolder.IsHitTestVisible = true;
                    }
                    return t.Result;
                },
                TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
