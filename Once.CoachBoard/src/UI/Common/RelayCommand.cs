/*
 * Wraps delegates as the board's commands: RelayCommand calls a parameterless action, while
 * RelayCommand<T> converts the command parameter to T and passes it to its action and its
 * predicate. Without a predicate, CanExecute is always true.
 */
namespace Once.CoachBoard.UI.Common
{
    /// <summary>Command that runs a delegate; enabled while the optional predicate returns true.</summary>
    public class RelayCommand : Command
    {
        private readonly Action execute;
        private readonly Func<bool>? canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// A null predicate gives true through ?? true, and the command parameter is never looked
        /// at.
        /// </summary>
        public override bool CanExecute(object? parameter = null) => canExecute?.Invoke() ?? true;

        public override void Execute(object? parameter) => execute();
    }

    /// <summary>Command that runs a delegate with the command parameter.</summary>
    public class RelayCommand<T> : Command
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool>? canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public override bool CanExecute(object? parameter = null) => canExecute?.Invoke(Cast(parameter)) ?? true;

        public override void Execute(object? parameter) => execute(Cast(parameter));

        /// <summary>
        /// A parameter that is not a T, null included, becomes default(T): for
        /// RelayCommand&lt;int&gt; a null parameter reaches the action and the predicate as 0.
        /// </summary>
        private static T Cast(object? parameter) => parameter is T t ? t : default!;
    }
}
