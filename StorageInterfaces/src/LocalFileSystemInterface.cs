/*
 * Maps a storage API of relative, slash-separated paths onto one directory of the local disk.
 * Every operation first resolves its path through GetFullPath, which roots it under BasePath and
 * rejects anything that resolves outside it. Most operations finish synchronously and are wrapped
 * in completed tasks; only the two stream copies really await I/O. Each method catches its own
 * exceptions and reports them as strings: null means success, CANCELLED marks cancellation, and
 * other text is the exception. The only shared mutable state is the optional logger set through
 * SetLog.
 */
using StorageInterfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace StorageInterfaces
{
    /// <summary>
    /// Implementation of StorageInterface for local file system.
    /// </summary>
    public class LocalFileSystemInterface : StorageInterface
    {
        private readonly string Name;
        /// <summary>
        /// Absolute root that every relative path is resolved against and confined to;
        /// GetFullPath's containment check compares against this exact string.
        /// </summary>
        private readonly string BasePath;
        /// <summary>
        /// Optional logger that may be set at any time through SetLog; every call goes through
        /// ?.Invoke, so leaving it null just turns logging off.
        /// </summary>
        private Action<string>? Log;

        /// <summary>
        /// Only stores settings and touches no disk; the directory is created and probed later, in
        /// Connect.
        /// </summary>
        public LocalFileSystemInterface(string name, string basePath)
        {
            // A relative basePath is resolved against the process's current working directory at
            // construction, so later changes to that directory do not move the root.
            Name = name;
            // Ensure base path is absolute and normalized
            BasePath = Path.GetFullPath(basePath);
        }

        /// <inheritdoc/>
        public override string GetName()
        {
            return Name;
        }

        /// <inheritdoc/>
        public override string InfoToShow()
        {
            return "Local / " + BasePath;
        }

        /// <inheritdoc/>
        public override void SetLog(Action<string> logfn)
        {
            Log = logfn;
        }

        /// <inheritdoc/>
        public override Task<string?> Connect(CancellationToken ct = default)
        {
            Log?.Invoke("call Connect: " + BasePath);
            // Returns null on success and a string otherwise, the same error convention every
            // other method in this class follows.
            try
            {
                if (!Directory.Exists(BasePath))
                {
                    // Create if the root storage directory does not exist
                    Directory.CreateDirectory(BasePath);
                    Log?.Invoke($"Connect: created base directory {BasePath}");
                }

                // Simple check to see if we can read/write to this dir
                string testFile = Path.Combine(BasePath, ".connection_test");
                // Writing and then deleting a probe file shows that the root can be both written
                // and cleaned up; either failure lands in the generic catch, and its exception
                // text becomes the returned error.
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);

                Log?.Invoke("Connect: success");
                return Task.FromResult<string?>(null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Connect: cancelled");
                return Task.FromResult<string?>(CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Connect: exception - {ex}");
                return Task.FromResult<string?>(ex.ToString());
            }
        }

        /// <inheritdoc/>
        public override Task<(bool, string)> Exists(string path, CancellationToken ct = default)
        {
            try
            {
                // A path that resolves outside the root throws UnauthorizedAccessException here;
                // the generic catch turns it into (false, error text) rather than a plain false.
                var fullPath = GetFullPath(path);
                Log?.Invoke($"call Exists for '{fullPath}'");
                ct.ThrowIfCancellationRequested();
                // True for either a file or a directory, so callers cannot tell which kind exists
                // from this result alone.
                bool exists = File.Exists(fullPath) || Directory.Exists(fullPath);
                Log?.Invoke($"Exists: result = {exists}");
                return Task.FromResult<(bool Exists, string? Err)>((exists, null));
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Exists: cancelled");
                return Task.FromResult<(bool Exists, string? Err)>((false, CANCELLED));
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Exists: exception - {ex}");
                return Task.FromResult<(bool Exists, string? Err)>((false, ex.ToString()));
            }
        }

        /// <inheritdoc/>
        public override Task<(Dictionary<string, string> properties, string message)> Propfind(string path, CancellationToken ct = default)
        {
            try
            {
                var fullPath = GetFullPath(path);
                Log?.Invoke($"call Propfind for '{fullPath}'");
                ct.ThrowIfCancellationRequested();
                if (!File.Exists(fullPath) && !Directory.Exists(fullPath))
                {
                    Log?.Invoke("Propfind: file/directory not found");
                    return Task.FromResult<(Dictionary<string, string>? Properties, string? Err)>((null, "File/directory not found"));
                }

                // Both info objects are built on the same path; FileInfo.Exists is false for a
                // directory, so each ternary below falls back to the DirectoryInfo values in that
                // case.
                var fileInfo = new FileInfo(fullPath);
                var dirInfo = new DirectoryInfo(fullPath);

                // All values are strings. Dates use DateTime.ToString(), so their format follows
                // the current culture and they are in local time. Directories report Size "0".
                var properties = new Dictionary<string, string>
                {
                    { "Name", Path.GetFileName(fullPath) },
                    { "FullPath", fullPath },
                    { "Size", fileInfo.Exists ? fileInfo.Length.ToString() : "0" },
                    { "CreatedAt", fileInfo.Exists ? fileInfo.CreationTime.ToString() : dirInfo.CreationTime.ToString() },
                    { "ModifiedAt", fileInfo.Exists ? fileInfo.LastWriteTime.ToString() : dirInfo.LastWriteTime.ToString() },
                    { "IsDirectory", Directory.Exists(fullPath).ToString() },
                    { "Attributes", fileInfo.Exists ? fileInfo.Attributes.ToString() : dirInfo.Attributes.ToString() }
                };

                return Task.FromResult<(Dictionary<string, string>? Properties, string? Err)>((properties, null));
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Propfind: cancelled");
                return Task.FromResult<(Dictionary<string, string>? Properties, string? Err)>((null, CANCELLED));
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Propfind: exception - {ex}");
                return Task.FromResult<(Dictionary<string, string>? Properties, string? Err)>((null, ex.ToString()));
            }
        }

        /// <inheritdoc/>
        public override Task<(List<(int, string, ulong, DateTime)>? entries, string? message)> List(string dir, CancellationToken ct = default)
        {
            try
            {
                var fullDir = GetFullPath(dir);
                Log?.Invoke($"call List for '{fullDir}'");
                ct.ThrowIfCancellationRequested();
                // A missing directory, or a path that names a file, is reported as an error string
                // rather than as an empty list.
                if (!Directory.Exists(fullDir))
                {
                    var error = $"List: directory not found - {fullDir}";
                    Log?.Invoke(error);
                    return Task.FromResult<(List<(int Type, string Name, ulong Size, DateTime ModTime)>? Items, string? Err)>((null, error));
                }

                var items = new List<(int Type, string Name, ulong Size, DateTime ModTime)>();
                var dirInfo = new DirectoryInfo(fullDir);

                // Directories
                foreach (var dir2 in dirInfo.GetDirectories())
                {
                    items.Add((
                        Type: 1,
                        Name: dir2.Name,
                        Size: 0,
                        ModTime: dir2.LastWriteTime
                    ));
                }

                // Files
                foreach (var file in dirInfo.GetFiles())
                {
                    items.Add((
                        Type: 0,
                        Name: file.Name,
                        Size: (ulong)file.Length,
                        ModTime: file.LastWriteTime
                    ));
                }

                Log?.Invoke($"List: found {items.Count} items");
                return Task.FromResult<(List<(int Type, string Name, ulong Size, DateTime ModTime)>? Items, string? Err)>((items, null));
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("List: cancelled");
                return Task.FromResult<(List<(int Type, string Name, ulong Size, DateTime ModTime)>? Items, string? Err)>((null, CANCELLED));
            }
            catch (Exception ex)
            {
                Log?.Invoke($"List: exception - {ex}");
                return Task.FromResult<(List<(int Type, string Name, ulong Size, DateTime ModTime)>? Items, string? Err)>((null, ex.ToString()));
            }
        }

        /// <inheritdoc/>
        public override Task<string?> Move(string src, string dst, Action<double>? onProgress, CancellationToken ct = default)
        {
            try
            {
                var fullSrc = GetFullPath(src);
                var fullDst = GetFullPath(dst);
                Log?.Invoke($"call Move '{fullSrc}' -> '{fullDst}'");
                ct.ThrowIfCancellationRequested();

                // Progress is reported only as 0.0 before the move and 1.0 after it, because a
                // single File.Move or Directory.Move call gives no intermediate progress.
                if (onProgress != null)
                {
                    onProgress(0.0);
                }

                // Ensure destination directory exists
                var dstDir = Path.GetDirectoryName(fullDst);
                if (!Directory.Exists(dstDir))
                {
                    Directory.CreateDirectory(dstDir!);
                }

                if (File.Exists(fullSrc))
                {
                    // File.Move with two arguments throws if the destination already exists; that
                    // exception is returned as the error string, and nothing is overwritten.
                    File.Move(fullSrc, fullDst);
                }
                else if (Directory.Exists(fullSrc))
                {
                    Directory.Move(fullSrc, fullDst);
                }
                else
                {
                    var error = $"Move: source not found - {fullSrc}";
                    Log?.Invoke(error);
                    return Task.FromResult<string?>(error);
                }

                if (onProgress != null)
                {
                    onProgress(1.0);
                }

                Log?.Invoke("Move: success");
                return Task.FromResult<string?>(null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Move: cancelled");
                return Task.FromResult<string?>(CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Move: exception - {ex}");
                return Task.FromResult<string?>(ex.ToString());
            }
        }

        /// <inheritdoc/>
        public override Task<string?> Delete(ICollection<string> srcs, CancellationToken ct = default)
        {
            Log?.Invoke($"call Delete for {srcs.Count} paths");
            try
            {
                // Paths are handled one at a time. A cancel or an exception stops the loop, and
                // items already deleted stay deleted.
                foreach (var src in srcs)
                {
                    // Cancellation is checked only between items, never inside a single recursive
                    // directory delete.
                    ct.ThrowIfCancellationRequested();

                    var fullSrc = GetFullPath(src);
                    if (File.Exists(fullSrc))
                    {
                        File.Delete(fullSrc);
                        Log?.Invoke($"Delete: deleted file {fullSrc}");
                    }
                    else if (Directory.Exists(fullSrc))
                    {
                        // Recursive deletion (cannot be cancelled mid-way easily, but we check per item)
                        Directory.Delete(fullSrc, true);
                        Log?.Invoke($"Delete: deleted directory {fullSrc}");
                    }
                    else
                    {
                        // A missing path is only logged and skipped, so deleting already-gone
                        // paths still returns success.
                        Log?.Invoke($"Delete: path not found {fullSrc}");
                    }
                }

                Log?.Invoke("Delete: success");
                return Task.FromResult<string?>(null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Delete: cancelled");
                return Task.FromResult<string?>(CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Delete: exception - {ex}");
                return Task.FromResult<string?>(ex.ToString());
            }
        }

        /// <inheritdoc/>
        public override (string? link, string message) GetLink(string src, TimeSpan duration)
        {
            try
            {
                // The returned link is the absolute local path itself, so duration has no effect.
                // Only files are accepted, and a directory gets the not-found error.
                var fullSrc = GetFullPath(src);
                Log?.Invoke($"call GetLink for '{fullSrc}'");
                if (!File.Exists(fullSrc))
                {
                    var error = $"GetLink: file not found - {fullSrc}";
                    Log?.Invoke(error);
                    return (null, error);
                }

                Log?.Invoke($"GetLink: generated local file path - {fullSrc}");
                return (fullSrc, null);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"GetLink: exception - {ex}");
                return (null, ex.ToString());
            }
        }

        /// <inheritdoc/>
        public override async Task<string?> Copy(Stream localSrc, string dst, Action<double>? onProgress, CancellationToken ct = default)
        {
            try
            {
                var fullDst = GetFullPath(dst);
                Log?.Invoke($"call Copy stream -> '{fullDst}'");
                // Ensure directory exists
                var dstDir = Path.GetDirectoryName(fullDst);
                if (!Directory.Exists(dstDir))
                {
                    Directory.CreateDirectory(dstDir!);
                }

                // File.Create truncates an existing file, so the destination is always replaced
                // entirely by the stream's contents.
                using (var fileStream = File.Create(fullDst))
                {
                    // Non-seekable streams give -1, and then only the 0.0 and 1.0 progress calls
                    // are made. For a seekable 200000-byte source, the reads of 81920, 81920 and
                    // 36160 bytes report 0.4096, 0.8192 and 1.0.
                    var totalBytes = localSrc.CanSeek ? localSrc.Length : -1;
                    var buffer = new byte[81920];
                    var totalBytesRead = 0L;

                    if (onProgress != null)
                    {
                        onProgress(0.0);
                    }

                    int bytesRead;
                    while ((bytesRead = await localSrc.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        ct.ThrowIfCancellationRequested();

                        await fileStream.WriteAsync(buffer, 0, bytesRead, ct);
                        totalBytesRead += bytesRead;

                        // The > 0 guard also skips progress for a seekable but empty stream, which
                        // avoids dividing by zero.
                        if (totalBytes > 0)
                        {
                            var progress = (double)totalBytesRead / totalBytes;
                            // Math.Min keeps progress at or below 1.0 even if more bytes arrive
                            // than Length reported at the start.
                            onProgress?.Invoke(Math.Min(progress, 1.0));
                        }
                    }

                    // Sent even when the stream was empty or non-seekable, so listeners always see
                    // completion.
                    onProgress?.Invoke(1.0);
                    Log?.Invoke("Copy: success");
                    return null;
                }
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Copy: cancelled");
                return CANCELLED;
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Copy: exception - {ex}");
                return ex.ToString();
            }
        }

        /// <inheritdoc/>
        public override async Task<string?> Copy(string src, Stream localDst, Action<double>? onProgress, CancellationToken ct = default)
        {
            try
            {
                // The caller's stream is written but never disposed, so the caller keeps ownership
                // of localDst and must flush or close it.
                var fullSrc = GetFullPath(src);
                Log?.Invoke($"call Copy '{fullSrc}' -> stream");
                if (!File.Exists(fullSrc))
                {
                    var error = $"Copy: source file not found - {fullSrc}";
                    Log?.Invoke(error);
                    return error;
                }

                using (var fileStream = File.OpenRead(fullSrc))
                {
                    // An empty file makes the first read return 0, so the loop and its division by
                    // totalBytes never run, and only 0.0 and 1.0 are reported.
                    var totalBytes = fileStream.Length;
                    var buffer = new byte[81920];
                    var totalBytesRead = 0L;

                    if (onProgress != null)
                    {
                        onProgress(0.0);
                    }

                    int bytesRead;
                    while ((bytesRead = await fileStream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        // The token is also passed to ReadAsync and WriteAsync, so cancellation
                        // can surface there too; either way it ends up in the
                        // OperationCanceledException catch.
                        ct.ThrowIfCancellationRequested();

                        await localDst.WriteAsync(buffer, 0, bytesRead, ct);
                        totalBytesRead += bytesRead;

                        var progress = (double)totalBytesRead / totalBytes;
                        onProgress?.Invoke(Math.Min(progress, 1.0));
                    }

                    onProgress?.Invoke(1.0);
                    Log?.Invoke("Copy: success");
                    return null;
                }
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("Copy: cancelled");
                return CANCELLED;
            }
            catch (Exception ex)
            {
                Log?.Invoke($"Copy: exception - {ex}");
                return ex.ToString();
            }
        }

        /// <inheritdoc/>
        public override Task<string?> CreateDirectory(string path, CancellationToken ct = default)
        {
            try
            {
                var fullPath = GetFullPath(path);
                Log?.Invoke($"call CreateDirectory for '{fullPath}'");
                ct.ThrowIfCancellationRequested();

                // An existing directory counts as success, so the call can be repeated safely.
                // Directory.CreateDirectory below also creates any missing parent folders.
                if (Directory.Exists(fullPath))
                {
                    Log?.Invoke("CreateDirectory: directory already exists");
                    return Task.FromResult<string?>(null);
                }

                Directory.CreateDirectory(fullPath);
                Log?.Invoke("CreateDirectory: success");
                return Task.FromResult<string?>(null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("CreateDirectory: cancelled");
                return Task.FromResult<string?>(CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"CreateDirectory: exception - {ex}");
                return Task.FromResult<string?>(ex.ToString());
            }
        }

        /// <inheritdoc/>
        public override Task<string?> DeleteDirectory(string path, CancellationToken ct = default)
        {
            try
            {
                var fullPath = GetFullPath(path);
                Log?.Invoke($"call DeleteDirectory for '{fullPath}'");
                ct.ThrowIfCancellationRequested();

                // A missing directory is treated as success. A path naming a file also takes this
                // branch, so the file is left untouched.
                if (!Directory.Exists(fullPath))
                {
                    Log?.Invoke("DeleteDirectory: directory not found");
                    return Task.FromResult<string?>(null);
                }

                // Deletes recursively. An empty path or "/" resolves to the root itself, so this
                // call would remove the whole storage root.
                Directory.Delete(fullPath, true);
                Log?.Invoke("DeleteDirectory: success");
                return Task.FromResult<string?>(null);
            }
            catch (OperationCanceledException)
            {
                Log?.Invoke("DeleteDirectory: cancelled");
                return Task.FromResult<string?>(CANCELLED);
            }
            catch (Exception ex)
            {
                Log?.Invoke($"DeleteDirectory: exception - {ex}");
                return Task.FromResult<string?>(ex.ToString());
            }
        }

        // ==========================================
        //              Private Helpers
        // ==========================================

        private string GetFullPath(string path)
        {
            // Empty and "/" both mean the root, and they return it before the containment check
            // below.
            if (string.IsNullOrEmpty(path) || path == "/")
            {
                return BasePath;
            }

            // Strip leading slash/backslash
            var cleanPath = path.TrimStart('/', '\\');
            // GetFullPath collapses "." and ".." segments. With BasePath "/data/store", "/a/b.txt"
            // becomes "/data/store/a/b.txt", while "../x" becomes "/data/x".
            var combined = Path.GetFullPath(Path.Combine(BasePath, cleanPath));

            // The trailing separator makes the prefix test match whole folder names only:
            // "/data/store2/x" starts with "/data/store" but not with "/data/store/", so it is
            // rejected.
            var baseWithSeparator = Path.EndsInDirectorySeparator(BasePath)
                ? BasePath
                : BasePath + Path.DirectorySeparatorChar;
            // The equality branch admits paths that resolve back to the root itself, such as
            // "a/..". The comparison is ordinal, so any case difference against BasePath fails the
            // check.
            if (!string.Equals(combined, BasePath, StringComparison.Ordinal) &&
                !combined.StartsWith(baseWithSeparator, StringComparison.Ordinal))
            {
                // Callers do not catch this separately; each one's generic catch returns it as an
                // error string.
                throw new UnauthorizedAccessException($"Path '{path}' is outside the storage root");
            }

            return combined;
        }
    }
}
