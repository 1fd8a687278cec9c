/*
 * Integration tests that drive an S3-backed StorageInterface, built by Factory.Create from a
 * separator-joined descriptor, against one S3Server fixture shared by every test in the class.
 * Each test works under its own prefix, so objects written by one test stay out of another's
 * listings. Operations return an error string, and null means success.
 */
using StorageInterfaces;
using Xunit;

namespace Once.Tests.Storage;

public class S3StorageTests : IClassFixture<S3Server>
{
    private const string S = StorageInterface.SEPARATOR;
    private readonly S3Server server;

    public S3StorageTests(S3Server server) => this.server = server;

    /// <summary>
    /// The descriptor fields are, in order: kind, provider, server URL, bucket, key prefix, access
    /// key and secret. The `!` asserts that the factory yields a storage for this form.
    /// </summary>
    private StorageInterface Create(string prefix) =>
        Factory.Create($"cloud{S}s3{S}{server.Url}{S}{S3Server.Bucket}{S}{prefix}{S}test-key{S}test-secret")!;

    [Fact]
    public async Task S3_storage_from_factory_does_every_file_operation()
    {
        var storage = Create("projects");
        Assert.IsType<S3Interface>(storage);
        Assert.Null(await storage.Connect());

        Assert.Null(await storage.CreateDirectory("a"));
        // An existing directory is probed with a trailing slash.
        Assert.True((await storage.Exists("a/")).Item1);

        var small = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
        // 6 * 1024 * 1024 + 123 = 6,291,579 bytes. The (byte)(i * 7) pattern varies across the
        // buffer, so a misplaced or dropped block would fail the byte comparison after the round
        // trip.
        var large = Enumerable.Range(0, 6 * 1024 * 1024 + 123).Select(i => (byte)(i * 7)).ToArray();
        double progress = 0;
        Assert.Null(await storage.Copy(new MemoryStream(small), "a/small.bin", p => progress = p));
        // The last progress value reported for a finished upload must be exactly 1.0.
        Assert.Equal(1.0, progress);
        progress = 0;
        Assert.Null(await storage.Copy(new MemoryStream(large), "a/large.bin", p => progress = p));
        Assert.Equal(1.0, progress);

        Assert.True((await storage.Exists("a/large.bin")).Item1);
        var (props, perr) = await storage.Propfind("a/large.bin");
        Assert.Null(perr);
        Assert.Equal(large.Length.ToString(), props["Size"]);

        var (entries, lerr) = await storage.List("a");
        Assert.Null(lerr);
        // Item2 is the entry name and Item3 its size. Ordering makes the check independent of the
        // order the listing returns.
        Assert.Equal(new[] { ("large.bin", (ulong)large.Length), ("small.bin", (ulong)small.Length) },
            entries!.Select(e => (e.Item2, e.Item3)).Order());

        // Directory "b" was never created, so the move must succeed without it.
        Assert.Null(await storage.Move("a/large.bin", "b/moved.bin", _ => { }));
        Assert.False((await storage.Exists("a/large.bin")).Item1);
        var back = new MemoryStream();
        Assert.Null(await storage.Copy("b/moved.bin", back, _ => { }));
        Assert.Equal(large, back.ToArray());

        var (link, gerr) = storage.GetLink("a/small.bin", TimeSpan.FromMinutes(5));
        Assert.Null(gerr);
        // The link is fetched with a bare HttpClient and no credentials, so the link alone must
        // grant read access.
        using (var http = new HttpClient())
            Assert.Equal(small, await http.GetByteArrayAsync(link));

        Assert.Null(await storage.Delete(new[] { "b/moved.bin" }));
        Assert.False((await storage.Exists("b/moved.bin")).Item1);
        Assert.Null(await storage.DeleteDirectory("a"));
        Assert.False((await storage.Exists("a/small.bin")).Item1);
    }

    [Fact]
    public async Task S3_storage_reports_a_missing_bucket_and_missing_objects()
    {
        // The prefix field is left empty between two separators.
        var noBucket = Factory.Create($"cloud{S}s3{S}{server.Url}{S}no-such-bucket{S}{S}test-key{S}test-secret")!;
        Assert.Contains("NoSuchBucket", await noBucket.Connect());

        var storage = Create("missing");
        Assert.Null(await storage.Connect());
        // A missing object reports false with no error, rather than failing.
        Assert.Equal((false, null), await storage.Exists("nothing.bin"));
        Assert.Equal("File not found", (await storage.Propfind("nothing.bin")).Item2);
        Assert.NotNull(await storage.Copy("nothing.bin", new MemoryStream(), _ => { }));
        Assert.NotNull(await storage.Move("nothing.bin", "elsewhere.bin", _ => { }));
        // A failed move must not leave a destination object behind.
        Assert.False((await storage.Exists("elsewhere.bin")).Item1);
    }

    [Fact]
    public async Task S3_storage_moves_an_empty_object()
    {
        var storage = Create("empty");
        Assert.Null(await storage.Connect());
        Assert.Null(await storage.Copy(new MemoryStream(), "empty.bin", _ => { }));
        Assert.Null(await storage.Move("empty.bin", "moved.bin", _ => { }));
        Assert.Equal("0", (await storage.Propfind("moved.bin")).Item1!["Size"]);
        Assert.False((await storage.Exists("empty.bin")).Item1);
    }

    [Fact]
    public async Task S3_storage_lists_its_root_and_keeps_an_object_moved_onto_its_own_key()
    {
        var storage = Create("root");
        Assert.Null(await storage.Connect());
        Assert.Null(await storage.Copy(new MemoryStream(new byte[] { 1, 2, 3 }), "my_clip.bin", _ => { }));
        Assert.Null(await storage.Copy(new MemoryStream(new byte[] { 4 }), "d/x.bin", _ => { }));
        var (entries, err) = await storage.List("");
        Assert.Null(err);
        // Item1 is 0 for a file and 1 for a directory. The root listing shows only "d" for
        // "d/x.bin", not the nested object.
        Assert.Equal(new[] { (0, "my_clip.bin"), (1, "d") }, entries!.Select(e => (e.Item1, e.Item2)).Order());

        // "my clip.bin" sanitizes to the key of "my_clip.bin".
        Assert.Null(await storage.Move("my clip.bin", "my_clip.bin", _ => { }));
        // Size is still 3, so moving an object onto its own key did not delete it.
        Assert.Equal("3", (await storage.Propfind("my_clip.bin")).Item1!["Size"]);
    }
}
