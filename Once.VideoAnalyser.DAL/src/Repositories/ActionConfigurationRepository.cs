/*
 * Keeps sport action configurations as one XML file per configuration in a directory, loading them
 * lazily into an in-memory list and writing changes back only when Save is called. The constructor
 * resolves the directory and seeds it from per-sport Excel workbooks whenever it holds no files.
 * GetById, AddOrUpdate and GetByDefaultSportType go through GetAll first, so the list is filled
 * from disk before they search it. AddOrUpdate and Delete only change the list and record Ids in
 * pending sets, which Save then applies to the files named {Id}.xml.
 */
using Once.VideoAnalyser.Database.db;
using Once.VideoAnalyser.Infrastructure;
using Once.VideoAnalyser.Infrastructure.Repositories;
using Once.VideoAnalyser.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using static System.Net.Mime.MediaTypeNames;

namespace Once.VideoAnalyser.DAL.Repositories
{
    public class ActionConfigurationRepository : IActionConfigurationRepository
    {
        /// <summary>
        /// In-memory copy of the loaded configurations; empty until GetAll first reads the
        /// directory.
        /// </summary>
        private readonly List<DBActionConfiguration> list;
        private readonly Dictionary<string, int> cache;
        /// <summary>
        /// Ids changed through AddOrUpdate since the last Save; only the key matters, the value is
        /// always 1.
        /// </summary>
        private readonly Dictionary<string, int> cacheUnsaved;
        /// <summary>
        /// Ids removed through Delete since the last Save, whose files Save deletes.
        /// </summary>
        private readonly Dictionary<string, int> cacheDeleted;

        private readonly string ActionConfigDirPath;

        public ActionConfigurationRepository(string actionConfigDirPath = null)
        {
            ActionConfigDirPath = actionConfigDirPath;

            // A null or empty argument falls back to a "configurations" folder under the default
            // database directory.
            if (string.IsNullOrEmpty(ActionConfigDirPath))
            {
                ActionConfigDirPath = System.IO.Path.Combine(DatabaseContext.GetDefaultDatabaseDirectoryPath(), "configurations");
            }

            list = new List<DBActionConfiguration>();
            cache = new Dictionary<string, int>();
            cacheUnsaved = new Dictionary<string, int>();
            cacheDeleted = new Dictionary<string, int>();

            // A missing directory is created and seeded for the current language, or en-GB when no
            // language is set.
            if (!Directory.Exists(GetConfigurationsDirectoryPath()))
            {
                Directory.CreateDirectory(GetConfigurationsDirectoryPath());
                if (string.IsNullOrEmpty(AppSettings.Get("CurrentLanguageCode")))
                {
                    Seed("en-GB");
                }
                else
                {
                    Seed(AppSettings.Get("CurrentLanguageCode"));
                }
            }

            // An existing but empty directory is seeded the same way.
            if (!Directory.EnumerateFiles(GetConfigurationsDirectoryPath()).Any())
            {
                if (string.IsNullOrEmpty(AppSettings.Get("CurrentLanguageCode")))
                {
                    Seed("en-GB");
                }
                else
                {
                    Seed(AppSettings.Get("CurrentLanguageCode"));
                }
            }
        }

        public string GetConfigurationsDirectoryPath()
        {
            return ActionConfigDirPath;
        }

        /// <summary>
        /// Reads a configuration from any path without adding it to the list; it is kept only after
        /// AddOrUpdate and Save.
        /// </summary>
        public DBActionConfiguration ImportConfiguration(string filepath)
        {
            return Configuration.LoadFromFile(filepath, true);
        }

        public bool ExportConfiguration(DBActionConfiguration configuration, string filepath)
        {
            return Configuration.SaveToFile(filepath, configuration);
        }

        /// <summary>
        /// Iterator: the disk load runs only when the result is enumerated and only while the list
        /// is empty; files for which LoadFromFile returns null are skipped.
        /// </summary>
        public IEnumerable<DBActionConfiguration> GetAll()
        {
            if (list.Count == 0)
            {
                foreach (var file in Directory.EnumerateFiles(GetConfigurationsDirectoryPath()))
                {
                    var config = Configuration.LoadFromFile(file, true);
                    if (config != null)
                    {
                        list.Add(config);
                    }
                }
            }

            foreach (var configuration in list)
            {
                yield return configuration;
            }
        }

        public DBActionConfiguration GetById(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // Enumerates GetAll to the end purely to trigger its lazy disk load before searching
            // the list.
            foreach (var _ in GetAll()) { }

            foreach (var configuration in list)
            {
                if (configuration.Id == id)
                    return configuration;
            }

            return null;
        }

        public DBActionConfiguration GetDefault()
        {
            var id = AppSettings.Get("DefaultActionConfigurationId");
            return GetById(id);
        }

        public DBActionConfiguration GetByDefaultSportType()
        {
            DBActionConfiguration result = null;
            var defaultSport = AppSettings.Get("DefaultSportType");
            var allItems = GetAll().ToList();
            // Configurations are matched by localized name, not by Id. With DefaultSportType
            // "Rugby" the name sought is the label for "SportRugby"; if the setting is empty or no
            // configuration has that name, the "SportFootball" label is used instead, and null
            // comes back when that is missing too.
            if (string.IsNullOrEmpty(defaultSport) || !allItems.Exists(x => x.Name == Labels.GetLabel($"Sport{defaultSport}")))
            {
                result = allItems.Find(x =>
               {
                   return x.Name == Labels.GetLabel("SportFootball");
               });
            }
            else
            {
                result = allItems.Find(x =>
               {
                   return x.Name == Labels.GetLabel($"Sport{defaultSport}");
               });
            }
            return result;
        }

        public void AddOrUpdate(DBActionConfiguration configuration)
        {
            // Forces the lazy load; without it, adding to a still-empty list would stop GetAll
            // from ever reading the stored files.
            var all = GetAll().ToList();

            // Matched by Id, so an update replaces the stored object in place and keeps its
            // position.
            var index = list.FindIndex(a => a.Id == configuration.Id);
            if (index == -1)
            {
                list.Add(configuration);
            }
            else
            {
                list[index] = configuration;
            }

            // Nothing is written here; the Id waits in the pending set until Save.
            if (!cacheUnsaved.ContainsKey(configuration.Id))
            {
                cacheUnsaved[configuration.Id] = 1;
            }
        }

        public void Delete(DBActionConfiguration configuration)
        {
            // The file stays on disk until Save. Deleting the same Id twice before Save throws,
            // since Dictionary.Add rejects duplicate keys.
            list.Remove(configuration);
            cacheDeleted.Add(configuration.Id, 1);
        }

        public void Save()
        {
            // Writes each pending Id still in the list; an Id added and then deleted before Save
            // has no list entry and is skipped.
            foreach (var item in cacheUnsaved)
            {
                string configurationId = item.Key;
                var configuration = list.Where(a => a.Id == configurationId).FirstOrDefault();
                if (configuration != null)
                {
                    var databaseDirPath = GetConfigurationsDirectoryPath();
                    Configuration.SaveToFile($"{databaseDirPath}/{configuration.Id}.xml", configuration);
                }
            }
            cacheUnsaved.Clear();

            // Deletions run after writes, so a file for an Id in both sets ends up removed.
            foreach (var item in cacheDeleted)
            {
                string configurationId = item.Key;
                var databaseDirPath = GetConfigurationsDirectoryPath();

                string path = $"{databaseDirPath}/{configurationId}.xml";
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            cacheDeleted.Clear();
        }

        /// <summary>
        /// Each name picks the workbook folder and the label key "Sport" plus the name; seeding
        /// follows this declaration order.
        /// </summary>
        private enum Sports
        {
            Handball,
            Football,
            Futsal,
            Basketball,
            AmericanFootball,
            IceHockey,
            Other,
            Rugby
        }

        /// <summary>
        /// Builds one configuration per sport and writes it straight to disk without touching the
        /// list or pending sets; GetAll picks the files up on its first load.
        /// </summary>
        public void Seed(string languageCode)
        {
            var log = DatabaseContext.Log;
            log?.Invoke("Seed");
            log?.Invoke("-languageCode: " + languageCode);
            foreach (var sportCode in Enum.GetValues(typeof(Sports)))
            {
                var dBActionConfiguration = DBActionConfiguration.CreateNewActionConfiguration(sportCode.ToString());

                // For Handball and en-GB this is Database/Handball/db.en-GB.xlsx under the
                // application directory.
                var dbWorkbookPath = System.IO.Path.Combine(DatabaseContext.GetApplicationDirectory(), "Database/" + sportCode.ToString() + "/db." + languageCode + ".xlsx");
                try
                {
                    var workbook = new ClosedXML.Excel.XLWorkbook(dbWorkbookPath);
                    if (workbook != null)
                    {
                        // Sheets 0, 1 and 2 hold attacking, defending and other actions, in that order.
                        // Each sheet's first row is a header and is skipped.
                        for (var i = 0; i < 3; i++)
                        {
                            // Column 1 holds the action name, with the recording type and hotkey
                            // in the next two cells to its right; Cells(true) walks only used
                            // cells.
                            var column = workbook.Worksheets.ElementAt(i).Column(1);
                            foreach (var item in column.Cells(true).Skip(1))
                            {
                                // Cells that are not text become empty strings instead of failing
                                // the row.
                                if (!item.Value.TryGetText(out var actionName))
                                    actionName = string.Empty;

                                if (!item.CellRight().Value.TryGetText(out var recordingType))
                                    recordingType = string.Empty;

                                if (!item.CellRight().CellRight().Value.TryGetText(out var recordingKeys))
                                    recordingKeys = string.Empty;

                                var dBActionTemplate = DBActionTemplate.CreateNew();
                                switch (i)
                                {
                                    case 0:
                                        dBActionTemplate.ActionType = Infrastructure.Enums.ActionType.Attacking;
                                        break;
                                    case 1:
                                        dBActionTemplate.ActionType = Infrastructure.Enums.ActionType.Defending;
                                        break;
                                    case 2:
                                        dBActionTemplate.ActionType = Infrastructure.Enums.ActionType.Other;
                                        break;
                                }
                                dBActionTemplate.Name = actionName;
                                // Only the exact text "start/stop" gives Continuous. Anything else,
                                // including empty, gives Singleclick.
                                dBActionTemplate.RecordingType = recordingType == "start/stop" ? Infrastructure.Enums.ActionRecordingType.Continuous : Infrastructure.Enums.ActionRecordingType.Singleclick;
                                dBActionTemplate.RecordingHotkey = recordingKeys;
                                dBActionConfiguration.Actions.Add(dBActionTemplate);
                            }
                        }
                        // Sheet 3 lists players and labels in column 1 after a header; GetText is
                        // used here, so a non-text cell throws and abandons this sport.
                        foreach (var player in workbook.Worksheets.ElementAt(3).Column(1).Cells(true).Skip(1))
                        {
                            dBActionConfiguration.PlayersAndLabels.Add(new DBPlayerOrLabel() { Name = player.Value.GetText() });
                        }
                        // This localized name is what GetByDefaultSportType later matches on.
                        dBActionConfiguration.Name = Labels.GetLabel("Sport" + sportCode.ToString());
                        var filepath = System.IO.Path.Combine(GetConfigurationsDirectoryPath(), dBActionConfiguration.Id + ".xml");
                        Configuration.SaveToFile(filepath, dBActionConfiguration);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    log?.Invoke(e.Message);
                }
            }
        }
    }
}
