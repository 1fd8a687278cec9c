/*
 * Holds the message dialog's header and body text and the two commands its buttons use. It hands
 * those commands the coach board view model, through which they reach edit mode, the symbols, the
 * canvas and the dialog service. Both setters raise PropertyChanged on every assignment, even when
 * the value is unchanged, which updates the dialog's bound TextBlocks.
 */
using System.ComponentModel;
using Once.CoachBoard.UI.Common;
using Once.CoachBoard.UI.Dialogs.MessageDialog.Commands;
using Once.CoachBoard.UI.Views.CoachBoard;

namespace Once.CoachBoard.UI.Dialogs.MessageDialog
{
    public class MessageDialogViewModel : INotifyPropertyChanged
    {
        public Command CloseDialogCommand { get; private set; }
        public Command DeleteSymbolsCommand { get; private set; }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The setters pass the name explicitly; when no name is given, CallerMemberName supplies
        /// the caller's member name.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string headerText = string.Empty;
        public string HeaderText
        {
            get => this.headerText;
            set
            {
                this.headerText = value;
                OnPropertyChanged(nameof(HeaderText));
            }
        }
        private string bodyText = string.Empty;
        public string BodyText
        {
            get => this.bodyText;
            set
            {
                this.bodyText = value;
                OnPropertyChanged(nameof(BodyText));
            }
        }

        /// <summary>
        /// Shared with both commands through ViewModel, and set only in the constructor.
        /// </summary>
        private CoachBoardViewModel viewModel;
        public CoachBoardViewModel ViewModel => viewModel;

        public MessageDialogViewModel(CoachBoardViewModel viewModel)
        {
            this.viewModel = viewModel;
            // Each command keeps this object and reads ViewModel only when it runs or checks
            // CanExecute.
            CloseDialogCommand = new CloseDialogCommand(this);
             DeleteSymbolsCommand = new DeleteSymbolsCommand(this);
        }
    }
}
