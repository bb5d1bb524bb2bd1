/*
 * Tests for the TCP and RS232 transports, their stream receivers, the receiver factory and the TCP
 * connection watcher. Each transport test connects to a peer it controls: a loopback TcpListener,
 * or the far end of a socat pseudo-terminal pair. It writes through the transport and reads the
 * bytes back at the peer, then writes from the peer and checks what the transport's stream
 * receiver raises. Collect is called after Connect in every test, since it subscribes to the
 * transport's stream receiver and starts reading. Each transport is disposed in a finally block,
 * and the tests that check it afterwards expect IsConnected to be false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Connect.Core.IO.StreamReceiver;
using Connect.Core.IO.Transport;
using Connect.Core.Windows.IO.StreamReceiver;
using Connect.Core.Windows.IO.Transport;
using Xunit;

namespace Connect.Tests.Core
{
    public class TransportTests
    {
        /// <summary>
        /// Subscribes to DataReceived, starts reading and returns the list as it fills. Events come
        /// from the receiver's threads, so every reader of the list takes the same lock.
        /// </summary>
        private static List<byte> Collect(ITransport transport)
        {
            var received = new List<byte>();
            transport.StreamReceiver.DataReceived += (s, e) => { lock (received) received.AddRange(e.Data); };
            transport.StartReading();
            return received;
        }

        /// <summary>
        /// The async TCP receiver and the polling receiver go through the same steps.
        /// </summary>
        [Theory]
        [InlineData(EStreamReceiverType.TCP)]
        [InlineData(EStreamReceiverType.SyncPoll)]
        public void TcpTransportWritesAndReceivesThroughItsStreamReceiver(EStreamReceiverType receiverType)
        {
            var port = TestUtil.FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            // The parameterless form is the one the project file loader uses; the host name
            // must resolve through its default policy.
            var transport = new TCPTransport { Address = "localhost", Port = port, StreamReceiverType = receiverType };
            // Disposal sits in finally, so the transport is closed even when an assert fails.
            try
            {
                transport.Connect();
                Assert.True(transport.IsConnected);
                using (var peer = listener.AcceptTcpClient())
                {
                    var received = Collect(transport);
                    // An offset of 1 and a count of 3 send only 1, 2, 3; the leading 9 must not
                    // reach the peer.
                    transport.Write(new byte[] { 9, 1, 2, 3 }, 1, 3);
                    var buffer = new byte[3];
                    Assert.Equal(3, peer.GetStream().Read(buffer, 0, 3));
                    Assert.Equal(new byte[] { 1, 2, 3 }, buffer);

                    peer.GetStream().Write(new byte[] { 7, 8 }, 0, 2);
                    // The test waits until both bytes have arrived before comparing them, since
                    // they may come in more than one event.
                    Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 2; }));
                    Assert.Equal(new byte[] { 7, 8 }, received.ToArray());

                    // A message of one byte, and messages while IsConnected is polled.
                    var polling = true;
                    var alwaysConnected = true;
                    // The poller reads IsConnected nonstop while data flows; the &= keeps false
                    // once any single read returns false.
                    var poller = new Thread(() => { while (polling) alwaysConnected &= transport.IsConnected; });
                    poller.Start();
                    // Fifty one-byte writes with pauses of 0 to 4 ms (i % 5) make some arrive
                    // apart and let others run together, so the received count must reach 2 + 50 =
                    // 52.
                    for (byte i = 0; i < 50; i++)
                    {
                        peer.GetStream().Write(new byte[] { i }, 0, 1);
                        Thread.Sleep(i % 5);
                    }
                    Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 52; }));
                    polling = false;
                    poller.Join();
                    Assert.True(alwaysConnected);

                    // The end of the stream is reported.
                    var errors = 0;
                    // The handler is added before the peer closes. The end of the stream must then
                    // be reported exactly once.
                    transport.StreamReceiver.ReadError += (s, e) => Interlocked.Increment(ref errors);
                    peer.Close();
                    Assert.True(TestUtil.WaitFor(() => errors == 1));
                    transport.StopReading();
                }
            }
            finally
            {
                // After Dispose, IsConnected must report false.
                transport.Dispose();
                listener.Stop();
            }
            Assert.False(transport.IsConnected);
        }

        [Fact]
        public void TcpTransportConnectToAClosedPortRaisesTransportConnectException()
        {
            // Nothing listens on the freed port. Assert.Throws needs this exact exception type,
            // not a raw socket exception.
            var transport = new TCPTransport("127.0.0.1", TestUtil.FreePort(), EResolveAdressesPolicy.IPV4);
            Assert.Throws<TransportConnectException>(() => transport.Connect());
        }

        [Fact]
        public void Rs232TransportTalksOverAPseudoTerminal()
        {
            // The transport opens end A of the pty pair, and a SerialPort on end B plays the
            // device.
            using (var pty = new PtyPair())
            using (var peer = new SerialPort(pty.PathB, 115200))
            {
                peer.Open();
                var transport = new RS232Transport(pty.PathA, EBaudRate.Baud115200, EDataBits.Databits8, EHandshake.Off, EParity.NoParity, EStopBits.StopBits1, false, false);
                transport.Connect();
                try
                {
                    Assert.True(transport.IsConnected);
                    // ConnectionInfo must name the baud rate it was opened with.
                    Assert.Contains("115200 Baud", transport.ConnectionInfo);
                    var received = Collect(transport);
                    transport.BeforeWrite();
                    transport.Write(new byte[] { 0x52, 0x46, 0x45 }, 0, 3);
                    // Bytes are polled on the peer side until all three are buffered.
                    Assert.True(TestUtil.WaitFor(() => peer.BytesToRead == 3));
                    var buffer = new byte[3];
                    peer.Read(buffer, 0, 3);
                    Assert.Equal(new byte[] { 0x52, 0x46, 0x45 }, buffer);

                    peer.Write(new byte[] { 4, 5 }, 0, 2);
                    Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 2; }));
                    // The receiver has already taken both bytes out of the port, so nothing is
                    // left to read.
                    Assert.Equal(0, transport.BytesAvailable);
                    // The line states are read from the open port; a pseudo-terminal has no modem
                    // lines, so the system refuses the read.
                    Assert.Throws<IOException>(() => transport.DSRHolding);
                    Assert.Throws<IOException>(() => transport.CTSHolding);
                    Assert.Throws<IOException>(() => transport.CDHolding);
                }
                finally
                {
                    transport.Dispose();
                }
                Assert.False(transport.IsConnected);
            }
        }

        [Fact]
        public void Rs232SyncModeDiscardsStaleInputBeforeAWrite()
        {
            using (var pty = new PtyPair())
            using (var peer = new SerialPort(pty.PathB, 9600))
            {
                peer.Open();
                // The Sync receiver does not read in the background, so bytes from the peer stay
                // in the port's buffer and BytesAvailable climbs to 3.
                var transport = new RS232Transport(pty.PathA, EBaudRate.Baud9600, EDataBits.Databits8, EHandshake.Off, EParity.NoParity, EStopBits.StopBits1, false, false) { StreamReceiverType = EStreamReceiverType.Sync };
                transport.Connect();
                try
                {
                    peer.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    Assert.True(TestUtil.WaitFor(() => transport.BytesAvailable == 3));
                    // In this mode BeforeWrite throws the buffered input away, so the count goes
                    // from 3 to 0.
                    transport.BeforeWrite();
                    Assert.Equal(0, transport.BytesAvailable);
                }
                finally
                {
                    transport.Dispose();
                }
            }
        }

        [Fact]
        public void FactoryJoinsTheTransportsNamesToItsTwoReceivers()
        {
            // The stream is only a placeholder for the factory. TCP and Async must map to
            // AsyncStreamReceiver, and SynchronousStreamReceiver and Sync to SyncStreamReceiver.
            var stream = new MemoryStream();
            Assert.IsType<AsyncStreamReceiver>(StreamReceiverFactory.CreateStreamReceiver(EStreamReceiverType.TCP, stream));
            Assert.IsType<AsyncStreamReceiver>(StreamReceiverFactory.CreateStreamReceiver(EStreamReceiverType.Async, stream));
            Assert.IsType<SyncStreamReceiver>(StreamReceiverFactory.CreateStreamReceiver(EStreamReceiverType.SynchronousStreamReceiver, stream));
            Assert.IsType<SyncStreamReceiver>(StreamReceiverFactory.CreateStreamReceiver(EStreamReceiverType.Sync, stream));
        }

        [Fact]
        public void AsyncReceiverStopWaitsForTheReadChainToEnd()
        {
            var port = TestUtil.FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (var client = new TcpClient("127.0.0.1", port))
            using (var peer = listener.AcceptTcpClient())
            {
                // The receiver reads the client end of a real loopback connection, so its pending
                // read blocks until the peer sends.
                var receiver = new AsyncStreamReceiver(client.GetStream());
                var closed = false;
                receiver.OnClosing = () => closed = true;
                receiver.Start();
                // Stop runs on its own thread because it is expected to block.
                var stopper = new Thread(receiver.Stop);
                stopper.Start();
                Thread.Sleep(200);
                // After 200 ms the thread is still alive, because the pending read has nothing to
                // finish with.
                Assert.True(stopper.IsAlive);
                // One byte from the peer completes the pending read; the chain then ends, Stop
                // returns, and OnClosing has run by the time Join returns.
                peer.GetStream().Write(new byte[] { 1 }, 0, 1);
                stopper.Join();
                Assert.True(closed);
            }
            listener.Stop();
        }

        [Fact]
        public void ConnectionWatcherPingsItsPeer()
        {
            var port = TestUtil.FreePort();
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, port);
            var watcher = new TCPConnectionWatcher();
            try
            {
                // Setting Socket must give the watcher a Stream, and IPStatus must reach Success
                // within 10 s.
                watcher.Socket = socket;
                Assert.NotNull(watcher.Stream);
                Assert.True(TestUtil.WaitFor(() => watcher.IPStatus == IPStatus.Success, 10000));
            }
            finally
            {
                // Socket is set back to null before the listener stops, even when an assert fails.
                watcher.Socket = null;
                listener.Stop();
            }
        }
    }
}
