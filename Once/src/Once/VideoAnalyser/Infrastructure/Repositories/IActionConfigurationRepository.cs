/*
 * Storage contract for DBActionConfiguration records: lookup by id, the default, or the one for
 * the default sport type, add-or-update and delete with a separate Save, plus file import and
 * export, where export reports success as a bool.
 */
using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser.Infrastructure.Repositories
{
    public interface IActionConfigurationRepository
    {
        IEnumerable<DBActionConfiguration> GetAll();

        DBActionConfiguration GetById(string id);

        DBActionConfiguration GetDefault();

        DBActionConfiguration GetByDefaultSportType();

        void AddOrUpdate(DBActionConfiguration configuration);

        void Delete(DBActionConfiguration configuration);

        void Save();

        DBActionConfiguration ImportConfiguration(string filepath);

        bool ExportConfiguration(DBActionConfiguration configuration, string filepath);
    }
}
