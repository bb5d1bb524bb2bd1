using System;

namespace Connect.Core.Windows
{
    using Connect.Tools;
    using Connect.Tools.Logging;
    using Connect.Tools.XML;
    using System.Net.Sockets;

    public class TCPLogAppender : AbstractLogAppender
    {
        public TCPLogAppender() { }

        public TCPLogAppender(string host, int port)
        {
            this.Host = host;
            this.Port = port;
        }

        public override void AddLogLine(LogEntry entry)
        {
            // Entries are dropped when there is no connection, for example after a failed Init or
            // after Cleanup. Nothing reconnects here.
            if (this._client == null || !this._client.Client.Connected || this._client.GetStream() == null)
            {
                return;
            }
            string jsonOut = "";
            try
            {
                jsonOut = Newtonsoft.Json.JsonConvert.SerializeObject(entry);
            }
            catch (Exception ex)
            {
                // If the entry cannot be serialized, an error entry is sent in its place, so the
                // server still gets one line for this call.
                LogEntry errorEntry = new LogEntry(DateTime.Now, ELogLevel.ERROR, typeof(TCPLogAppender).Name, "Error during serializing the log entry", ex, null);
                jsonOut = Newtonsoft.Json.JsonConvert.SerializeObject(errorEntry);  
            }
            
            DataBuffer buffer = new DataBuffer();
            // Default JSON output has no line breaks, so the trailing newline marks the end of
            // each entry.
            buffer.AppendString(jsonOut + "\n");

            try
            {
                this._client.GetStream().Write((byte[])buffer, 0, buffer.Length);
                this._client.GetStream().Flush();
            }
            catch 
            {
                // do not throw it, otherwise the logs will not be handled by any other appenders
            }
        }

        /// <summary>
        /// Opens and closes its own connection on each read and never touches the appender's
        /// client.
        /// </summary>
        public bool LogServerReachable
        {
            get
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(this.Host, this.Port);
                    client.Close();
                    return true;
                }
                catch
                {
                    client.Close();
                    return false;
                }
            }
        }

        public override void Init()
        {
            try
            {
                this._client = new TcpClient();
                this._client.Connect(this.Host, this.Port);
                // Set only after Connect succeeds. On failure _client keeps an unconnected client,
                // and AddLogLine skips it.
                this.Initialized = true;
            }
            catch
            { 
                // do not throw it, otherwise the logs will not be handled by any other appenders
            }
        }

        public override void Cleanup()
        {
            try
            {
                if (this._client != null)
                {
                    this._client.Close();
                    // After this, AddLogLine returns early until Init runs again.
                    this._client = null;
                }
            }
            catch
            { 
                // do not throw it, otherwise the logs will not be handled by any other appenders
            }
        }

        public override string Name
        {
            get { return "TCPAppender"; }
        }

        /// <summary>
        /// The host with the TCP log server
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The port the log server is listening on
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///  TCP client
        /// </summary>
        private TcpClient _client;
    }
}
