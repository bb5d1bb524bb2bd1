/*
 * Defines log severities and the sink contract that receives LogEntry records. ELogLevel counts up
 * from DIAG as 0 to FATAL as 5.
 */
namespace Connect.Tools.Logging
{
    public enum ELogLevel
    {
        DIAG,
        DEBUG,
        INFO,
        WARN,
        ERROR,
        FATAL
    }

    public interface ILogAppender
    {
        void AddLogLine(LogEntry entry);
        void Init();
        void Cleanup();

        bool Initialized { get; }

        string Name { get; }
    }
}
