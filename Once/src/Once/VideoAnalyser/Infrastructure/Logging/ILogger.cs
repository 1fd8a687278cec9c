/*
 * Logger contract for info lines, exceptions with a message, and remote events whose message
 * defaults to empty.
 */
namespace Once.VideoAnalyser.Infrastructure.Logging
{
    public interface ILogger<T>
    {
        public void LogInfo(string message);
        public void LogException(Exception ex, string message);
        public void LogToRemote(string ev, string message = "");
        
    }
}
