/*
 * Clears every drawing symbol and every canvas symbol, then closes the message dialog the same way
 * the close command does; it can run only while the coach board is in edit mode. Execute clears
 * only when DrawingSymbols is non-null and non-empty, so if that list is empty the canvas symbols
 * are left in place.
 */
using System.Linq;
using Once.CoachBoard.UI.Common;

namespace Once.CoachBoard.UI.Dialogs.MessageDialog.Commands
{
    public class DeleteSymbolsCommand : Command
    {
        private MessageDialogViewModel viewModel;

        public DeleteSymbolsCommand(MessageDialogViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public override bool CanExecute(object? parameter = null)
        {
            // A bound button stays disabled outside edit mode.
            return viewModel.ViewModel.IsInEditMode;
        }
        public override void Execute(object? parameter)
        {
            if (viewModel.ViewModel.DrawingSymbols != null && viewModel.ViewModel.DrawingSymbols.Count > 0)
            {
                this.DeleteDrawingElements();
            }

            if (this.viewModel.ViewModel.CommonViewModel.ApplicationTypeIsWeb)
            {
                viewModel.ViewModel.ModalContainer?.Children.Clear();
                return;
            }
            viewModel.ViewModel.CommonViewModel.DialogService.CloseDialog(parameter);
        }

        public void DeleteDrawingElements()
        {


            // ToList takes a snapshot, so items can be removed from the collection without
            // changing the sequence being enumerated.
            foreach (var drawingElem in this.viewModel.ViewModel.DrawingSymbols.ToList())
            {
                this.viewModel.ViewModel.DrawingSymbols.Remove(drawingElem);
            }

            #region REPETITION

            foreach (var symbol in this.viewModel.ViewModel.CanvasViewControl.GetSymbols.ToList())
            {
                this.viewModel.ViewModel.CanvasViewControl.GetSymbols.Remove(symbol);
            }
            #endregion


            // Redraws once, after both collections are emptied.
            this.viewModel.ViewModel.CanvasViewControl.RequestRedraw();
            
        }
    }
}
