/*
 * Writes log entries to the System.Diagnostics.Debug output after the base class has raised
 * LogEventHandler, so subscribers see each entry before it is written. The message and any
 * exception message are joined into one line. Init only marks the appender as initialized, and
 * Cleanup does nothing.
 */
using System;

namespace Connect.Tools.Logging
{
    /// <summary>
    /// Debug.WriteLine appender
    /// </summary>
    public class DebugLogAppender : AbstractLogAppender
    {
        public override string Name
        {
            get { return "DebugLogAppender"; }
        }

        private void Log(string message)
        {
            // Null or empty text is skipped rather than written as a blank line.
            if (!String.IsNullOrEmpty(message))
                System.Diagnostics.Debug.WriteLine(message);
        }

        private void Log(Exception exception)
        {
            if (exception != null)
                Log(exception.Message);
        }

        private void Log(string message, Exception exception)
        {
            // With no exception the text still gets a trailing separator. For example, "Timeout"
            // becomes "Timeout, ".
            Log(String.Format("{0}, {1}", message, (exception != null) ? exception.Message : String.Empty));
        }

        public override void AddLogLine(LogEntry entry)
        {
            base.AddLogLine(entry);
            // Every level writes the message followed by the exception message, if any.
            switch (entry.LogLevel)
            {
                case ELogLevel.FATAL:
                    Log(entry.Message, entry.Exception);
                    break;
                case ELogLevel.ERROR:
                    Log(entry.Message, entry.Exception);
                    break;
                case ELogLevel.WARN:
                    Log(entry.Message, entry.Exception);
                    break;
                case ELogLevel.INFO:
                    Log(entry.Message, entry.Exception);
                    break;
                case ELogLevel.DEBUG:
                    Log(entry.Message, entry.Exception);
                    break;
                // Levels outside the five listed produce no debug output, though subscribers were
                // already notified by base.AddLogLine.
                default:
                    break;
            }
        }

        public override void Init()
        {
            this.Initialized = true;
        }

        public override void Cleanup()
        {
        }

    }
}
