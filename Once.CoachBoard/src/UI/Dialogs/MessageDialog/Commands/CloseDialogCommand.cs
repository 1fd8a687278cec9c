/*
 * Closes the message dialog from a bound button and can always run. In the web application type it
 * empties the modal container, which removes everything that container holds, and returns.
 * Otherwise it passes the command parameter on to the dialog service's CloseDialog.
 */
using Once.CoachBoard.UI.Common;

namespace Once.CoachBoard.UI.Dialogs.MessageDialog.Commands
{
    public class CloseDialogCommand : Command
    {
        private MessageDialogViewModel viewModel;

        public CloseDialogCommand(MessageDialogViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object? parameter = null)
        {
            return true;
        }
        public override void Execute(object? parameter)
        {
            if (this.viewModel.ViewModel.CommonViewModel.ApplicationTypeIsWeb)
            {
                viewModel.ViewModel.ModalContainer?.Children.Clear();
                return;
            }
         
            viewModel.ViewModel.CommonViewModel.DialogService.CloseDialog(parameter);
        }
    }
}
