using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Once.CoachBoard.Infrastructure.DatabaseModels;
using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.CoachBoard.DAL.Repositories
{
    public class TrainingRepository
    {
        private readonly List<DBTraining> trainings;

        public List<DBTraining> Trainings => this.trainings;

        /// <summary>
        /// Guards the mutable state shared by the background saves and the load workers.
        /// </summary>
        private readonly object stateLock = new object();
        private readonly Dictionary<string, int> cache;

        private readonly Dictionary<DBTraining, int> cacheUnsavedTrainings;

        private readonly Dictionary<string, int> cacheDeletedTrainings;

        private readonly Action<string> log = default;

        public DatabaseContext DatabaseContext { get; private set; }

        public event Action<DBTraining, byte[]> TrainingSerialized;

        /// <summary>
        /// Write gate per file path, shared by all repository instances.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> writeGates =
            new(StringComparer.OrdinalIgnoreCase);

        private const int MaxFileLockWaits = 5;

        public TrainingRepository(Action<string> writeToLog = null)
        {
            this.DatabaseContext = new DatabaseContext(writeToLog);
            this.trainings = new List<DBTraining>();
            this.cache = new Dictionary<string, int>();
            this.cacheUnsavedTrainings = new Dictionary<DBTraining, int>();
            this.cacheDeletedTrainings = new Dictionary<string, int>();
            this.log = writeToLog ?? Console.WriteLine;
            if (!Directory.Exists(TrainingRepository.GetTrainingsDirectoryPath()))
            {
                Directory.CreateDirectory(TrainingRepository.GetTrainingsDirectoryPath());

                // The on-device Database is filled from the .xml projects shipped with
                // the app. Only when the directory is being created (first run, or after a
                // reset): the existing projects are never touched.
                if (!OperatingSystem.IsBrowser())
                {
                    var databasePath = Path.Join(ResourceManager.GetAppDirectory(),
                        "XmlDb", "coachboard");
                    if (!System.IO.Directory.Exists(databasePath))
                    {
                        databasePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(
                            ResourceManager.GetAppDirectory(), "..", "..", "..", "..", "XmlDb",
                            "coachboard"));
                    }

                    foreach (var coachBoardPath in Directory.GetFiles(databasePath, "*.xml"))
                    {
                        try
                        {
                            File.Copy(coachBoardPath,
                                Path.Join(TrainingRepository.GetTrainingsDirectoryPath(),
                                    Path.GetFileName(coachBoardPath)), true);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public DBTraining ImportTraining(string filepath)
        {
            try
            {
                using FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                return DatabaseContext.LoadFromStream(fs, true);
            }
            catch (Exception ex)
            {
                log($"Load training failed ({filepath}):\n{ex}");
            }

            return null;
        }

        public async Task<bool> ExportTraining(DBTraining training, string filepath, bool saveAllTacticalBoards = false)
        {
            return await SaveTrainingToPath(filepath, training, saveAllTacticalBoards);
        }

        public async IAsyncEnumerable<DBTraining> GetAll([EnumeratorCancellation] CancellationToken ct = default)
        {
            // Loading only happens while the list is empty; a directory with no .xml files stays
            // empty, so every later call scans the directory again.
            if (trainings.Count <= 0)
            {
                var paths = Directory
                    .EnumerateFiles(GetTrainingsDirectoryPath())
                    .Where(p => p.EndsWith(".xml"))
                    .ToList();

                // The loading itself goes through Parallel.ForEachAsync, so the
                // XML parses run on several threads. Collecting the results into
                // `trainings` happens afterwards on the caller's side: an async
                // iterator cannot yield return from inside the parallel body.
                var results = new DBTraining[paths.Count];
                // The body has no await, so each parse blocks a pool thread; at most 16 files are
                // read at once, and cancellation stops starting new ones but not a parse already
                // running.
                await System.Threading.Tasks.Parallel.ForEachAsync(
                    paths.Select((path, i) => (path, i)),
                    new System.Threading.Tasks.ParallelOptions
                    {
                        MaxDegreeOfParallelism = 16,
                        CancellationToken = ct
                    },
                    async (item, _) =>
                    {
                        // Each worker writes only its own slot, so no lock is needed here; order
                        // in `results` follows `paths`, not completion order, and a failed load
                        // leaves null, which is skipped below.
                        results[item.i] = LoadTrainingFromPath(item.path);
                    });

                List<DBTraining> loadedTrainings;
                lock (stateLock)
                {
                    // Another enumeration may have filled the list while these files were
                    // loading; its instances are kept and these are dropped.
                    if (trainings.Count <= 0)
                    {
                        trainings.AddRange(results.Where(x => x != null));
                    }
                    loadedTrainings = trainings.ToList();
                }

                foreach (var loaded in loadedTrainings)
                {
                    yield return loaded;
                }
            }
            else
            {
                List<DBTraining> snapshot;
                lock (stateLock)
                {
                    snapshot = trainings.ToList();
                }
                foreach (var trainingObject in snapshot)
                {
                    yield return trainingObject;
                }
            }
        }

        public async Task<DBTraining> GetById(string id)
        {
            string parent = GetTrainingsDirectoryPath();
            string filepath = $"{parent}/{id}.xml";
            // GetAll() only builds an async enumerator and never runs it here, so this test is
            // always true for the non-null part; the list must already have been filled by an
            // earlier enumeration.
            if (!string.IsNullOrEmpty(id) && GetAll() is not null && trainings.Count != 0)
            {
                // Once an id is in the cache, the in-memory instance is returned without reading
                // the file again.
                int index;
                lock (stateLock)
                {
                    if (cache.ContainsKey(id))
                    {
                        return trainings.FirstOrDefault(t => t?.Id == id);
                    }

                    index = trainings.FindIndex(t => t?.Id == id);
                }
                if (index < 0)
                {
                    Console.WriteLine("-failed to find training " + id + " (FindIndex returned -1)");
                    return null;
                }

                // The file is read outside the state lock; the result is only put
                // in place under the lock, if the training is still in the repository.
                DBTraining loaded = LoadTrainingFromPath(filepath);
                if (loaded == null)
                {
                    log("-failed to load training " + id + " with loadAllData==true");
                    return null;
                }

                lock (stateLock)
                {
                    // The index is looked up again under the lock because the list may have
                    // changed while the file was read; the earlier index cannot be reused.
                    int i = trainings.FindIndex(t => t?.Id == id);
                    if (i < 0)
                    {
                        log("-training " + id + " left the repository while it was loading");
                        return null;
                    }

                    // Replacing the instance means older references held by callers are no longer
                    // current, so MarkDirtyIfCurrent and the save paths will skip them.
                    trainings[i] = loaded;
                    cache[id] = 1;
                }
                return loaded;
            }

            return null;
        }

        public Task AddOrUpdate(DBTraining training)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // Enumerating to the end makes sure the files are loaded before the update,
                    // otherwise a later GetAll would see a non-empty list and never load the rest.
                    await foreach (var _ in GetAll())
                    {
                    }

                    lock (stateLock)
                    {
                        // Replace in place rather than append so the training keeps its position
                        // in the list.
                        int index = trainings.FindIndex(t => t is not null && t.Id == training.Id);
                        if (index == -1)
                        {
                            trainings.Add(training);
                        }
                        else
                        {
                            trainings.RemoveAt(index);
                            trainings.Insert(index, training);
                        }

                        cache[training.Id] = 1;
                        // A re-added id is no longer pending deletion.
                        cacheDeletedTrainings.Remove(training.Id);
                        // Keyed by instance, not by id: two instances with the same id can both be
                        // queued, and Save only writes the one still in the list.
                        cacheUnsavedTrainings[training] = 1;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    log("AddOrUpdate training failed: " + ex.Message);
                }
            });
        }

        public void Delete(DBTraining training)
        {
            try
            {
                lock (stateLock)
                {
                    trainings.Remove(training);
                    // Dictionary.Add throws if the same id is deleted twice before a Save; the
                    // catch below logs it, and the training is already out of the list by then.
                    cacheDeletedTrainings.Add(training.Id, 1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                log("Delete training failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the training as unsaved if this very instance is still held by the
        /// repository; returns false otherwise.
        /// </summary>
        public bool MarkDirtyIfCurrent(DBTraining training)
        {
            if (training == null)
            {
                return false;
            }

            lock (stateLock)
            {
                foreach (var trainingObject in trainings)
                {
                    if (ReferenceEquals(trainingObject, training))
                    {
                        cacheUnsavedTrainings[training] = 1;
                        return true;
                    }
                }
            }

            return false;
        }

        public async Task Save(bool saveAllTacticalBoards = true)
        {
            try
            {
                // Works on a snapshot taken and cleared under the lock, so entries added while the
                // saves are awaited stay for the next call.
                List<KeyValuePair<DBTraining, int>> unsavedSnapshot;
                lock (stateLock)
                {
                    unsavedSnapshot = cacheUnsavedTrainings.ToList();
                    // Failed writes are swallowed in SaveTrainingAsync, so their entries are cleared
                    // too and not retried.
                    cacheUnsavedTrainings.Clear();
                }

                foreach (var unsaved in unsavedSnapshot)
                {
                    // SaveTrainingAsync writes the instance only if it is still held by the
                    // repository.
                    await SaveTrainingAsync(unsaved.Key, saveAllTacticalBoards);
                }

                List<KeyValuePair<string, int>> deletedSnapshot;
                lock (stateLock)
                {
                    deletedSnapshot = cacheDeletedTrainings.ToList();
                }

                foreach (var deleted in deletedSnapshot)
                {
                    string trainingId = deleted.Key;

                    string parentPath = GetTrainingsDirectoryPath();
                    string filePath = $"{parentPath}/{trainingId}.xml";

                    string trashDirectoryPath = GetTrainingsTrashDirectoryPath();
                    string filenameTrash = $"{trashDirectoryPath}/{trainingId}.xml";
                    // A file that was never saved has nothing to move; the id is still dropped
                    // from the pending deletes.
                    if (File.Exists(filePath))
                    {
                        if (!Directory.Exists(trashDirectoryPath))
                        {
                            Directory.CreateDirectory(trashDirectoryPath);
                        }

                        // The move goes through the same per-path gate as the writes.
                        await WriteThroughGate<bool>(filePath, gatedPath =>
                        {
                            // An older copy of this id already in the trash is replaced.
                            File.Move(gatedPath, filenameTrash, true);
                            return true;
                        });
                    }
                }

                lock (stateLock)
                {
                    cacheDeletedTrainings.Clear();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                log("Save failed: " + ex.Message);
            }
        }

        public DBTraining LoadTrainingFromPath(string filepath, bool loadAllData = true)
        {
            log("LoadTraining\n");
            log($"-filepath: {filepath}\n");
            // wait a few times while the file is locked by another writer
            for (int waits = 0; waits < MaxFileLockWaits && IsFileLocked(filepath); waits++)
            {
                Thread.Sleep(100);
            }

            try
            {
                using FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                return DatabaseContext.LoadFromStream(fs, loadAllData);
            }
            catch (Exception ex)
            {
                log($"Load training failed ({filepath}):\n{ex}");
            }

            return null;
        }

        /// <summary>
        /// Runs the write under the per-path gate, waiting a few seconds while the file is locked.
        /// </summary>
        private async Task<T> WriteThroughGate<T>(string filePath, Func<string, T> writeCore)
        {
            // The full path is the gate key, so "a/../x.xml" and "x.xml" share one gate;
            // comparison ignores case.
            string fullPath = Path.GetFullPath(filePath);
            // Gates are static and never removed, so writers from different repository instances
            // wait on the same semaphore for a path.
            SemaphoreSlim gate = writeGates.GetOrAdd(fullPath, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync();
            try
            {
                // At most 5 waits of one second; after that the write is tried anyway and may
                // throw if the file is still locked.
                for (int waits = 0; waits < MaxFileLockWaits && IsFileLocked(fullPath); waits++)
                {
                    await Task.Delay(1000);
                }

                return writeCore(fullPath);
            }
            finally
            {
                gate.Release();
            }
        }

        /// <summary>
        /// Writes the serialized bytes to disk.
        /// </summary>
        protected virtual void WriteBytes(string filePath, byte[] bytes)
        {
            File.WriteAllBytes(filePath, bytes);
        }

        /// <summary>
        /// Serializes the training in memory first and writes the file only if
        /// the serialization produced bytes.
        /// </summary>
        private void WriteTrainingBytes(string filePath, DBTraining training, bool saveAllTacticalBoards)
        {
            // Serializing to memory first means a failing serializer never truncates the existing
            // file.
            using var memoryStream = new MemoryStream();

            DatabaseContext.SaveToStream(training, memoryStream, saveAllTacticalBoards);
            var bytes = memoryStream.ToArray();
            if (bytes.Length == 0)
            {
                // An empty result is treated as a failure so the file on disk is not replaced by
                // zero bytes.
                throw new Exception("SaveToStream wrote 0 bytes");
            }

            // Handlers run before the write and on the writing thread; an exception in a handler
            // stops the write.
            TrainingSerialized?.Invoke(training, bytes);
            WriteBytes(filePath, bytes);
        }

        /// <summary>
        /// Writes the training only if this very instance is still held by the repository.
        /// </summary>
        private BoardSaveOutcome WriteTrainingIfCurrent(string filePath, DBTraining training, bool saveAllTacticalBoards)
        {
            // The check and the write stay under one lock so the training cannot be replaced or
            // deleted between them.
            lock (stateLock)
            {
                bool isCurrentInstance = false;
                foreach (var trainingObject in trainings)
                {
                    if (ReferenceEquals(trainingObject, training))
                    {
                        isCurrentInstance = true;
                        break;
                    }
                }
                if (!isCurrentInstance)
                {
                    return BoardSaveOutcome.NotCurrent;
                }

                WriteTrainingBytes(filePath, training, saveAllTacticalBoards);
                return BoardSaveOutcome.Saved;
            }
        }

        /// <summary>
        /// Save a training to its existing .xml path, under the same per-path gate as
        /// Save() and the export, so a background save never collides with another
        /// writer of the same file.
        /// </summary>
        public async Task<BoardSaveOutcome> SaveTrainingAsync(DBTraining training, bool saveAllTacticalBoards = true)
        {
            if (training == null)
            {
                return BoardSaveOutcome.NotCurrent;
            }

            try
            {
                string filePath = $"{GetTrainingsDirectoryPath()}/{training.Id}.xml";
                // The path is built from the id, so this always writes the repository's own file
                // for that training.
                return await WriteThroughGate(filePath, gatedPath => WriteTrainingIfCurrent(gatedPath, training, saveAllTacticalBoards));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                log("SaveTrainingAsync failed: " + ex);
                return BoardSaveOutcome.Failed;
            }
        }

        public async Task<bool> SaveTrainingToPath(string filePath, DBTraining training, bool saveAllTacticalBoards = false)
        {
            try
            {
                return await WriteThroughGate(filePath, gatedPath =>
                {
                    WriteTrainingBytes(gatedPath, training, saveAllTacticalBoards);
                    return true;
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                log("ExportTraining failed: " + ex);
                return false;
            }
        }

        private static string GetTrainingsDirectoryPath()
        {
            return Path.Combine(GetDatabaseDirectoryPath(), "trainings");
        }

        private static string GetTrainingsTrashDirectoryPath()
        {
            return Path.Combine(GetTrainingsDirectoryPath(), "trash");
        }

        private static string GetDatabaseDirectoryPath()
        {
            ResourceManager resourceManager = new();
            return Path.Combine(resourceManager.GetDataDirectory(), "Database");
        }

        /// <summary>
        /// Is the file locked by another writer?
        /// </summary>
        private bool IsFileLocked(string filepath)
        {
            if (!File.Exists(filepath))
            {
                return false;
            }

            FileInfo fileInfo = new FileInfo(filepath);
            try
            {
                using FileStream stream = fileInfo.Open(
                    FileMode.Open,
                    FileAccess.Read,
                    FileShare.ReadWrite);
                stream.Close();
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.Message);
                log("The file is unavailable because it is still being written to, or being processed by another thread, or does not exist (has already been processed). Error: " + ex.Message);
                return true;
            }

            return false;
        }
    }
}
