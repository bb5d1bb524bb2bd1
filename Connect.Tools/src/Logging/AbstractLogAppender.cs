using System;

namespace Connect.Tools.Logging
{
    /// <summary>
    /// A proxy class for a delegate that is used to raise LogEvent event and provide information to subscribers
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a LogEventArgs for a given LogEntry
        /// </summary>
        /// <param name="entry"></param>
        public LogEventArgs(LogEntry entry)
        {
            this.LogEntry = entry;
        }

        /// <summary>
        /// Returns the LogEntry that triggered the event
        /// </summary>
        public LogEntry LogEntry { get; private set; }
    }

    /// <summary>
    /// Base appender that forwards each entry to LogEventHandler subscribers; derived classes do
    /// the actual output.
    /// </summary>
    public abstract class AbstractLogAppender : ILogAppender
    {
        /// <summary>
        /// Used to synchronize variables
        /// </summary>
        private readonly object _syncLock = new object();

        /// <summary>
        /// LogEventHandler that subscribers use to register for incomming logs
        /// </summary>
        public EventHandler<LogEventArgs> LogEventHandler;

        /// <summary>
        /// Called before event handling 
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Called after Log has done.
        /// </summary>
        public abstract void Cleanup();

        /// <summary>
        /// Returns the name of the log appender
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Default implementation of adding log line.
        /// Subscribers receive notifications here fired by AddLogLine
        /// </summary>
        /// <param name="entry"></param>
        public virtual void AddLogLine(LogEntry entry)
        {
            // Subscribers run synchronously on the logging thread; an exception from one
            // propagates to the caller of AddLogLine.
            if (LogEventHandler != null)
                LogEventHandler(this, new LogEventArgs(entry));
        }

        /// <summary>
        /// Set by Init in derived classes; the base class never checks it.
        /// </summary>
        public bool Initialized { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
