namespace Once.CoachBoard.Infrastructure.Events
{
    /// <summary>Raised by the dialog service when a dialog opens or closes; carries the dialog's view model.</summary>
    public class OnDialogOpenedEventArgs : EventArgs
    {
        public object? DialogViewModel { get; set; }
    }
}
