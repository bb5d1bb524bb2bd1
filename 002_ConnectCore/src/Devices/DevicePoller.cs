using System;
using Connect.Tools;
using Connect.Tools.Serialization;

namespace Connect.Core.Devices
{
    /// <summary>
    /// Calls a worker every interval on its own thread while started; a failing run is logged
    /// and the next one follows.
    /// </summary>
    public class DevicePoller : IDisposable
    {
        private readonly Action _worker;
        private readonly int _intervalMs;
        private SequentialTask _task;

        public DevicePoller(Action worker, SerializableTimeSpan interval)
        {
            _worker = worker;
            _intervalMs = (int)interval.Value.TotalMilliseconds;
        }

        public void Start()
        {
            Stop();
            _task = new SequentialTask(_worker, 0, _intervalMs);
        }

        public void Stop()
        {
            if (_task != null)
                _task.Dispose();
            _task = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
