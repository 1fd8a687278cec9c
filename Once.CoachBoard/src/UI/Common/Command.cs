using System.Windows.Input;

namespace Once.CoachBoard.UI.Common
{
    /// <summary>
    /// Base of the board's commands. Controls bound to a command re-query CanExecute when
    /// RaiseCanExecuteChanged is called.
    /// </summary>
    public abstract class Command : ICommand
    {
        public event EventHandler? CanExecuteChanged;

        public virtual bool CanExecute(object? parameter = null) => true;

        public abstract void Execute(object? parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
