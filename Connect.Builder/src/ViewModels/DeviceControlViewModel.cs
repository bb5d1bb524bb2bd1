/*
 * Shares one device service, one log buffer and one clock across every instance, while each
 * instance owns its own plot. Log entries reach a string logger registered with the log manager;
 * each entry is appended under a lock, and every instance then raises a change of Output. Tag
 * reports from RFID readers go to the static OnTagReported, then to the static TagSeen event, then
 * to each instance's OnTagSeen, which adds one point for each tag. Start and Stop alternate,
 * because each command's CanExecute checks whether a service exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Connect.Builder.Model;
using Connect.Core.Devices;
using Connect.Core.Devices.RfidDevice;
using Connect.Tools.Logging;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace Connect.Builder.ViewModels
{
    /// <summary>
    /// Runs the open project's devices through the runtime's DeviceService (GlobalStart and
    /// GlobalStop), and shows the log output and the RSSI of the tags the devices see.
    /// </summary>
    public class DeviceControlViewModel : BindableBase
    {
        private static readonly StringLogger _logger = new StringLogger();
        private static readonly StringBuilder _output = new StringBuilder();
        /// <summary>
        /// Restarted by each Start, so a plot's x values are seconds since the devices were last
        /// started.
        /// </summary>
        private static readonly Stopwatch _clock = new Stopwatch();
        private static DeviceService _deviceService;
        private static event Action OutputChanged;
        private static event EventHandler<TagSeenEventArgs> TagSeen;

        /// <summary>
        /// One scatter series for each EPC text, so repeated reports of a tag extend the same
        /// series; it is only touched under the plot's SyncRoot.
        /// </summary>
        private readonly Dictionary<string, ScatterSeries> _series = new Dictionary<string, ScatterSeries>();

        static DeviceControlViewModel()
        {
            _logger.LogEventHandler += (sender, e) =>
            {
                // The handler can run on any thread that logs, so it shares this lock with the
                // Output getter.
                lock (_output)
                    _output.AppendLine(e.LogEntry.Timestamp.ToString("HH:mm:ss.fff") + " " + e.LogEntry.TypeName + " " +
                                       e.LogEntry.Message + (e.LogEntry.Exception != null ? " " + e.LogEntry.Exception.Message : ""));
                var handler = OutputChanged;
                if (handler != null)
                    handler();
            };
            LogManager.AddLogAppender(_logger);
            // CanExecute depends only on whether _deviceService is set, so RaiseCanExecuteChanged
            // must follow each change of it for bound controls to update.
            GlobalStart = new DelegateCommand(Start, () => _deviceService == null);
            GlobalStop = new DelegateCommand(Stop, () => _deviceService != null);
        }

        public DeviceControlViewModel()
        {
            RssiPlot = new PlotModel { Title = "RSSI of the tags seen" };
            RssiPlot.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = "s" });
            RssiPlot.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Title = "RSSI" });
            OutputChanged += () => OnPropertyChanged(() => Output);
            TagSeen += OnTagSeen;
        }

        /// <summary>
        /// Starts the open project's devices (Init, Connect, Activate).
        /// </summary>
        public static ICommand GlobalStart { get; private set; }

        /// <summary>
        /// Stops and disposes the running devices.
        /// </summary>
        public static ICommand GlobalStop { get; private set; }

        /// <summary>
        /// Raised, possibly off the UI thread, when RSSI points were added to the plot.
        /// </summary>
        public event Action UpdatePlot;

        public PlotModel RssiPlot { get; private set; }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        private static void Start()
        {
            var service = new DeviceService(false);
            // Each device is entered under its block name; if two blocks share a name, the later
            // entry replaces the earlier one in DeviceInfos.
            foreach (var block in ProjectService.Project.DeviceCollection.Devices)
            {
                service.DeviceInfos[block.Name] = new DeviceInfo(block.Name, block.Device);
                var reader = block.Device as AbstractRfidDevice;
                if (reader != null)
                    reader.TagReported += OnTagReported;
            }
            // Set before StartDevices, so if starting throws, the service is still there for
            // GlobalStop to dispose.
            _deviceService = service;
            _clock.Restart();
            service.StartDevices();
            RaiseCanExecuteChanged();
        }

        private static void Stop()
        {
            // Finds the readers that Start subscribed through the service's device infos, and
            // detaches them before the devices are disposed.
            foreach (var reader in _deviceService.DeviceInfos.Values.Select(i => i.Device).OfType<AbstractRfidDevice>())
                reader.TagReported -= OnTagReported;
            _deviceService.Dispose();
            _deviceService = null;
            RaiseCanExecuteChanged();
        }

        private static void RaiseCanExecuteChanged()
        {
            ((DelegateCommand)GlobalStart).RaiseCanExecuteChanged();
            ((DelegateCommand)GlobalStop).RaiseCanExecuteChanged();
        }

        private static void OnTagReported(object sender, TagSeenEventArgs e)
        {
            var handler = TagSeen;
            if (handler != null)
                handler(sender, e);
        }

        private void OnTagSeen(object sender, TagSeenEventArgs e)
        {
            // The identifier's text is the series key and title; for example, two reports of one
            // EPC at 1.2 s and 3.4 s give one series with two points.
            var epc = e.Tag.Identifier.ToString();
            lock (RssiPlot.SyncRoot)
            {
                ScatterSeries series;
                if (!_series.TryGetValue(epc, out series))
                {
                    series = new ScatterSeries { Title = epc };
                    _series[epc] = series;
                    RssiPlot.Series.Add(series);
                }
                // x is the seconds since Start and y is the report's RSSI.
                series.Points.Add(new ScatterPoint(_clock.Elapsed.TotalSeconds, e.Quality.Rssi));
            }
            var handler = UpdatePlot;
            if (handler != null)
                handler();
        }
    }
}
