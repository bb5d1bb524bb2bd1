using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Connect.Core;
using Connect.Core.Devices;
using Connect.Core.IO.Transport;
using Connect.Tools.Serialization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// The tests share static state (LogManager's level and appenders, MTIRU888Consts.Version) and
// start stand-in processes, so they run one class at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Connect.Tests
{
    /// <summary>
    /// Shared test helpers: free ports on 127.0.0.1, waiting for a condition, socat pty pairs.
    /// </summary>
    public static class TestUtil
    {
        /// <summary>
        /// Tests block pool threads (a test waiting for StartAsync, the runtime starting devices)
        /// while replies arrive through pool callbacks; on a 2-core machine the pool's minimum of
        /// 2 threads would leave those callbacks waiting for the pool to grow.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RaiseThreadPoolMinimum()
        {
            System.Threading.ThreadPool.SetMinThreads(32, 32);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return condition();
        }
    }

    /// <summary>
    /// Two linked pseudo-terminals made by socat; PathA and PathB are the two ends.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process _socat;

        public PtyPair()
        {
            var id = Guid.NewGuid().ToString("N").Substring(0, 8);
            PathA = Path.Combine(Path.GetTempPath(), "ttyA_" + id);
            PathB = Path.Combine(Path.GetTempPath(), "ttyB_" + id);
            _socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={PathA} pty,raw,echo=0,link={PathB}") { UseShellExecute = false });
            if (!TestUtil.WaitFor(() => File.Exists(PathA) && File.Exists(PathB)))
                throw new InvalidOperationException("socat made no pseudo-terminals");
        }

        public string PathA { get; }
        public string PathB { get; }

        public void Dispose()
        {
            try { _socat.Kill(); _socat.WaitForExit(2000); } catch (InvalidOperationException) { }
        }
    }
}

namespace Connect.Tests
{
    /// <summary>
    /// A stand-in program of stubs/ run as a process; its output lines are collected.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _lines = new List<string>();

        public StandIn(string name, string arguments)
        {
            var bin = AppContext.BaseDirectory;
            var configuration = new DirectoryInfo(bin).Parent.Name;
            var root = bin;
            while (!File.Exists(Path.Combine(root, "Connect.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var dll = Path.Combine(root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            if (!TestUtil.WaitFor(() => Lines.Any(l => l.StartsWith("listening") || l.StartsWith("serving"))))
                throw new InvalidOperationException(name + " did not start");
        }

        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        public bool WaitForLine(Func<string, bool> match, int timeoutMs = 5000)
        {
            return TestUtil.WaitFor(() => Lines.Any(match), timeoutMs);
        }

        public void Dispose()
        {
            try { _process.Kill(); _process.WaitForExit(2000); } catch (InvalidOperationException) { }
        }
    }

    /// <summary>
    /// Writes a project file the way the Builder's ProjectService.SaveProject does.
    /// </summary>
    public static class ProjectFile
    {
        public static XElement With(params (string Name, IDevice Device)[] devices)
        {
            var doc = XDocument.Parse(ConnectConsts.ProjectTemplate);
            var devicesNode = doc.Root.Element("DeviceService").Element("Devices");
            foreach (var (name, device) in devices)
            {
                var node = new XElement(ConnectConsts.DeviceNodeName, new XAttribute(ConnectConsts.NameAttribute, name),
                    XElement.Parse(string.Format(ConnectConsts.TypeNodeTemplate, device.GetType().FullName)),
                    XElement.Parse(SerializationHelper.Serialize(device.GetType(), device)));
                if (device.Transport != null)
                    node.Add(new XElement(ConnectConsts.TransportNodeName,
                        XElement.Parse(string.Format(ConnectConsts.TypeNodeTemplate, device.Transport.GetType().FullName)),
                        XElement.Parse(SerializationHelper.Serialize(device.Transport.GetType(), device.Transport))));
                devicesNode.Add(node);
            }
            return doc.Root;
        }
    }
}
