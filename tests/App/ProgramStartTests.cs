using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Once.VideoAnalyser;
using Once.VideoAnalyser.UI.Windows.LanguageSelection;
using Once.VideoAnalyser.UI.Windows.LicenceActivation;
using Once.VideoAnalyser.UI.Windows.Main;
using Xunit;

namespace Once.Tests.App;

[Collection("AppStart")]
public class ProgramStartTests
{
    sealed class EndOfTest : Exception;

    [AvaloniaFact]
    public void AppMain_FirstRun_AsksForTheLanguageStoresItThenChecksTheLicence()
    {
        using var env = new AppStartEnvironment();
        // AppMain runs the main loop until the program ends; the user's choice is posted into it,
        // and an exception posted after it ends the loop (AppMain logs it and returns).
        Dispatcher.UIThread.Post(() =>
        {
            var window = env.Opened.OfType<WndLanguageSelection>().Single();
            var vm = (WndLanguageSelectionViewModel)window.DataContext!;
            vm.SelectedLanguage = vm.Languages.Single(l => l.Culture.Name == "en-GB");
            window.Close();
            Dispatcher.UIThread.Post(() => throw new EndOfTest());
        });

        // Should the exception not end the loop, closing the licence window does (that ends the
        // program), so the test fails instead of hanging.
        var timedOut = false;
        using var guard = DispatcherTimer.RunOnce(() =>
        {
            timedOut = true;
            env.Opened.OfType<WndLicenceActivation>().ToList().ForEach(w => w.Close());
        }, TimeSpan.FromSeconds(30));

        AppStartEnvironment.CallProgram("AppMain", new VideoAnalyser.App(), Array.Empty<string>());

        Assert.False(timedOut);

        AppSettings.Load();
        Assert.Equal("en-GB", AppSettings.Get("CurrentLanguageCode"));
        Assert.IsType<WndLicenceActivation>(env.Opened.Last());
        Assert.DoesNotContain(env.Opened, w => w is WndMain);
    }
}
