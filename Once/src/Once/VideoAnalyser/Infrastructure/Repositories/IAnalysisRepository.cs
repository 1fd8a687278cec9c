/*
 * Store contract for DBVideoAnalysis objects: synchronous local-file load, convert and save sit
 * beside an async Connect, a streamed GetAll and an awaited GetById, all three cancellable, while
 * AddOrUpdate, MoveToTrash and SaveAll return nothing.
 */
using Once.VideoAnalyser.Database.db;

namespace Once.VideoAnalyser.Infrastructure.Repositories
{
    public interface IAnalysisRepository
    {
        /// <summary>
        /// Interface constant, read as IAnalysisRepository.DEFAULT_LOCAL_REPO_NAME without any
        /// repository instance.
        /// </summary>
        public const string DEFAULT_LOCAL_REPO_NAME = "Local";
        DBVideoAnalysis LoadAnalysisFromLocalFile(string src, bool loadAllData = true);

        DBVideoAnalysis ConvertFromLocalFile(string src);

        bool SaveAnalysisToLocalFile(DBVideoAnalysis analysis, string dst);

        public Task<string> Connect(CancellationToken ct = default);

        public string GetName();

        public string GetStorageInfo();


        public IAsyncEnumerable<DBVideoAnalysis> GetAll(CancellationToken ct = default);

        public Task<DBVideoAnalysis> GetById(string id, CancellationToken ct = default);

        public void AddOrUpdate(DBVideoAnalysis analysis);

        public void MoveToTrash(DBVideoAnalysis analysis);

        public void SaveAll();

        public void SaveGeneratedLink(string newLink);
    }
   
}
