using System;
using System.Threading;
using Connect.Tools.Logging;

namespace Connect.Tools
{
    /// <summary>
    /// Runs a callback after dueTime and then every period, never two runs at once: the next run
    /// is scheduled only when the current one has finished. Dispose stops it.
    /// </summary>
    public class SequentialTask : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SequentialTask));
        private readonly Action _callback;
        private readonly int _periodMs;
        private readonly Timer _timer;
        private bool _disposed;

        public SequentialTask(Action callback, int dueTimeMs, int periodMs)
        {
            _callback = callback;
            _periodMs = periodMs;
            _timer = new Timer(Run, null, dueTimeMs, Timeout.Infinite);
        }

        private void Run(object state)
        {
            try
            {
                _callback();
            }
            catch (Exception ex)
            {
                _logger.Error("Sequential task failed", ex);
            }
            lock (_timer)
            {
                if (!_disposed)
                    _timer.Change(_periodMs, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (_timer)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }
    }
}
