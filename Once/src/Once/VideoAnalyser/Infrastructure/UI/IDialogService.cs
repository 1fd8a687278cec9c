/*
 * Contract for dialogs, message boxes and file pickers in an Avalonia window. Init takes the view
 * holder untyped, while GetViewHolder and GetExtendedMessageBoxWindow hand back Window objects and
 * GetDialogContainer a Panel. Most Show methods return a Task that callers await: picker paths
 * arrive as string or string[], dialog results as object, and ShowYesNoDialog gives a bool. The
 * progress windows, the generated-link dialog, ShowDialog and CloseDialog return void, so they
 * give no awaitable result. Open and close handlers are each supplied as one Action receiving an
 * object.
 */
using Avalonia.Controls;

namespace Once.VideoAnalyser.Infrastructure.UI
{
    public interface IDialogService
    {
        /// <summary>
        /// The holder is passed as object here, whereas GetViewHolder returns a Window.
        /// </summary>
        void Init(object viewHolder);
        Panel GetDialogContainer();

        Window GetViewHolder();

        Task<object> ShowNewAnalysisProjectDialog(object viewModel);

        /// <summary>
        /// Returns an array, so several selected paths can come back; listimg defaults to false.
        /// </summary>
        Task<string[]> ShowOpenVideoDialog(string title, bool listimg = false);

        Task<string> ShowOpenImageDialog(string title);

        Task<string> ShowSaveVideostreamDialog(string title);

        Task<string> ShowFolderBrowserDialog(string title);

        Task<string> ShowSaveImageDialog(string title, string analysesName);

        Task<string> ShowSaveToXmlDialog(string title, string titleName);

        Task<string> ShowExportAnalysisStatisticsDialog(string fileName);

        Task<string> ShowExportAnalysisToXmlDialog(string dialogTitle, string fileName);

        Task<string[]> ShowImportAnalysisXmlDialog(string title);

        Task<string[]> ShowImportTrainingXmlDialog(string title);

        Task<object> ShowOkMessageBox(string title, string message, string backgroundColor = null);
        Task<object> ShowLicenceUpgradeMessage();

        Task<object> ShowActivationMessageBox(string title, string message);

        Task<object> ShowOkMessageboxWithLink(string title, string message, string link);

        void ShowMessageBoxWithGeneratedLinkAndCopyButtonDialog(object viewModel);

        Task<object> ShowOkMessageboxWithLinkAndButton(string title, string message, string link, string buttonText);

        Task<object> ShowNewTrainingDialog(object viewModel);

        void ShowVideoExportProgressWindow(object viewModel = null);

        void ShowTrackingProgressDialog(object viewModel = null);

        /// <summary>
        /// Both arguments are optional; onDialogClose, when given, is an Action receiving an
        /// object.
        /// </summary>
        Task<object> ShowTagActionDialog(object viewModel = null, Action<object> onDialogClose = null);

        Task<object> ShowHelpDialog(object viewModel);

        Task<object> ShowTrackingHelpDialog(object viewModel);

        Task<object> ShowFieldMappingGuideDialog(object viewModel);
        Task<object> ShowEditPlaylistNameDialog(object viewModel);

        Task<object> ShowNewActionPlaylistDialog(object viewModel);

        Task<object> ShowAddActionToPlaylistDialog(object viewModel);

        Task<object> ShowEditActionNameDialog(object viewModel);

        /// <summary>
        /// Unlike the other edit dialogs, takes getter and setter pairs for the start and end times
        /// instead of a view model, plus callbacks for completion and for log text.
        /// </summary>
        Task<object> ShowEditActionTimeDialog(string videopath, (Func<double> Getter, Action<double> Setter) StartTimeWrapper, (Func<double> Getter, Action<double> Setter) EndTimeWrapper, Action onDone, Action<string> log);

        Task<object> ShowEditNoteDialog(object viewModel);

        Task<object> ShowSearchActionDialog(object viewModel);

        Task<string> ShowVideoFilepathSelectionDialog(string title, string fileName);

        Task<string> ShowExportConfigurationToXmlDialog(string title);

        Task<string[]> ShowImportConfigurationDialog(string title);

        Window GetExtendedMessageBoxWindow();

        void CloseVideoExportProgressWindow();
        void SetOnDialogOpenedEventHandler(Action<object> handler);
        void SetOnDialogClosedEventHandler(Action<object> handler);
        Task<object> ShowReplaceActionConfigurationDialog(object viewModel);
        Task<bool> ShowYesNoDialog(string description);
        /// <summary>
        /// Fire-and-forget form; ShowDialogTask takes the same arguments but returns an awaitable
        /// result.
        /// </summary>
        void ShowDialog(Control dialog, bool focus = false);
        Task<object> ShowDialogTask(Control dialog, bool focus = false);
        void CloseDialog(object parameters = null);
        
    }

}
