/*
 * Runs the program's start-up licence check, Program.CheckLicence, through CallProgram in a fresh
 * data directory. With no stored licence, or with one whose signature comes from a key of the
 * test's own, only the activation window opens and the licence id stays empty. When the fixture's
 * licence server refuses a token, the server's message shows, the window stays open and no
 * licence.payload is written.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Once.Tests.UserBase;
using Once.UserBase;
using Once.VideoAnalyser;
using Once.VideoAnalyser.Infrastructure.AppEditions;
using Once.VideoAnalyser.UI.Windows.LicenceActivation;
using Xunit;

namespace Once.Tests.App;

[Collection("AppStart")]
public class CheckLicenceTests : IClassFixture<LicenceServerFixture>
{
    private readonly LicenceServerFixture server;

    public CheckLicenceTests(LicenceServerFixture server) => this.server = server;

    /// <summary>
    /// StartApplication, had it run, would have opened WndMain and set ActionConfigRepo.
    /// </summary>
    private static WndLicenceActivation OnlyTheActivationWindow(AppStartEnvironment env)
    {
        Assert.Null(VideoAnalyserApplication.ActionConfigRepo);
        // Assert.Single fails if any other window, the main window included, opened as well.
        return Assert.IsType<WndLicenceActivation>(Assert.Single(env.Opened));
    }

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public void Without_a_verified_stored_licence_only_the_activation_window_opens(bool storeForeignPayload)
    {
        using var env = new AppStartEnvironment();
        if (storeForeignPayload)
        {
            // A well-formed envelope signed with a key of the test's own, which is also written into
            // the settings: only the program's own key verifies a licence.
            using var rsa = RSA.Create(2048);
            AppSettings.Set("LicencePublicKey", rsa.ToXmlString(false));
            // Sixteen ASCII characters, so its UTF-8 bytes are 16 bytes long.
            const string iv = "0123456789abcdef";
            var licence = """{"Licence":{"Id":"L1","Token":"T1","EndTime":"2999-01-01T00:00:00Z","Product":{"Name":"P","Features":[]}},"DownloadedExpirationTime":"2999-01-01T00:00:00Z"}""";
            var data = Convert.ToBase64String(Crypto.Encrypt(licence, Encoding.UTF8.GetBytes("REPLACE_ME_16BYT"), Encoding.UTF8.GetBytes(iv)));
            // Signed with the private half of the test key whose public half went into the
            // settings above.
            var signature = Crypto.SignData(licence, rsa.ToXmlString(true));
            // The envelope holds the base64 ciphertext, the IV, the signature over the plain
            // licence text and a protocol tag, written where the program looks for a stored
            // licence.
            File.WriteAllText(Path.Combine(env.DataDirectory, "licence.payload"), JsonSerializer.Serialize(new { data, iv, signature, protocol = "v1" }));
        }

        AppStartEnvironment.CallProgram("CheckLicence");

        OnlyTheActivationWindow(env);
        // A manager is still set, with an empty LicenceId, since no licence verified.
        Assert.Equal("", VideoAnalyserApplication.UserBaseManager!.LicenceId);
    }

    [AvaloniaFact]
    public async Task A_token_refused_by_the_licence_server_shows_its_message_and_the_window_stays()
    {
        using var env = new AppStartEnvironment();
        // Activation requests go to the LicenceServerFixture's address with a test API key.
        AppSettings.Set("LicenceServerAddress", server.Address);
        AppSettings.Set("LicenceApiKey", "test-api-key");
        AppStartEnvironment.CallProgram("CheckLicence");
        var window = OnlyTheActivationWindow(env);
        var vm = (WndLicenceActivationViewModel)window.DataContext!;

        vm.Token = "SOME-TOKEN";
        // Awaited, so the server's answer has been handled before the asserts below.
        await vm.Activate();

        Assert.Equal("Licence token not found", vm.Message);
        Assert.True(window.IsVisible);
        // Checked again: the refusal opened no further window.
        OnlyTheActivationWindow(env);
        // A refused token leaves no licence file behind.
        Assert.False(File.Exists(Path.Combine(env.DataDirectory, "licence.payload")));
    }
}
