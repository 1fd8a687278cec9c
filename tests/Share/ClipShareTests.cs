/*
 * Runs the clip share server script under python3 as a class fixture and tests ClipShare against
 * it. The tests get upload tokens, upload a clip whole and in chunks while tracking progress, and
 * download it by its link. They also check that a wrong key, an unknown token and a missing file
 * each fail.
 */
using Once.Tests.Storage;
using Xunit;

namespace Once.Tests.Share;

/// <summary>The clip share server stand-in (stubs/clipshare-server/server.py) with API key "clip-key".</summary>
public sealed class ClipShareServer : IDisposable
{
    /// <summary>
    /// The server starts with this key; ClipShare built with any other key gets no token.
    /// </summary>
    public const string ApiKey = "clip-key";
    /// <summary>
    /// The server keeps uploads in this folder, which Dispose deletes once the server has stopped.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("once-clips-").FullName;
    private readonly ServedProgram server;
    public string Url => server.Url;

    public ClipShareServer()
    {
        var repo = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test output folder to the first ancestor that holds the script, so the
        // tests have to run from a build inside the repository.
        while (!File.Exists(Path.Combine(repo!.FullName, "stubs", "clipshare-server", "server.py")))
            repo = repo.Parent;
        server = new ServedProgram("python3", Path.Combine(repo.FullName, "stubs", "clipshare-server", "server.py"), "{port}", ApiKey, dir);
    }

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(dir, true);
    }
}

/// <summary>
/// IClassFixture shares one server between both tests, while each test instance gets its own clip
/// path.
/// </summary>
public class ClipShareTests(ClipShareServer server) : IClassFixture<ClipShareServer>, IDisposable
{
    private readonly string clip = Path.Combine(Path.GetTempPath(), $"once-clip-{Guid.NewGuid():N}.mp4");
    /// <summary>
    /// 300,000 bytes of the pattern i*31 mod 256, so a misplaced chunk shows up as a byte mismatch.
    /// With 64 KiB chunks this is four full chunks (262,144 bytes) plus 37,856 bytes.
    /// </summary>
    private readonly byte[] bytes = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 31)).ToArray();

    public void Dispose() => File.Delete(clip);

    [Fact]
    public async Task Clip_is_uploaded_whole_or_in_chunks_and_downloaded_by_its_link()
    {
        File.WriteAllBytes(clip, bytes);
        using var http = new HttpClient();

        double progress = 0;
        var share = new ClipShare(ClipShareServer.ApiKey, server.Url) { OnProgress = p => progress = p };
        var token = await share.GetUploadToken();
        Assert.NotEmpty(token);
        Assert.True(await share.Upload(clip, token));
        Assert.Equal(1.0, progress);
        // The download link is the server URL plus "/download/" plus the token.
        Assert.Equal($"{server.Url}/download/{token}", share.GetDownloadUrl(token));
        Assert.Equal(bytes, await http.GetByteArrayAsync(share.GetDownloadUrl(token)));

        progress = 0;
        var chunked = await share.GetUploadToken();
        // Each request issues a fresh token, so the chunked upload goes to a new slot.
        Assert.NotEqual(token, chunked);
        Assert.True(await share.UploadInChunks(clip, chunked, 64 * 1024));
        // After a chunked upload, both counters equal the file length and progress reaches 1.0.
        Assert.Equal((bytes.Length, bytes.Length, 1.0), (share.TotalUploaded, share.TotalFileSize, progress));
        Assert.Equal(bytes, await http.GetByteArrayAsync(share.GetDownloadUrl(chunked)));
    }

    [Fact]
    public async Task Wrong_key_unknown_token_and_missing_file_fail()
    {
        File.WriteAllBytes(clip, bytes);
        // A rejected key yields an empty token rather than an exception.
        Assert.Equal("", await new ClipShare("other-key", server.Url).GetUploadToken());

        var share = new ClipShare(ClipShareServer.ApiKey, server.Url);
        // A token the server never issued makes both upload paths return false.
        Assert.False(await share.Upload(clip, "0123456789abcdef0123456789abcdef"));
        Assert.False(await share.UploadInChunks(clip, "0123456789abcdef0123456789abcdef"));
        // A valid token still fails when the local file is missing.
        Assert.False(await share.Upload(clip + ".missing", await share.GetUploadToken()));
    }
}
