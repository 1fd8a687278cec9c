using Avalonia.Controls;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.UserBase;
using Once.VideoAnalyser.Infrastructure.Resources;
using Once.VideoAnalyser.UI.Windows.LicenceActivation;

namespace Once.VideoAnalyser;

partial class Program
{
    /// <summary>
    /// "--export analysis.xml output.mp4" exports without a window (JustExport); otherwise the
    /// desktop program starts.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        VideoAnalyserApplication.Timer.Start();
        Infrastructure.Logging.Persistent.AppStartTime = DateTime.Now;

        if (args.Length > 0 && args[0] == "--export")
        {
            JustExport(args);
            // JustExport returns only when the export has not ended the process in 5 minutes.
            Environment.ExitCode = 1;
            return;
        }

        BuildAvaloniaApp().Start(AppMain, args);
    }

    /// <summary>
    /// The licence server's RSA public key (a .NET XML key string) that verifies stored licences. It
    /// belongs to the program, not to the settings; the real key can't be had and is not shipped, so
    /// it is empty and no stored licence verifies.
    /// </summary>
    const string LicencePublicKey = "";

    /// <summary>
    /// Builds the licence manager from the settings (licence server address, API key) and the
    /// program's own public key, with its payload file licence.payload in the data directory. A
    /// stored licence that verifies and has not expired starts the application at once; otherwise
    /// the activation window opens, and the application starts only after the server has given a
    /// licence for the token entered there. Closing that window without a licence ends the program.
    /// </summary>
    static void CheckLicence()
    {
        var manager = new Manager(
            AppSettings.Get("LicenceServerAddress"),
            AppSettings.Get("LicenceApiKey"),
            LicencePublicKey,
            Path.Combine(new ResourceManager().GetDataDirectory(), "licence.payload"),
            m => Logger.LogInfo("UserBase|" + m));
        VideoAnalyserApplication.UserBaseManager = manager;

        string? message = null;
        if (manager.CheckIfPayloadFileExists())
        {
            try
            {
                if (!manager.LoadFromFile())
                {
                    message = "The stored licence could not be verified.";
                }
                else if (manager.IsLicenceExpired)
                {
                    message = "The stored licence has expired.";
                }
                else
                {
                    StartApplication();
                    return;
                }
            }
            catch (Exception ex)
            {
                // A payload that is not a licence envelope, or a key that is not set, throws.
                Logger.LogException(ex, "CheckLicence: stored licence not loaded");
                message = "The stored licence could not be verified.";
            }
        }

        var activated = false;
        var vm = new WndLicenceActivationViewModel(manager, message);
        vm.Activated += () =>
        {
            activated = true;
            VideoAnalyserApplication.NavigationService.CloseCurrentWindow();
            StartApplication();
        };
        VideoAnalyserApplication.NavigationService.OpenWndLicenceActivation(vm);
        if (VideoAnalyserApplication.NavigationService.GetCurrentWindow() is Window w)
        {
            w.Closed += (_, _) =>
            {
                if (!activated) stop.Cancel();
            };
        }
    }
}
