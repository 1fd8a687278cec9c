/*
 * Turns a storage definition string into an analysis repository, returning null with a log message
 * when the string is empty or the factory cannot build a storage from it. The storage's display
 * info decides between local and remote settings for project folder, file extension and save
 * interval. The storage's own log is then routed into the application log, prefixed with the
 * storage name.
 */
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure;
using Once.VideoAnalyser.Infrastructure.Repositories;
using StorageInterfaces;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace Once.VideoAnalyser.DAL.Repositories
{
    public static class EncryptedStorageLoader
    {
        public static IAnalysisRepository LoadFromString(string storageDef)
        {
            if (string.IsNullOrEmpty(storageDef))
            {
                DatabaseContext.Log("EncryptedStorageInit.Load: null/empty storageDef");
                return null;
            }

            var storage = StorageInterfaces.Factory.Create(storageDef);
            if (storage == null)
            {
                DatabaseContext.Log("EncryptedStorageInit.Load: invalid storageDef");
                return null;
            }

            // Only display info starting with "Local /" counts as local; anything else gets the
            // remote settings.
            bool isLocal = storage.InfoToShow().StartsWith("Local /");

            AnalysisRepository repo;
            if (!isLocal)
            {
                // Remote stores keep projects under "Projects" as gzipped XML, saved every 4.0
                // seconds against every 2.0 seconds for local.
                repo = new AnalysisRepository(
                    name: storage.GetName(),
                    projDirPath: "Projects",
                    storage: storage,
                    extension: "xml.gz",
                    saveFreqSeconds: 4.0
                );
            }
            else
            {
                // Local stores use no project subfolder and plain .xml files.
                repo = new AnalysisRepository(
                    name: storage.GetName(),
                    projDirPath: null,
                    storage: storage,
                    extension: "xml",
                    saveFreqSeconds: 2.0
                );
            }

            // Wire storage logging into VA DatabaseContext:
            storage.SetLog(msg => DatabaseContext.Log($"StorageInterface '{storage.GetName()}': {msg}"));

            return repo;
        }

    }
}
