/*
 * Each logger from GetLogger carries only its type's name and forwards every call, tagged with its
 * level, to the shared Log method. Log drops entries below LogLevel and copies the appender list
 * under a lock. It then calls each appender outside that lock, so registration and logging can run
 * on different threads.
 */
using System;
using System.Collections.Generic;

namespace Connect.Tools.Logging
{
    /// <summary>
    /// Hands out loggers and passes every entry at or above LogLevel to each registered appender.
    /// Usable from static initialisers: it depends on nothing but its own fields.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Guarded by locking on the list itself, both when adding and when copying.
        /// </summary>
        private static readonly List<ILogAppender> _appenders = new List<ILogAppender>();

        /// <summary>
        /// Entries below this level are not passed on. The default, DIAG, passes everything.
        /// </summary>
        public static ELogLevel LogLevel { get; set; }

        public static ILog GetLogger(Type type)
        {
            // A new logger is made on each call. Only the short type name is kept, so same-named
            // types in different namespaces log under one name.
            return new Logger(type.Name);
        }

        /// <summary>
        /// Registers an appender; it is initialised here, as nothing else calls its Init.
        /// </summary>
        public static void AddLogAppender(ILogAppender appender)
        {
            // Adding the same appender twice lists it twice, so it then receives every entry
            // twice.
            if (!appender.Initialized)
                appender.Init();
            lock (_appenders)
                _appenders.Add(appender);
        }

        private static void Log(ELogLevel level, string typeName, string text, Exception ex)
        {
            // Compares the enum's underlying values; an entry below the setting is dropped before
            // any LogEntry is built.
            if (level < LogLevel)
                return;
            ILogAppender[] appenders;
            lock (_appenders)
                appenders = _appenders.ToArray();
            var entry = new LogEntry(DateTime.Now, level, typeName, text, ex, null);
            foreach (var appender in appenders)
                appender.AddLogLine(entry);
        }

        private class Logger : ILog
        {
            private readonly string _typeName;

            public Logger(string typeName)
            {
                _typeName = typeName;
            }

            /// <summary>
            /// The exception overloads use ex.Message as the text, so a null exception throws
            /// NullReferenceException here.
            /// </summary>
            public void Diag(Exception ex) { Log(ELogLevel.DIAG, _typeName, ex.Message, ex); }
            public void Diag(string text) { Log(ELogLevel.DIAG, _typeName, text, null); }
            public void Diag(string text, Exception ex) { Log(ELogLevel.DIAG, _typeName, text, ex); }
            public void Debug(Exception ex) { Log(ELogLevel.DEBUG, _typeName, ex.Message, ex); }
            public void Debug(string text) { Log(ELogLevel.DEBUG, _typeName, text, null); }
            public void Debug(string text, Exception ex) { Log(ELogLevel.DEBUG, _typeName, text, ex); }
            public void Info(Exception ex) { Log(ELogLevel.INFO, _typeName, ex.Message, ex); }
            public void Info(string text) { Log(ELogLevel.INFO, _typeName, text, null); }
            public void Info(string text, Exception ex) { Log(ELogLevel.INFO, _typeName, text, ex); }
            public void Warn(Exception ex) { Log(ELogLevel.WARN, _typeName, ex.Message, ex); }
            public void Warn(string text) { Log(ELogLevel.WARN, _typeName, text, null); }
            public void Warn(string text, Exception ex) { Log(ELogLevel.WARN, _typeName, text, ex); }
            public void Error(Exception ex) { Log(ELogLevel.ERROR, _typeName, ex.Message, ex); }
            public void Error(string text) { Log(ELogLevel.ERROR, _typeName, text, null); }
            public void Error(string text, Exception ex) { Log(ELogLevel.ERROR, _typeName, text, ex); }
            public void Fatal(Exception ex) { Log(ELogLevel.FATAL, _typeName, ex.Message, ex); }
            public void Fatal(string text) { Log(ELogLevel.FATAL, _typeName, text, null); }
            public void Fatal(string text, Exception ex) { Log(ELogLevel.FATAL, _typeName, text, ex); }
        }
    }
}
