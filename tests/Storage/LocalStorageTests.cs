/*
 * Tests the local file system storage through the StorageInterfaces API, built both by Factory
 * from a descriptor string and directly. Operations return null on success and an error value on
 * failure, and Exists and List return tuples. The second test checks that a missing source is
 * reported and that a path climbing out of the root is refused.
 */
using StorageInterfaces;
using Xunit;

namespace Once.Tests.Storage;

public class LocalStorageTests : IDisposable
{
    private readonly string root = Path.Combine(Path.GetTempPath(), "once-local-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(root))
            Directory.Delete(root, true);
    }

    [Fact]
    public async Task Local_storage_from_factory_does_every_file_operation()
    {
        // The descriptor is name, kind "local" and root folder, joined by SEPARATOR.
        var storage = Factory.Create($"mine{StorageInterface.SEPARATOR}local{StorageInterface.SEPARATOR}{root}")!;
        Assert.IsType<LocalFileSystemInterface>(storage);
        Assert.Null(await storage.Connect());

        // One call creates both nested folders.
        Assert.Null(await storage.CreateDirectory("a/b"));
        var data = Enumerable.Range(0, 100_000).Select(i => (byte)i).ToArray();
        double progress = 0;
        // Stream-to-path Copy uploads, and progress reaches 1.0 when it finishes.
        Assert.Null(await storage.Copy(new MemoryStream(data), "a/b/file.bin", p => progress = p));
        Assert.Equal(1.0, progress);

        Assert.True((await storage.Exists("a/b/file.bin")).Item1);
        var (entries, err) = await storage.List("a/b");
        Assert.Null(err);
        // A List entry carries the name as its second item and the size in bytes as its third.
        Assert.Contains(entries!, e => e.Item2 == "file.bin" && e.Item3 == (ulong)data.Length);

        var (props, perr) = await storage.Propfind("a/b/file.bin");
        Assert.Null(perr);
        // Propfind gives properties as strings; Size is the decimal byte count.
        Assert.Equal(data.Length.ToString(), props["Size"]);

        Assert.Null(await storage.Move("a/b/file.bin", "a/moved.bin", _ => { }));
        Assert.False((await storage.Exists("a/b/file.bin")).Item1);

        var back = new MemoryStream();
        // With the path first, Copy reads the stored file into the stream.
        Assert.Null(await storage.Copy("a/moved.bin", back, _ => { }));
        Assert.Equal(data, back.ToArray());

        Assert.Null(await storage.Delete(new[] { "a/moved.bin" }));
        Assert.False((await storage.Exists("a/moved.bin")).Item1);
        // The folder is empty by now, since its only file was moved and then deleted.
        Assert.Null(await storage.DeleteDirectory("a/b"));
        Assert.False((await storage.Exists("a/b")).Item1);
    }

    [Fact]
    public async Task Local_storage_keeps_paths_inside_its_root_and_reports_missing_files()
    {
        var storage = new LocalFileSystemInterface("mine", root);
        Assert.Null(await storage.Connect());
        Assert.NotNull(await storage.Copy("missing.bin", new MemoryStream(), _ => { }));
        // A path that climbs above the root with ".." returns an error.
        Assert.NotNull(await storage.Copy(new MemoryStream(new byte[] { 1 }), "../outside.bin", _ => { }));
        // No file is written next to the root.
        Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(root)!, "outside.bin")));
    }
}
