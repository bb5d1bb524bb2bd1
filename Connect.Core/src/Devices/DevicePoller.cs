using System;
using System.Threading;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;

namespace Connect.Core.Devices
{
    /// <summary>
    /// Calls a worker every interval on its own thread while started (the first call after one
    /// interval); a failing run is logged and the next one follows. The worker may block on the
    /// device: replies arrive on other threads.
    /// </summary>
    public class DevicePoller : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DevicePoller));
        private readonly Action _worker;
        private readonly TimeSpan _interval;
        private ManualResetEvent _stop;

        public DevicePoller(Action worker, SerializableTimeSpan interval)
        {
            _worker = worker;
            _interval = interval.Value;
        }

        public void Start()
        {
            Stop();
            var stop = _stop = new ManualResetEvent(false);
            new Thread(() => Run(stop)) { IsBackground = true, Name = "DevicePoller" }.Start();
        }

        public void Stop()
        {
            if (_stop != null)
                _stop.Set();
            _stop = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Run(ManualResetEvent stop)
        {
            while (!stop.WaitOne(_interval))
            {
                try
                {
                    _worker();
                }
                catch (Exception ex)
                {
                    _logger.Warn("Device poll failed", ex);
                }
            }
        }
    }
}
