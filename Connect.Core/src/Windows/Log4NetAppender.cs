/*
 * Forwards each log entry to log4net after the base class has handled it. The log4net logger is
 * chosen by the entry's type name and the logging method by its level.
 */
using System;
using Connect.Tools.Logging;
using log4net;

namespace Connect.Core.Windows
{
    public class Log4NetAppender : AbstractLogAppender
    {
        #region Member Variables
        private log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(Log4NetAppender));
        #endregion

        public override void AddLogLine(LogEntry entry)
        {
            base.AddLogLine(entry);

            // The logger is looked up by name for each entry, so log4net output is grouped by the
            // type that logged it.
            log4net.ILog logger = log4net.LogManager.GetLogger(entry.TypeName);
            
            switch (entry.LogLevel)
            {
                case ELogLevel.DEBUG:
                    logger.Debug(entry.Message, entry.Exception);
                    break;
                case ELogLevel.INFO:
                    logger.Info(entry.Message, entry.Exception);
                    break;
                case ELogLevel.WARN:
                    logger.Warn(entry.Message, entry.Exception);
                    break;
                case ELogLevel.ERROR:
                    logger.Error(entry.Message, entry.Exception);
                    break;
                case ELogLevel.FATAL:
                    logger.Fatal(entry.Message, entry.Exception);
                    break;
                // Levels outside the five handled above are dropped here; base.AddLogLine has
                // still seen them.
                default:
                    break;
            }
        }

        public override void Init()
        {
            // Only sets the Initialized flag; no log4net setup is done here.
            Initialized = true;
        }

        public override void Cleanup()
        {
        }

        public override string Name
        {
            get { return "log4netAppender"; }
        }
    }
}
