/*
 * Tests for the TCP listener and client wrappers and for each log output. The listener test takes
 * one listener through three clients in turn and counts connect, data and disconnect events. Those
 * events are raised on other threads, so the test guards them with a semaphore, a lock and
 * Interlocked. Each logger test sends the same fixed warning entry to one output: the console,
 * rolling files, a TCP log server or log4net. The output is then checked. A last test covers
 * environment variable substitution in paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Connect.Core.Network;
using Connect.Core.Windows;
using Connect.Core.Windows.Network;
using Connect.Tools.Logging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Connect.Tests.Core
{
    public class NetworkTests
    {
        [Fact]
        public void TcpListenerReportsConnectDataAndDisconnectOfATcpClient()
        {
            // FreePort returns a port that was free a moment ago; TCPListener takes it as a
            // ushort.
            var port = (ushort)TestUtil.FreePort();
            var listener = new TCPListener(port);
            // Each connect releases the semaphore once and each Wait takes one release, so every
            // client's connect is awaited on its own.
            var connected = new SemaphoreSlim(0);
            var disconnects = 0;
            var received = new List<byte>();
            listener.ClientConnected += (s, e) => { Assert.Equal(port, e.Port); connected.Release(); };
            // Only the first DataSize bytes of the buffer hold received data.
            listener.ClientDataReceived += (s, e) => { lock (received) received.AddRange(e.Data.DataBuffer.Take(e.Data.DataSize)); };
            listener.ClientDisconnected += (s, e) => Interlocked.Increment(ref disconnects);
            listener.StartListening();
            try
            {
                Assert.True(listener.IsListening);
                var client = new TCPClient();
                client.Connect("127.0.0.1", port);
                Assert.True(connected.Wait(5000));
                // The wrapped System TcpClient is used directly to write raw bytes and to close
                // the connection.
                var tcp = (TcpClient)client.TCPClientImplementation;
                tcp.GetStream().Write(new byte[] { 1, 2, 3 }, 0, 3);
                Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 3; }));

                tcp.Close();
                // Closing the first client must be counted as exactly one disconnect.
                Assert.True(TestUtil.WaitFor(() => disconnects == 1));

                // Each client's disconnect is reported once, also when the next client comes.
                var second = new TcpClient("127.0.0.1", port);
                Assert.True(connected.Wait(5000));
                Assert.Equal(1, disconnects);
                // A client that is replaced while still open is reported once and closed.
                var third = new TcpClient("127.0.0.1", port);
                Assert.True(connected.Wait(5000));
                second.ReceiveTimeout = 5000;
                // The listener closes the replaced second client, so its read returns 0 (end of
                // stream) within the 5 s timeout, and the count rises to 2.
                Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));
                Assert.Equal(2, disconnects);
                third.Close();
                Assert.True(TestUtil.WaitFor(() => disconnects == 3));
                // The pause lets any late duplicate report arrive before the count is checked
                // again.
                Thread.Sleep(200);
                Assert.Equal(3, disconnects);
            }
            finally
            {
                // This appender is registered before stopping, so it catches anything TCPListener
                // logs at ERROR level while it shuts down.
                var log = new DebugLogAppender();
                var errors = new List<string>();
                log.LogEventHandler += (s, e) => { if (e.LogEntry.TypeName == "TCPListener" && e.LogEntry.LogLevel == ELogLevel.ERROR) lock (errors) errors.Add(e.LogEntry.Message); };
                LogManager.AddLogAppender(log);
                listener.StopListening();
                // Stopping completes the pending accept; its callback must not accept again.
                Thread.Sleep(300);
                // None of those errors may appear within the 300 ms.
                lock (errors) Assert.Empty(errors);
            }
            // IsListening must be false once StopListening has returned.
            Assert.False(listener.IsListening);
        }

        [Fact]
        public void TcpClientConnectToNothingIsLoggedNotThrown()
        {
            // No one listens on the freed port; Connect must return without throwing and leave the
            // underlying client unconnected.
            var client = new TCPClient();
            client.Connect("127.0.0.1", TestUtil.FreePort());
            Assert.False(((TcpClient)client.TCPClientImplementation).Connected);
        }
    }

    public class LoggerTests
    {
        /// <summary>
        /// A fixed timestamp with 7 ms, WARN level and the type name "LoggerTests" make the
        /// formatted output predictable; the exception is optional.
        /// </summary>
        private static LogEntry Entry(string message, Exception ex = null)
        {
            return new LogEntry(new DateTime(2026, 12, 14, 12, 3, 4, 7), ELogLevel.WARN, "LoggerTests", message, ex, null);
        }

        [Fact]
        public void ConsoleLoggerWritesOneLinePerEntry()
        {
            // ConsoleLogger writes to Console.Out, so a StringWriter is swapped in, and the
            // finally block puts the old writer back even if AddLogLine throws.
            var logger = new ConsoleLogger();
            logger.Init();
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                logger.AddLogLine(Entry("hello", new Exception("why")));
            }
            finally
            {
                Console.SetOut(previous);
            }
            var line = output.ToString().TrimEnd();
            // The line ends with the type name, the message and the exception's message, each
            // separated by two spaces.
            Assert.EndsWith("  LoggerTests  hello  why", line);
            // The line starts with LogEntryWindows' time string, which ends in ",007": the 7 ms
            // padded to three digits after a comma.
            Assert.StartsWith(new LogEntryWindows(Entry("x")).TimeString, line);
            Assert.EndsWith(",007", new LogEntryWindows(Entry("x")).TimeString);
        }

        [Fact]
        public void FileLoggerRollsItsFiles()
        {
            // A fresh directory for each run keeps files from other runs out of the count.
            var dir = Path.Combine(Path.GetTempPath(), "filelogger_" + Guid.NewGuid().ToString("N"));
            // With the arguments 2 and 100, twenty entries leave exactly app.log, app1.log and
            // app2.log.
            var logger = new FileLoggger(Path.Combine(dir, "app.log"), 2, 100);
            logger.Init();
            for (var i = 0; i < 20; i++)
                logger.AddLogLine(Entry("line " + i));
            // Cleanup runs before the directory is listed and read.
            logger.Cleanup();
            var files = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "app.log", "app1.log", "app2.log" }, files);
            Assert.Contains("(WARN)  line 19", File.ReadAllText(Path.Combine(dir, "app1.log")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TcpLogAppenderSendsJsonLines()
        {
            var port = TestUtil.FreePort();
            // A plain TcpListener acts as the log server.
            var server = new TcpListener(IPAddress.Loopback, port);
            server.Start();
            var appender = new TCPLogAppender("127.0.0.1", port);
            // The appender connects once while it is constructed to check the server. That
            // connection is accepted and dropped before Init opens the one used for logging.
            Assert.True(appender.LogServerReachable);
            server.AcceptTcpClient().Dispose();
            appender.Init();
            Assert.True(appender.Initialized);
            using (var peer = server.AcceptTcpClient())
            using (var reader = new StreamReader(peer.GetStream()))
            {
                appender.AddLogLine(Entry("over tcp"));
                // Each entry arrives as one JSON object on its own line, with Message and TypeName
                // fields.
                var json = JObject.Parse(reader.ReadLine());
                Assert.Equal("over tcp", (string)json["Message"]);
                Assert.Equal("LoggerTests", (string)json["TypeName"]);
            }
            appender.Cleanup();
            server.Stop();
        }

        [Fact]
        public void Log4NetAppenderHandsEntriesToLog4Net()
        {
            var memory = new log4net.Appender.MemoryAppender();
            // The memory appender is set up on the log4net repository of Log4NetAppender's
            // assembly, where the entries are expected to land.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Log4NetAppender).Assembly), memory);
            var appender = new Log4NetAppender();
            appender.Init();
            Assert.True(appender.Initialized);
            appender.AddLogLine(Entry("to log4net"));
            var events = memory.GetEvents();
            // Exactly one event carries the message; WARN maps to log4net's Warn level, and the
            // logger is named after the entry's type name.
            var e = Assert.Single(events, ev => ev.RenderedMessage == "to log4net");
            Assert.Equal(log4net.Core.Level.Warn, e.Level);
            Assert.Equal("LoggerTests", e.LoggerName);
        }

        [Fact]
        public void WindowsUtilsSubstitutesEnvironmentVariables()
        {
            Environment.SetEnvironmentVariable("CONNECT_TEST_VAR", "value");
            // The variable is matched although it is written in lower case, and a name that is not
            // set stays in the text with its percent signs.
            Assert.Equal("a/value/b/%NOT_SET_ANYWHERE%", WindowsUtils.SubstituteWithEnvironmentVars("a/%connect_test_var%/b/%NOT_SET_ANYWHERE%"));
        }
    }
}
