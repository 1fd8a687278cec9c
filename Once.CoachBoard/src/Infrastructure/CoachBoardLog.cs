using Once.VideoAnalyser.Infrastructure.Resources;

namespace Once.CoachBoard.Infrastructure;

/// <summary>
/// The tactics board's log. The remote log service is not available, so events meant for it are
/// written, like every other line, to log.txt in the data directory.
/// </summary>
public static class CoachBoardLog
{
    private static readonly object fileLock = new();

    /// <summary>
    /// Writes an information line; a host may replace it with its own sink.
    /// </summary>
    public static Action<string>? Info = message => Write("INFO", message);

    /// <summary>
    /// Logs an event with its details; a failure to write is swallowed.
    /// </summary>
    public static void TryLogToRemote(string eventKey, string message)
    {
        Write("REMOTE", eventKey + (string.IsNullOrEmpty(message) ? "" : ": " + message));
    }

    private static void Write(string level, string message)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] CoachBoard: {message}{Environment.NewLine}";
        lock (fileLock)
        {
            try
            {
                var path = Path.Combine(new ResourceManager().GetDataDirectory(), "log.txt");
                using var fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                using var sw = new StreamWriter(fs);
                sw.Write(line);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // The log is best effort; a file held by another writer must not stop the board.
            }
        }
    }
}
