namespace Once.VideoAnalyser.Infrastructure.Logging
{
    /// <summary>
    /// Writes to log.txt in the data directory. The remote log service is not available, so
    /// LogToRemote writes its event to the same local log.
    /// </summary>
    public class DefaultLogger<T> : ILogger<T>
    {
        private static readonly object fileLock = new();
        private readonly string path = Path.Combine(new Resources.ResourceManager().GetDataDirectory(), "log.txt");

        public void LogInfo(string message) => Write("INFO", message);

        public void LogException(Exception ex, string message) => Write("ERROR", message + Environment.NewLine + ex);

        public void LogToRemote(string ev, string message = "") => Write("REMOTE", ev + (string.IsNullOrEmpty(message) ? "" : ": " + message));

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {typeof(T).Name}: {message}{Environment.NewLine}";
            lock (fileLock)
            {
                try
                {
                    using var fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    using var sw = new StreamWriter(fs);
                    sw.Write(line);
                }
                catch (IOException)
                {
                    // The log is best effort; a file held by another writer must not stop the program.
                }
            }
        }
    }

    /// <summary>
    /// Values kept for the whole session.
    /// </summary>
    public static class Persistent
    {
        /// <summary>
        /// When the program started; the session length logged on exit is counted from here.
        /// </summary>
        public static DateTime AppStartTime { get; set; } = DateTime.Now;
    }
}
