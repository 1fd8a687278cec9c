/*
 * Runs WebDAVInterface against one WebDavServer shared by both tests through the xunit class
 * fixture, so the rclone process and its temporary root folder are started once for the class.
 * Each test builds its storage through Factory.Create from a separator-joined descriptor, then
 * checks results both through the interface and directly in the served folder on disk. The first
 * test takes files through create, upload, list, move, download, link and delete; the second
 * checks that a wrong password and absent paths come back as error values.
 */
using StorageInterfaces;
using Xunit;

namespace Once.Tests.Storage;

public class WebDavStorageTests : IClassFixture<WebDavServer>
{
    private const string S = StorageInterface.SEPARATOR;
    private readonly WebDavServer server;

    public WebDavStorageTests(WebDavServer server) => this.server = server;

    /// <summary>
    /// The fields after "dav" and "webdav" are the server URL, the base folder under the served
    /// root, the user and the password, joined by StorageInterface.SEPARATOR; the password
    /// parameter lets a test pass a wrong one.
    /// </summary>
    private StorageInterface Create(string basePath, string password = WebDavServer.Password) =>
        Factory.Create($"dav{S}webdav{S}{server.Url}{S}{basePath}{S}{WebDavServer.User}{S}{password}")!;

    [Fact]
    public async Task WebDav_storage_from_factory_does_every_file_operation()
    {
        var storage = Create("once");
        Assert.IsType<WebDAVInterface>(storage);
        Assert.Null(await storage.Connect());
        // Connect returning null is success, and it leaves the base folder "once" in the served
        // root on disk.
        Assert.True(Directory.Exists(Path.Combine(server.Root, "once")));

        Assert.Null(await storage.CreateDirectory("a"));
        Assert.True((await storage.Exists("a")).Item1);

        var small = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        // 6 * 1024 * 1024 + 123 = 6,291,579 bytes; multiplying the index by 7 before the byte cast
        // gives content that a wrong offset would not reproduce.
        var large = Enumerable.Range(0, 6 * 1024 * 1024 + 123).Select(i => (byte)(i * 7)).ToArray();
        double progress = 0;
        Assert.Null(await storage.Copy(new MemoryStream(small), "a/small.bin", p => progress = p));
        // The progress callback must end at exactly 1.0 once the upload is done.
        Assert.Equal(1.0, progress);
        Assert.Null(await storage.Copy(new MemoryStream(large), "a/large.bin", _ => { }));
        Assert.Equal(large, File.ReadAllBytes(Path.Combine(server.Root, "once", "a", "large.bin")));

        Assert.True((await storage.Exists("a/large.bin")).Item1);
        var (props, perr) = await storage.Propfind("a/large.bin");
        Assert.Null(perr);
        // Propfind reports Size as a decimal string, so the byte count is compared as text,
        // "6291579".
        Assert.Equal(large.Length.ToString(), props!["Size"]);

        var (entries, lerr) = await storage.List("a");
        Assert.Null(lerr);
        // The second and third tuple items of each entry are name and size; Order makes the check
        // independent of the order the server lists them in.
        Assert.Equal(new[] { ("large.bin", (ulong)large.Length), ("small.bin", (ulong)small.Length) },
            entries!.Select(e => (e.Item2, e.Item3)).Order());

        Assert.Null(await storage.CreateDirectory("b"));
        Assert.Null(await storage.Move("a/large.bin", "b/moved.bin", _ => { }));
        Assert.False((await storage.Exists("a/large.bin")).Item1);
        var back = new MemoryStream();
        Assert.Null(await storage.Copy("b/moved.bin", back, _ => { }));
        Assert.Equal(large, back.ToArray());

        var (link, gerr) = storage.GetLink("a/small.bin", TimeSpan.FromMinutes(5));
        Assert.Null(gerr);
        using (var http = new HttpClient())
        {
            var uri = new Uri(link!);
            // The link carries the credentials in its user-info part; they are unescaped and
            // Base64-encoded into a Basic header for a GET on the link's path.
            var auth = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Uri.UnescapeDataString(uri.UserInfo)));
            var req = new HttpRequestMessage(HttpMethod.Get, uri.GetLeftPart(UriPartial.Path));
            req.Headers.Authorization = new("Basic", auth);
            var resp = await http.SendAsync(req);
            Assert.Equal(small, await resp.Content.ReadAsByteArrayAsync());
        }

        Assert.Null(await storage.Delete(new[] { "b/moved.bin" }));
        Assert.False((await storage.Exists("b/moved.bin")).Item1);
        Assert.Null(await storage.DeleteDirectory("a"));
        Assert.False((await storage.Exists("a")).Item1);
    }

    [Fact]
    public async Task WebDav_storage_reports_a_wrong_password_and_missing_files()
    {
        // A refused login comes back from Connect as a message containing "Unauthorized".
        Assert.Contains("Unauthorized", await Create("once", "wrong").Connect());

        // Connect succeeds on base folder "missing", and lookups of absent files inside it fail:
        // Exists gives (false, null) with no error, while Propfind, Copy and Move return errors.
        var storage = Create("missing");
        Assert.Null(await storage.Connect());
        Assert.Equal((false, null), await storage.Exists("nothing.bin"));
        Assert.NotNull((await storage.Propfind("nothing.bin")).Item2);
        Assert.NotNull(await storage.Copy("nothing.bin", new MemoryStream(), _ => { }));
        Assert.NotNull(await storage.Move("nothing.bin", "elsewhere.bin", _ => { }));
    }
}
