using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Connect.Tests
{
    /// <summary>
    /// Shared test helpers: free ports on 127.0.0.1, waiting for a condition, socat pty pairs.
    /// </summary>
    public static class TestUtil
    {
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
