/*
 * Carries one log record: its level, timestamp, source type name, message, optional exception and
 * an untyped custom payload. The parameterless constructor leaves every property at its default
 * for later assignment.
 */
using System;

namespace Connect.Tools.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
        }

        public LogEntry(DateTime timestamp, ELogLevel level, string typeName, string message, Exception exception, object custom)
        {
            this.Timestamp = timestamp;
            this.LogLevel = level;
            this.TypeName = typeName;
            this.Message = message;
            this.Exception = exception;
            this.Custom = custom;
        }

        #region Properties
        public ELogLevel LogLevel { get; set; }

        public DateTime Timestamp { get; set; }

        public string TypeName { get; set; }

        public string Message { get; set; }

        public Exception Exception { get; set; }

        public object Custom { get; set; }
        #endregion
        /// <summary>
        /// Shows only the timestamp and message. The timestamp uses the default DateTime
        /// formatting, and the level and exception are left out.
        /// </summary>
        public override string ToString()
        {
            return this.Timestamp + ": " + this.Message;
        }
    }
}
