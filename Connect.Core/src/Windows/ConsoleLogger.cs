/*
 * Writes each log entry to the console as one line of time, type name and message, appending the
 * exception's message when there is one; Init only marks the appender initialized and Cleanup does
 * nothing.
 */
using System;
using Connect.Tools.Logging;

namespace Connect.Core.Windows
{
  public class ConsoleLogger : AbstractLogAppender
  {
    public ConsoleLogger()
      : base()
    {

    }

    public override void AddLogLine(LogEntry entry)
    {
      LogEntryWindows le = new LogEntryWindows(entry);
      if (entry.Exception != null)
      {
        Console.WriteLine(le.TimeString + "  " + entry.TypeName + "  " + entry.Message + "  " + entry.Exception.Message);
      }
      else
      {
        Console.WriteLine(le.TimeString + "  " + entry.TypeName + "  " + entry.Message);
      }
    }

    public override void Init()
    {
      Initialized = true;
    }

    public override void Cleanup()
    {

    }

    public override string Name
    {
      get { return "ConsoleLogger"; }
    }
  }
}
