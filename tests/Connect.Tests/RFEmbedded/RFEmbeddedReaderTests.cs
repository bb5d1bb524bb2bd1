using System;
using System.Collections.Generic;
using System.Linq;
using Connect.Core;
using Connect.Core.Devices;
using Connect.Core.Devices.RfidDevice;
using Connect.Core.IO.Transport;
using Connect.Core.Windows.IO.Transport;
using Connect.Devices.RFEmbeddedPURReader;
using Connect.Tools;
using Connect.Tools.Logging;
using Connect.Tools.Serialization;
using Xunit;

namespace Connect.Tests.RFEmbedded
{
    /// <summary>
    /// The reader runs as the runtime joins it: a project file naming it and its transport,
    /// loaded by DeviceService and started by ConnectCore.StartAsync, against stubs/RFEmbeddedReader.
    /// </summary>
    public class RFEmbeddedReaderTests
    {
        private const string Epc1 = "3074257BF7194E4000001A85";
        private const string Epc2 = "E20034120000000000000001";
        private static readonly string Tags = "--tag " + Epc1 + ":64 --tag " + Epc2 + ":80";

        private sealed class Run : IDisposable
        {
            public readonly ConnectCore Core = new ConnectCore();
            public readonly RFEmbeddedPURReader Reader;
            public readonly Dictionary<string, int> Seen = new Dictionary<string, int>();

            public Run(RFEmbeddedPURReader configured, params ILogAppender[] appenders)
            {
                // Log appenders are passed to StartAsync so they receive the runtime's log output.
                Core.StartAsync(ProjectFile.With(("Reader1", configured)), null, false, appenders).Wait();
                Reader = (RFEmbeddedPURReader)Core.DeviceService.DeviceInfos["Reader1"].Device;
                Reader.TagReported += (s, e) => { lock (Seen) Seen[e.Tag.Identifier.ToString()] = e.Quality.Rssi; };
            }

            public bool SawBothTags()
            {
                // Both EPCs must be present in the same poll for this to return true.
                return TestUtil.WaitFor(() => { lock (Seen) return Seen.ContainsKey(Epc1) && Seen.ContainsKey(Epc2); });
            }

            public void Dispose()
            {
                Core.Stop();
            }
        }

        private static RFEmbeddedPURReader Configured(int port, Action<RFEmbeddedPURReader> configure = null)
        {
            var reader = new RFEmbeddedPURReader { Transport = new TCPTransport { Address = "127.0.0.1", Port = port } };
            // Runs before Run starts the core, so settings such as the inventory mode are in place
            // when the reader connects.
            configure?.Invoke(reader);
            return reader;
        }

        private static string[] Requests(StandIn standIn)
        {
            // "request " is 8 characters long, so "request 0282 00..." becomes "0282 00...".
            return standIn.Lines.Where(l => l.StartsWith("request ")).Select(l => l.Substring(8)).ToArray();
        }

        [Fact]
        public void ConnectRunsTheWholeConfigurationAndReadsSerialNumberAndVersion()
        {
            var port = TestUtil.FreePort();
            using (var standIn = new StandIn("RFEmbeddedReader", "--port " + port))
            using (var run = new Run(Configured(port)))
            {
                Assert.True(run.Reader.IsConnected);
                Assert.Equal("12-34-56-78", run.Reader.SerialNumber);
                Assert.Equal("1.23", run.Reader.DeviceVersion);
                // A request the stand-in answers late is sent again: repeats are dropped.
                var codes = Requests(standIn).Select(r => r.Substring(0, 4)).ToArray();
                // Drops an entry equal to the one before it, except 0330, which is sent several
                // times in a row on purpose; for example 0102, 0102, 0103 becomes 0102, 0103.
                codes = codes.Where((c, i) => i == 0 || c != codes[i - 1] || c == "0330").ToArray();
                // Only the first 18 codes are compared, so requests sent after the configuration
                // run do not matter.
                Assert.Equal(new[] { "5002", "0302", "0320", "0102", "0103", "0105", "0104", "0101", "0282", "0203", "0283", "0302", "0330", "0330", "0330", "0330", "0303", "5002" },
                             codes.Take(18).ToArray());
                // Multi-byte fields go high byte first: the 500 ms interval, the parameter
                // addresses, the 24-bit frequencies and the power-save sleep time.
                var requests = Requests(standIn);
                // After 0003 come three 24-bit frequencies written high byte first: 0x0D35A4 =
                // 865700, 0x0D37FC = 866300 and 0x0D3A54 = 866900.
                Assert.Contains("0282 00030D35A40D37FC0D3A54", requests);
                Assert.Contains("0330 0001030100FA", requests);
                Assert.Contains("0330 00020101", requests);
                Assert.Contains("0283 FFA6", requests);
            }
        }

        [Fact]
        public void TheParserFindsAFrameAfterLeadingBytesAndTheReplyKeepsItsPayload()
        {
            var parser = new RFEmbeddedParser();
            var frame = "RFE"u8.ToArray().Concat(new byte[] { 1, 0x50, 0x03, 2, 3, 3, 0x00, 0xAA, 0xBB, 4, 0 }).ToArray();
            // Two stray bytes come before the frame, so the parser has to skip them.
            var stream = new byte[] { 0x11, 0x22 }.Concat(frame).ToArray();
            // With its final byte missing the frame is incomplete, and the parser must say so.
            Assert.False(parser.DelimitStream(stream.Take(stream.Length - 1).ToArray()).Complete);
            var result = parser.DelimitStream(stream);
            // The frame is found at offset 2 with its full length of 14 bytes: 3 for "RFE" plus
            // 11.
            Assert.True(result.Complete && result.Start == 2 && result.Length == frame.Length);
            var reply = (ReadFromTagResponse)parser.ParseMessage(new DataBuffer(frame), null);
            // The payload keeps its leading 00 byte as well as AA BB.
            Assert.Equal(new byte[] { 0x00, 0xAA, 0xBB }, reply.ResponseData);
        }

        [Fact]
        public void AutonomousInventoryReportsTheStandInsTagsWithRssi()
        {
            var port = TestUtil.FreePort();
            var log = new DebugLogAppender();
            var lines = new List<string>();
            log.LogEventHandler += (s, e) => { lock (lines) lines.Add(e.LogEntry.Message); };
            using (new StandIn("RFEmbeddedReader", "--port " + port + " " + Tags))
            using (var run = new Run(Configured(port), log))
            {
                Assert.True(run.SawBothTags());
                Assert.Equal(64, run.Seen[Epc1]);
                Assert.Equal(80, run.Seen[Epc2]);
                // The tag report is also logged, in the form "Tag seen by <name>: EPC <hex>, RSSI
                // <n>".
                lock (lines) Assert.Contains("Tag seen by Reader1: EPC " + Epc1 + ", RSSI 64", lines);
            }
        }

        [Fact]
        public void PollingInventoryReportsTheTagsThroughThePoller()
        {
            var port = TestUtil.FreePort();
            using (var standIn = new StandIn("RFEmbeddedReader", "--port " + port + " " + Tags))
            using (var run = new Run(Configured(port, r =>
            {
                r.ReaderInventoryMode = EReaderInventoryMode.Polling;
                // With polling every 100 ms, tags must arrive through 5001 requests, and "5002 01"
                // must never be sent.
                r.PollInterval = TimeSpan.FromMilliseconds(100);
            })))
            {
                Assert.True(run.SawBothTags());
                Assert.True(standIn.WaitForLine(l => l.StartsWith("request 5001")));
                Assert.DoesNotContain("request 5002 01", standIn.Lines);
            }
        }

        [Fact]
        public void WithHeartbeatsALostReaderIsNoticedAndReconnectedWhenItReturns()
        {
            var port = TestUtil.FreePort();
            // Not in a using block, because the test disposes it partway through to cut the
            // connection.
            var standIn = new StandIn("RFEmbeddedReader", "--port " + port + " " + Tags);
            using (var run = new Run(Configured(port, r =>
            {
                r.HeartBeatType = EHeartBeatType.HEARBEAT_ON;
                r.HeartBeatInterval = TimeSpan.FromMilliseconds(100);
                r.ConnectionStatusPollInterval = TimeSpan.FromMilliseconds(500);
            })))
            {
                Assert.True(run.SawBothTags());
                // Waits until the heartbeat request has gone out before the link is cut.
                Assert.True(standIn.WaitForLine(l => l == "request 0302 010064"));
                standIn.Dispose();
                // 1500 ms is three times the 500 ms status poll interval, which gives the reader
                // time to notice the loss.
                System.Threading.Thread.Sleep(1500);
                // Cleared so that SawBothTags can only succeed on reports sent after the
                // reconnect.
                lock (run.Seen) run.Seen.Clear();
                using (var returned = new StandIn("RFEmbeddedReader", "--port " + port + " " + Tags))
                {
                    Assert.True(returned.WaitForLine(l => l == "client connected", 10000));
                    Assert.True(run.SawBothTags());
                }
            }
        }

        [Fact]
        public void RfPowerGoesThroughTheAttenuationRequestsAndResetSendsTheRebootFrame()
        {
            var port = TestUtil.FreePort();
            using (var standIn = new StandIn("RFEmbeddedReader", "--port " + port))
            using (var run = new Run(Configured(port)))
            {
                Assert.Equal(0, run.Reader.RFPower);
                run.Reader.RFPower = 10;
                // The power of 10 goes out as the 16-bit value 000A, high byte first.
                Assert.True(standIn.WaitForLine(l => l == "request 0281 000A"));
                Assert.Equal(10, run.Reader.RFPower);
                // 20 is refused, and the stored power stays at 10.
                Assert.Throws<DeviceException>(() => run.Reader.RFPower = 20);
                Assert.Equal(10, run.Reader.RFPower);
                run.Reader.Reset();
                Assert.True(standIn.WaitForLine(l => l == "rebooting"));
            }
        }

        [Fact]
        public void TheReaderRunsOverRs232OnAPseudoTerminal()
        {
            using (var pty = new PtyPair())
            using (new StandIn("RFEmbeddedReader", "--serial " + pty.PathB + " " + Tags))
            {
                var configured = new RFEmbeddedPURReader
                {
                    Transport = new RS232Transport(pty.PathA, EBaudRate.Baud115200, EDataBits.Databits8, EHandshake.Off,
                                                   EParity.NoParity, EStopBits.StopBits1, false, false)
                };
                using (var run = new Run(configured))
                {
                    // The runtime keeps the serial transport from the project file.
                    Assert.IsType<RS232Transport>(run.Reader.Transport);
                    Assert.Equal("12-34-56-78", run.Reader.SerialNumber);
                    Assert.True(run.SawBothTags());
                }
            }
        }

        [Fact]
        public void AStateNotificationRaisesReaderStateChanged()
        {
            var port = TestUtil.FreePort();
            using (new StandIn("RFEmbeddedReader", "--port " + port + " " + Tags))
            using (var run = new Run(Configured(port)))
            {
                var states = new List<EReaderState>();
                // Subscribed after start, so only the state changes caused by Deactivate and
                // Activate are collected.
                run.Reader.ReaderStateChanged += (s, e) => { lock (states) states.Add(e.ReaderState); };
                run.Reader.Deactivate();
                run.Reader.Activate();
                Assert.True(TestUtil.WaitFor(() => { lock (states) return states.Contains(EReaderState.RFE_STATE_IDLE) && states.Contains(EReaderState.RFE_STATE_SCANNING); }));
            }
        }
    }
}
