using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Once.CoachBoard.UI.Common
{
    /// <summary>
    /// Base of the board's view models: property change notification for bindings and the
    /// navigation hooks a host calls when a view is shown or left.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void OnNavigatedTo(object? parameters = null)
        {
        }

        public virtual void OnNavigatedFrom()
        {
        }
    }
}
