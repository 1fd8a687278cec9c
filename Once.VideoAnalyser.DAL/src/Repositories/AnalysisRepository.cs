/*
 * Keeps video analyses in an in-memory list that is backed either by a local project directory or
 * by a StorageInterface, and writes changes back in the background. GetAll reads a summary of
 * every .xml, .xml.gz or .shrd entry on its first call, and GetById later swaps a summary for the
 * fully loaded analysis. AddOrUpdate and MoveToTrash only record pending changes. SaveAll turns
 * the recorded saves into queue entries and performs the trash moves. A loop started by the
 * constructor takes one queue entry per interval and saves it, and the finalizer cancels that
 * loop.
 */
using System.IO.Compression;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.DAL.AnalysisRW;
using Once.VideoAnalyser.Infrastructure.Repositories;
using Once.VideoAnalyser.Infrastructure.Resources;
using StorageInterfaces;

namespace Once.VideoAnalyser.DAL.Repositories;

public class AnalysisRepository : IAnalysisRepository {
    /// <summary>
    /// Holds summaries from GetAll or full analyses from GetById and AddOrUpdate. While it is
    /// empty, GetAll treats the repository as not yet loaded and reads the directory again.
    /// </summary>
    private readonly List<DBVideoAnalysis> analyses;
    private readonly CancellationTokenSource cts = new();
    /// <summary>
    /// Used as a set, since every value is 1: it marks ids whose list entry is fully loaded or was
    /// added through AddOrUpdate, so GetById returns those entries without reloading them.
    /// </summary>
    private readonly Dictionary<string, int> cache;
    /// <summary>
    /// Ids changed or trashed since the last SaveAll, which empties both.
    /// </summary>
    private readonly Dictionary<string, int> cacheUnsavedAnalyses, cacheDeletedAnalyses;
    private readonly string Name, ProjDirPath, Extension;
    private readonly StorageInterface? Storage;
    /// <summary>
    /// Static, so every repository in the process shares it, keyed by full path. Only the storage
    /// branch for .xml and .xml.gz uses it, to skip uploads whose bytes are identical.
    /// </summary>
    private static readonly Dictionary<string, byte[]> HashDict = new(); //remembers the hash of saved analysis

    /// <summary>
    /// Starts the background save loop, which pauses saveFreqSeconds between queue checks. With no
    /// storage, it also creates the project and trash folders at once.
    /// </summary>
    public AnalysisRepository(string name, string projDirPath, StorageInterface? storage = null, string? extension = null, double saveFreqSeconds = 4) {
        Name = name;
        ProjDirPath = projDirPath;
        Storage = storage;
        Extension = extension!;
        analyses = [];
        cache = new Dictionary<string, int>();
        cacheUnsavedAnalyses = new Dictionary<string, int>();
        cacheDeletedAnalyses = new Dictionary<string, int>();

        //init
        if (Storage == null) {
            // Example files are copied only into a project directory that did not exist before
            // this run, so existing work is never overwritten, and a failed copy is ignored.
            var createExamples = true;
            if (Directory.Exists(ProjDirPath))
                createExamples = false;
            Directory.CreateDirectory(ProjDirPath);
            Directory.CreateDirectory(GetProjectsTrashDirectoryPath());
            Extension ??= "xml";
            //initialize app xml data files from resources
            if (Extension == "xml" && createExamples)
                foreach (var resPath in ResourceManager.GetDefaultXmlProjects("analysis_*.xml"))
                    try {
                        File.Copy(resPath, Path.Join(ProjDirPath, Path.GetFileName(resPath)), true);
                    }
                    catch { }
        }
        else {
            // Storage-backed repositories default to the sharded format, while local ones default
            // to "xml".
            Extension ??= "shrd";
        }

        //start loop:
        _ = Task.Run(async () => { await SaveQueueLoop(saveFreqSeconds, cts.Token); });
    }
    /// <summary>
    /// Returns an empty string on success or the first non-empty error from storage. It connects
    /// first, then creates the project folder and its trash folder if they are missing; with no
    /// storage, the constructor has already done this.
    /// </summary>
    public async Task<string> Connect(CancellationToken ct = default) {
        if (Storage == null) return string.Empty;
        var info = await Storage.Connect(ct);
        if (!string.IsNullOrEmpty(info)) return info;
        var (exists, info1) = await Storage.Exists(ProjDirPath, ct);
        info = info1;
        if (!string.IsNullOrEmpty(info)) return info;
        if (!exists) {
            info = await Storage.CreateDirectory(ProjDirPath, ct);
            if (!string.IsNullOrEmpty(info)) return info;
        }
        (exists, var info2) = await Storage.Exists(GetProjectsTrashDirectoryPath(), ct);
        info = info2;
        if (!string.IsNullOrEmpty(info)) return info;
        if (!exists) {
            info = await Storage.CreateDirectory(GetProjectsTrashDirectoryPath(), ct);
            if (!string.IsNullOrEmpty(info)) return info;
        }

        return string.Empty;
    }
    public string GetName() => Name;
    public string GetStorageInfo() => Storage == null ? "N/A" : Storage.InfoToShow();
    /// <summary>
    /// Reads storage only while the list is empty and otherwise replays the list. A listing error
    /// throws. Entries are loaded with loadAllData false, so only summaries are kept.
    /// </summary>
    public async IAsyncEnumerable<DBVideoAnalysis> GetAll([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default) {
        if (analyses.Count == 0) {
            List<string> analysisPaths;
            if (Storage == null) {
                analysisPaths = [.. Directory.EnumerateFiles(ProjDirPath)];
            }
            else {
                analysisPaths = [];
                var (lst, err) = await Storage.List(ProjDirPath, ct);
                if (!string.IsNullOrEmpty(err))
                    throw new Exception("AnalysisRepository.GetAll: " + err);
                // Item2 of each listing entry is used as the entry name under ProjDirPath.
                foreach (var item in lst)
                    analysisPaths.Add($"{ProjDirPath}/{item.Item2}");
            }
            //load data (sharded analyses are folders named <id>.shrd, which Load reads with LoadSharded):
            analysisPaths = [.. analysisPaths.Where(p => p.EndsWith(".xml") || p.EndsWith(".xml.gz") || p.EndsWith(".shrd"))];
            // Each parallel load writes to its own slot, so no locking is needed and results keep
            // the listing order.
            var results = new (string id, DBVideoAnalysis? analysis)[analysisPaths.Count];
            // Runs at most 16 loads at once, and nothing is yielded until every load has finished.
            await Parallel.ForEachAsync(analysisPaths.Select(static (path, i) => (path, i)), new ParallelOptions { MaxDegreeOfParallelism = 16, CancellationToken = ct }, async (item, _) => {
                var analysis = await Load(item.path, false, ct);
                results[item.i] = (item.path, analysis);
            });

            foreach (var (path, analysis) in results) {
                // Load returns null on any failure, so an unreadable entry is only logged and
                // never enters the list.
                if (analysis == null) {
                    DatabaseContext.Log?.Invoke("-skipping analysis '" + path + "' with loadAllData==false");
                    continue;
                }

                //remember loaded analysis:
                lock (analyses)
                    analyses.Add(analysis);

                yield return analysis;
            }
        }
        else {
            foreach (var analysis in analyses)
                yield return analysis;
        }
    }
    /// <summary>
    /// Depends on GetAll having filled the list: an id that is not in the list returns null without
    /// touching storage.
    /// </summary>
    public async Task<DBVideoAnalysis?> GetById(string id, CancellationToken ct = default) {
        if (cache.ContainsKey(id)) {
            return analyses.FirstOrDefault((a) => { return a.Id == id; });
        }

        var i = analyses.FindIndex((a) => a != null && a.Id == id);
        if (i < 0) {
            DatabaseContext.Log?.Invoke($"-failed to find analysis {id} (FindIndex returned {i})");
            return null;
        }

        // Reloads from the path the summary was read from, so the format follows the file's own
        // extension rather than Extension.
        var analysis = await Load(analyses[i] == null ? $"{ProjDirPath}/{id}.{Extension}" : analyses[i]!.FilePath!, true, ct);
        lock (analyses)
            analyses[i] = analysis ?? analyses[i];
        // Load returns null on failure, which leaves the summary in the list slot. Because cache
        // is not set, the next call tries again.
        if (analysis == null) {
            DatabaseContext.Log?.Invoke("-failed to load analysis " + id + " with loadAllData==true");
            return null;
        }

        // Later calls for this id return the list entry directly.
        cache[id] = 1;
        return analyses[i];
    }
    /// <summary>
    /// Without storage, any path is parsed as plain XML by LoadAnalysisFromLocalFile. With storage,
    /// .xml and .xml.gz entries are downloaded whole into memory and parsed, and every other path
    /// is read as a sharded folder. Every exception is logged and turned into null. FilePath is set
    /// so GetById can reload from the same place.
    /// </summary>
    private async Task<DBVideoAnalysis?> Load(string path, bool loadAllData = true, CancellationToken ct = default) {
        if (Storage == null)
            return LoadAnalysisFromLocalFile(path, loadAllData);

        try {
            DBVideoAnalysis? analysis;
            if (path.EndsWith(".xml") || path.EndsWith(".xml.gz")) {
                using var stream = new MemoryStream();
                var info = await Storage.Copy(path, stream, (p) => { DatabaseContext.Log?.Invoke("AnalysisRepository.Load progress: " + p.ToString()); }, ct);
                if (!string.IsNullOrEmpty(info))
                    throw new Exception("AnalysisRepository.Load.Storage.Copy error: " + info);
                // Copy leaves the position at the end of the data, so the stream is rewound before
                // parsing.
                stream.Seek(0, SeekOrigin.Begin);

                if (path.EndsWith(".xml")) {
                    analysis = AnalysisRW.AnalysisRW.Load(stream, loadAllData);
                }
                else {
                    using var zipStream = new GZipStream(stream, CompressionMode.Decompress);
                    analysis = AnalysisRW.AnalysisRW.Load(zipStream, loadAllData);
                }
                if (analysis != null)
                    analysis.FilePath = path;
            }
            else {
                (analysis, string? info) = await AnalysisRW.AnalysisRW.LoadSharded(Storage, path, (p) => { }, loadAllData, ct);
                if (info != null)
                    throw new Exception("AnalysisRepository.Load.LoadSharded error: " + info);
                if (analysis != null)
                    analysis.FilePath = path;
            }

            DatabaseContext.Log?.Invoke("AnalysisRepository.Load '" + path + "' - SUCCESS:\n");
            return analysis;
        }
        catch (Exception ex) {
            DatabaseContext.Log?.Invoke("AnalysisRepository.Load '" + path + "' - FAILURE:\n" + ex.ToString());
            return null;
        }
    }
    /// <summary>
    /// Returns true after a write or an unchanged skip, and false after any failure. Without
    /// storage, the format is always plain uncompressed XML, whatever the path's extension.
    /// </summary>
    private async Task<bool> Save(DBVideoAnalysis analysis, string path, CancellationToken ct = default) {
        if (Storage == null)
            return SaveAnalysisToLocalFile(analysis, path);

        try {
            if (path.EndsWith(".xml") || path.EndsWith(".xml.gz")) {
                using var memoryStream = new MemoryStream();
                AnalysisRW.AnalysisRW.Save(memoryStream, analysis);
                await memoryStream.FlushAsync(ct);
                memoryStream.Seek(0, SeekOrigin.Begin);

                var uploadStream = memoryStream;
                // The gzip stream must be disposed before the rewind so its footer is written, and
                // leaveOpen keeps uploadStream usable afterwards.
                if (path.EndsWith(".xml.gz")) {
                    uploadStream = new MemoryStream();
                    using (var gzipStream = new GZipStream(uploadStream, CompressionLevel.Optimal, leaveOpen: true))
                        await memoryStream.CopyToAsync(gzipStream, ct);
                    uploadStream.Seek(0, SeekOrigin.Begin);
                }

                //check if file is even different from the last version we saved (or maybe something else saved to the same path):
                var hash = MD5.HashData(uploadStream); //https://stackoverflow.com/questions/10520048/calculate-md5-checksum-for-a-file#10521109
                // Hashing reads uploadStream to its end, which is why it is rewound before the
                // upload.
                if (HashDict.TryGetValue(path, out var oldHash) && hash.SequenceEqual(oldHash)) {
                    DatabaseContext.Log?.Invoke("AnalysisRepository.Save progress: skip (no change)");
                    return true;
                }
                uploadStream.Seek(0, SeekOrigin.Begin);

                //save:
                var info = await Storage.Copy(uploadStream, path, (p) => { DatabaseContext.Log?.Invoke("AnalysisRepository.Save progress: " + p.ToString()); }, ct);
                if (!string.IsNullOrEmpty(info))
                    throw new Exception("AnalysisRepository.Save.Storage.Copy error: " + info);

                // Recorded only after a successful upload, so a failed upload is never skipped on
                // the next attempt.
                HashDict[path] = hash;
            }
            else {
                // Sharded saves are never hashed, so each one is written in full.
                var info = await AnalysisRW.AnalysisRW.SaveSharded(analysis, Storage, path, (p) => { }, ct);
                if (info != null)
                    throw new Exception("AnalysisRepository.Save.SaveSharded error: " + info);
            }

            DatabaseContext.Log?.Invoke("AnalysisRepository.Save '" + path + "' - SUCCESS");
            return true;
        }
        catch (Exception ex) {
            DatabaseContext.Log?.Invoke("AnalysisRepository.Save '" + path + "' - FAILURE:\n" + ex.ToString());
            return false;
        }
    }
    /// <summary>
    /// Saves at most one path per interval, so with the 4 second default, three queued paths take
    /// about 12 seconds plus save time. Once the token is cancelled, Task.Delay throws
    /// OperationCanceledException, which ends the loop task.
    /// </summary>
    private async Task SaveQueueLoop(double saveFreqSeconds, CancellationToken ct = default) {
        while (!ct.IsCancellationRequested) {
            if (SaveQueue.TryDequeue(out var kv)) {
                //saving is slow, so during each save, we sometimes skip the next items because they're the same as the one we're currently saving
                while (true) {
                    // Only neighbouring entries with the same path are merged. For a queue A1, A2,
                    // B, A3, A2 is dropped and A1 is saved, then B is saved on the next pass and
                    // A3 on the one after.
                    if (!SaveQueue.TryPeek(out var kv2) || kv2.path != kv.path)
                        break;
                    SaveQueue.TryDequeue(out _);
                }

                await Save(kv.analysis, kv.path, ct);
            }
            // The pause also runs when the queue was empty, so it is the gap between checks.
            await Task.Delay(TimeSpan.FromSeconds(saveFreqSeconds), ct);
        }
    }
    //https://stackoverflow.com/questions/70056146/remove-disposable-task-from-background-job-queue
    //https://learn.microsoft.com/en-us/aspnet/core/fundamentals/host/hosted-services
    private readonly ConcurrentQueue<(DBVideoAnalysis analysis, string path)> SaveQueue = new();

    /// <summary>
    /// async void means the caller cannot await this method. A listing that fails is logged, and
    /// the repository then stays as it was.
    /// </summary>
    public async void AddOrUpdate(DBVideoAnalysis analysis) {
        //make sure we loaded all analysis, because we're using a temporary list here:
        try {
            // Filling the list first matters because adding to an empty list would make GetAll
            // treat the repository as loaded and never read the directory.
            await foreach (var _ in GetAll())
                ;
        }
        catch (Exception ex) {
            DatabaseContext.Log?.Invoke($"-failed to add or update analysis {analysis.Id}: {ex.Message}");
            return;
        }

        // Matching is by Id. A new analysis is appended and marked in cache, while an existing
        // slot is replaced without touching cache.
        var index = analyses.FindIndex((a) => a.Id == analysis.Id);
        if (index == -1) {
            analyses.Add(analysis);
            cache[analysis.Id] = 1;
        }
        else {
            analyses[index] = analysis;
        }

        if (!cacheUnsavedAnalyses.ContainsKey(analysis.Id))
            cacheUnsavedAnalyses[analysis.Id] = 1;
    }
    /// <summary>
    /// Changes nothing in storage until SaveAll runs. Dictionary.Add throws if the same id is
    /// trashed twice before SaveAll clears the set.
    /// </summary>
    public void MoveToTrash(DBVideoAnalysis analysis) {
        analyses.Remove(analysis);
        cacheDeletedAnalyses.Add(analysis.Id, 1);
    }
    /// <summary>
    /// Queues saves instead of writing them, so they run later on the background loop. Each path is
    /// rebuilt from ProjDirPath, Id and Extension rather than from FilePath. Ids whose analysis has
    /// since left the list are dropped.
    /// </summary>
    public void SaveAll() {
        System.Diagnostics.Trace.WriteLine("AnalysisRepository.Save - starting");
        foreach (var kv in cacheUnsavedAnalyses.ToList()) {
            var analysisId = kv.Key;
            var analysis = analyses.Where((a) => a.Id == analysisId).FirstOrDefault();
            if (analysis != null) {
                var path = $"{ProjDirPath}/{analysis.Id}.{Extension}";
                SaveQueue.Enqueue((analysis, path));
            }
        }
        cacheUnsavedAnalyses.Clear();

        // Locally, a file is moved only if it exists, and the move runs synchronously, overwriting
        // any copy already in the trash. With storage, each move runs unawaited, and a failure is
        // only logged.
        foreach (var kv in cacheDeletedAnalyses) {
            var id = kv.Key;
            var filenameOrigin = $"{ProjDirPath}/{id}.{Extension}";
            var filenameTrash = $"{GetProjectsTrashDirectoryPath()}/{id}.{Extension}";
            if (Storage == null) {
                if (File.Exists(filenameOrigin)) {
                    Directory.CreateDirectory(GetProjectsTrashDirectoryPath());
                    File.Move(filenameOrigin, filenameTrash, true);
                }
            }
            else {
                _ = Task.Run(async () => {
                    var info = await Storage.Move(filenameOrigin, filenameTrash, (p) => { });
                    if (!string.IsNullOrEmpty(info))
                        DatabaseContext.Log?.Invoke("AnalysisRepository.SaveAll, move to trash dir failed: " + info);
                });
            }
        }
        cacheDeletedAnalyses.Clear();
        System.Diagnostics.Trace.WriteLine("AnalysisRepository.Save - done");
    }
    private string GetProjectsTrashDirectoryPath() => ProjDirPath + "/trash";
    /// <summary>
    /// Adds the newest link as the first line of a text file in the app data directory, creating
    /// the file if it is missing. Errors are only traced.
    /// </summary>
    public void SaveGeneratedLink(string newLink) {
        System.Diagnostics.Trace.WriteLine("save generated link - begin");
        var appDir = new ResourceManager().GetDataDirectory();
        var cloudShareLinksFilePath = Path.Join(appDir, "cloud_share_links.txt");
        if (!string.IsNullOrEmpty(cloudShareLinksFilePath)) {
            try {
                var lines = new List<string>();
                if (File.Exists(cloudShareLinksFilePath)) {
                    lines.AddRange(File.ReadAllLines(cloudShareLinksFilePath));
                }
                lines.Insert(0, newLink);
                File.WriteAllLines(cloudShareLinksFilePath, lines);
            }
            catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine("error: " + ex.Message);
            }
        }
    }
    public DBVideoAnalysis? ConvertFromLocalFile(string filepath)
        => DatabaseContext.ConvertVideoAnalysis(filepath);
    /// <summary>
    /// Serializes the whole analysis into memory before one write, and holds DatabaseContext.Lock
    /// throughout, releasing it in finally even on failure.
    /// </summary>
    public bool SaveAnalysisToLocalFile(DBVideoAnalysis analysis, string filepath) {
        DatabaseContext.Lock.Wait();
        try {
            using var stream = new MemoryStream();
            AnalysisRW.AnalysisRW.Save(stream, analysis);
            stream.Flush();

            File.WriteAllBytes(filepath, stream.ToArray());
        }
        catch (Exception ex) {
            DatabaseContext.Log?.Invoke("AnalysisRepository.SaveAnalysisToFile '" + filepath + "' - FAILURE:\n" + ex.ToString());
            return false;
        }
        finally {
            DatabaseContext.Lock.Release();
        }

        DatabaseContext.Log?.Invoke("AnalysisRepository.SaveAnalysisToFile '" + filepath + "' - SUCCESS");
        return true;
    }
    public DBVideoAnalysis? LoadAnalysisFromLocalFile(string filepath, bool loadAllData = true) {
        DatabaseContext.Lock.Wait();
        try {
            // ReadAllText drops any byte order mark, and Encoding.UTF8.GetBytes adds none, so the
            // parser gets the text without one.
            var utf8_string = File.ReadAllText(filepath, System.Text.Encoding.UTF8);
            using var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(utf8_string));
            using var reader = new StreamReader(stream);

            DBVideoAnalysis? analysis = AnalysisRW.AnalysisRW.Load(reader.BaseStream, loadAllData);
            if (analysis != null)
                analysis.FilePath = filepath;

            DatabaseContext.Log?.Invoke("AnalysisRepository.LoadAnalysisFromFile '" + filepath + "' - SUCCESS");
            return analysis;
        }
        catch (Exception ex) {
            DatabaseContext.Log?.Invoke("AnalysisRepository.LoadAnalysisFromFile '" + filepath + "' - FAILURE:\n" + ex.ToString());
            return null;
        }
        finally {
            DatabaseContext.Lock.Release();
        }
    }
    /// <summary>
    /// Cancels the token that SaveQueueLoop checks, so the loop stops.
    /// </summary>
    ~AnalysisRepository() => cts.Cancel();
}
