/*
 * Adds a display time string to the shared log entry type, plus a constructor that copies an
 * existing entry.
 */
using System;
using Connect.Tools.Logging;

namespace Connect.Core.Windows
{
    public class LogEntryWindows : LogEntry
    {
        public LogEntryWindows()
        {
        }

        public LogEntryWindows(LogEntry entry)
            : base(entry.Timestamp, entry.LogLevel, entry.TypeName, entry.Message, entry.Exception, null)
        {
        }

        public virtual string TimeString
        {
            get
            {
                // Short date, long time, then milliseconds padded to three digits, so 7 ms ends in
                // ",007". The date and time formats follow the current culture.
                return Timestamp.ToShortDateString() + " " + Timestamp.ToLongTimeString() + "," +
                       Timestamp.Millisecond.ToString("D03");
            }
        }
    }
}
