/*
 * Watches a TCP connection by pinging the remote address of the assigned socket and closes the
 * socket and its stream when a ping fails. Assigning Socket wraps the socket in a NetworkStream
 * and starts a background thread that waits on three events for success, failure and timer
 * elapsed. A one-shot timer signals the elapsed event after one second, the thread then sends an
 * asynchronous ping, and the completion handler sets the success or failure event. Success arms
 * the timer again; failure closes the connection and arms nothing, so the thread idles until a new
 * socket is assigned. watcherLock serializes socket swaps, teardown, start, stop and ping
 * completion.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Connect.Tools;

namespace Connect.Core.Windows.IO.Transport
{
    public class TCPConnectionWatcher
    {
        #region Private fields
        /// <summary>
        /// Milliseconds given to both Stream.Close and Socket.Close in CloseConnection.
        /// </summary>
        private const int streamCloseTimeout = 500;
        /// <summary>
        /// Set just before SendAsync and cleared when the result is handled or dropped, or when
        /// sending throws.
        /// </summary>
        private bool pingRunning;
        private Socket lastConnectedSocket;
        private Thread pingThread;
        /// <summary>
        /// Loop condition of ConnectionWatcher and the guard that makes a second start or stop a
        /// no-op.
        /// </summary>
        private bool running;
        private Timer pingTimer;
        /// <summary>
        /// Monitor locks are reentrant, so the Socket setter can call StopWatcherThread and
        /// CloseConnection, which lock again, while holding it.
        /// </summary>
        private readonly object watcherLock = new object();
        private TCPConnectionInfo tcpConnectionInfo = new TCPConnectionInfo();

        /// <summary>
        /// Set by the watcher thread on entry so StartWatcherThread can confirm the thread is
        /// alive; reset when the thread exits.
        /// </summary>
        private ManualResetEvent watcherRunningEvent = new ManualResetEvent(false);
        /// <summary>
        /// The three auto-reset events are passed to WaitAny in this order, so their indexes 0, 1
        /// and 2 select the switch cases in ConnectionWatcher.
        /// </summary>
        private AutoResetEvent pingSuccessEvent = new AutoResetEvent(false);
        private AutoResetEvent pingFailedEvent = new AutoResetEvent(false);
        private AutoResetEvent timeElapsedEvent = new AutoResetEvent(false);
        private Ping pingClient = new Ping();
        private PingOptions pingOptions = new PingOptions();
        private string pingText = "Are you alive?";
        /// <summary>
        /// Timeout in milliseconds for each echo request passed to SendAsync.
        /// </summary>
        private int sendTimeout = 5000;
        /// <summary>
        /// Delay in milliseconds from a successful ping, or from start, to the next ping.
        /// </summary>
        private int pingTimerDueTime = 1000;
        private IPStatus ipStatus = IPStatus.Unknown;

        #endregion

        #region Construction and destruction
        public TCPConnectionWatcher()
        {
            pingOptions.DontFragment = true;
            // The handler stays subscribed for the object's lifetime and serves every ping sent
            // through pingClient.
            pingClient.PingCompleted += new PingCompletedEventHandler(pingClient_PingCompleted);
        }

        ~TCPConnectionWatcher()
        {
            // Removal with a new delegate instance works because delegates compare equal by target
            // and method.
            this.StopWatcherThread();
            pingClient.PingCompleted -= new PingCompletedEventHandler(pingClient_PingCompleted);
        }
        #endregion

        #region Public properties
        public Socket Socket
        {
            get
            {
                // Read without the lock, so it may return a socket that is being replaced or
                // closed.
                return tcpConnectionInfo.Socket;
            }

            set
            {
                lock (watcherLock)
                {
                    // The order is important: stop the ping loop, then close the old connection,
                    // then start watching the new socket. A ping result for the old socket is
                    // dropped by the completion handler and one already signalled is reset here,
                    // so it cannot close the new one. Assigning null only tears down.
                    this.StopWatcherThread();
                    pingSuccessEvent.Reset();
                    pingFailedEvent.Reset();
                    timeElapsedEvent.Reset();

                    CloseConnection();

                    tcpConnectionInfo.Socket = value;
                    if (tcpConnectionInfo.Socket != null)
                    {
                        // A new stream is created for every non-null socket; the old one was
                        // already closed by CloseConnection.
                        tcpConnectionInfo.Stream = new NetworkStream(value);
                        this.StartWatcherThread();
                    }
                }
            }
        }

        public NetworkStream Stream
        {
            get
            {
                return tcpConnectionInfo.Stream;
            }
        }
        
        public IPStatus IPStatus
        {
            get
            {
                return ipStatus;
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Shutdown and Disconnect errors are swallowed, and the finally block closes stream and
        /// socket with a 500 ms timeout, clears both fields and resets IPStatus to Unknown. Called
        /// both from the setter and from the watcher thread after a failed ping.
        /// </summary>
        private void CloseConnection()
        {
            lock (watcherLock)
            {
                try
                {
                    try
                    {
                        if (tcpConnectionInfo.Socket != null)
                        {
                            tcpConnectionInfo.Socket.Shutdown(SocketShutdown.Both);
                            tcpConnectionInfo.Socket.Disconnect(false);
                        }
                    }
                    catch (Exception) { }
                }
                finally
                {
                    if (tcpConnectionInfo.Stream != null)
                    {
                        tcpConnectionInfo.Stream.Close(streamCloseTimeout);
                        tcpConnectionInfo.Stream = null;
                    }

                    if (tcpConnectionInfo.Socket != null)
                    {
                        tcpConnectionInfo.Socket.Close(streamCloseTimeout);
                        tcpConnectionInfo.Socket = null;
                    }

                    ipStatus = IPStatus.Unknown;
                }
            }
        }

        private void StartWatcherThread()
        {
            lock (watcherLock)
            {
                // Nothing happens while a thread exists; running is set before Start so the new
                // loop does not exit at once.
                if (pingThread == null)
                {
                    if (running) return;
                    running = true;
                    pingThread = new Thread(ConnectionWatcher);
                    pingThread.Start();

                    // A thread that does not signal within one second makes this throw, which
                    // reaches the caller of the Socket setter.
                    if (!watcherRunningEvent.WaitOne(1000))
                        throw new Exception("Timeout when starting the TCP connection watcher.");

                    // Arms the first ping, which is sent about one second after start.
                    StartOneShotTimer();
                }
            }
        }

        private void StopWatcherThread()
        {
            lock (watcherLock)
            {
                if (pingThread != null)
                {
                    if (!running) return;
                    // Clearing running ends the loop within one WaitAny timeout (1 s), which the
                    // one-second Join is sized to cover.
                    running = false;
                    if (pingTimer != null)
                        pingTimer.Dispose();

                    try
                    {
                        try
                        {
                            if (!pingThread.Join(1000))
                            {
                                pingThread.Abort();
                                pingThread = null;
                            }

                            ipStatus = IPStatus.Unknown;
                        }
                        catch (Exception) { }
                    }
                    finally
                    {
                        pingThread = null;
                    }
                }
            }
        }

        private void ConnectionWatcher()
        {
            try
            {
                watcherRunningEvent.Set();

                while (running)
                {
                    WaitHandle[] waitHandles = new WaitHandle[] { pingSuccessEvent, pingFailedEvent, timeElapsedEvent };

                    // With no event set for one second WaitAny returns WaitHandle.WaitTimeout,
                    // which matches no case, so the loop just rechecks running.
                    switch (WaitHandle.WaitAny(waitHandles, 1000))
                    {
                        case 0:
                            {
                                // success
                                pingRunning = false;
                                lastConnectedSocket = tcpConnectionInfo.Socket;
                                StartOneShotTimer();
                                break;
                            }

                        case 1:
                            {
                                // failed
                                pingRunning = false;
                                // No timer is armed here, so no further ping is sent for this
                                // connection.
                                CloseConnection();
                                break;
                            }

                        case 2:
                            {
                                // time elapsed
                                try
                                {
                                    // If no ping can be sent (one pending, no socket, no remote
                                    // endpoint) the catch arms the timer again and the attempt
                                    // repeats one second later.
                                    StartPinging(tcpConnectionInfo);
                                }
                                catch (Exception) { StartOneShotTimer(); }
                                break;
                            }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                watcherRunningEvent.Reset();
            }
        }

        /// <summary>
        /// Runs on a thread the Ping class uses for completion, hence the lock shared with the
        /// setter and teardown.
        /// </summary>
        private void pingClient_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            lock (watcherLock)
            {
                // The result of a ping sent for a socket that has since been replaced is dropped;
                // the Ping is free again.
                if (e.UserState != tcpConnectionInfo.Socket)
                {
                    pingRunning = false;
                    return;
                }
                try
                {
                    // A ping that raised an error or was cancelled has no Reply. Reading it
                    // throws, and the ping counts as failed.
                    ipStatus = e.Reply.Status;
                    // ipStatus is stored before the event is set, so IPStatus already shows the
                    // reply status when the watcher thread reacts.
                    if (ipStatus == IPStatus.Success)
                    {
                        pingSuccessEvent.Set();
                    }
                    else
                    {
                        pingFailedEvent.Set();
                    }
                }
                catch (Exception)
                {
                    pingFailedEvent.Set();
                }
            }
        }

        private void StartOneShotTimer()
        {
            // Each call replaces pingTimer with a new one-shot timer (due in 1 s, no period) and
            // disposes the previous one. The event to signal is passed as the timer state.
            if (pingTimer != null)
                pingTimer.Dispose();
            pingTimer = new Timer(new TimerCallback(PingTimerHandler), timeElapsedEvent, pingTimerDueTime, Timeout.Infinite);
        }

        private void PingTimerHandler(object sender)
        {
            // The state is always timeElapsedEvent, as passed by StartOneShotTimer.
            AutoResetEvent s = sender as AutoResetEvent;
            s.Set();
        }

        private void StartPinging(TCPConnectionInfo tcpConnectionInfo)
        {
            // Only one ping may be outstanding, because the shared Ping instance rejects a second
            // SendAsync while one is pending. pingRunning is cleared when its result arrives, not
            // by this refusal.
            if (pingRunning)
                throw new Exception("A ping is yet in progress.");

            try
            {
                if (tcpConnectionInfo == null || tcpConnectionInfo.Socket == null)
                {
                    throw new NullReferenceException("No valid socket available for pinging.");
                }

                pingRunning = true;

                // The socket travels with the ping, so its result can be told from one for a
                // socket assigned later.
                IPEndPoint ipEndPoint = tcpConnectionInfo.Socket.RemoteEndPoint as IPEndPoint;
                // The reply is awaited up to sendTimeout (5000 ms) with DontFragment set; a
                // missing or non-IP remote endpoint makes ipEndPoint null and the call throws into
                // the catch below.
                pingClient.SendAsync(ipEndPoint.Address, sendTimeout, BinTools.GetBytes(pingText), pingOptions, tcpConnectionInfo.Socket);
            }
            catch (Exception exc)
            {
                // Cleared so the retry armed by ConnectionWatcher can send again; the exception is
                // then passed back to that loop.
                pingRunning = false;
                throw exc;
            }
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// Holds the watched socket and the stream built on it as one object, which StartPinging
        /// receives as a whole.
        /// </summary>
        public class TCPConnectionInfo
        {
            public Socket Socket;
            public NetworkStream Stream;
        }
        #endregion
    }
}
