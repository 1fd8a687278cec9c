/*
 * Drives Manager against the Python licence server from LicenceServerFixture, with a payload file
 * path in the temp folder and a log list that Manager writes into. xunit builds a new class
 * instance per test, so each test gets its own path and log, and Dispose deletes the file
 * afterwards. The tests cover refused remote calls, refused payload envelopes read from the file,
 * and an encrypt/decrypt round trip through Crypto.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Once.UserBase;
using Xunit;

namespace Once.Tests.UserBase;

public class LicenceManagerTests : IClassFixture<LicenceServerFixture>, IDisposable
{
    private readonly LicenceServerFixture server;
    private readonly string payloadPath = Path.Combine(Path.GetTempPath(), "once-licence-" + Guid.NewGuid().ToString("N") + ".json");
    private readonly List<string> log = [];

    public LicenceManagerTests(LicenceServerFixture server) => this.server = server;

    public void Dispose() => File.Delete(payloadPath);

    private Manager NewManager(string publicKey = "") =>
        new(server.Address, "test-api-key", publicKey, payloadPath, log.Add);

    [Fact]
    public async Task Remote_calls_are_refused_by_the_server_and_a_refused_download_removes_the_payload_file()
    {
        var manager = NewManager();
        File.WriteAllText(payloadPath, "stored payload");

        // A refused token returns the server's message, deletes the payload file written just
        // before it, and leaves no licence id.
        Assert.Equal((false, "Licence token not found"), manager.LoadFromRemote("SOME-TOKEN"));
        Assert.False(manager.CheckIfPayloadFileExists());
        Assert.Equal("", manager.LicenceId);

        // Without a loaded licence there is no token to send, so nothing reaches the server.
        Assert.Equal((false, "Unable to fetch licence"), manager.LoadFromRemote());
        // The file is written again so the next steps can show that a failed deactivation leaves
        // it in place.
        File.WriteAllText(payloadPath, "stored payload");
        var (deactivated, message) = manager.DeactivateLicenceOnRemote();
        Assert.False(deactivated);
        Assert.False(string.IsNullOrEmpty(message));
        Assert.True(manager.CheckIfPayloadFileExists());

        // With the request refused, GetAutocamWorker returns empty worker and token strings and an
        // error text naming HttpRequestException.
        var (worker, token, error) = await manager.GetAutocamWorker();
        Assert.Equal("", worker);
        Assert.Equal("", token);
        Assert.Contains("HttpRequestException", error);
    }

    [Fact]
    public void Envelopes_with_a_wrong_protocol_or_a_bad_signature_and_a_missing_payload_file_are_refused()
    {
        using var rsa = RSA.Create(2048);
        // The public key is the XML form of a fresh 2048-bit RSA key whose private half signs
        // nothing here, so no signature can verify.
        var manager = NewManager(rsa.ToXmlString(false));

        Assert.False(manager.CheckIfPayloadFileExists());
        Assert.Throws<FileNotFoundException>(() => manager.LoadFromFile());

        const string iv = "0123456789abcdef";
        var licence = """{"Licence":{"Id":"L1","Token":"T1","EndTime":"2999-01-01T00:00:00Z","Product":{"Name":"P","Features":[]}},"DownloadedExpirationTime":"2999-01-01T00:00:00Z"}""";
        // The 16-character iv gives 16 bytes; the licence JSON is encrypted as the data field, and
        // only the protocol and the signature differ between the two envelopes written below.
        var data = Convert.ToBase64String(Crypto.Encrypt(licence, Encoding.UTF8.GetBytes("REPLACE_ME_16BYT"), Encoding.UTF8.GetBytes(iv)));
        // 256 random bytes match the signature length of a 2048-bit RSA key.
        var signature = Convert.ToBase64String(RandomNumberGenerator.GetBytes(256));

        // Protocol "v2" is refused with an "invalid signature protocol" log line.
        File.WriteAllText(payloadPath, JsonSerializer.Serialize(new { data, iv, signature, protocol = "v2" }));
        Assert.False(manager.LoadFromFile());
        Assert.Contains(log, l => l.Contains("invalid signature protocol"));

        // With "v1" the envelope reaches signature checking, which logs "VerifyData failed".
        File.WriteAllText(payloadPath, JsonSerializer.Serialize(new { data, iv, signature, protocol = "v1" }));
        Assert.False(manager.LoadFromFile());
        Assert.Contains(log, l => l.Contains("VerifyData failed"));

        // After both refusals nothing is loaded: no id, no features, and SaveToFile fails.
        Assert.Equal("", manager.LicenceId);
        Assert.False(manager.LicenceProductIsFeatureAvailable("anything"));
        Assert.False(manager.SaveToFile());
    }

    [Fact]
    public void Crypto_decrypts_what_it_encrypted()
    {
        var key = RandomNumberGenerator.GetBytes(16);
        var iv = RandomNumberGenerator.GetBytes(16);
        // The non-ASCII character checks that the text survives UTF-8 encoding both ways.
        var text = "{\"Licence\":{\"Id\":\"ä-1\"}}";

        var cipher = Crypto.Encrypt(text, key, iv);

        Assert.NotEqual(Encoding.UTF8.GetBytes(text), cipher);
        Assert.Equal(text, Crypto.Decrypt(cipher, key, iv));
    }
}
