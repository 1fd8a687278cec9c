using System.ComponentModel;
using Once.UserBase;
using Once.VideoAnalyser.Localization;

namespace Once.VideoAnalyser.UI.Windows.LicenceActivation;

/// <summary>
/// Activation by licence token: the token is sent to the licence server (Manager.LoadFromRemote);
/// an accepted licence is saved (SaveToFile) and Activated is raised, a refusal puts the server's
/// message in Message.
/// </summary>
public class WndLicenceActivationViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raised on the UI thread once a licence was accepted and saved.
    /// </summary>
    public event Action? Activated;

    private readonly Manager manager;

    private string? token;
    public string? Token
    {
        get => token;
        set { token = value; OnPropertyChanged(nameof(Token)); }
    }

    private string? message;
    public string? Message
    {
        get => message;
        private set { message = value; OnPropertyChanged(nameof(Message)); }
    }

    private bool isBusy;
    public bool IsBusy
    {
        get => isBusy;
        private set { isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
    }

    public WndLicenceActivationViewModel(Manager manager, string? message = null)
    {
        this.manager = manager;
        this.message = message;
    }

    public async Task Activate()
    {
        if (IsBusy) return;
        if (string.IsNullOrWhiteSpace(Token))
        {
            Message = Labels.GetLabel("LicenceActivationError_LicenceTokenMissing");
            return;
        }

        IsBusy = true;
        Message = "";
        var t = Token.Trim();
        // The request blocks, so it runs off the UI thread.
        var (ok, msg) = await Task.Run(() =>
        {
            try
            {
                return manager.LoadFromRemote(t);
            }
            catch (Exception ex)
            {
                // LoadFromRemote throws on an answer that is not a licence envelope or an error JSON.
                manager.Log?.Invoke("LoadFromRemote - " + ex);
                return (false, ex.Message);
            }
        });
        IsBusy = false;

        if (ok && manager.SaveToFile())
        {
            Activated?.Invoke();
            return;
        }
        Message = ok ? "Unable to save licence" : msg;
    }

    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
